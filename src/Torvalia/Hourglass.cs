using System;
using System.Collections.Generic;
using UnityEngine;

namespace Torvalia
{
	/// <summary>
	/// A countdown that runs by itself, on scaled game time or, when realTime is set, on unscaled
	/// time. Setting TimeRemaining starts it again from that value.
	/// </summary>
	public class Hourglass
	{
		private readonly bool realTime;
		private float endTime;

		public Hourglass(float duration, bool realTime)
		{
			this.realTime = realTime;
			TimeRemaining = duration;
		}

		private float Now => realTime ? Time.unscaledTime : Time.time;

		public float TimeRemaining
		{
			get { return Mathf.Max(endTime - Now, 0f); }
			set { endTime = Now + value; }
		}

		public bool Expired => TimeRemaining <= 0f;
	}

	/// <summary>
	/// Runs an action once, when a live hourglass has run out; resetting the hourglass meanwhile
	/// postpones it. Polled every frame, with no scene object needed.
	/// </summary>
	public static class Invoker
	{
		private static readonly List<KeyValuePair<Hourglass, Action>> waiting = new List<KeyValuePair<Hourglass, Action>>();

		public static void Invoke(Hourglass timer, Action action)
		{
			if (waiting.Count == 0)
			{
				UnityEvents.On_Update += Poll;
			}
			waiting.Add(new KeyValuePair<Hourglass, Action>(timer, action));
		}

		private static void Poll()
		{
			foreach (KeyValuePair<Hourglass, Action> entry in waiting.ToArray())
			{
				if (entry.Key.Expired)
				{
					waiting.Remove(entry);
					entry.Value();
				}
			}
			if (waiting.Count == 0)
			{
				UnityEvents.On_Update -= Poll;
			}
		}
	}

	public static class Scheduler
	{
		public static void ScheduleTask(Action task, Hourglass timer)
		{
			Invoker.Invoke(timer, task);
		}
	}

	/// <summary>
	/// Engine callbacks for code with no scene object; the runner of Aurora.Unity.UnityEvents raises them.
	/// </summary>
	public static class UnityEvents
	{
		public static event Action On_Update
		{
			add { Aurora.Unity.UnityEvents.On_Update += value; }
			remove { Aurora.Unity.UnityEvents.On_Update -= value; }
		}
	}
}
