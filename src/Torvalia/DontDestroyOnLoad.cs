using UnityEngine;

// Place on any object you don't want destroyed on load under any circumstance

namespace Torvalia
{
    [AddComponentMenu("Torvalia/Dont Destroy On Load")]
    public class DontDestroyOnLoad : MonoBehaviour
    {
        private void Awake()
        {
            // Applies to the whole GameObject, which must be a root object.
            DontDestroyOnLoad(gameObject);
        }
    }

}
