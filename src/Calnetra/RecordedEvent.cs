/*
 * One recorded event: a flag set naming what happened, the time it occurred, and one int of data
 * such as a score amount or a challenge difficulty.
 */
using System;
using UnityEngine;

namespace Calnetra
{
	[Serializable]
	public class RecordedEvent
	{
		/// <summary>
		/// Each value is a distinct bit, so flags combine with | and are tested with masks. The
		/// values are not in numeric order; ScoreIncreased is 512 and Paddle is 1024.
		/// </summary>
		[Flags]
		public enum EventFlags
		{
			Brick = 1,
			Ball = 2,
			Destroyed = 8,
			Spawned = 16,
			Impacted = 64,

			GameStart = 128,
			GameEnd = 256,

			Paddle = 1024,

			ScoreIncreased = 512,
			ScoreComboBonus = 32768,

			Explosion = 2048,

			MultiBall = 4096,
			Explosive = 8192,

			Wall = 16384,

			ChallengeCompleted = 65536,
		};

		[SerializeField] private EventFlags eventType = 0;
		[SerializeField] private float timeOccurred = 0f;
		[SerializeField] private int data = 0;

		public EventFlags EventType { get { return eventType; } }
		public float TimeOccured { get { return timeOccurred; } }
		public int Data { get { return data; } }

		public RecordedEvent(EventFlags eventType, float timeOccurred, int data)
		{
			this.eventType = eventType;
			this.timeOccurred = timeOccurred;
			this.data = data;
		}
	}
}
