/*
 * Restores this object's rotation in every Update and LateUpdate to a rotation captured earlier,
 * relative to its parent, world space or a custom transform. The captured value is not serialized.
 * Awake, OnValidate and Reset take it from the current rotation, so the object keeps whatever
 * rotation it had at the last capture.
 */
using UnityEngine;

namespace Aurora.Unity
{
    [ExecuteInEditMode]
    public class LockRotation : MonoBehaviour
    {
        [SerializeField]
        private LockSpace lockSpace;

        [SerializeField]
        private Transform customLockSpace;

        private Quaternion rotation;

        private Transform currentLockSpace;

        private enum LockSpace
        {
            Parent,
            World,
            Custom
        }

        private void Reset()
        {
            UpdateRotationValue();
        }

        private void Awake()
        {
            CalculateCustomLockSpace();
            UpdateRotationValue();
        }

        /// <summary>
        /// A missing parent or custom transform leaves currentLockSpace null, which means world
        /// space.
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
            UpdateRotationValue();
        }

        private void UpdateRotationValue()
        {
            // Stores the rotation with the lock space's rotation removed on the right.
            // ResetRotation multiplies it back on the right, so an unchanged lock space returns
            // exactly the captured world rotation.
            rotation = currentLockSpace == null ?
                transform.rotation : transform.rotation * Quaternion.Inverse(currentLockSpace.rotation);
        }
		
        private void Update()
        {
            ResetRotation();
        }

        private void ResetRotation()
        {
            transform.rotation = currentLockSpace == null ? 
                rotation : rotation * currentLockSpace.rotation;
        }
		
        private void LateUpdate()
        {
            ResetRotation();
        }
    }
}
