/*
 * Time transform component whose default parent is the shared fixed root advanced each
 * FixedUpdate.
 */
using UnityEngine;

namespace Aurora.TimeSystem.Unity
{
    public class FixedTimeTransformComponent : TimeTransformComponent
    {
        protected override TimeTransformWrapper GetDefaultParent()
        {
            return Aurora.TimeSystem.Time.UnityFixedTimeTransform;
        }
    }
}
