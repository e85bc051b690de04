/*
 * Casts a ray from detectionOrigin and moves this object onto the first surface it hits in
 * targetLayers. Optionally, the object's up axis is turned to match the surface normal. Update
 * runs the snap every frame, including in edit mode, unless onlyInEditor limits it to outside play
 * mode.
 */
using UnityEngine;

namespace Aurora.Unity
{
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public class SnapToSurface : MonoBehaviour
    {
        [SerializeField]
        private Transform detectionOrigin;

        [SerializeField]
        private float detectionDistance = 3f;

        [SerializeField]
        private Vector3 detectionDirection = Vector3.down;

        [SerializeField]
        private float detectionSourceOffset;

        [SerializeField]
        private Space targetSpace;

        [SerializeField]
        private LayerMask targetLayers;

        [SerializeField]
        private float snapOffset;

        [SerializeField]
        private bool rotateToSurfaceNormal;

        [SerializeField]
        private bool onlyInEditor = true;
        
        private void Snap()
        {
            RaycastHit hit;
            var direction = detectionDirection;

            // Space.Self reads detectionDirection in this object's local axes; World uses it as
            // given.
            if (targetSpace == Space.Self)
            {
                direction = transform.TransformDirection(detectionDirection);
            }

            // The start is pushed along the ray by detectionSourceOffset and the length is
            // shortened by the same amount, so the reach from detectionOrigin stays
            // detectionDistance. For example, 3 and 0.5 cast 2.5 starting 0.5 out.
            var origin = detectionOrigin.transform.position + (direction * detectionSourceOffset);
            if (Physics.Raycast(origin, direction, out hit,
                detectionDistance - detectionSourceOffset, targetLayers))
            {
                // snapOffset moves along the ray direction, so with the default downward ray a
                // positive value places the object below the hit point.
                transform.position = hit.point + (direction * snapOffset);
            }

            // Runs whether or not the ray hit; on a miss, hit keeps its default values, including
            // a zero normal.
            if (rotateToSurfaceNormal)
            {
                var originalUp = transform.up;
                var targetUp = hit.normal;

                // Rotates about the axis perpendicular to both up vectors by the angle between
                // them, turning up onto the normal in one world-space rotation.
                var axis = Vector3.Cross(originalUp, targetUp);
                var angle = Vector3.Angle(originalUp, targetUp);

                transform.Rotate(axis, angle, Space.World);
            }
        }

        private void Update()
        {
            // onlyInEditor snaps only outside play mode, while editing.
            if (!Application.isPlaying || !onlyInEditor)
            {
                Snap();
            }
        }

        private void Reset()
        {
            detectionOrigin = transform;
        }

        private void OnValidate()
        {
            detectionDistance = Mathf.Max(0f, detectionDistance);

            if (detectionOrigin == null)
            {
                detectionOrigin = transform;
            }
        }
    }
}
