using UnityEngine;

namespace Aurora.Unity
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// Returns the first component of type T, adding one only when there is none.
        /// </summary>
        public static T GetOrAddComponent<T>(this GameObject target) where T : Component
        {
            T result = target.GetComponent<T>();
            return result != null ? result : target.AddComponent<T>();
        }
    }
}
