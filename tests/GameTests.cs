/*
 * Plays the breakout game through Run, with scripted presses, clicks, axis holds and waits, and
 * checks GameManager state and tracked stats. The checks cover menus, scoring, stat recording,
 * ball and brick behaviour, time effects, pausing and restarts. Round starts a game and can launch
 * the ball; Stat reads a tracked stat, and HistoryEntries counts how many of the 20 history slots
 * have a time stamp above zero. Many tests read stats before acting and assert against those
 * readings, or write stats and private static fields first, so that each expected value is known.
 */
using System.Collections.Generic;
using System.Linq;
using Calnetra;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class GameTests
	{
		static int Stat(TrackedStat stat) => PlayFabStatManager.GetStatValue(stat);

		/// <summary>
		/// The 20 time-stamp stats are consecutive enum values, reached by adding the slot index.
		/// </summary>
		static int HistoryEntries() => Enumerable.Range(0, 20).Count(i => Stat(TrackedStat.AverageScoreHistoricalTimeStamp + i) > 0);

		/// <summary>A round in Pregame with its board spawned, or launched into Ingame.</summary>
		static Run Round(bool launch)
		{
			var run = Run.Game();
			// The half-second wait lets the board spawn before the test reads it.
			run.Type("click Start", "wait 0.5");
			if (launch)
				run.Type("press A_1", "wait 0.1");
			return run;
		}

		[Fact]
		public void IntroIsSkippedToTheMainMenuAndStartLeadsToPregame()
		{
			var run = new Run();
			// The intro is reached through the main menu when the game is in any other state, so
			// the two A_1 presses below always start from PreCredits.
			if (GameManager.CurrentGameState != GameManager.GameState.PreCredits)
			{
				GameManager.Instance.ReturnToMainMenu();
				run.Type("wait 0.1");
				GameManager.Instance.ChangeState(GameManager.GameState.PreCredits);
			}
			string screen = run.Type("wait 0.1", "press A_1", "wait 0.1", "press A_1", "wait 0.1");
			Assert.Contains("state: MainMenu", screen);
			Assert.Contains("state: Pregame", run.Type("click Start"));
		}

		[Fact]
		public void RoundIsPlayedToGameOverAndRecorded()
		{
			var run = Round(launch: false);
			int games = Stat(TrackedStat.GamesPlayed), total = Stat(TrackedStat.TotalScore), broken = Stat(TrackedStat.BricksBroken), history = HistoryEntries();
			// The paddle moves right, then left, then stops, and the 60-second wait lets the round
			// run out to game over.
			string screen = run.Type("press A_1", "hold Mouse X 0.05", "wait 1", "hold Mouse X -0.05", "wait 1", "hold Mouse X 0", "wait 60");
			Assert.Contains("state: PostGame", screen);
			Assert.Contains("playfield: bricks 0, balls 0", screen);
			int score = GameManager.CurrentScore;
			Assert.True(score > 0);
			Assert.True(Stat(TrackedStat.BricksBroken) > broken);
			Assert.Equal(games + 1, Stat(TrackedStat.GamesPlayed));
			// Account challenges completed in the round add their rewards too.
			Assert.True(Stat(TrackedStat.TotalScore) >= total + score);
			// One new history entry is added, and the count never goes past 20 slots.
			Assert.Equal(System.Math.Min(20, history + 1), HistoryEntries());
			Assert.Contains("state: MainMenu", run.Type("press Start_1", "wait 0.1"));
		}

		[Fact]
		public void EndGameCountsTheRoundOnce()
		{
			var run = Round(launch: true);
			// Games behind the player at a higher average, so the new average is not this game's score.
			PlayFabStatManager.SetStat(TrackedStat.AverageScoreGameCount, System.Math.Max(1, Stat(TrackedStat.AverageScoreGameCount)));
			PlayFabStatManager.SetStat(TrackedStat.AverageScore, Stat(TrackedStat.AverageScore) + 1000);
			int count = Stat(TrackedStat.AverageScoreGameCount), average = Stat(TrackedStat.AverageScore);
			// The history slot with the oldest time takes this game's own score.
			int slot = Enumerable.Range(0, 20).OrderBy(i => Stat(TrackedStat.AverageScoreHistoricalTimeStamp + i)).First();
			GameManager.EndGame();
			Assert.Equal(GameManager.CurrentScore, Stat(TrackedStat.AverageScoreHistorical + slot));
			// EndGame is called three times, once after a frame; the count must rise only on the
			// first call.
			int afterFirst = Stat(TrackedStat.AverageScoreGameCount);
			GameManager.EndGame();
			run.Type("wait 0.1");
			GameManager.EndGame();
			Assert.Equal(System.Math.Min(100, count + 1), afterFirst);
			Assert.Equal(afterFirst, Stat(TrackedStat.AverageScoreGameCount));
			// Trace: with a count of 3 and an average A, the new average is (3A + score) / 4. At
			// 100 games or more it is (100A + score) / 100, within 1.
			Assert.Equal((average * System.Math.Min(100, count) + GameManager.CurrentScore) / System.Math.Min(100, count + 1), Stat(TrackedStat.AverageScore), 1f);
		}

		[Fact]
		public void LosingTheLastBallEndsTheRoundAtTheScoreItRecorded()
		{
			var run = Round(launch: true);
			int slot = Enumerable.Range(0, 20).OrderBy(i => Stat(TrackedStat.AverageScoreHistoricalTimeStamp + i)).First();
			// A copy of the list is used because destroying balls may change Ball.allBalls while
			// it is being walked.
			foreach (Ball ball in Ball.allBalls.ToList())
				Object.DestroyImmediate(ball.gameObject);
			// A time point falls due on the frame the round ends.
			typeof(GameManager).GetField("timePointTimer", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, 0.099f);
			run.Type("wait 0.02");
			// After losing every ball, one short wait is enough for the round to reach EndGame.
			Assert.Equal(GameManager.GameState.EndGame, GameManager.CurrentGameState);
			Assert.Equal(GameManager.CurrentScore, Stat(TrackedStat.AverageScoreHistorical + slot));
		}

		[Fact]
		public void BricksBreakForPointsAndExplosionsSpareTheirOwnBrick()
		{
			var run = Round(launch: false);
			Brick[] bricks = Object.FindObjectsOfType<Brick>();
			Brick brick = bricks[0];
			brick.CurrentBrickType = Brick.BrickType.Normal;
			// Two hits: the first scores nothing, and the whole 2 × 115 arrives with the breaking
			// hit.
			brick.SetHitsToDestroy(2);
			int score = GameManager.CurrentScore;
			Assert.False(brick.Damage());
			Assert.Equal(score, GameManager.CurrentScore);
			Assert.True(brick.Damage());
			Assert.Equal(score + 2 * 115, GameManager.CurrentScore);

			foreach (Brick other in bricks)
				other.CurrentBrickType = Brick.BrickType.Normal;
			Brick bomb = bricks.First(b => b != brick);
			Brick neighbour = bricks.Where(b => b != brick && b != bomb).OrderBy(b => (b.transform.position - bomb.transform.position).sqrMagnitude).First();
			// The neighbour must lie within 1 unit of the bomb, so the blast reaches it.
			Assert.True((neighbour.transform.position - bomb.transform.position).magnitude < 1);
			bomb.CurrentBrickType = Brick.BrickType.Explosive;
			bomb.SetHitsToDestroy(1);
			neighbour.SetHitsToDestroy(3);
			Assert.True(bomb.Damage());
			Assert.Equal(0, bomb.GetHitsToDestroy());
			// The blast costs the neighbour one hit, 3 to 2, and the bomb ends at 0 rather than
			// being hit again by its own blast.
			Assert.Equal(2, neighbour.GetHitsToDestroy());
		}

		[Fact]
		public void ComboAddsABonusThatGrowsWithTheStreak()
		{
			var run = Round(launch: false);
			int score = GameManager.CurrentScore;
			GameManager.AddPoints(1000);
			Assert.Equal(score + 1000, GameManager.CurrentScore);
			// 1000 of the 1500 needed: 1 + 1000 / 1500 * (1.5 - 1).
			GameManager.AddPoints(300);
			Assert.Equal(score + 1000 + 300 + 100, GameManager.CurrentScore);
			GameManager.AddPoints(300, getsComboBonus: false);
			// Without the bonus exactly 300 more is added: 1000 + 400 + 300 = 1700.
			Assert.Equal(score + 1700, GameManager.CurrentScore);
		}

		[Fact]
		public void BricksDescendAndFastForwardWhileTheBoardIsThin()
		{
			var run = Round(launch: true);
			Transform parent = Object.FindObjectOfType<BrickGroup>().transform.parent;
			float start = parent.position.y;
			// Before the ball reaches the rows.
			run.Type("wait 0.3");
			// The board has already sunk by at least 0.02 within 0.3 seconds of launch.
			Assert.True(start - parent.position.y >= 0.02f);

			// An emptied board runs forward at the speed-up rate (1.5 per second in the scene) while
			// the new rows come in from the top, also once the round's spawn chances have worn to 0.
			var spawnSettings = Host.Scene.GetField<BrickGroupSpawnSettings>(GameManager.Instance, "brickGroupSpawnSettingsInstance");
			foreach (object group in Host.Scene.GetField<System.Array>(spawnSettings, "groups"))
				Host.Scene.Set(group, "spawnChance", 0f);
			GameManager.Instance.KillAllBricks();
			run.Type("wait 0.1");
			// With the board emptied, the wait lets fast-forward start.
			Assert.True(GameManager.IsFastForwarding);
			start = parent.position.y;
			float fastTime = GameManager.TotalFastFowardTimeThisRound;
			run.Type("wait 0.3");
			// The board drops 1.5 units for each second of fast-forward time, checked to one
			// decimal place.
			Assert.Equal(1.5f * (GameManager.TotalFastFowardTimeThisRound - fastTime), start - parent.position.y, 1);
			Assert.NotEmpty(Object.FindObjectsOfType<Brick>());
		}

		[Fact]
		public void PauseAndSubmenusKeepTheGameTimer()
		{
			var run = Round(launch: true);
			run.Type("wait 0.5", "press Start_1", "wait 0.1");
			Assert.True(GameManager.Paused);
			float paused = GameManager.GameTimer;
			run.Type("wait 1");
			// While paused the game timer does not move at all.
			Assert.Equal(paused, GameManager.GameTimer);
			run.Type("press Start_1", "wait 0.5");
			Assert.False(GameManager.Paused);
			Assert.True(GameManager.GameTimer > paused);

			float before = GameManager.GameTimer;
			run.Type("click Settings", "wait 0.1", "click Back", "wait 0.1");
			Assert.Equal(GameManager.GameState.Ingame, GameManager.CurrentGameState);
			// Opening Settings and going Back keeps the round Ingame and never sets the timer
			// back.
			Assert.True(GameManager.GameTimer >= before);
		}

		[Fact]
		public void SecondHighScoreKeepsThePreviousRecord()
		{
			var run = Round(launch: false);
			PlayFabStatManager.SetStat(TrackedStat.Highscore, 100);
			PlayFabStatManager.SetStat(TrackedStat.SecondHighScore, 50);
			run.Type("press A_1");
			int start = GameManager.CurrentScore;
			// Adding 80 minus the starting score brings the total to exactly 80.
			GameManager.AddPoints(80 - start, true, false);
			Assert.Equal(80, Stat(TrackedStat.SecondHighScore));
			GameManager.AddPoints(40, true, false);
			GameManager.AddPoints(30, true, false);
			Assert.Equal(150, Stat(TrackedStat.Highscore));
			// Trace: at 80 the score beats the old second of 50. At 120 it passes the record,
			// which moves 100 to second. At 150 the record rises again, but second keeps 100 and
			// not this round's own 120.
			Assert.Equal(100, Stat(TrackedStat.SecondHighScore));
		}

		[Fact]
		public void SeededRoundsLeaveNoBallAtRestAndCountEachLostBallOnce()
		{
			// A multiball brick broken under another: the ball it spawns inside it gets out, into
			// no other brick, and moves.
			var run = Round(launch: true);
			Brick[] bricks = Object.FindObjectsOfType<Brick>();
			// a is directly above b: the same column within 0.01, and between 0 and 0.6 higher.
			bool Above(Brick a, Brick b) => Mathf.Abs(a.transform.position.x - b.transform.position.x) < 0.01f && a.transform.position.y - b.transform.position.y is > 0 and < 0.6f;
			Brick under = bricks.First(b => bricks.Any(a => Above(a, b)));
			// The brick above is given 99 hits, so it survives and stays over the new ball.
			bricks.First(a => Above(a, under)).SetHitsToDestroy(99);
			under.CurrentBrickType = Brick.BrickType.MultiBall;
			under.Break();
			Ball born = Ball.allBalls.Last();
			for (int frame = 0, atRest = 0; frame < 30 && born != null; frame++)
			{
				run.Session.Frames(1);
				// Each frame the ball's 0.07 circle may touch no brick except the one it came
				// from.
				Assert.DoesNotContain(Physics2D.OverlapCircleAll(born.transform.position, 0.07f, LayerMask.GetMask("Bricks")), c => c.GetComponent<Brick>() != under);
				// A ball with zero speed for 10 frames in a row fails the test.
				Assert.True((atRest = born.GetComponent<Rigidbody2D>().velocity.magnitude > 0 ? 0 : atRest + 1) < 10);
			}

			var lost = new List<int>();
			// Collects the data of every ball-destroyed event, so that repeated losses of one ball
			// can be spotted.
			System.Action<RecordedEvent> recorded = e => { if (e.EventType == (RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Destroyed)) lost.Add(e.Data); };
			EventRecorder.Instance.OnEventRecorded += recorded;
			// Five seeded rounds, each played for up to 3600 frames or until the round leaves
			// Ingame.
			for (int seed = 1; seed <= 5; seed++)
			{
				GameManager.Instance.ReturnToMainMenu();
				run.Type("wait 0.2");
				UnityEngine.Random.InitState(seed);
				lost.Clear();
				int ballsLost = Stat(TrackedStat.BallsLost);
				run.Type("click Start", "wait 0.3", "press A_1", "hold Mouse X 0.05");
				var atRest = new Dictionary<Ball, int>();
				for (int frame = 0; frame < 3600 && GameManager.CurrentGameState == GameManager.GameState.Ingame; frame++)
				{
					run.Session.Frames(1);
					foreach (Ball ball in Ball.allBalls)
						Assert.True((atRest[ball] = ball.GetComponent<Rigidbody2D>().velocity.magnitude > 0 ? 0 : atRest.GetValueOrDefault(ball) + 1) < 10);
				}
				// No ball may be reported lost twice, and the BallsLost stat rises by exactly the
				// number of losses seen.
				Assert.Equal(lost.Distinct().Count(), lost.Count);
				Assert.Equal(ballsLost + lost.Count, Stat(TrackedStat.BallsLost));
				run.Type("hold Mouse X 0", "wait 1.5");
			}
			EventRecorder.Instance.OnEventRecorded -= recorded;
		}

		[Fact]
		public void ABallNearACornerBouncesOffTheFaceNearestItsContactAndEndsClearOfIt()
		{
			// A wall block away from the board, its lower left corner at (50.1, -0.2), a roof above
			// it; the ball comes up and right at the corner, a hair to the left of dead on (its probes
			// meet both faces), then at the bottom face just right of the corner (a probe along the
			// normal passes beside the block, up to the roof).
			var run = Round(launch: true);
			var block = new GameObject("Block");
			block.transform.position = new Vector3(50.8f, 0, 0);
			block.AddComponent<BoxCollider2D>().size = new Vector2(1.4f, 0.4f);
			block.AddComponent<Wall>();
			var roof = new GameObject("Roof");
			roof.transform.position = new Vector3(50, 3, 0);
			roof.AddComponent<BoxCollider2D>().size = new Vector2(4, 0.4f);
			Vector2 corner = new Vector2(50.1f, -0.2f), dir = new Vector2(0.6f, 0.8f);
			Rigidbody2D body = Ball.allBalls[0].GetComponent<Rigidbody2D>();
			Vector2? hitAt = null;
			// ??= keeps the ball's position at the first wall event and ignores later ones.
			System.Action<RecordedEvent> recorded = e => { if ((e.EventType & RecordedEvent.EventFlags.Wall) != 0) hitAt ??= body.position; };
			EventRecorder.Instance.OnEventRecorded += recorded;
			foreach (Vector2 aim in new[] { corner + new Vector2(-0.8f, 0.6f) * 0.0015f, corner + new Vector2(0.01f, -0.075f) })
			{
				// The ball starts 0.3 units back along its path from the aim point.
				body.position = aim - dir * 0.3f;
				body.velocity = dir;
				hitAt = null;
				// Frames run until the first wall event, for at most 30 frames.
				for (int frame = 0; frame < 30 && hitAt == null; frame++)
					run.Session.Frames(1);

				// The ball goes back down, one radius below the bottom face.
				Assert.NotNull(hitAt);
				Assert.True(body.velocity.y < 0);
				Assert.Equal(corner.y - 0.075f, hitAt.Value.y, 3);
			}
			EventRecorder.Instance.OnEventRecorded -= recorded;
		}

		[Fact]
		public void ABallAboutToBeLostSlowsTimeThoughAnotherRises()
		{
			var run = Round(launch: true);
			Ball falling = Ball.allBalls[0];
			Ball rising = Object.Instantiate(falling.gameObject).GetComponent<Ball>();
			rising.GetComponent<Rigidbody2D>().position = new Vector2(3, 0);
			rising.GetComponent<Rigidbody2D>().velocity = Vector2.up;
			// One ball falls low on the left while another rises on the right.
			falling.GetComponent<Rigidbody2D>().position = new Vector2(-3, -3);
			falling.GetComponent<Rigidbody2D>().velocity = -Vector2.up;
			run.Session.Frames(1);
			Assert.True(CameraController.FocusAmount > 0);
			// The falling ball alone draws the camera's focus and slows Unity's time scale,
			// despite the rising one.
			Assert.True(Time.timeScale < 1);
		}

		[Fact]
		public void KeyboardAndPadSteerByTheirOwnSensitivity()
		{
			var run = Round(launch: false);
			float keyboard = ControlSettings.KeyboardSensitivity, pad = ControlSettings.ControllerSensitivity;
			Transform paddle = GameObject.Find("Paddle(Clone)").transform;
			// With keyboard sensitivity at 0, the keyboard axis must leave the paddle at x = 0.
			ControlSettings.KeyboardSensitivity = 0;
			run.Type("hold XAxis_Keyboard 1", "wait 0.5", "hold XAxis_Keyboard 0", "wait 0.5");
			Assert.Equal(0f, paddle.position.x, 3);
			run.Type("hold XAxis_Controller 1", "wait 0.5", "hold XAxis_Controller 0", "wait 0.5");
			// The controller axis keeps its own sensitivity and moves the paddle past x = 1.
			Assert.True(paddle.position.x > 1);
			ControlSettings.KeyboardSensitivity = keyboard;
			ControlSettings.ControllerSensitivity = pad;
		}

		[Fact]
		public void RestartMidRoundAndAfterGameOverBuildsOneFreshBoard()
		{
			// The new ball of a restart mid-round is not recorded in the round it ends.
			var run = Round(launch: true);
			PlayFabStatManager.SetStat(TrackedStat.MostSimultaneousBalls, 1);
			run.Type("wait 0.2");
			GameManager.Instance.RestartGame();
			run.Type("wait 0.1");
			Assert.Equal(GameManager.GameState.Pregame, GameManager.CurrentGameState);
			// The restart's new ball must not raise the simultaneous-ball record above 1.
			Assert.Equal(1, Stat(TrackedStat.MostSimultaneousBalls));

			run.Type("press A_1", "wait 0.1");
			GameManager.EndGame();
			run.Type("wait 1.5");
			Assert.Equal(GameManager.GameState.PostGame, GameManager.CurrentGameState);
			GameManager.Instance.RestartGame();
			run.Type("wait 0.2");
			Assert.Equal(GameManager.GameState.Pregame, GameManager.CurrentGameState);
			Assert.Equal(0, GameManager.CurrentScore);
			Assert.Single(Object.FindObjectsOfType<Paddle>());
			// A restart after game over resets the score and leaves one paddle and one ball, not
			// copies.
			Assert.Single(Ball.allBalls);
		}
	}
}
