/*
 * Records gameplay events for the current game and turns them into stat updates. StartNewGame
 * creates a GameData and logs a start event. Until EndGame clears it, each RecordEvent call is
 * stored, broadcast to OnEventRecorded listeners and parsed into per-game counters. Those counters
 * feed PlayFabStatManager's running totals and per-game maximums. Events raised while another is
 * being handled, such as a challenge completion from a listener, are queued and handled afterwards
 * in order. EndGame logs the end event, adds the game's length and count, then drops the game
 * data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calnetra
{
	public class EventRecorder : MonoBehaviour
	{
		/// <summary>
		/// Set by the most recent Awake; GameChallengeManager subscribes through it in its Start.
		/// </summary>
		private static EventRecorder instance;
		public static EventRecorder Instance
		{
			get
			{
				return instance;
			}
		}

		private GameData gameData;

		/// <summary>
		/// ParseEvent compares these for equality, so an event carrying any extra flag misses them.
		/// brickDestroyEvent is instead tested as a mask, so bricks destroyed by explosions count
		/// too.
		/// </summary>
		private static RecordedEvent.EventFlags ballReflectEvent = RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Paddle | RecordedEvent.EventFlags.Impacted;
		private static RecordedEvent.EventFlags ballDestroyEvent = RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Destroyed;
		private static RecordedEvent.EventFlags ballCreateEvent = RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Spawned;
		private static RecordedEvent.EventFlags wallHitEvent = RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Wall | RecordedEvent.EventFlags.Impacted;
		private static RecordedEvent.EventFlags brickDestroyEvent = RecordedEvent.EventFlags.Brick | RecordedEvent.EventFlags.Destroyed;

		private static Queue<RecordedEvent> eventQueue = new Queue<RecordedEvent>();

		public event Action<RecordedEvent> OnEventRecorded;

		public void StartNewGame()
		{
			gameData = new GameData();
			// Captured once per game, so ParseEvent's high-score checks compare against earlier
			// games, not the running score.
			gameData.highscoreBefore = PlayFabStatManager.GetStatValue(TrackedStat.Highscore);
			RecordEvent(RecordedEvent.EventFlags.GameStart, Time.time, 0);
		}

		public void EndGame()
		{
			RecordEvent(RecordedEvent.EventFlags.GameEnd, Time.time, 0);

			ParseGame();

			gameData = null;
		}

		public void RecordEvent(RecordedEvent.EventFlags eventType, float timeOccurred, int data)
		{
			// Outside a game, meaning before StartNewGame or after EndGame, events are dropped
			// without reaching listeners.
			if (gameData == null)
				return;

			RecordedEvent recordedEvent = new RecordedEvent(eventType, timeOccurred, data);
			gameData.AddEvent(recordedEvent);

			eventQueue.Enqueue(recordedEvent);

			// Only the call that enqueues into an empty queue runs the loop. A nested call from a
			// listener or from ParseEvent just enqueues and returns, and the outer loop handles
			// that event after the current one. For example, a challenge completion raised during
			// a brick event is parsed after the brick event finishes.
			if (eventQueue.Count == 1)
			{
				while (eventQueue.Count > 0)
				{
					RecordedEvent targetEvent = eventQueue.Peek();

					if (OnEventRecorded != null)
						OnEventRecorded(targetEvent);

					ParseEvent(targetEvent);

					// Dequeued after handling, not before, so the queue stays non-empty during the
					// handlers and nested calls see a count above one.
					eventQueue.Dequeue();
				}
			}
		}

		public void RecordBrickDestroyedByExplosion(Brick.BrickType typeOfBrick)
		{
			// Brick, Explosion and Destroyed are always set. Explosive or MultiBall is added for
			// those brick types so ParseEvent can count them separately.
			RecordedEvent.EventFlags flags = RecordedEvent.EventFlags.Brick | RecordedEvent.EventFlags.Explosion | RecordedEvent.EventFlags.Destroyed;

			if (typeOfBrick == Brick.BrickType.Explosive)
				flags |= RecordedEvent.EventFlags.Explosive;
			else if (typeOfBrick == Brick.BrickType.MultiBall)
				flags |= RecordedEvent.EventFlags.MultiBall;

			RecordEvent(flags, Time.time, 0);
		}

		public void RecordScoreIncrease(int amount)
		{
			RecordEvent(RecordedEvent.EventFlags.ScoreIncreased, Time.time, amount);
		}

		public void RecordMultBonusScoreIncrease(int amount)
		{
			RecordEvent(RecordedEvent.EventFlags.ScoreComboBonus, Time.time, amount);
		}

		public void RecordPaddleReflect()
		{
			// Uses the same flags as ballReflectEvent, which ParseEvent matches exactly.
			RecordEvent(RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Paddle | RecordedEvent.EventFlags.Impacted, Time.time, 0);
		}

		void Awake()
		{
			// The last EventRecorder to wake becomes the instance; no earlier one is kept.
			instance = this;
		}

		void ParseEvent(RecordedEvent targetEvent)
		{
			if (gameData == null)
				return;

			if (targetEvent.EventType == ballReflectEvent)
			{
				gameData.reflectBalls++;
				PlayFabStatManager.TrySetMaxStat(TrackedStat.MostBallsReflected, gameData.reflectBalls);
				PlayFabStatManager.IncrementStat(TrackedStat.BallsReflected, 1);
			}

			if ((targetEvent.EventType & brickDestroyEvent) == brickDestroyEvent)
			{
				gameData.bricksDestroyed++;
				PlayFabStatManager.TrySetMaxStat(TrackedStat.MostBricksBroken, gameData.bricksDestroyed);
				PlayFabStatManager.IncrementStat(TrackedStat.BricksBroken, 1);
				// MultiBall is tested before Explosive, so an event carrying both counts only as a
				// multiball brick.
				if ((targetEvent.EventType & RecordedEvent.EventFlags.MultiBall) == RecordedEvent.EventFlags.MultiBall)
				{
					gameData.multiBallBricksDestroyed++;
					PlayFabStatManager.TrySetMaxStat(TrackedStat.MostMultiballBricksBroken, gameData.multiBallBricksDestroyed);
					PlayFabStatManager.IncrementStat(TrackedStat.MultiballBricksBroken, 1);
				}
				else if ((targetEvent.EventType & RecordedEvent.EventFlags.Explosive) == RecordedEvent.EventFlags.Explosive)
				{
					gameData.explosiveBricksDestroyed++;
					PlayFabStatManager.TrySetMaxStat(TrackedStat.MostExplosiveBricksBroken, gameData.explosiveBricksDestroyed);
					PlayFabStatManager.IncrementStat(TrackedStat.ExplosiveBricksBroken, 1);
				}
			}

			if (targetEvent.EventType == ballCreateEvent)
			{
				// GameData starts balls at 1, so the first spawn makes the simultaneous count 2.
				gameData.balls++;
				PlayFabStatManager.TrySetMaxStat(TrackedStat.MostSimultaneousBalls, gameData.balls);
			}

			if (targetEvent.EventType == ballDestroyEvent)
			{
				gameData.balls--;
				gameData.ballsLost++;
				PlayFabStatManager.IncrementStat(TrackedStat.BallsLost, 1);
				PlayFabStatManager.TrySetMaxStat(TrackedStat.MostBallsLost, gameData.ballsLost);
			}

			if (targetEvent.EventType == wallHitEvent)
			{
				gameData.wallsHit++;
				PlayFabStatManager.TrySetMaxStat(TrackedStat.MostWallsHit, gameData.wallsHit);
				PlayFabStatManager.IncrementStat(TrackedStat.WallsHit, 1);
			}

			if ((targetEvent.EventType & RecordedEvent.EventFlags.ChallengeCompleted) == RecordedEvent.EventFlags.ChallengeCompleted)
			{
				// Data carries the difficulty as an int. A value other than these three still
				// raises ChallengesCompleted below, but no per-difficulty count.
				if (targetEvent.Data == (int)SingleGameChallenge.Difficulty.B_Cool)
				{
					gameData.easyChallengesCompleted++;
					PlayFabStatManager.TrySetMaxStat(TrackedStat.MostCoolChallengesCompleted, gameData.easyChallengesCompleted);
					PlayFabStatManager.IncrementStat(TrackedStat.CoolChallengesCompleted, 1);
				}
				if (targetEvent.Data == (int)SingleGameChallenge.Difficulty.B_Mild)
				{
					gameData.mediumChallengesCompleted++;
					PlayFabStatManager.TrySetMaxStat(TrackedStat.MostMildChallengesCompleted, gameData.mediumChallengesCompleted);
					PlayFabStatManager.IncrementStat(TrackedStat.MildChallengesCompleted, 1);
				}
				if (targetEvent.Data == (int)SingleGameChallenge.Difficulty.B_Spicy)
				{
					gameData.hardChallengesCompleted++;
					PlayFabStatManager.TrySetMaxStat(TrackedStat.MostSpicyChallengesCompleted, gameData.hardChallengesCompleted);
					PlayFabStatManager.IncrementStat(TrackedStat.SpicyChallengesCompleted, 1);
				}

				// The per-game maximum is the sum of the three difficulty counts, so only those
				// difficulties raise it.
				PlayFabStatManager.TrySetMaxStat(TrackedStat.MostChallengesCompleted, gameData.hardChallengesCompleted + gameData.easyChallengesCompleted + gameData.mediumChallengesCompleted);
				PlayFabStatManager.IncrementStat(TrackedStat.ChallengesCompleted, 1);
			}

			// Plain score increases and combo bonuses both add Data to the game score and to the
			// lifetime total.
			bool scoreChanged = (targetEvent.EventType & RecordedEvent.EventFlags.ScoreIncreased) == RecordedEvent.EventFlags.ScoreIncreased;
			scoreChanged |= (targetEvent.EventType & RecordedEvent.EventFlags.ScoreComboBonus) == RecordedEvent.EventFlags.ScoreComboBonus;
			if (scoreChanged)
			{
				gameData.score += targetEvent.Data;
				PlayFabStatManager.IncrementStat(TrackedStat.TotalScore, targetEvent.Data);
			}

			// Checked after every event, against the high score of the earlier games (points added
			// while an event is handled raise the high score before their own event comes here): a
			// score between the two records raises the second, and a score beyond that high score
			// moves it down before replacing it.
			if (gameData.score > PlayFabStatManager.GetStatValue(TrackedStat.SecondHighScore) && gameData.score < gameData.highscoreBefore)
			{
				PlayFabStatManager.TrySetMaxStat(TrackedStat.SecondHighScore, gameData.score);
			}
			else if (gameData.score > gameData.highscoreBefore)
			{
				PlayFabStatManager.TrySetMaxStat(TrackedStat.SecondHighScore, gameData.highscoreBefore);
				PlayFabStatManager.TrySetMaxStat(TrackedStat.Highscore, gameData.score);
			}

			if ((targetEvent.EventType & RecordedEvent.EventFlags.GameStart) == RecordedEvent.EventFlags.GameStart)
			{
				gameData.gameStart = targetEvent.TimeOccured;
			}

			if ((targetEvent.EventType & RecordedEvent.EventFlags.GameEnd) == RecordedEvent.EventFlags.GameEnd)
			{
				gameData.gameEnd = targetEvent.TimeOccured;
				// Adds 1 when the game lasted over 180 seconds; otherwise the increment is 0.
				PlayFabStatManager.IncrementStat(TrackedStat.LongGames, gameData.GameLength > 180f ? 1 : 0);
			}

			// Runs on every event, using the game length in milliseconds. While the game runs,
			// GameLength uses the current time, so this maximum grows as play goes on; 12.3456 s
			// becomes 12346.
			PlayFabStatManager.TrySetMaxStat(TrackedStat.LongestGame, Mathf.RoundToInt(gameData.GameLength * 1000f));
		}

		void ParseGame()
		{
			if (gameData == null)
				return;

			// Called after the GameEnd event has set gameEnd, so GameLength is final here; 95.5 s
			// adds 95500.
			PlayFabStatManager.IncrementStat(TrackedStat.TimePlayed, Mathf.RoundToInt(gameData.GameLength * 1000f));
			PlayFabStatManager.IncrementStat(TrackedStat.GamesPlayed, 1);
		}
	}

	/// <summary>
	/// Per-game tallies filled by EventRecorder.ParseEvent; one instance lives from StartNewGame to
	/// EndGame.
	/// </summary>
	public class GameData
	{
		public int score = 0;
		/// <summary>
		/// The high score when this game began.
		/// </summary>
		public int highscoreBefore = 0;

		public int bricksDestroyed = 0;
		public int explosiveBricksDestroyed = 0;
		public int multiBallBricksDestroyed = 0;

		public int balls = 1;
		public int reflectBalls = 0;
		public int wallsHit = 0;
		public int ballsLost = 0;

		public int easyChallengesCompleted = 0;
		public int mediumChallengesCompleted = 0;
		public int hardChallengesCompleted = 0;

		public float gameStart = 0f;
		public float gameEnd = 0f;

		public float GameLength
		{
			get
			{
				// A zero start means no GameStart has been parsed, so the length is 0. With a
				// start but no end, the game counts as still running.
				if (gameStart == 0f)
					return 0f;

				if (gameStart != 0f && gameEnd == 0f)
					return (Time.time - gameStart);

				return (gameEnd - gameStart);
			}
		}

		private List<RecordedEvent> allEvents = new List<RecordedEvent>();
		private System.Collections.ObjectModel.ReadOnlyCollection<RecordedEvent> allEventsReadOnly;

		/// <summary>
		/// A read-only view over the same list, so it reflects later additions without letting
		/// callers change them.
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<RecordedEvent> AllEvents { get { return allEventsReadOnly; } }

		public GameData()
		{
			allEventsReadOnly = allEvents.AsReadOnly();
		}

		public void AddEvent(RecordedEvent newEvent)
		{
			allEvents.Add(newEvent);
		}
	}
}
