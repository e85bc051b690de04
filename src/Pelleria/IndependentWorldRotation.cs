/*
 * Forces the object's world rotation to a fixed Euler angle after each frame's updates, whatever
 * its parent does.
 */
using UnityEngine;

namespace Pelleria
{
    public class IndependentWorldRotation : MonoBehaviour
    {
        [SerializeField]
        private Vector3 rotation;

        private void LateUpdate()
        {
            if (Application.isPlaying)
            {
                transform.rotation = Quaternion.Euler(rotation);
            }
        }
    }
}
