using System;
using UnityEngine;

namespace Aurora.Unity
{
    /// <summary>
    /// Engine callbacks for code that has no scene object. A hidden runner, made on first use and
    /// kept across scenes, raises them.
    /// </summary>
    public static class UnityEvents
    {
        public static event Action On_Update;
        public static event Action On_FixedUpdate;
        public static event Action<bool> On_ApplicationPause;
        public static event Action On_ApplicationQuit;

        static UnityEvents()
        {
            GameObject runner = new GameObject(nameof(UnityEvents));
            runner.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(runner);
            runner.AddComponent<Runner>();
        }

        private class Runner : MonoBehaviour
        {
            private void Update() => On_Update?.Invoke();
            private void FixedUpdate() => On_FixedUpdate?.Invoke();
            private void OnApplicationPause(bool paused) => On_ApplicationPause?.Invoke(paused);
            private void OnApplicationQuit() => On_ApplicationQuit?.Invoke();
        }
    }
}
