using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Aurora.Unity
{
    [Serializable]
    public class Vector3Event : UnityEvent<Vector3>
    {
    }

    /// <summary>
    /// A set of clips to pick from.
    /// </summary>
    [CreateAssetMenu]
    public class AudioClipGroup : ScriptableObject
    {
        [SerializeField]
        private List<AudioClip> assets = new List<AudioClip>();

        public IReadOnlyList<AudioClip> Assets => assets;
    }

    /// <summary>
    /// Draws an inspector button that calls the named method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ButtonAttribute : PropertyAttribute
    {
        public ButtonAttribute(string methodName, string label)
        {
            MethodName = methodName;
            Label = label;
        }

        public string MethodName { get; }
        public string Label { get; }
    }
}
