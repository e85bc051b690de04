/*
 * Pushes this object's Rigidbody with a force of random strength, in a random direction inside a
 * cone around forceDirection's forward axis. Initialise draws a new strength and direction on
 * Awake and whenever Triggered receives a PoolWithdraw. An InitialImpulse is applied once at that
 * moment, while a ConstantForce reuses the same draw every FixedUpdate.
 */
using System;
using UnityEngine;

namespace Aurora.Unity
{
    public class RandomForce : MonoBehaviour,
        IEventReceiver<PoolWithdraw>
    {
        private enum ForceType
        {
            InitialImpulse,
            ConstantForce
        }

        [SerializeField]
        private ForceType forceType;

        [SerializeField]
        [Tooltip("The base direction for the force to be modified from.")]
        private Transform forceDirection;

        [SerializeField]
        private FloatRange forceAmount = new FloatRange(0.5f, 1f);

        [SerializeField]
        [Range(0f, 1f)]
        private float spread = 0.25f;

        [SerializeField]
        private bool ignoreMass;

        private float forceToApply;
        private Quaternion offset = Quaternion.identity;
        private Rigidbody rigidbody;

        void IEventReceiver<PoolWithdraw>.Triggered(PoolWithdraw data)
        {
            Initialise();
        }

        private void Reset()
        {
            forceDirection = transform;
        }

        private void Awake()
        {
            rigidbody = GetComponent<Rigidbody>();
            Initialise();
        }

        private void Initialise()
        {
            CalculateRandomForce();

            if (forceType == ForceType.InitialImpulse)
            {
                ApplyForce();
            }
        }

        private void FixedUpdate()
        {
            if (forceType == ForceType.ConstantForce)
            {
                ApplyForce();
            }
        }

        private void CalculateRandomForce()
        {
            forceToApply = UnityEngine.Random.Range(forceAmount.Minimum, forceAmount.Maximum);

            // Eases spread so the cone grows slowly near its ends: 0 gives 0, 0.25 gives about
            // 0.15, 0.5 gives 0.5 and 1 gives 1. The acos below turns 0.5 into tilts of up to 90
            // degrees and 1 into any direction.
            float smoothedSpread = 0f;

            if (spread < 0.5f)
            {
                smoothedSpread = 1f - Mathf.Cos(spread * Mathf.PI);
            }
            else
            {
                smoothedSpread = 2f - (1f - Mathf.Cos((1f - spread) * Mathf.PI));
            }

            smoothedSpread *= 0.5f;

            offset = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-180f, 180f));
            // A random value in [0, smoothed spread], mapped through acos, becomes a tilt from
            // forward; this spreads directions evenly over the cone's surface instead of bunching
            // them at its centre. The random roll first spins the tilt around the forward axis.
            offset *= Quaternion.Euler(180f - Mathf.Acos(UnityEngine.Random.Range(0f, smoothedSpread) * 2f - 1f) * Mathf.Rad2Deg, 0f, 0f);
        }

        private void ApplyForce()
        {
            if (rigidbody == null)
            {
                Debug.LogWarning("No Rigidbody is on this GameObject! " +
                    "Force not applied.");
                return;
            }

            // Rotates forward by the random offset within forceDirection's frame, so the cone
            // follows that transform's current rotation at each application.
            var calculatedForce = forceDirection.rotation * offset * Vector3.forward * forceToApply;
            // ignoreMass selects the mass-independent mode: VelocityChange instead of Impulse for
            // one-off pushes, and Acceleration instead of Force for constant ones.
            var forceMode = forceType == ForceType.InitialImpulse ?
                (ignoreMass ? ForceMode.VelocityChange : ForceMode.Impulse) :
                (ignoreMass ? ForceMode.Acceleration : ForceMode.Force);

            rigidbody.AddForce(calculatedForce, forceMode);
        }
    }
}
