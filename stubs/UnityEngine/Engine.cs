// The stand-in engine's driver: the one class real Unity lacks. The host and the tests use it to
// load (RuntimeInitializeOnLoadMethods in Unity's order around the scene build), step frames
// (fixed steps, Update, coroutines, LateUpdate, end-of-frame destroys) and quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		static readonly List<GameObject> gameObjects = new List<GameObject>();
		static readonly List<Component> components = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(Object target, float time)> destroyQueue = new List<(Object, float)>();
		static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
		static int suspended;
		static bool started;

		internal static void Register(GameObject go) => gameObjects.Add(go);
		internal static void Register(Component c) => components.Add(c);
		internal static IEnumerable<Component> AllComponents() => components.Where(c => !c.destroyed).ToList();
		internal static IEnumerable<GameObject> AllGameObjects() => gameObjects.Where(g => !g.destroyed).ToList();

		internal static T Quietly<T>(Func<T> build)
		{
			suspended++;
			try { return build(); }
			finally { suspended--; }
		}

		/// <summary>Names a layer, as the project settings do.</summary>
		public static void SetLayerName(int layer, string name) => LayerMask.names[layer] = name;

		/// <summary>Marks a hierarchy built in code as an asset (a prefab): it is not in the scene,
		/// gets no messages, and Instantiate makes live copies of it.</summary>
		public static GameObject MakePrefab(GameObject root)
		{
			root.isAsset = true;
			Activate(root);
			return root;
		}

		// Sends Awake, OnEnable and OnDisable as a hierarchy's active state or a component's enabled
		// state changes.
		internal static void Activate(GameObject go, Component only = null)
		{
			if (suspended > 0 || go.destroyed)
				return;
			foreach (Transform t in go.transform.SelfAndDescendants())
			{
				if (only != null && t != go.transform)
					break;
				bool active = t.gameObject.activeInHierarchy;
				if (!active)
					StopCoroutines(t.gameObject);
				foreach (Component c in t.gameObject.components.ToArray())
				{
					if (only != null && c != only || !(c is Behaviour b) || b.destroyed)
						continue;
					if (!b.awoken && active)
					{
						b.awoken = true;
						Send(b, "Awake", null);
					}
					bool enable = t.gameObject.activeInHierarchy && b.enabled && !b.destroyed;
					if (enable && !b.enableSent)
					{
						b.enableSent = true;
						Send(b, "OnEnable", null);
					}
					else if (!enable && b.enableSent)
					{
						b.enableSent = false;
						Send(b, "OnDisable", null);
					}
				}
			}
		}

		static MethodInfo FindMessage(Type type, string name)
		{
			if (messageCache.TryGetValue((type, name), out MethodInfo found))
				return found;
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1)
					.OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();
				if (found != null)
					break;
			}
			return messageCache[(type, name)] = found;
		}

		/// <summary>Sends a message by name, as Unity does: private methods too, with or without
		/// its argument; an exception is logged and the frame goes on.</summary>
		public static bool Send(Object target, string name, object arg)
		{
			MethodInfo method = FindMessage(target.GetType(), name);
			if (method == null || method.GetParameters().Length == 1 && !(arg == null ? !method.GetParameters()[0].ParameterType.IsValueType : method.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
				return false;
			try
			{
				object result = method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { arg });
				if (result is IEnumerator routine && target is MonoBehaviour mb)
					StartCoroutine(mb, routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		/// <summary>Sends a message to every script on an object, as physics messages are sent.</summary>
		internal static void SendToObject(GameObject target, string name, object arg)
		{
			foreach (MonoBehaviour b in target.components.OfType<MonoBehaviour>().ToList())
				if (!b.destroyed)
					Send(b, name, arg);
		}

		static void Broadcast(string name)
		{
			foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
				if (!b.destroyed && b.enableSent)
				{
					if (!b.started)
					{
						b.started = true;
						Send(b, "Start", null);
					}
					if (!b.destroyed && b.enableSent)
						Send(b, name, null);
				}
		}

		// Nothing is drawn: each active camera's scripts get the render messages, then every script
		// gets OnGUI.
		static void Render()
		{
			foreach (Camera camera in components.OfType<Camera>().Where(c => !c.destroyed && c.isActiveAndEnabled).ToList())
			{
				var scripts = camera.gameObject.components.OfType<MonoBehaviour>().ToList();
				foreach (string message in new[] { "OnPreCull", "OnPreRender", "OnRenderObject", "OnPostRender" })
					foreach (MonoBehaviour b in scripts)
						if (b.isActiveAndEnabled)
							Send(b, message, null);
				var image = new RenderTexture(Screen.width, Screen.height, 24);
				foreach (MonoBehaviour b in scripts)
				{
					MethodInfo m = b.GetType().GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					try
					{
						if (m != null && b.isActiveAndEnabled)
							m.Invoke(b, new object[] { image, camera.targetTexture });
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException);
					}
				}
			}
			Broadcast("OnGUI");
		}

		// --- Coroutines ---
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine(owner, routine);
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				co.done = true;
				return co;
			}
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(Object owner)
		{
			foreach (Coroutine co in coroutines)
				if (co.owner == owner || co.owner.gameObject == owner)
					co.done = true;
		}

		sealed class Until { public float time; public bool real; }

		static void Advance(Coroutine co)
		{
			while (!co.done && co.stack.Count > 0)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					co.done = true;
					return;
				}
				if (!more)
				{
					co.stack.Pop();
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				co.waitingFor = y is WaitForSeconds w ? new Until { time = Time.time + w.seconds } : y;
				return;
			}
			co.done = true;
		}

		static void ResumeCoroutines(Func<object, bool> ready)
		{
			foreach (Coroutine co in coroutines.ToList())
			{
				if (co.done || co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
				{
					co.done = true;
					continue;
				}
				if (ready(co.waitingFor))
					Advance(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		// --- Destroy ---
		internal static void ScheduleDestroy(Object target, float delay)
		{
			if (target is Component || target is GameObject)
				destroyQueue.Add((target, Time.time + delay));
			else
				target.destroyed = true;
		}

		internal static void DestroyNow(Object target)
		{
			if (target.destroyed)
				return;
			if (target is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray())
					DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray())
					DestroyComponent(c);
				go.transform.Detach();
				go.destroyed = true;
				gameObjects.Remove(go);
			}
			else if (target is Transform t)
				DestroyNow(t.gameObject);
			else if (target is Component c)
			{
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
			}
			else
				target.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c is Behaviour b)
			{
				if (b.enableSent)
				{
					b.enableSent = false;
					Send(b, "OnDisable", null);
				}
				if (b.awoken)
					Send(b, "OnDestroy", null);
				StopCoroutines(b);
			}
			c.destroyed = true;
			components.Remove(c);
		}

		// --- Load, frames, quit ---
		static void RunInitialisers(IEnumerable<Assembly> assemblies, Func<RuntimeInitializeLoadType, bool> which)
		{
			var methods = assemblies.SelectMany(a => a.GetTypes())
				.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
				.Where(x => x.a != null && which(x.a.loadType))
				.OrderBy(x => x.a.loadType).ToList();
			foreach (var (m, _) in methods)
			{
				try { m.Invoke(null, null); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			}
		}

		/// <summary>Loads a scene: on the application's first load, BeforeSceneLoad methods; the scene
		/// built by the callback; its Awake and OnEnable; then, the first time, AfterSceneLoad methods.
		/// Start comes with the first frame.</summary>
		public static void Load(IEnumerable<Assembly> assemblies, Action buildScene)
		{
			var list = started ? new List<Assembly>() : assemblies.ToList();
			if (!started)
				PlayerPrefs.Load();
			started = true;
			RunInitialisers(list, t => t != RuntimeInitializeLoadType.AfterSceneLoad);
			int first = components.Count;
			Quietly(() => { buildScene?.Invoke(); return 0; });
			foreach (Component c in components.Skip(first).ToList())
				if (!c.destroyed)
					Activate(c.gameObject, c);
			RunInitialisers(list, t => t == RuntimeInitializeLoadType.AfterSceneLoad);
		}

		/// <summary>Runs one frame of <paramref name="deltaTime"/> unscaled seconds.</summary>
		public static void Step(float deltaTime)
		{
			Time.BeginFrame(deltaTime);
			Input.BeginFrame();
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
			{
				Time.BeginFixedStep();
				Broadcast("FixedUpdate");
				Physics.Step(Time.fixedDeltaTime);
				Physics2D.Step(Time.fixedDeltaTime);
				Time.EndFixedStep();
			}
			Broadcast("Update");
			ResumeCoroutines(w => w == null || w is Until u && Time.time >= u.time || w is Coroutine c && c.done);
			Broadcast("LateUpdate");
			Render();
			ResumeCoroutines(w => w is WaitForEndOfFrame);
			foreach (var entry in destroyQueue.ToList())
				if (entry.time <= Time.time)
				{
					destroyQueue.Remove(entry);
					DestroyNow(entry.target);
				}
			Input.EndFrame();
		}

		/// <summary>Quits as a player does: PlayerPrefs saved, then OnApplicationQuit to every object.</summary>
		public static void Quit()
		{
			PlayerPrefs.Save();
			foreach (Behaviour b in components.OfType<Behaviour>().ToList())
				if (!b.destroyed && b.awoken)
					Send(b, "OnApplicationQuit", null);
		}

		/// <summary>For tests: unloads the scene (what DontDestroyOnLoad kept stays); the clocks run
		/// on, the time scale and fixed step go back to their defaults.</summary>
		public static void Reset()
		{
			foreach (GameObject go in gameObjects.ToList())
				if (go.transform.parent == null && !go.keepOnLoad)
					DestroyNow(go);
			coroutines.RemoveAll(c => c.owner.destroyed);
			destroyQueue.Clear();
			Time.Reset();
			Input.Reset();
		}
	}
}
