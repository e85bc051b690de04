using UnityEngine;

namespace Aurora.TimeSystem.Unity
{
    /// <summary>
    /// An asset holding one TimeTransform, so clocks can be shared and referenced from the
    /// inspector. Its clock is made on first use, under the parent asset's clock if it has one.
    /// </summary>
    [CreateAssetMenu]
    public class TimeTransformWrapper : ScriptableObject
    {
        [SerializeField]
        private TimeTransformWrapper parent;
        [SerializeField]
        private double localTimeScale = 1.0;

        private TimeTransform timeTransform;

        public TimeTransform TimeTransform
        {
            get
            {
                if ( timeTransform == null )
                {
                    timeTransform = new TimeTransform( initialLocalTimeScale: localTimeScale );
                    if ( parent != null )
                    {
                        timeTransform.SetParent( parent.TimeTransform );
                    }
                }
                return timeTransform;
            }
        }
    }
}
