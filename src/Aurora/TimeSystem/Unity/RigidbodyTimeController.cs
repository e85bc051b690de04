using Aurora.TimeSystem;
using UnityEngine;

namespace Aurora.TimeSystem.Unity
{
    /// <summary>
    /// Rescales a Rigidbody's velocity, mass and gravity to this object's time scales on every
    /// physics step.
    /// </summary>
    public class RigidbodyTimeController : TimeBehaviour
    {
        private Rigidbody rigidbody;
        private double rigidbodyMass;
        private Vector3 rigidbodyVelocity;

        private double lastFixedTimeScale = 1.0;

        public void Initialise( Rigidbody rigidbody )
        {
            this.rigidbody = rigidbody;
            // lastFixedTimeScale starts at 1, so these store the body's unscaled values.
            rigidbodyMass = rigidbody.mass * lastFixedTimeScale;
            rigidbodyVelocity = rigidbody.velocity / ( float ) lastFixedTimeScale;
        }
        
        // Gravity force doesn't apply gravity properly
        private void FixedUpdate()
        {
            if ( rigidbody != null )
            {
                // We can change both the mass AND velocity and the displacement only for that frame
                // will be equivalent to the time scale given.

                // So we undo the timeScale for the last calculation and redo it with the new time scale.
                // (mass remains a "constant", since changing the time scale doesn't affect energy)

                // if we convert the velocity and mass _before_ applying it to the rigidbody,
                //      we don't have to calculate a correction ourselves.

                // Unrealated Note: the energy of a body is defined as:
                //      >   E   = Eb +      Ep       +      Ek
                //      >   E   = B  +  m * |g| * d  + 1/2 m |v|^2

                rigidbodyVelocity       = rigidbody.velocity / ( float ) lastFixedTimeScale;
                // Uses the previous step's scale to get back the unscaled velocity and mass before
                // applying the new scale.
                rigidbodyMass           = ( float )( rigidbody.mass * lastFixedTimeScale );
                rigidbody.velocity      = rigidbodyVelocity * ( float ) FixedTimeScale;
                rigidbody.mass          = ( float )( rigidbodyMass / FixedTimeScale );
                lastFixedTimeScale = FixedTimeScale;

                // applying both the displacement and velocity transformations
                // to the rigidbody gives us an identical "displacement", but in the frame
                // with a different timescale.
                // (e.g. if we both reduce the time scale by a quarter and quadruple the rigidbody mass,
                //          objects will appear to move a quarter of the distance per frame, and this is
                //          using the unity timeScale at the moment, not the localTimeScale)

                // Although this can be used while taking time scales into account, this doesn't
                //      modify the gravitational force appropriately (which results in the time scale
                //      not being transformed with gravity)

                // BUT we can multiply gravity by the time scale (which is constant over the whole frame)
                //      We don't know what order the rigidbody calculations are applied in, so we must reverse the process.

                // Reverse the timeScale transformation imposed on the gravity and sleep threshold
                // We translate from the object's timescale (Local TimeScale) to the room's (rigidbody's) timescale.
                
                if ( rigidbody.useGravity )
                {
                    // Net gravity becomes g times FixedTimeScale. Example: at 0.5, the default g
                    // is cancelled and 0.5g is added as acceleration.
                    rigidbody.sleepThreshold = Physics.sleepThreshold * ( float ) FixedTimeScale;
                    rigidbody.AddForce(  -Physics.gravity, ForceMode.Acceleration  );
                    rigidbody.AddForce(  Physics.gravity * (float)FixedTimeScale, ForceMode.Acceleration  );
                }
            }
        }
    }
}
