/*
 * Extension methods for GameObject and Transform. Two of them are obsolete wrappers that forward
 * to Unity's own component lookups. GetOrAddComponent returns an existing component or adds one.
 * ApplyIsometry copies world position and rotation, either from another transform or from an
 * Isometry value.
 */
using UnityEngine;
using Object = System.Object;

namespace Torvalia
{
    public static class GameObjectExt
    {
        [System.Obsolete("GetComponents now returns interface types.")]
        public static T[] GetInterfaces<T>(this GameObject target) where T : class
        {
            return target.GetComponents<T>();
        }

        [System.Obsolete("GetComponentsInChildren now returns interface types.")]
        public static T[] GetInterfacesInChildren<T>(this GameObject target, bool includeInactive = false)
            where T : class
        {
            return target.GetComponentsInChildren<T>(includeInactive);
        }

        public static T GetOrAddComponent<T>(this GameObject target) where T : Component
        {
            T result = target.GetComponent<T>();
            // Unity's overloaded equality makes a destroyed component compare equal to null here,
            // so one is added in that case too.
            if (result == null)
            {
                return target.AddComponent<T>();
            }
            return result;
        }
    }


    public static class TransformExt
    {
        /// <summary>
        /// Copies world-space position and rotation only; scale and parent are left as they are.
        /// </summary>
        public static void ApplyIsometry(this Transform transformToModify, Transform targetIsometry)
        {
            transformToModify.gameObject.transform.position = targetIsometry.gameObject.transform.position;
            transformToModify.gameObject.transform.rotation = targetIsometry.gameObject.transform.rotation;
        }

        /// <summary>
        /// Same copy, but taken from an Isometry value instead of a live Transform.
        /// </summary>
        public static void ApplyIsometry(this Transform transformToModify, Isometry targetIsometry)
        {
            transformToModify.gameObject.transform.position = targetIsometry.Position;
            transformToModify.gameObject.transform.rotation = targetIsometry.Rotation;
        }
    }
}
