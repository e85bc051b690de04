/*
 * Time transform component, also active in edit mode, whose default parent is the shared root
 * advanced each Update.
 */
using Aurora.TimeSystem;
using UnityEngine;

namespace Aurora.TimeSystem.Unity
{
    [ExecuteInEditMode]
    public class FrameTimeTransformComponent : TimeTransformComponent
    {
        protected override TimeTransformWrapper GetDefaultParent()
        {
            return Aurora.TimeSystem.Time.UnityFrameTimeTransform;
        }
    }
}
