// Stand-in for UnityEngine.Animator: keeps its parameters (values and triggers), speed and play
// time; no state machine is simulated, the host may set a layer's current state name.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

	public class AnimatorControllerParameter
	{
		public string name { get; set; }
		public AnimatorControllerParameterType type { get; set; }
	}

	public struct AnimatorStateInfo
	{
		internal string stateName;
		public bool IsName(string name) => stateName == name;
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		readonly Dictionary<int, string> states = new Dictionary<int, string>();
		public float speed { get; set; } = 1f;
		public AnimatorUpdateMode updateMode { get; set; }
		public bool isInitialized => gameObject.activeInHierarchy;
		/// <summary>Seconds the animator has been advanced by Update (not in real Unity's API).</summary>
		public float playbackTime { get; private set; }
		public void Update(float deltaTime) => playbackTime += deltaTime * speed;

		/// <summary>The parameters the controller declares; the host sets them (not in real Unity's API).</summary>
		public void AddParameter(string name, AnimatorControllerParameterType type) =>
			values[name] = type == AnimatorControllerParameterType.Float ? 0f : type == AnimatorControllerParameterType.Int ? (object)0 : false;
		/// <summary>The state a layer is in, as the controller would be (not in real Unity's API).</summary>
		public void SetState(int layer, string stateName) => states[layer] = stateName;

		public AnimatorControllerParameter[] parameters => values.Select(p => new AnimatorControllerParameter
		{
			name = p.Key,
			type = p.Value is float ? AnimatorControllerParameterType.Float : p.Value is int ? AnimatorControllerParameterType.Int : AnimatorControllerParameterType.Bool
		}).ToArray();
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
			new AnimatorStateInfo { stateName = states.TryGetValue(layerIndex, out string s) ? s : null };

		public void SetFloat(string name, float value) => values[name] = value;
		public float GetFloat(string name) => values.TryGetValue(name, out object v) && v is float f ? f : 0f;
		public void SetInteger(string name, int value) => values[name] = value;
		public int GetInteger(string name) => values.TryGetValue(name, out object v) && v is int i ? i : 0;
		public void SetBool(string name, bool value) => values[name] = value;
		public bool GetBool(string name) => values.TryGetValue(name, out object v) && v is bool b && b;
		public void SetTrigger(string name) => values[name] = true;
		public void ResetTrigger(string name) => values[name] = false;
	}
}
