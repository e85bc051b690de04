/*
 * Produces a wandering Vector3 each frame and sends it through onUpdate. A sampling window moves
 * along a random path of keyframes, and nearby path positions are averaged into a smoothed result.
 * Keyframes are random steps kept inside a sphere shell, a box or a per-axis range.
 * AddInitialPosition seeds the first keyframe, and AddPosition extends the path whenever Sample
 * walks past its end. InternalUpdate runs from Update or FixedUpdate, depending on updateType, and
 * advances movementDistance by speed times the frame's delta before sampling. Keyframes that every
 * sample has passed are then dequeued, and movementDistance is reduced by their lengths so
 * distances stay measured from the queue's front.
 */
using System;
using Aurora.Collections;
using Aurora.TimeSystem;
using Aurora.TimeSystem.Unity;
using UnityEngine;

namespace Aurora.Unity
{
    public class JitterVector3 : TimeBehaviour
    {
        [SerializeField]
        [Tooltip("The update loop this jitter gets applied on.")]
        private UpdateType updateType;

        /// <summary>
        /// Number of positions averaged per output. OnValidate keeps it at least 1, and Sample
        /// spaces the positions evenly across twice smoothingDistance.
        /// </summary>
        [SerializeField]
        [Tooltip("The quality of the path smoothing.")]
        private int smoothingSampleCount = 20;

        /// <summary>
        /// Half-width of the sampled window around the current distance, in path units. OnValidate
        /// keeps it above zero because Sample divides each offset by it.
        /// </summary>
        [SerializeField]
        [Tooltip("The path distance the smoothing takes into account.")]
        private float smoothingDistance = 1f;

        /// <summary>
        /// Weight for each sample. The curve's first key time is used at the window centre and its
        /// last key time at either edge, so the left end of the curve weights the centre.
        /// </summary>
        [SerializeField]
        [Tooltip("Weights of the sampling points over the configured smoothing distance.")]
        private AnimationCurve smoothSampleCurve;

        /// <summary>
        /// Random length range for each step between consecutive keyframes. OnValidate raises
        /// negative bounds to 0.
        /// </summary>
        [SerializeField]
        [Tooltip("The distance range between each generated point in the jitter path.")]
        private FloatRange perPointDistance;

        /// <summary>
        /// Region that every keyframe is kept in. Only the settings matching its CurrentLimitType
        /// are used.
        /// </summary>
        [SerializeField]
        [Tooltip("The possible range all points in the jitter path.")]
        private LimitConfig overallPointLimit;

        /// <summary>
        /// Time span from smoothSampleCurve's first key to its last key. OnValidate caches it, and
        /// Reset sets it to 0..1.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private FloatRange smoothDistanceRange;

        [SerializeField]
        private Vector3Event onUpdate;

        /// <summary>
        /// Path distance advanced per unit of the delta time passed to InternalUpdate.
        /// </summary>
        [SerializeField]
        [Tooltip("How fast the samples travel along the path.")]
        private float speed = 1f;

        /// <summary>
        /// Path points in order. Index 0 is the oldest point a sample still needs, and Sample
        /// appends new points at the end as samples run past the last one.
        /// </summary>
        private IndexedQueue<Vector3> movementKeyframes = new IndexedQueue<Vector3>();
        /// <summary>
        /// Running total of segment lengths: AddPosition adds each new segment and RemovePosition
        /// subtracts the dequeued one.
        /// </summary>
        private float movementKeyframeLength;
        /// <summary>
        /// Distance of the window centre along the path, measured from keyframe 0. Each segment
        /// counts as at least 0.01, matching Sample's walk.
        /// </summary>
        private float movementDistance;

        /// <summary>
        /// Serialized choice of limit shape together with settings for all three shapes. Switching
        /// the type keeps the other shapes' values.
        /// </summary>
        [Serializable]
        private struct LimitConfig
        {
            [SerializeField]
            private LimitType currentLimitType;

            [SerializeField]
            private FloatRange sphericalRadiusLimit;

            [SerializeField]
            private Bounds boundingBox;

            [SerializeField]
            private Float3Range range;

            public LimitType CurrentLimitType { get { return currentLimitType; }
                set { currentLimitType = value; } }

            public FloatRange SphericalRadiusLimit { get { return sphericalRadiusLimit; }
                set { sphericalRadiusLimit = value; } }

            public Bounds BoundingBox { get { return boundingBox; }
                set { boundingBox = value; } }

            public Float3Range Range { get { return range; }
                set { range = value; } }

            public enum LimitType
            {
                Spherical,
                BoundingBox,
                Range
            }
        }

        /// <summary>
        /// A null curve means the defaults from Reset were never applied, so Reset supplies them
        /// here before the path gets its first point.
        /// </summary>
        private void Awake()
        {
            if (smoothSampleCurve == null)
            {
                Reset();
            }

            AddInitialPosition();
        }

        /// <summary>
        /// Restores the inspector defaults and clears the path state. Sample re-seeds an empty path
        /// on its next call.
        /// </summary>
        private void Reset()
        {
            movementKeyframes.Clear();
            movementDistance = 0f;
            movementKeyframeLength = 0f;

            // The default weight curve goes from 1 at time 0 to 0 at time 1, so the window centre
            // weighs most and the edges least.
            smoothSampleCurve = new AnimationCurve();
            smoothSampleCurve.AddKey(new Keyframe(0f, 1f, 1f, -1f));
            smoothSampleCurve.AddKey(new Keyframe(1f, 0f, -1f, 0f));
            perPointDistance = new FloatRange(0f, 1f);
            smoothDistanceRange = new FloatRange(0f, 1f);

            onUpdate = new Vector3Event();

            overallPointLimit = new LimitConfig()
            {
                BoundingBox = new Bounds(Vector3.zero, Vector3.one),
                CurrentLimitType = LimitConfig.LimitType.Spherical,
                Range = new Float3Range(Float3.Uniform(-1f), Float3.Uniform(1f)),
                SphericalRadiusLimit = new FloatRange(0f, 1f)
            };
        }

        private void Update()
        {
            // With any other updateType, neither this method nor FixedUpdate drives the jitter.
            if (updateType != UpdateType.Rendering)
            {
                return;
            }

            InternalUpdate(DeltaTime);
        }

        private void FixedUpdate()
        {
            if (updateType != UpdateType.Physics)
            {
                return;
            }

            InternalUpdate(FixedDeltaTime);
        }

        private void InternalUpdate(double deltaTime)
        {
            movementDistance += speed * (float)deltaTime;

            // Sample may extend and trim the path, so each invoke also advances the keyframe
            // queue.
            onUpdate.Invoke(Sample());
        }

        private void OnValidate()
        {
            // At least one sample keeps Sample's loop and weight sum from being empty. A distance
            // of at least Epsilon avoids dividing by zero when offsets are normalised.
            smoothingSampleCount = Math.Max(smoothingSampleCount, 1);
            smoothingDistance = Math.Max(smoothingDistance, Mathf.Epsilon);

            // Reads the first and last keys by index, so the curve needs at least one key at this
            // point.
            smoothDistanceRange = new FloatRange(smoothSampleCurve.keys[0].time,
                smoothSampleCurve.keys[smoothSampleCurve.length - 1].time);

            // Negative step lengths are raised to 0; for example, a range of -1..2 becomes 0..2.
            if (perPointDistance.Minimum < 0f || perPointDistance.Maximum < 0f)
            {
                perPointDistance = new FloatRange(Mathf.Max(perPointDistance.Minimum, 0f),
                    Mathf.Max(perPointDistance.Maximum, 0f));
            }

            // Radius bounds are only corrected while the spherical limit is selected.
            if (overallPointLimit.CurrentLimitType == LimitConfig.LimitType.Spherical)
            {
                if (overallPointLimit.SphericalRadiusLimit.Minimum < 0f ||
                    overallPointLimit.SphericalRadiusLimit.Maximum < 0f)
                {
                    overallPointLimit.SphericalRadiusLimit = new FloatRange(
                        Mathf.Max(overallPointLimit.SphericalRadiusLimit.Minimum, 0f), 
                        Mathf.Max(overallPointLimit.SphericalRadiusLimit.Maximum, 0f));
                }
            }
        }

        /// <summary>
        /// Picks the first keyframe at random inside the active limit. The spherical limit uses a
        /// random direction scaled by a radius from its range; the box and range limits use a
        /// uniform value on each axis.
        /// </summary>
        private void AddInitialPosition()
        {
            var position = Vector3.zero;

            switch (overallPointLimit.CurrentLimitType)
            {
                case LimitConfig.LimitType.Spherical:
                    var sphericalRadiusLimit = overallPointLimit.SphericalRadiusLimit;
                    position = UnityEngine.Random.onUnitSphere * 
                        UnityEngine.Random.Range(sphericalRadiusLimit.Minimum, sphericalRadiusLimit.Maximum);
                    break;
                case LimitConfig.LimitType.BoundingBox:
                    var boundingBox = overallPointLimit.BoundingBox;
                    position = new Vector3(
                        UnityEngine.Random.Range(boundingBox.min.x, boundingBox.max.x),
                        UnityEngine.Random.Range(boundingBox.min.y, boundingBox.max.y),
                        UnityEngine.Random.Range(boundingBox.min.z, boundingBox.max.z));
                    break;
                case LimitConfig.LimitType.Range:
                    var range = overallPointLimit.Range;
                    position = new Vector3(
                        UnityEngine.Random.Range(range.Minimum.x, range.Maximum.x),
                        UnityEngine.Random.Range(range.Minimum.y, range.Maximum.y),
                        UnityEngine.Random.Range(range.Minimum.z, range.Maximum.z));
                    break;
                default:
                    throw new NotImplementedException();
            }

            movementKeyframes.Enqueue(position);
        }

        /// <summary>
        /// Extends the path from the last keyframe by a random direction with a length from
        /// perPointDistance, then pulls the point back into the active limit. At least one keyframe
        /// must already be queued.
        /// </summary>
        private void AddPosition()
        {
            Vector3 position = movementKeyframes[movementKeyframes.Count - 1];

            position += UnityEngine.Random.onUnitSphere * 
                UnityEngine.Random.Range(perPointDistance.Minimum, perPointDistance.Maximum);

            switch (overallPointLimit.CurrentLimitType)
            {
                case LimitConfig.LimitType.Spherical:
                    // Compares squared lengths so no square root is needed. Example: with radius
                    // 0.5..2, a point at distance 3 is scaled to 2 and one at 0.2 is scaled to
                    // 0.5, keeping the same direction.
                    float magnitudeSquare = position.sqrMagnitude;

                    if (magnitudeSquare > overallPointLimit.SphericalRadiusLimit.Maximum * 
                        overallPointLimit.SphericalRadiusLimit.Maximum)
                    {
                        position = position.normalized * overallPointLimit.SphericalRadiusLimit.Maximum;
                    } 
                    else if (magnitudeSquare < overallPointLimit.SphericalRadiusLimit.Minimum * 
                        overallPointLimit.SphericalRadiusLimit.Minimum)
                    {
                        position = position.normalized * overallPointLimit.SphericalRadiusLimit.Minimum;
                    }
					break;
                case LimitConfig.LimitType.BoundingBox:
                    // Bounds min and max become a Float3Range so the box uses the same clamp as
                    // the Range case.
                    var newRange = new Float3Range(
                        (Float3)overallPointLimit.BoundingBox.min, 
                        (Float3)overallPointLimit.BoundingBox.max);

                    position = (Vector3)Float3.Clamp((Float3)position, newRange.Minimum, newRange.Maximum);
                    break;
                case LimitConfig.LimitType.Range:
                    var range = overallPointLimit.Range;
                    position = (Vector3)Float3.Clamp((Float3)position, range.Minimum, range.Maximum);
                    break;
                default:
                    throw new NotImplementedException();
            }

            if (movementKeyframes.Count > 0)
            {
                movementKeyframeLength += Vector3.Distance(movementKeyframes[movementKeyframes.Count - 1],
                    position);
            }

            movementKeyframes.Enqueue(position);
        }

        /// <summary>
        /// Drops the front keyframe and shifts movementDistance back by the first segment's length,
        /// using the same 0.01 floor as Sample, so the window stays at the same place on the path.
        /// At least two keyframes are required.
        /// </summary>
        private void RemovePosition()
        {
            var distance = Vector3.Distance(movementKeyframes[0], movementKeyframes[1]);
            distance = Mathf.Max(distance, .01f);

            movementDistance -= distance;
            movementKeyframeLength -= distance;

            movementKeyframes.Dequeue();
        }

        /// <summary>
        /// Averages smoothingSampleCount positions spaced evenly inside (-smoothingDistance,
        /// smoothingDistance) around movementDistance, each weighted by the curve. Example: a
        /// distance of 1 and 3 samples give smoothLength 0.5 and offsets -0.5, 0 and 0.5. These are
        /// weighted by the curve at the middle, start and middle of its key range.
        /// </summary>
        private Vector3 Sample()
        {
            Vector3 scaledWeightedSum = new Vector3();
            float totalWeightSum = 0f;
            var smoothLength = smoothingDistance * 2f / (smoothingSampleCount + 1);
            var smoothOffset = 0f;

            // A single sample sits at offset 0, which -smoothingDistance + smoothLength also gives
            // when the count is 1.
            if (smoothingSampleCount == 1)
            {
                smoothOffset = Mathf.Lerp(-smoothingDistance, smoothingDistance, 0.5f);
            }
            else
            {
                smoothOffset = -smoothingDistance + smoothLength;
            }

            // Interpolation needs a segment, so the path must hold at least two points; a path
            // that Reset cleared during play starts again inside the limit.
            if (movementKeyframes.Count == 0)
            {
                AddInitialPosition();
            }
            while (movementKeyframes.Count < 2)
            {
                AddPosition();
            }

            // keyframeIndex is the end of the current segment, and currentLength is the path
            // distance at its start. backCount records the lowest segment start index any sample
            // used, which equals the number of front keyframes no longer needed.
            int keyframeIndex = 1;
			int backCount = int.MaxValue;

			var keyframesPositionDiff = Vector3.Distance(movementKeyframes[keyframeIndex - 1], 
                movementKeyframes[keyframeIndex]);
            // Segments shorter than 0.01 count as 0.01, so a repeated point cannot cause a
            // division by zero below.
            keyframesPositionDiff = Mathf.Max(keyframesPositionDiff, .01f);
			float currentLength = 0f;
			float smoothSampleDistance = movementDistance + smoothOffset;

			for (int i = 0; i < smoothingSampleCount; i++)
			{
				// Sample distances only increase, so the walk moves forward only, appending
				// keyframes when it reaches the end of the queue.
				while (smoothSampleDistance >= currentLength + keyframesPositionDiff)
				{
					if (keyframeIndex >= movementKeyframes.Count - 1)
					{
						AddPosition();
					}

					currentLength += keyframesPositionDiff;
					keyframeIndex++;

					keyframesPositionDiff = Vector3.Distance(
                        movementKeyframes[keyframeIndex - 1],
						movementKeyframes[keyframeIndex]);
					keyframesPositionDiff = Mathf.Max(keyframesPositionDiff, .01f);
				}

                var timeSampleCurveValue = smoothSampleCurve.Evaluate(Mathf.Lerp(smoothDistanceRange.Minimum, 
                    smoothDistanceRange.Maximum, Math.Abs(smoothOffset) / smoothingDistance));

                // A sample before the start of the path takes keyframe 0 and sets backCount to 0,
                // so nothing is trimmed while the window still reaches behind the first point.
                if (smoothSampleDistance < 0f)
                {
                    var origin = movementKeyframes[0];

                    scaledWeightedSum += origin * timeSampleCurveValue;
                    totalWeightSum += timeSampleCurveValue;

                    backCount = Math.Min(0, backCount);
                }
				else
				{
					// Fraction along the segment. Example: a sample at 1.3 on a segment that
					// starts at 1.0 with length 0.6 lies halfway, at 0.5.
					var percentageBetweenKeyframes = (smoothSampleDistance - currentLength) / keyframesPositionDiff;
					var samplePosition = Vector3.Lerp(movementKeyframes[keyframeIndex - 1], 
                        movementKeyframes[keyframeIndex], percentageBetweenKeyframes);

                    totalWeightSum += timeSampleCurveValue;
                    scaledWeightedSum += samplePosition * timeSampleCurveValue;

					backCount = Math.Min(keyframeIndex - 1, backCount);
				}

                smoothOffset += smoothLength;
				smoothSampleDistance = movementDistance + smoothOffset;
			}

			// Dequeues the keyframes lying wholly before the earliest sample. RemovePosition
			// shifts movementDistance so the next call finds the same spot.
			for (int i = 0; i < backCount; i++)
			{
				RemovePosition();
			}

			// Dividing by the weight sum makes the result independent of the curve's overall
			// scale.
			return scaledWeightedSum / totalWeightSum;
        }
    }
}
