/*
 * Drives a Unity Animator by hand from this behaviour's time. Between updates the animator's own
 * speed is held at zero so that it does not advance by itself. In Update for Normal and
 * UnscaledTime modes, or FixedUpdate for AnimatePhysics, the cached speed is restored,
 * Animator.Update is called with this behaviour's scaled delta, and the speed is zeroed again.
 */
using Aurora.TimeSystem;
using UnityEngine;

namespace Aurora.TimeSystem.Unity
{
    public class AnimatorTimeController : TimeBehaviour
    {
        private Animator animator;
        private double animatorSpeedCache;


        public void Initialise( Animator animator )
        {
            // Every time component on the object initialises the controller; only the first call
            // sees the animator's own speed.
            if ( this.animator == animator )
            {
                return;
            }
            // The animator must not be null, because its speed is read here.
            this.animator           = animator;
            // Stores the animator's real speed before parking it at zero.
            animatorSpeedCache      = animator.speed;
            animator.speed          = 0.0f;
        }


        private void Update()
        {
            if ( animator != null )
            {
                if ( animator.updateMode == AnimatorUpdateMode.Normal )
                {
                    // A zero speed means nothing changed it since the last update, so the cached
                    // value is restored. A non-zero speed was set elsewhere and becomes the new
                    // cached value. Example: a script sets 1.5, which is cached, used for this
                    // update, then zeroed. A zero set elsewhere cannot be told apart from the
                    // parked state.
                    if ( animator.speed == 0.0f )
                    {
                        animator.speed = ( float ) animatorSpeedCache;
                    }
                    else
                    {
                        animatorSpeedCache = animator.speed;
                    }
                    // Animator.Update advances by this delta times the restored speed.
                    animator.Update( ( float ) DeltaTime);
                    animator.speed = 0.0f;
                }
                else if ( animator.updateMode == AnimatorUpdateMode.UnscaledTime )
                {
                    if ( animator.speed == 0.0f )
                    {
                        animator.speed = ( float ) animatorSpeedCache;
                    }
                    else
                    {
                        animatorSpeedCache = animator.speed;
                    }
                    animator.Update( ( float ) DeltaTime );
                    animator.speed = 0.0f;
                }
            }
        }

        /**
         * Physics objects must also update with fixed time
         */
        private void FixedUpdate()
        {
            if ( ( animator != null ) && ( animator.updateMode == AnimatorUpdateMode.AnimatePhysics ) )
            {
                if ( animator.speed == 0.0f )
                {
                    animator.speed = ( float ) animatorSpeedCache;
                }
                else
                {
                    animatorSpeedCache = animator.speed;
                }
                // Physics-driven animators advance with the fixed delta instead of the frame
                // delta.
                animator.Update( ( float ) FixedDeltaTime );
                animator.speed = 0.0f;
            }
        }
    }
}
