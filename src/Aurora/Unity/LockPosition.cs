/*
 * Holds chosen axes of this object's position at stored values, measured in its parent's space,
 * world space or a custom transform's space. UpdatePositionValues copies the live position into
 * the unlocked components of position. ResetPosition writes the locked components back, converting
 * into and out of the lock space. It runs in both Update and LateUpdate, so moves made by other
 * scripts during Update are undone before rendering.
 */
using UnityEngine;

namespace Aurora.Unity
{
    [ExecuteInEditMode]
    public class LockPosition : MonoBehaviour
    {
        [SerializeField]
        private LockSpace lockSpace;

        [SerializeField]
        private Transform customLockSpace;

        [SerializeField]
        private Bool3 lockPosition;

        [SerializeField]
        private Vector3 position;

        private Transform currentLockSpace;

        private enum LockSpace
        {
            Parent,
            World,
            Custom
        }

        private void Reset()
        {
            UpdatePositionValues();
        }

        private void Awake()
        {
            CalculateCustomLockSpace();
        }

        /// <summary>
        /// A Parent choice with no parent, or a Custom choice with no transform assigned, leaves
        /// currentLockSpace null, which the methods below treat as world space.
        /// </summary>
        private void CalculateCustomLockSpace()
        {
            switch (lockSpace)
            {
                case LockSpace.Parent:
                    currentLockSpace = transform.parent;
                    break;
                case LockSpace.World:
                    currentLockSpace = null;
                    break;
                case LockSpace.Custom:
                    currentLockSpace = customLockSpace;
                    break;
                default:
                    throw new System.NotImplementedException();
            }
        }

        private void OnValidate()
        {
            CalculateCustomLockSpace();
            UpdatePositionValues();
        }

        /// <summary>
        /// Unlocked axes keep tracking the object, so locking one later freezes the value it has at
        /// that moment.
        /// </summary>
        private void UpdatePositionValues()
        {
            var currentValues = currentLockSpace == null ? 
                transform.position : currentLockSpace.InverseTransformPoint(transform.position);

            if (!lockPosition.x)
            {
                position.x = currentValues.x;
            }

            if (!lockPosition.y)
            {
                position.y = currentValues.y;
            }

            if (!lockPosition.z)
            {
                position.z = currentValues.z;
            }
        }

        private void Update()
        {
            ResetPosition();
        }

        /// <summary>
        /// Example: in parent space, with an unrotated, unscaled parent at (0, 2, 0) and y locked
        /// at 1, the object is placed at world y 3 whatever other code sets it to.
        /// </summary>
        private void ResetPosition()
        {
            UpdatePositionValues();

            var currentValues = currentLockSpace == null ?
                transform.position : currentLockSpace.InverseTransformPoint(transform.position);

            if (lockPosition.x)
            {
                currentValues.x = position.x;
            }

            if (lockPosition.y)
            {
                currentValues.y = position.y;
            }

            if (lockPosition.z)
            {
                currentValues.z = position.z;
            }

            // Nothing is written when no axis is locked.
            if (lockPosition.x || lockPosition.y || lockPosition.z)
            {
                transform.position = currentLockSpace == null ? 
                    currentValues : currentLockSpace.TransformPoint(currentValues);
            }
        }

        private void LateUpdate()
        {
            ResetPosition();
        }
    }
}
