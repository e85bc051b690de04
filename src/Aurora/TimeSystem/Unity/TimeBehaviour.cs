/*
 * Base class for components that read time from one of three sources chosen in the inspector: this
 * object's own time transform components, the global application clock or the global real clock.
 * Each property switches on that choice. The local source reads the frame or fixed component on
 * the same GameObject, obtained through GetOrAddComponent and cached. The global sources report a
 * scale of 1 and return the step values from Aurora's Time class or Unity's fixed time. The
 * animator and rigidbody controllers read their deltas and scales from here.
 */
using System;
using Aurora.Unity;
using UnityEngine;
using UnityEngine.Assertions;

namespace Aurora.TimeSystem.Unity
{
    public abstract class TimeBehaviour : MonoBehaviour
    {
        /// <summary>
        /// A new field defaults to LocalTime, the member with value zero.
        /// </summary>
        [SerializeField]
        private TimeOperation timeOperation;
        /// <summary>
        /// ApplicationTime pauses with the application and RealTime does not; both are global and
        /// ignore this object's scales.
        /// </summary>
        private enum TimeOperation
        {
            LocalTime,
            ApplicationTime,
            RealTime
        }

        private FrameTimeTransformComponent frameTimeTransform;
        /// <summary>
        /// A cached component destroyed later compares equal to null under Unity's ==, so it is
        /// looked up again.
        /// </summary>
        public FrameTimeTransformComponent FrameTimeTransformComponent
        {
            get
            {
                if ( frameTimeTransform == null )
                {
                    frameTimeTransform = gameObject.GetOrAddComponent<FrameTimeTransformComponent>();
                }
                return frameTimeTransform;
            }
        }

        private FixedTimeTransformComponent fixedTimeTransform;
        public FixedTimeTransformComponent FixedTimeTransformComponent
        {
            get
            {
                if ( fixedTimeTransform == null )
                {
                    fixedTimeTransform = gameObject.GetOrAddComponent<FixedTimeTransformComponent>();
                }
                return fixedTimeTransform;
            }
        }


        private TimeOperation CurrentTimeOperation
        {
            get
            {
                return timeOperation;
            }
        }
        
        /// <summary>
        /// Effective frame scale including every parent; the global sources are never scaled.
        /// Example: root 1 and local 0.5 give 0.5.
        /// </summary>
        public double TimeScale
        {
            get
            {
                switch(CurrentTimeOperation)
                {
                    case TimeOperation.RealTime: return 1.0;
                    case TimeOperation.ApplicationTime: return 1.0;
                    case TimeOperation.LocalTime: return FrameTimeTransformComponent.TimeScale;
                }
                // Reached only when the serialized value matches none of the three members.
                throw new System.ArgumentOutOfRangeException( nameof( timeOperation ) );
            }
        }

        /// <summary>
        /// Same as TimeScale, but taken from the fixed chain.
        /// </summary>
        public double FixedTimeScale
        {
            get
            {
                switch(CurrentTimeOperation)
                {
                    case TimeOperation.RealTime: return 1.0;
                    case TimeOperation.ApplicationTime: return 1.0;
                    case TimeOperation.LocalTime: return FixedTimeTransformComponent.TimeScale;
                }
                throw new System.ArgumentOutOfRangeException( nameof( timeOperation ) );
            }
        }

        /// <summary>
        /// Only this object's own factor; TimeScale is the product of these factors along the
        /// chain.
        /// </summary>
        public double LocalTimeScale
        {
            get
            {
                switch(CurrentTimeOperation)
                {
                    case TimeOperation.RealTime: return 1.0;
                    case TimeOperation.ApplicationTime: return 1.0;
                    case TimeOperation.LocalTime: return FrameTimeTransformComponent.LocalTimeScale;
                }
                throw new System.ArgumentOutOfRangeException( nameof( timeOperation ) );
            }
        }

        public double LocalFixedTimeScale
        {
            get
            {
                switch(CurrentTimeOperation)
                {
                    case TimeOperation.RealTime: return 1.0;
                    case TimeOperation.ApplicationTime: return 1.0;
                    case TimeOperation.LocalTime: return FixedTimeTransformComponent.LocalTimeScale;
                }
                throw new System.ArgumentOutOfRangeException( nameof( timeOperation ) );
            }
        }


        /// <summary>
        /// The global sources give the delta sampled at the last Time.IncrementStep. The local
        /// source gives the frame transform's last step, already multiplied by its effective scale.
        /// </summary>
        public double DeltaTime
        {
            get
            {
                switch(CurrentTimeOperation)
                {
                    case TimeOperation.RealTime: return Aurora.TimeSystem.Time.RealStepDeltaTime;
                    case TimeOperation.ApplicationTime: return Aurora.TimeSystem.Time.ApplicationStepDeltaTime;
                    case TimeOperation.LocalTime: return FrameTimeTransformComponent.DeltaTime;
                }
                throw new System.ArgumentOutOfRangeException( nameof( timeOperation ) );
            }
        }

        /// <summary>
        /// The global sources return Unity's fixedDeltaTime, not an Aurora step delta. Example: a
        /// local fixed scale of 0.5 with fixedDeltaTime 0.02 gives 0.01.
        /// </summary>
        public double FixedDeltaTime
        {
            get
            {
                switch(CurrentTimeOperation)
                {
                    case TimeOperation.RealTime: return UnityEngine.Time.fixedDeltaTime;
                    case TimeOperation.ApplicationTime: return UnityEngine.Time.fixedDeltaTime;
                    case TimeOperation.LocalTime: return FixedTimeTransformComponent.DeltaTime;
                }
                throw new System.ArgumentOutOfRangeException( nameof( timeOperation ) );
            }
        }

        /// <summary>
        /// The local source returns parent time plus local time; the global sources return the step
        /// time sampled each frame.
        /// </summary>
        public double Time
        {
            get
            {
                switch(CurrentTimeOperation)
                {
                    case TimeOperation.RealTime: return Aurora.TimeSystem.Time.RealStepTime;
                    case TimeOperation.ApplicationTime: return Aurora.TimeSystem.Time.ApplicationStepTime;
                    case TimeOperation.LocalTime: return FrameTimeTransformComponent.Time;
                }
                throw new System.ArgumentOutOfRangeException( nameof( timeOperation ) );
            }
        }

        /// <summary>
        /// Both global sources return Unity's fixedTime, so the real and application choices give
        /// the same fixed time.
        /// </summary>
        public double FixedTime
        {
            get
            {
                switch(CurrentTimeOperation)
                {
                    case TimeOperation.RealTime: return UnityEngine.Time.fixedTime;
                    case TimeOperation.ApplicationTime: return UnityEngine.Time.fixedTime;
                    case TimeOperation.LocalTime: return FixedTimeTransformComponent.Time;
                }
                throw new System.ArgumentOutOfRangeException( nameof( timeOperation ) );
            }
        }

        /// <summary>
        /// For the global sources this equals Time, because those clocks have no parent.
        /// </summary>
        public double LocalTime
        {
            get
            {
                switch(CurrentTimeOperation)
                {
                    case TimeOperation.RealTime: return Aurora.TimeSystem.Time.RealStepTime;
                    case TimeOperation.ApplicationTime: return Aurora.TimeSystem.Time.ApplicationStepTime;
                    case TimeOperation.LocalTime: return FrameTimeTransformComponent.LocalTime;
                }
                throw new System.ArgumentOutOfRangeException( nameof( timeOperation ) );
            }
        }

        /// <summary>
        /// For the global sources this equals FixedTime.
        /// </summary>
        public double LocalFixedTime
        {
            get
            {
                switch(CurrentTimeOperation)
                {
                    case TimeOperation.RealTime: return UnityEngine.Time.fixedTime;
                    case TimeOperation.ApplicationTime: return UnityEngine.Time.fixedTime;
                    case TimeOperation.LocalTime: return FixedTimeTransformComponent.LocalTime;
                }
                throw new System.ArgumentOutOfRangeException( nameof( timeOperation ) );
            }
        }
    }
}
