/*
 * Runs one challenge at a time, drawn at random from a pool of copies of the configured
 * challenges. Each challenge sits in one of three places: completedChallenges (the pool),
 * challengeQueue (the next few, topped up from the pool to challangeQueueCount) or
 * currentChallenge. UpdateChallenges runs every frame and takes the queue's head whenever no
 * challenge is current. Events from EventRecorder drive the current challenge; reaching full
 * progress logs a ChallengeCompleted event and returns the challenge to the pool. NewChallenges
 * makes every started manager put its current challenge back and pick another.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calnetra
{
	public class GameChallengeManager : MonoBehaviour
	{
		[SerializeField] private SingleGameChallenge[] singleGameChallenges = null;
		[SerializeField] private ChallengeBar challengeBar = null;

		private SingleGameChallenge currentChallenge = null;
		private int completedChallengeCount = 0;

		private bool challengeUpdateActive = false;

		[SerializeField] private int challangeQueueCount = 3;
		List<SingleGameChallenge> challengeQueue = new List<SingleGameChallenge>();
		List<SingleGameChallenge> completedChallenges = new List<SingleGameChallenge>();

		public int CompletedChallengeCount { get { return completedChallengeCount; } }

		/// <summary>
		/// Each manager adds itself in Start so NewChallenges can reach it; nothing in this class
		/// removes entries.
		/// </summary>
		static List<GameChallengeManager> instances = new List<GameChallengeManager>();

		public static void NewChallenges()
		{
			for (int i = 0; i < instances.Count; i++)
			{
				instances[i].GetNewChallenges();
			}
		}

		void Start()
		{
			instances.Add(this);
			// Needs EventRecorder.Instance to be set by its Awake before this Start runs.
			EventRecorder.Instance.OnEventRecorded += OnEvent;
			foreach (var challenge in singleGameChallenges)
			{
				// Instantiate makes copies, so progress and Reset act on these copies rather than
				// on the configured objects.
				completedChallenges.Add(Instantiate(challenge));
			}
			UpdateChallenges();
		}

		void GetNewChallenges()
		{
			if (currentChallenge != null)
			{
				currentChallenge.Reset();
				completedChallenges.Add(currentChallenge);
				currentChallenge = null;
			}

			UpdateChallenges();
		}

		void OnValidate()
		{
			// Keeps the queue smaller than the pool, as the current challenge is held outside both
			// lists, or ValidateQueue would draw from an empty list.
			challangeQueueCount = Mathf.Min(singleGameChallenges.Length - 1, challangeQueueCount);
		}

		void ValidateQueue()
		{
			while (challengeQueue.Count < challangeQueueCount)
			{
				int index = Random.Range(0, completedChallenges.Count);
				challengeQueue.Add(completedChallenges[index]);
				completedChallenges.RemoveAt(index);
			}
		}

		void UpdateChallenges()
		{
			ValidateQueue();
			if (currentChallenge == null)
			{
				SingleGameChallenge nextChallenge = challengeQueue[0];
				// The head is removed before refilling, so the queue returns to
				// challangeQueueCount and the current challenge is held in neither list.
				challengeQueue.RemoveAt(0);
				ValidateQueue();
				nextChallenge.Reset();
				currentChallenge = nextChallenge;
				challengeBar.SetDescription(currentChallenge.GetDisplayText());
				challengeBar.SetReward(currentChallenge.ScoreWhenAchieved);
			}
		}

		void Update()
		{
			if (challengeUpdateActive)
			{
				// Outside active play the bar shows zero progress; it turns back on once the state
				// becomes Ingame.
				if (GameManager.CurrentGameState == GameManager.GameState.Invalid || GameManager.CurrentGameState == GameManager.GameState.EndGame || GameManager.CurrentGameState == GameManager.GameState.Pregame || GameManager.CurrentGameState == GameManager.GameState.PostGame)
				{
					challengeUpdateActive = false;
				}
			}
			else
			{
				if (GameManager.CurrentGameState == GameManager.GameState.Ingame)
				{
					challengeUpdateActive = true;
				}
			}

			if (challengeUpdateActive)
			{
				if (currentChallenge == null)
				{
					// Just after a completion the bar shows full; UpdateChallenges at the end of
					// this method picks the next challenge for the following frame.
					challengeBar.SetProgress(1f);
				}
				else
				{
					challengeBar.SetProgress(currentChallenge.GetProgress());
				}
			}
			else
			{
				challengeBar.SetProgress(0f);
			}

			UpdateChallenges();
		}

		private void OnEvent(RecordedEvent currentEvent)
		{
			// An exact match on the bare GameStart flag, as StartNewGame records it, resets the
			// per-game count and the challenge in progress.
			if (currentEvent.EventType == RecordedEvent.EventFlags.GameStart)
			{
				completedChallengeCount = 0;

				if (currentChallenge != null)
					currentChallenge.Reset();
			}

			if (currentChallenge != null)
			{
				if (currentChallenge.ShouldReceiveEvents)
					currentChallenge.OnEventRecorded(currentEvent);

				// Checked after every event, whether or not the challenge took it. The completion
				// event raised here is queued by EventRecorder until the current event is
				// finished.
				if (currentChallenge.GetProgress() == 1f)
				{
					EventRecorder.Instance.RecordEvent(RecordedEvent.EventFlags.ChallengeCompleted, Time.time, (int)currentChallenge.ConfiguredDifficulty);
					completedChallengeCount++;
					completedChallenges.Add(currentChallenge);
					currentChallenge = null;
				}
			}
		}
	}
}
