/*
 * Process-wide clock. Two stopwatches, started when the class is first used, give real time and
 * application time; application time stops while Unity reports the application paused. Each Unity
 * Update calls IncrementStep, which samples both clocks into step times and deltas, then advances
 * the frame root TimeTransform by the application delta. Each FixedUpdate advances the fixed root
 * by Unity's fixedDeltaTime. The two root wrappers are ScriptableObjects created on first access
 * to either property, and time transform components use them as default parents.
 */
using System.Diagnostics;
using UnityEngine;

namespace Aurora.TimeSystem
{
    public static class Time
    {
        /// <summary>
        /// Root transforms for the frame and fixed chains, created together by InitialiseWrappers
        /// the first time either property is read.
        /// </summary>
        private static Unity.TimeTransformWrapper unityFrameTimeTransform;
        private static Unity.TimeTransformWrapper unityFixedTimeTransform;

        public static Unity.TimeTransformWrapper UnityFrameTimeTransform
        {
            get
            {
                if ( unityFrameTimeTransform == null )
                {
                    InitialiseWrappers();
                }
                return unityFrameTimeTransform;
            }

            private set
            {
                unityFrameTimeTransform = value;
            }
        }

        public static Unity.TimeTransformWrapper UnityFixedTimeTransform
        {
            get
            {
                if ( unityFixedTimeTransform == null )
                {
                    InitialiseWrappers();
                }
                return unityFixedTimeTransform;
            }

            private set
            {
                unityFixedTimeTransform = value;
            }
        }

        /// <summary>
        /// Real time runs from class initialisation and never stops. Application time is stopped
        /// and restarted by the pause handler.
        /// </summary>
        private static Stopwatch realtimeStopwatch = new Stopwatch();
        private static Stopwatch applicationTimeStopwatch = new Stopwatch();

        public static double RealTime
        {
            get
            {
                return realtimeStopwatch.Elapsed.TotalSeconds;
            }
        }

        public static double ApplicationTime
        {
            get
            {
                return applicationTimeStopwatch.Elapsed.TotalSeconds;
            }
        }

        /// <summary>
        /// Sampled once per IncrementStep, so every reader in a frame sees the same value. RealTime
        /// and ApplicationTime, by contrast, read the stopwatches live.
        /// </summary>
        public static double RealStepTime { get; private set; }
        public static double ApplicationStepTime { get; private set; }
        public static double RealStepDeltaTime { get; private set; }
        public static double ApplicationStepDeltaTime { get; private set; }

        public static long TotalSteps { get; private set; }

        /// <summary>
        /// Runs on first use of the class, so all times count from that moment rather than from
        /// process start.
        /// </summary>
        static Time()
        {
            realtimeStopwatch.Start();
            applicationTimeStopwatch.Start();
        }

        private static void InitialiseWrappers()
        {
            UnityFrameTimeTransform = ScriptableObject.CreateInstance<Unity.TimeTransformWrapper>();
            UnityFixedTimeTransform = ScriptableObject.CreateInstance<Unity.TimeTransformWrapper>();
            UnityFrameTimeTransform.name = "Unity Default Frame Time Transform";
            UnityFixedTimeTransform.name = "Unity Default Fixed Time Transform";
            // NotEditable keeps the inspector from editing these generated objects.
            UnityFrameTimeTransform.hideFlags = HideFlags.NotEditable;
            UnityFixedTimeTransform.hideFlags = HideFlags.NotEditable;
        }

        [RuntimeInitializeOnLoadMethod( RuntimeInitializeLoadType.BeforeSceneLoad )]
        private static void UnityInitialise()
        {
            // Outside play mode no handlers are added, so nothing advances the roots through these
            // events.
            if ( UnityEngine.Application.isPlaying )
            {
                Aurora.Unity.UnityEvents.On_Update                 += UnityEvents_On_Update;
                Aurora.Unity.UnityEvents.On_FixedUpdate            += UnityEvents_On_FixedUpdate;
                Aurora.Unity.UnityEvents.On_ApplicationPause       += UnityEvents_On_ApplicationPause;
            }
        }

        private static void UnityEvents_On_ApplicationPause( bool paused )
        {
            if ( paused )
            {
                applicationTimeStopwatch.Stop();
            }
            else
            {
                applicationTimeStopwatch.Start();
            }
        }

        private static void UnityEvents_On_Update()
        {
            IncrementStep();
            // IncrementStep must run first so the frame root advances by this frame's application
            // delta. Example: step time 1.000 and stopwatch 1.016 give 0.016, multiplied by the
            // root's scale.
            UnityFrameTimeTransform.TimeTransform.IncrementStep( Time.ApplicationStepDeltaTime );
        }
        private static void UnityEvents_On_FixedUpdate()
        {
            // Because Unity doesn't provide a delta time for FixedUpdate,
            //      we just assume the application framerate and physics framerate
            //      are syncrhonised, so the local time never gets "out of sync" (with respect to real time)
            UnityFixedTimeTransform.TimeTransform.IncrementStep( UnityEngine.Time.fixedDeltaTime );
        }

        public static event System.Action OnIncrementStep;

        /// <summary>
        /// Deltas are measured from the previous call, so any extra call between frames shortens
        /// the next frame's delta. Example: RealStepTime 2.0 and stopwatch 2.5 give a delta of 0.5,
        /// and the step time becomes 2.5.
        /// </summary>
        public static void IncrementStep()
        {
            double realTime = realtimeStopwatch.Elapsed.TotalSeconds;
            double applicationTime = applicationTimeStopwatch.Elapsed.TotalSeconds;

            RealStepDeltaTime = realTime - RealStepTime;
            RealStepTime += RealStepDeltaTime;

            ApplicationStepDeltaTime = applicationTime - ApplicationStepTime;
            ApplicationStepTime += ApplicationStepDeltaTime;

            TotalSteps++;
            // Raised after all step values are updated, but before the Update handler advances the
            // frame root.
            OnIncrementStep?.Invoke();
        }
        
    }
}
