// Stand-in for UnityEngine.Events: UnityEvent with runtime listeners (not copied by Instantiate,
// as in Unity) and persistent ones, a target object and a method name, as a scene wires them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string methodName;
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] List<PersistentCall> persistentCalls = new List<PersistentCall>();

		/// <summary>Wires a method of a scene object as the editor does (not in real Unity's API).</summary>
		public void AddPersistentListener(Object target, string methodName) =>
			persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });

		protected void InvokePersistent(object[] args)
		{
			foreach (PersistentCall call in persistentCalls.ToArray())
			{
				if (call.target == null)
					continue;
				MethodInfo m = call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public, null, Array.ConvertAll(args, a => a.GetType()), null)
					?? call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
				m.Invoke(call.target, m.GetParameters().Length == 0 ? null : args);
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[NonSerialized] List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) => (listeners ??= new List<UnityAction>()).Add(call);
		public void Invoke()
		{
			InvokePersistent(new object[0]);
			foreach (UnityAction a in (listeners ?? new List<UnityAction>()).ToArray())
				a();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		[NonSerialized] List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => (listeners ??= new List<UnityAction<T0>>()).Add(call);
		public void RemoveListener(UnityAction<T0> call) => listeners?.Remove(call);
		public void Invoke(T0 arg0)
		{
			InvokePersistent(new object[] { arg0 });
			foreach (UnityAction<T0> a in (listeners ?? new List<UnityAction<T0>>()).ToArray())
				a(arg0);
		}
	}
}
