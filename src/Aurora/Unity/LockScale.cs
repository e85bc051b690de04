/*
 * Keeps chosen axes of this object's local scale at stored values, while the unlocked axes follow
 * the transform and are copied into scale. ResetScale runs in Update and LateUpdate, so changes
 * other scripts make in Update are overwritten before rendering.
 */
using UnityEngine;

namespace Aurora.Unity
{
    [ExecuteInEditMode]
    public class LockScale : MonoBehaviour
    {
        [SerializeField]
        private Bool3 lockScale;

        [SerializeField]
        private Vector3 scale;

        private void Reset()
        {
            UpdateScaleValues();
        }

        private void OnValidate()
        {
            UpdateScaleValues();
        }

        private void UpdateScaleValues()
        {
            Vector3 currentScaleValues = transform.localScale;

            if (!lockScale.x)
            {
                scale.x = currentScaleValues.x;
            }

            if (!lockScale.y)
            {
                scale.y = currentScaleValues.y;
            }

            if (!lockScale.z)
            {
                scale.z = currentScaleValues.z;
            }
        }

        private void Update()
        {
            ResetScale();
        }

        /// <summary>
        /// Example: with only y locked at 2, a local scale set to (3, 5, 3) becomes (3, 2, 3).
        /// </summary>
        private void ResetScale()
        {
            UpdateScaleValues();

            var currentScaleValues = transform.localScale;

            if (lockScale.x)
            {
                currentScaleValues.x = scale.x;
            }

            if (lockScale.y)
            {
                currentScaleValues.y = scale.y;
            }

            if (lockScale.z)
            {
                currentScaleValues.z = scale.z;
            }

            // No write happens when no axis is locked.
            if (lockScale.x || lockScale.y || lockScale.z)
            {
                transform.localScale = currentScaleValues;
            }
        }

        private void LateUpdate()
        {
            ResetScale();
        }
    }
}
