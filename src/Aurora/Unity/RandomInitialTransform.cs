/*
 * Gives this object a random rotation, a random scale or both. This happens on Awake and on each
 * PoolWithdraw when applyAtRuntime is set, and whenever ApplyRandomTransform is called. Rotation
 * is either a uniform random orientation or a random angle about one axis, expressed relative to
 * rotationSpace. Scale is read from scaleDistribution at a random time between its first and last
 * keys. It is used either as a uniform scale or as a multiplier of the first scale seen.
 */
using System;
using UnityEngine;

namespace Aurora.Unity
{
    public class RandomInitialTransform : MonoBehaviour,
        IEventReceiver<PoolWithdraw>
    {
        public enum Axes
        {
            AllAxes,
            XAxis,
            YAxis,
            ZAxis,
            CustomAxis
        }

        public enum ScaleType
        {
            OverrideOriginalValue,
            MultiplyOriginalValue
        }

        [SerializeField]
        private bool randomRotation;

        [SerializeField]
        private Axes rotationType;

        [SerializeField]
        private Transform rotationSpace;

        [SerializeField]
        private Vector3 rotationAxis;

        [SerializeField]
        private bool randomScale;

        [SerializeField]
        private ScaleType scaleType;

        [SerializeField]
        private AnimationCurve scaleDistribution;

        [SerializeField]
        [Button(nameof(ApplyRandomTransform), "Apply Now")]
        private bool applyAtRuntime = true;

        /// <summary>
        /// The scale before the first random scale, which MultiplyOriginalValue multiplies.
        /// </summary>
        private Vector3? originalScale;

        /// <summary>
        /// Defaults rotationSpace to this transform, which makes each single-axis rotation build on
        /// the current rotation.
        /// </summary>
        private void Reset()
        {
            rotationSpace = transform;
        }

        public void ApplyRandomTransform()
        {
            if (randomRotation)
            {
                ApplyRotation();
            }

            if (randomScale)
            {
                ApplyScale();
            }
        }

        void IEventReceiver<PoolWithdraw>.Triggered(PoolWithdraw data)
        {
            if (applyAtRuntime)
            {
                ApplyRandomTransform();
            }
        }

        private void Awake()
        {
            if (applyAtRuntime)
            {
                ApplyRandomTransform();
            }
        }

        private void ApplyScale()
        {
            var minimumTime = float.MaxValue;
            var maximumTime = float.MinValue;

            // An empty curve has no time span to draw from, so the scale is left alone.
            if (scaleDistribution.keys.Length == 0)
            {
                Debug.LogWarning("No curve keyframes defined! Scale has not been changed.", this);
                return;
            }

            for (int i = 0; i < scaleDistribution.keys.Length; i++)
            {
                Keyframe keyframe = scaleDistribution.keys[i];

                minimumTime = Mathf.Min(keyframe.time, minimumTime);
                maximumTime = Mathf.Max(keyframe.time, maximumTime);
            }

            // Time is drawn uniformly, so the curve shapes the scale distribution. A straight
            // curve from 0.5 at time 0 to 1.5 at time 1 spreads scales evenly between those
            // values, while flat stretches make their value more likely. A curve with one key
            // always gives that key's value.
            var scaleMultiplier = scaleDistribution.Evaluate(UnityEngine.Random.Range(minimumTime, maximumTime));

            if (scaleType == ScaleType.OverrideOriginalValue)
            {
                // Sets all three axes to the same multiplier, discarding any non-uniform scale.
                transform.localScale = scaleMultiplier * Vector3.one;
            }
            else if (scaleType == ScaleType.MultiplyOriginalValue)
            {
                // Each withdrawal of a pooled object multiplies the original scale, not the last.
                originalScale ??= transform.localScale;
                transform.localScale = originalScale.Value * scaleMultiplier;
            }
            else
            {
                Debug.LogWarning("No scale type defined! Scale has not been changed.", this);
            }
        }

        private void ApplyRotation()
        {
            if (rotationType == Axes.AllAxes)
            {
                // Ignores rotationSpace and sets a uniformly random world rotation.
                transform.rotation = UnityEngine.Random.rotationUniform;
                return;
            }

            var randomAngle = UnityEngine.Random.Range(0f, 360f);
            var axisRotation = Quaternion.identity;

            switch (rotationType)
            {
                case Axes.XAxis:
                    axisRotation = Quaternion.AngleAxis(randomAngle, Vector3.right);
                    break;
                case Axes.YAxis:
                    axisRotation = Quaternion.AngleAxis(randomAngle, Vector3.up);
                    break;
                case Axes.ZAxis:
                    axisRotation = Quaternion.AngleAxis(randomAngle, Vector3.forward);
                    break;
                case Axes.CustomAxis:
                    // With a zero custom axis, axisRotation stays identity, so the object still
                    // takes rotationSpace's rotation, or identity when rotationSpace is null.
                    if (rotationAxis == Vector3.zero)
                    {
                        Debug.Log("Custom Rotation Axis is Vector3.zero. Rotation has not been changed.", this);
                    }
                    else
                    {
                        axisRotation = Quaternion.AngleAxis(randomAngle, rotationAxis.normalized);
                    }
                    break;
                default:
                    break;
            }

            // When rotationSpace is this object, the new rotation is the current one turned
            // further about the axis in local terms, so repeated calls accumulate.
            if (rotationSpace == null)
            {
                transform.rotation = axisRotation;
            }
            else
            {
                transform.rotation = rotationSpace.rotation * axisRotation;
            }
        }
    }
}
