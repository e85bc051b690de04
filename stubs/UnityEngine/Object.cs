// Stand-in for UnityEngine.Object: names, instance ids, Unity's destroyed-is-null equality,
// Instantiate as a deep copy that remaps references inside the copy, deferred Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int nextId;
		readonly int instanceId = --nextId;
		internal bool destroyed;
		string objectName;

		/// <summary>
		/// Reading the name of a destroyed object still gives it here, while Unity throws
		/// MissingReferenceException.
		/// </summary>
		public virtual string name { get => objectName ?? ""; set => objectName = value; }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() => instanceId;
		public override string ToString() => name + " (" + GetType().FullName + ")";
		public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
		public override int GetHashCode() => instanceId;

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (IsNull(a) && IsNull(b));
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (!IsNull(obj))
				Engine.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj)
		{
			if (!IsNull(obj))
				Engine.DestroyNow(obj);
		}
		public static void DontDestroyOnLoad(Object target)
		{
			if (target is GameObject go || target is Component c && (go = c.gameObject) != null)
				go.transform.root.gameObject.keepOnLoad = true;
		}

		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		/// <summary>
		/// Only components are searched here, so a GameObject or ScriptableObject type gives an
		/// empty array, while Unity also finds active GameObjects and loaded ScriptableObjects.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object =>
			Engine.AllComponents().Where(c => c.gameObject.activeInHierarchy).OfType<T>().ToArray();

		public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, position, rotation);

		static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
		{
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<Object, Object>();
			if (original is GameObject || original is Component)
			{
				GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
				GameObject copy = Engine.Quietly(() => CloneHierarchy(source, map));
				foreach (var pair in map.ToList())
					if (pair.Key is Component from)
						CopyFields(from, (Component)pair.Value, map);
				copy.name = source.name + "(Clone)";
				if (parent != null)
					copy.transform.SetParent(parent, false);
				if (position.HasValue)
				{
					copy.transform.position = position.Value;
					copy.transform.rotation = rotation.Value;
				}
				Engine.Activate(copy);
				return (T)map[original];
			}
			var clone = (T)CreateLike(original.GetType());
			map[original] = clone;
			CopyFields(original, clone, map);
			clone.name = original.name + "(Clone)";
			return clone;
		}

		static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name) { layer = source.layer };
			copy.activeSelfField = source.activeSelf;
			map[source] = copy;
			foreach (Component c in source.components)
			{
				Component made = c is Transform ? copy.transform : copy.AddComponentInternal(c.GetType(), false);
				if (c is RectTransform && !(made is RectTransform))
					made = copy.ReplaceTransform(typeof(RectTransform));
				map[c] = made;
				if (c is Transform t)
					((Transform)made).CopyLocal(t);
			}
			foreach (Transform child in source.transform)
				CloneHierarchy(child.gameObject, map).transform.SetParent(copy.transform, false);
			return copy;
		}

		internal static object CreateLike(Type type) =>
			type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: RuntimeHelpers.GetUninitializedObject(type);

		static readonly object Skip = new object();

		// Unity copies the serialised fields: public or [SerializeField], not [NonSerialized]; the
		// stand-ins' own classes keep their whole state in fields and copy all of them.
		static IEnumerable<FieldInfo> SerialisedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Transform); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType))
						continue;
					if (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Object).Assembly)
						yield return f;
				}
		}

		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
		{
			foreach (FieldInfo f in SerialisedFields(from.GetType()))
			{
				object value = CopyValue(f.GetValue(from), map, depth);
				if (value == Skip)
					continue;
				// A list the new object already made is filled in place, as Unity's deserialiser does.
				if (value is IList list && !(value is Array) && f.GetValue(to) is IList existing && existing != f.GetValue(from) && existing.GetType() == list.GetType())
				{
					existing.Clear();
					foreach (object element in list)
						existing.Add(element);
				}
				else
					f.SetValue(to, value);
			}
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null)
				return null;
			if (value is Object o)
				return map.TryGetValue(o, out Object mapped) ? mapped : o;
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is string || type.Assembly == typeof(Object).Assembly && type.IsValueType)
				return value;
			if (depth > 10 || value is Delegate)
				return Skip;
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					object element = CopyValue(array.GetValue(i), map, depth + 1);
					copy.SetValue(element == Skip ? null : element, i);
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(type);
				foreach (object element in (IList)value)
				{
					object c = CopyValue(element, map, depth + 1);
					copy.Add(c == Skip ? null : c);
				}
				return copy;
			}
			if (!type.IsDefined(typeof(SerializableAttribute), false) || value is IEnumerable)
				return Skip;
			object result = type.IsValueType ? value : CreateLike(type);
			CopyFields(value, result, map, depth + 1);
			return result;
		}
	}
}
