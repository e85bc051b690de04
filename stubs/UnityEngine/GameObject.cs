// Stand-in for UnityEngine.GameObject, Component, Behaviour, MonoBehaviour and ScriptableObject:
// components, hierarchy activation and the messages the engine sends them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfField = true;
		internal bool isAsset, keepOnLoad;
		Transform transformField;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			bool rect = components.Contains(typeof(RectTransform));
			transformField = rect ? new RectTransform() : new Transform();
			transformField.gameObjectField = this;
			this.components.Add(transformField);
			Engine.Register(this);
			foreach (Type t in components)
				if (t != typeof(RectTransform) && t != typeof(Transform))
					AddComponent(t);
		}

		public Transform transform => transformField;
		public int layer { get; set; }
		public bool activeSelf => activeSelfField;
		public bool activeInHierarchy => activeSelfField && !isAsset && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (activeSelfField == value)
				return;
			activeSelfField = value;
			Engine.Activate(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform))
				return ReplaceTransform(type);
			return AddComponentInternal(type, true);
		}

		internal Component AddComponentInternal(Type type, bool activate)
		{
			var c = (Component)CreateLike(type);
			c.gameObjectField = this;
			components.Add(c);
			Engine.Register(c);
			if (activate)
				Engine.Activate(this, c);
			return c;
		}

		internal Transform ReplaceTransform(Type type)
		{
			if (transformField.GetType() == type)
				return transformField;
			var t = (Transform)Activator.CreateInstance(type);
			t.gameObjectField = this;
			t.CopyLocal(transformField);
			t.TakeHierarchy(transformField);
			components[components.IndexOf(transformField)] = t;
			transformField = t;
			return t;
		}

		static bool Is(Component c, Type type) => !c.destroyed && type.IsInstanceOfType(c);

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(c => Is(c, type));
		public T[] GetComponents<T>() => components.Where(c => Is(c, typeof(T))).Cast<T>().ToArray();
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
			transform.SelfAndDescendants().Where(t => includeInactive || t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
				if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T found && found != null)
					return found;
			return default;
		}

		/// <summary>
		/// Only a whole name is matched here, while Unity reads a name containing '/' as a path
		/// down the hierarchy.
		/// </summary>
		public static GameObject Find(string name) =>
			Engine.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
	}

	public class Component : Object
	{
		internal GameObject gameObjectField;
		public GameObject gameObject => gameObjectField;
		public Transform transform => gameObjectField.transform;
		public override string name { get => gameObjectField != null ? gameObjectField.name : base.name; set { if (gameObjectField != null) gameObjectField.name = value; else base.name = value; } }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
		public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>()); }
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		bool enabledField = true;
		internal bool awoken, started, enableSent;
		public bool enabled
		{
			get => enabledField;
			set
			{
				if (enabledField == value)
					return;
				enabledField = value;
				Engine.Activate(gameObject, this);
			}
		}
		public bool isActiveAndEnabled => enabledField && gameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			var o = (ScriptableObject)CreateLike(type);
			Engine.Send(o, "Awake", null);
			Engine.Send(o, "OnEnable", null);
			return o;
		}
	}

	public sealed class Coroutine
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingFor;
		internal bool done;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
}
