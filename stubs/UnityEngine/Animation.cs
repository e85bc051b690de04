// Stand-in for UnityEngine.Animator: keeps its parameters, speed and play time; states are not
// simulated (the host may set a layer's current state name).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public float speed { get; set; } = 1f;
		public AnimatorUpdateMode updateMode { get; set; }
		/// <summary>Seconds the animator has been advanced by Update (not in real Unity's API).</summary>
		public float playbackTime { get; private set; }
		public void Update(float deltaTime) => playbackTime += deltaTime * speed;
		public void SetFloat(string name, float value) => values[name] = value;
		public float GetFloat(string name) => values.TryGetValue(name, out object v) && v is float f ? f : 0f;
	}
}
