/*
 * MonoBehaviour that owns one TimeTransform and links it under the parent wrapper set in the
 * inspector. If that field is empty and fallback is enabled, it uses the default root supplied by
 * the subclass instead. The transform is created on first access with the serialized local scale,
 * so other components can reach it before Awake. In play mode, OnValidate pushes inspector changes
 * to the parent or scale into the transform, and Update restores the default parent whenever the
 * field becomes empty. The read-only properties forward to the transform.
 */
using Aurora.Unity;
using UnityEngine;

namespace Aurora.TimeSystem.Unity
{
    [ExecuteInEditMode]
    public abstract class TimeTransformComponent : MonoBehaviour
    {
        [SerializeField]
        protected TimeTransformWrapper parentTransform;
        private TimeTransform timeTransform;

        public TimeTransform TimeTransform
        {
            get
            {
                if( timeTransform == null )
                {
                    InitialiseTimeTransform();
                }
                return timeTransform;
            }
            private set
            {
                timeTransform = value;
            }
        }

        protected abstract TimeTransformWrapper GetDefaultParent();

        [SerializeField]
        private bool fallbackToDefaultParent = true;

        /// <summary>
        /// Clamped to at least zero by OnValidate. It is copied into the transform only at creation
        /// and by OnValidate in play mode.
        /// </summary>
        [SerializeField]
        protected double localTimeScale = 1.0;

        /// <summary>
        /// Only in play mode. It also attaches time controllers to any Rigidbody or Animator on the
        /// object. A transform another script already made through TimeTransform is kept, with
        /// its children.
        /// </summary>
        private void Awake()
        {
            if ( !Application.isPlaying )
            {
                return;
            }

            if ( timeTransform == null )
            {
                InitialiseTimeTransform();
            }

            Rigidbody body = GetComponent<Rigidbody>();
            if ( body != null )
            {
                gameObject.GetOrAddComponent<RigidbodyTimeController>().Initialise( body );
            }

            Animator animator = GetComponent<Animator>();
            if ( animator != null )
            {
                gameObject.GetOrAddComponent<AnimatorTimeController>().Initialise( animator );
            }
        }

        /// <summary>
        /// The transform is assigned before SetDefaultParent runs, because that method reads the
        /// TimeTransform property and would otherwise start initialisation again. The constructor
        /// throws if localTimeScale is negative.
        /// </summary>
        private void InitialiseTimeTransform()
        {
            this.TimeTransform = new TimeTransform( 0.0, 0.0, this.localTimeScale );
            if ( parentTransform == null )
            {
                SetDefaultParent();
            }
            if ( parentTransform != null )
            {
                // When SetDefaultParent has already linked this parent, SetParent returns at once
                // because the parent is unchanged.
                this.TimeTransform.SetParent( parentTransform.TimeTransform );
            }
        }

        // ------- EditorUpdate
        private void OnDrawGizmosSelected()
        {
            // Lets the default parent be filled into the field in edit mode while the object is
            // selected.
            if ( !Application.isPlaying )
            {
                ValidateParent();
            }
        }

        private void Update()
        {
            if ( Application.isPlaying )
            {
                ValidateParent();
            }
        }

        private void ValidateParent()
        {
            if ( parentTransform == null )
            {
                SetDefaultParent();
            }
        }

        // ------- Editor Only Code
        private void Reset()
        {
            OnValidate();
        }

        private void OnValidate()
        {
            // The TimeTransform constructor rejects negative scales. Example: -1 becomes 0, a
            // paused node.
            localTimeScale = System.Math.Max( localTimeScale, 0.0 );

            ValidateParent();

            if ( Application.isPlaying )
            {
                
                if ( parentTransform != null )
                {
                    this.TimeTransform.SetParent( parentTransform.TimeTransform );
                }
                else
                {
                    // With no parent, because fallback is off and the field is empty, the
                    // transform becomes a root.
                    this.TimeTransform.SetParent( null );
                }

                // The setter raises OnChanged only when the value actually differs.
                this.TimeTransform.LocalTimeScale = localTimeScale;
            }
        }

        private void SetDefaultParent()
        {
            if ( !fallbackToDefaultParent )
            {
                return;
            }
            // Outside play mode only the serialized field is set and no transform is linked.
            if ( Application.isPlaying )
            {
                this.TimeTransform.SetParent( GetDefaultParent().TimeTransform );
            }
            parentTransform = GetDefaultParent();
        }

        /// <summary>
        /// Does not update the parentTransform field, and a null parent throws
        /// NullReferenceException on parent.TimeTransform.
        /// </summary>
        public void SetParent( TimeTransformWrapper parent )
        {
            this.TimeTransform.SetParent( parent.TimeTransform );
        }

        public void AddChild( TimeTransform child )
        {
            this.TimeTransform.AddChild( child );
        }



        /// <summary>
        /// Effective scale including all parents; LocalTimeScale is this component's own factor.
        /// </summary>
        public double TimeScale
        {
            get
            {
                return this.TimeTransform.TimeScale;
            }
        }

        public double LocalTimeScale
        {
            get
            {
                return this.TimeTransform.LocalTimeScale;
            }
        }

        public double DeltaTime
        {
            get
            {
                return this.TimeTransform.DeltaTime;
            }
        }

        public double Time
        {
            get
            {
                return this.TimeTransform.Time;
            }
        }

        public double LocalTime
        {
            get
            {
                return this.TimeTransform.LocalTime;
            }
        }

        public int StepCount
        {
            get
            {
                return this.TimeTransform.StepCount;
            }
        }

    }
}
