/*
 * Drives the game's one scene in-process to check single-round challenges, the stat store, the
 * stats screen, post-game messages and account challenges. Round tests type input lines through a
 * Run, gather the screen text it prints, read TextMeshPro labels straight from the scene, and
 * subscribe to EventRecorder to capture a round's events. Challenge tests build challenges through
 * StatsScene and feed them hand-made event streams timed against Time.time. Stats go through
 * PlayFabStatManager and are checked against their PlayerPrefs keys, while account challenges are
 * checked against PlayFabStandIn user data and SteamStandIn achievements and stats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Calnetra;
using Calnetra.Challenges;
using Host;
using PlayFab;
using Steamworks;
using TMPro;
using UnityEngine;
using Xunit;
using F = Calnetra.RecordedEvent.EventFlags;

namespace Tests
{
	/// <summary>
	/// Stats carry over from one test to the next, so tests either read a stat before acting and
	/// assert on the difference, or set it to a known value first.
	/// </summary>
	public class StatsTests
	{
		/// <summary>
		/// GameObject.Find returns null for an unknown name, so a missing label fails here with a
		/// NullReferenceException rather than an assertion.
		/// </summary>
		static string Text(string label) => GameObject.Find(label).GetComponent<TextMeshProUGUI>().text;
		static int Stat(TrackedStat stat) => PlayFabStatManager.GetStatValue(stat);
		/// <summary>
		/// Escape keeps the brackets literal, so "Stat Name" counts only "[Stat Name]" tags and not
		/// the bare words inside other text.
		/// </summary>
		static int Count(string screen, string label) => Regex.Matches(screen, Regex.Escape("[" + label + "]")).Count;

		/// <summary>Plays a round from the menu to the post-game screen; the challenge that starts it is
		/// redrawn while it needs walls, explosions or a volley of bricks, which a round of bouncing
		/// may never give. A head start is added as the ball is launched.</summary>
		static string PlayRound(Run run, List<RecordedEvent> events, out int reward, int headStart = 0)
		{
			string screen = run.Type("click Start", "wait 0.2");
			// Redraws at most 20 times; if the challenge still mentions walls, explosions or
			// "using" after that, the round is played with it anyway.
			for (int i = 0; i < 20 && Regex.IsMatch(Text("Challenge"), "walls|explosion|using"); i++)
			{
				GameChallengeManager.NewChallenges();
				screen += run.Type("wait 0.1");
			}
			// The reward label has two lines, "REWARD:" and the number, as the manager test below
			// shows with "REWARD:\n777"; Parse throws if the second line is not an integer.
			reward = int.Parse(Text("Challenge Reward").Split('\n')[1]);
			// Subscribing only after the redraws keeps any events raised during them out of the
			// list.
			if (events != null)
				EventRecorder.Instance.OnEventRecorded += events.Add;
			screen += run.Type("press A_1");
			// The head start goes straight onto the score with no combo bonus, right after launch,
			// so it counts toward this round's final score.
			if (headStart > 0)
				GameManager.AddPoints(headStart, silent: true, getsComboBonus: false);
			// Waits in one-second steps, at most 120 of them; if PostGame has not come by then,
			// the screen gathered so far is returned without failing.
			for (int i = 0; i < 120 && GameManager.CurrentGameState != GameManager.GameState.PostGame; i++)
				screen += run.Type("wait 1");
			return screen;
		}

		// The game loads its one scene once, and its scripts leave their handlers on GameManager's
		// static events and the account challenges' flags in a static dictionary that Awake fills.
		// The tests load the scene again, so the last scene's handlers and the flags go first.
		[Fact]
		public void ARoundShowsItsChallengeAndACompletedOneAddsItsRewardAStatAndAnIcon()
		{
			var run = Run.Game();
			// Read before the round so the check below counts only this round's completions.
			int completed = Stat(TrackedStat.ChallengesCompleted);
			var events = new List<RecordedEvent>();
			string screen = PlayRound(run, events, out int reward);

			Assert.Matches(@"\[Challenge\] \w+", screen);
			// The reward of a completion is recorded as a ScoreIncreased just before it, so first
			// must be above 0 (which also rules out -1, no completion) and the event at first - 1
			// must carry exactly the reward.
			int first = events.FindIndex(e => e.EventType == F.ChallengeCompleted);
			Assert.True(first > 0, "no challenge completed in the round");
			Assert.Equal((F.ScoreIncreased, reward), (events[first - 1].EventType, events[first - 1].Data));
			int completions = events.Count(e => e.EventType == F.ChallengeCompleted);
			Assert.Equal(completed + completions, Stat(TrackedStat.ChallengesCompleted));
			// Only icons printed after the PostGame state line are counted, and each completion
			// must show exactly one.
			Assert.Equal(completions, Count(screen.Substring(screen.IndexOf("state: PostGame")), "Challenge Icon Art"));
		}

		[Fact]
		public void SecondHighScoreIsTheEarlierGameBelowTheHighScore()
		{
			// The rewards of the challenges completed in a round are added while the event that
			// completed them is handled.
			var run = Run.Game();
			// Zeroing both scores makes the first round the high score, so the second high score
			// must still be 0 after it.
			PlayFabStatManager.SetStat(TrackedStat.Highscore, 0);
			PlayFabStatManager.SetStat(TrackedStat.SecondHighScore, 0);
			var events = new List<RecordedEvent>();
			PlayRound(run, events, out _);
			Assert.Contains(events, e => e.EventType == F.ChallengeCompleted);
			// CurrentScore still holds the first round's total while the game sits on the
			// post-game screen.
			int first = GameManager.CurrentScore;
			Assert.Equal(0, Stat(TrackedStat.SecondHighScore));

			run.Type("press Start_1", "wait 0.2");
			events.Clear();
			// A head start equal to the first score lifts the second round above it, so the first
			// score must move down to the second high score; each round must complete a challenge
			// for the check to hold.
			PlayRound(run, events, out _, headStart: first);
			Assert.Contains(events, e => e.EventType == F.ChallengeCompleted);
			Assert.Equal(first, Stat(TrackedStat.SecondHighScore));
		}

		/// <summary>
		/// Each (flags, ago, data) becomes an event stamped ago seconds before Time.time, so a
		/// larger ago is older; Reset first clears whatever an earlier stream left in the same
		/// challenge.
		/// </summary>
		static float Progress(SingleGameChallenge challenge, params (RecordedEvent.EventFlags flags, float ago, int data)[] stream)
		{
			challenge.Reset();
			foreach (var (flags, ago, data) in stream)
				challenge.OnEventRecorded(new RecordedEvent(flags, Time.time - ago, data));
			return challenge.GetProgress();
		}

		/// <summary>
		/// Puts the ball number in the high 16 bits of Data and a count in the low 16 bits; Id(2,
		/// 1) is 2 * 65536 + 1 = 131073.
		/// </summary>
		static int Id(int ball, int count = 0) => ball << 16 | count;

		[Fact]
		public void EachChallengeKindMeasuresItsProgressOnAnEventStream()
		{
			Run.Game();
			var cool = SingleGameChallenge.Difficulty.B_Cool;
			var reflect = F.Ball | F.Paddle | F.Impacted;
			var ballDestroy = F.Brick | F.Ball | F.Destroyed;
			var exploded = F.Brick | F.Explosion | F.Destroyed;

			// The game started 5 s ago against 10 s to survive: 5 / 10 = 0.5.
			Assert.Equal(0.5f, Progress(StatsScene.Challenge<SurviveForPeriod>(1, cool, ("timeToSurvive", 10f)), (F.GameStart, 5, 0)), 3);
			// Reflects and destructions older than the period drop out.
			Assert.Equal(2 / 3f, Progress(StatsScene.Challenge<ReflectBallInPeriod>(1, cool, ("periodToReflectIn", 5), ("requiredReflects", 3)), (reflect, 8, 0), (reflect, 2, 0), (reflect, 1, 0)), 3);
			// The same arithmetic for bricks: the one destroyed 8 s ago is outside 5 s, so 2 of 3.
			Assert.Equal(2 / 3f, Progress(StatsScene.Challenge<DestroyBricksInPeriod>(1, cool, ("bricksToDestroy", 3), ("timePeriod", 5)), (F.Brick | F.Destroyed, 8, 0), (F.Brick | F.Destroyed, 2, 0), (F.Brick | F.Destroyed, 1, 0)), 3);
			// Untouched time runs from the last paddle hit, or per ball from its spawn; a lost ball's time is dropped.
			Assert.Equal(0.5f, Progress(StatsScene.Challenge<DontTouchBallInPeriod>(1, cool, ("timePeriod", 4), ("logicComparison", LogicComparison.AllCombined)), (reflect, 2, 0)), 3);
			// Ball 1 spawned 3 s ago but was lost 1 s ago, so its time drops out; ball 2, spawned
			// 2 s ago, gives 2 of 4 s.
			Assert.Equal(0.5f, Progress(StatsScene.Challenge<DontTouchBallInPeriod>(1, cool, ("timePeriod", 4), ("logicComparison", LogicComparison.AnySingular)), (F.Ball | F.Spawned, 3, Id(1)), (F.Ball | F.Spawned, 2, Id(2)), (F.Ball | F.Destroyed, 1, Id(1))), 3);
			// Score counts only while the ball count matches; the run of a ball count lasts from its first event.
			Assert.Equal(0.8f, Progress(StatsScene.Challenge<XBallScore>(1, cool, ("requiredScore", 100), ("ballCount", 1), ("compareType", ValueComparison.LessThenOrEqualTo)), (F.ScoreIncreased, 0, 60), (F.ScoreComboBonus, 0, 20)), 3);
			// With no balls spawned, a count of 5 or more never matches, so the 60 points add
			// nothing.
			Assert.Equal(0f, Progress(StatsScene.Challenge<XBallScore>(1, cool, ("requiredScore", 100), ("ballCount", 5), ("compareType", ValueComparison.GreaterThanOrEqualTo)), (F.ScoreIncreased, 0, 60)), 3);
			// The run of at most one ball starts at the first brick impact 3 s ago: 3 of 4 s.
			Assert.Equal(0.75f, Progress(StatsScene.Challenge<JuggleBalls>(1, cool, ("ballsToJuggle", 1), ("timeToJuggle", 4), ("valueComparison", ValueComparison.LessThenOrEqualTo)), (F.Brick | F.Ball | F.Impacted, 3, 0), (F.Brick | F.Ball | F.Impacted, 1, 0)), 3);
			// The best single ball counts until its paddle hit; combined, every ball's count adds up.
			Assert.Equal(0.25f, Progress(StatsScene.Challenge<BallDestroyBricks>(1, cool, ("bricksToDestroy", 4)), (ballDestroy, 0, Id(1, 3)), (ballDestroy, 0, Id(2, 1)), (reflect, 0, Id(1))), 3);
			// One explosion (its Data) or one chain (its time) counts at a time.
			Assert.Equal(2 / 3f, Progress(StatsScene.Challenge<DestroyBricksInExplosion>(1, cool, ("bricksToDestroy", 3)), (exploded, 0, 7), (exploded, 0, 7), (exploded, 0, 9)), 3);
			// Two bricks fall 1 s ago and one 2 s ago; the chain at 1 s holds two of them even
			// though their explosion Data differ.
			Assert.Equal(2 / 3f, Progress(StatsScene.Challenge<DestroyBricksInExplosionChain>(1, cool, ("bricksToDestroy", 3)), (exploded, 1, 7), (exploded, 1, 9), (exploded, 2, 9)), 3);

			// Score gained since the last lost ball.
			var scoring = StatsScene.Challenge<ScoreWithoutLosingBall>(1, cool, ("requiredScore", 200));
			scoring.Reset();
			// Points added through GameManager reach the challenge without any event, so progress
			// reads the gain directly: 50 of 200 is 0.25, and a lost ball then sets it back to 0.
			GameManager.AddPoints(50);
			Assert.Equal(0.25f, scoring.GetProgress(), 3);
			Assert.Equal(0f, Progress(scoring, (F.Ball | F.Destroyed, 0, Id(1))));

			// Reaching the target completes a challenge and adds its reward once.
			foreach (var (atTarget, flags) in new (SingleGameChallenge, RecordedEvent.EventFlags)[]
			{
				(StatsScene.Challenge<BallDestroyBricks>(70, cool, ("bricksToDestroy", 4), ("combinationLogic", LogicComparison.AllCombined)), ballDestroy),
				(StatsScene.Challenge<BallTouchBricks>(70, cool, ("bricksToTouch", 4), ("combinationLogic", LogicComparison.AllCombined)), F.Brick | F.Ball | F.Impacted),
				(StatsScene.Challenge<BallTouchWalls>(70, cool, ("wallsToTouch", 4), ("combinationLogic", LogicComparison.AllCombined)), F.Ball | F.Wall | F.Impacted),
			})
			{
				int score = GameManager.CurrentScore;
				// Ball 1 at 3 and ball 2 at 1 reach the combined target of 4 by the second event;
				// the repeated third event must not add the 70-point reward a second time.
				Assert.Equal(1f, Progress(atTarget, (flags, 0, Id(1, 3)), (flags, 0, Id(2, 1)), (flags, 0, Id(2, 1))));
				Assert.Equal(score + 70, GameManager.CurrentScore);
			}
		}

		[Fact]
		public void AManagerWithTwoChallengesKeepsOneQueuedAndDrawsTheOther()
		{
			var run = Run.Game();
			// A second manager on its own object, given two copies of one challenge and the
			// scene's existing challenge bar.
			var manager = new GameObject("Small Challenge Manager").AddComponent<GameChallengeManager>();
			var reflect = StatsScene.Challenge<ReflectBallInPeriod>(777, SingleGameChallenge.Difficulty.B_Cool, ("periodToReflectIn", 5), ("requiredReflects", 3));
			Scene.Set(Scene.Set(manager, "singleGameChallenges", new SingleGameChallenge[] { reflect, reflect }), "challengeBar", GameObject.Find("Challenge Bar").GetComponent<ChallengeBar>());
			// The editor checks the queue's length when it is set.
			Engine.Send(Scene.Set(manager, "challangeQueueCount", 2), "OnValidate", null);
			run.Type("wait 0.1");
			// The bar shows this manager's 777 reward, so it drew one of its two challenges after
			// the short wait.
			Assert.Equal("REWARD:\n777", Text("Challenge Reward"));
		}

		[Fact]
		public void TheStatStoreKeepsMaximaCountsAndValuesUnderTheirKeysAndTellsOnlyRealChanges()
		{
			Run.Game();
			var changes = new List<(int, int)>();
			// Records every change as (old, new); the check below expects exactly one entry.
			PlayFabStatManager.GetStat(TrackedStat.MostWallsHit).OnChanged += change => changes.Add((change.OldState, change.NewState));
			int most = Stat(TrackedStat.MostWallsHit);
			// Setting the current value or a lower one is not a change; only most + 2 raises the
			// maximum and fires OnChanged.
			PlayFabStatManager.TrySetMaxStat(TrackedStat.MostWallsHit, most);
			PlayFabStatManager.TrySetMaxStat(TrackedStat.MostWallsHit, most - 1);
			PlayFabStatManager.TrySetMaxStat(TrackedStat.MostWallsHit, most + 2);
			Assert.Equal(new[] { (most, most + 2) }, changes);
			// Each stat is stored in PlayerPrefs under its enum name.
			Assert.Equal(most + 2, PlayerPrefs.GetInt("MostWallsHit"));

			int walls = Stat(TrackedStat.WallsHit);
			PlayFabStatManager.IncrementStat(TrackedStat.WallsHit, 3);
			Assert.Equal(walls + 3, PlayerPrefs.GetInt("WallsHit"));
			Assert.Throws<ArgumentOutOfRangeException>(() => PlayFabStatManager.IncrementStat(TrackedStat.WallsHit, -1));

			// A history slot is kept under its base name and index.
			TrackedStat slot = TrackedStat.AverageScoreHistorical + 3;
			int old = Stat(slot);
			PlayFabStatManager.SetStat(slot, old + 5);
			Assert.Equal(old + 5, PlayerPrefs.GetInt("AverageScoreHistorical3"));
			// Puts the slot back so the history points that the stats-screen test counts are left
			// as they were.
			PlayFabStatManager.SetStat(slot, old);
		}

		[Fact]
		public void TheStatsScreenListsTheStatsAccountChallengesHistoryAndAverageAndOpensItsDetails()
		{
			var run = Run.Game();
			// A finished round makes sure there is at least one history point for the screen to
			// list.
			PlayRound(run, null, out _);
			run.Type("click Main Menu", "wait 0.1");
			string screen = run.Type("click Stats", "wait 0.1");

			Assert.Contains("state: Stats", screen);
			Assert.Equal(29, Count(screen, "Stat Name"));
			// Values are formatted with group separators, as in 1234 shown as "1,234" under an
			// English culture.
			Assert.Contains("[Stat Name] Games Played\n[Stat Value] " + Stat(TrackedStat.GamesPlayed).ToString("n0"), screen);
			Assert.Equal(8, Count(screen, "Account Challenge"));
			// A slot counts as a point only when both its timestamp and its score are above zero;
			// slots 0 to 19 are checked.
			int points = Enumerable.Range(0, 20).Count(i => Stat(TrackedStat.AverageScoreHistoricalTimeStamp + i) > 0 && Stat(TrackedStat.AverageScoreHistorical + i) > 0);
			Assert.InRange(points, 1, 20);
			Assert.Equal(points, Count(screen, "History Score"));
			Assert.Contains("[Average] " + Stat(TrackedStat.AverageScore).ToString("N0"), screen);

			Assert.Contains("state: WorldRankingDetail", run.Type("click World Rank"));
			Assert.Contains("state: Stats", run.Type("click Back"));
			Assert.Contains("state: AccountLevelDetail", run.Type("click Account Level"));
			Assert.Contains("state: Stats", run.Type("click Back"));
		}

		/// <summary>
		/// Reads the private backing field of the instance's OnEventRecorded event and counts its
		/// handlers; a field with no handlers is null, and the call on it then throws.
		/// </summary>
		static int RecorderHandlers() => ((Delegate)typeof(EventRecorder).GetField("OnEventRecorded", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(EventRecorder.Instance)).GetInvocationList().Length;

		[Fact]
		public void ThePostGameLinePrefersAHighScoreToARecordToAGenericLineAndTheBoxTellsEachOnce()
		{
			var run = Run.Game();
			// Records are told once the player has played for a while.
			PlayFabStatManager.IncrementStat(TrackedStat.TimePlayed, 3001);
			// Plays an empty game: it starts recording, runs during, shows PostGame, then ends
			// recording and returns to the menu, so any stat set in during falls inside the
			// recorded game; it returns the text of all three waits.
			string Game(Action during)
			{
				EventRecorder.Instance.StartNewGame();
				during();
				string screen = run.Type("wait 0.1");
				GameManager.Instance.ChangeState(GameManager.GameState.PostGame);
				screen += run.Type("wait 0.1");
				EventRecorder.Instance.EndGame();
				GameManager.Instance.ReturnToMainMenu();
				return screen + run.Type("wait 0.1");
			}
			// Raising MostWallsHit by one sets a new record each time it is called.
			void Record() => PlayFabStatManager.TrySetMaxStat(TrackedStat.MostWallsHit, Stat(TrackedStat.MostWallsHit) + 1);

			// With no record and no high score, the line is one of the three generic ones.
			Assert.Matches(@"\[Celebration\] (Well played!|Nice run!|Great game!)", Game(() => { }));
			// Taken after one game; the three games below must leave the count unchanged, so each
			// game removes every handler it adds.
			int handlers = RecorderHandlers();
			string record = Game(Record);
			Assert.Contains("[Celebration] New Record!\nMost Walls Hit:\n" + Stat(TrackedStat.MostWallsHit).ToString("N0"), record);
			Assert.Contains("[Record Text] Most Walls Hit", record);
			// A record and a high score in the same game: the line must name the high score.
			string high = Game(() => { Record(); PlayFabStatManager.TrySetMaxStat(TrackedStat.Highscore, Stat(TrackedStat.Highscore) + 1); });
			Assert.Contains("[Celebration] New High Score!\n" + Stat(TrackedStat.Highscore).ToString("N0"), high);
			Assert.Contains("[High Score Text] NEW HIGH SCORE!", high);
			Assert.Equal(handlers, RecorderHandlers());

			// An account challenge shows the achievement panel; beating a friend swaps it for the friend panel.
			var complete = (Action<MacroChallenge>)typeof(MacroChallengeManager).GetField("OnChallengeComplete", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Animator box = GameObject.Find("Notification Box").GetComponent<Animator>();
			complete(StatsScene.Macro<LongGame>("TEST_LONG", "Test", "Play on.", 0));
			Assert.NotNull(GameObject.Find("Achievement Notification"));
			// Clears the Appear trigger that the first notification set, so the check below shows
			// the friend notification set it again.
			box.ResetTrigger("Appear");
			complete(StatsScene.Macro<BeatFriendMacroChallenge>("TEST_FRIEND", "Test", "Beat a friend.", 0));
			Assert.Null(GameObject.Find("Achievement Notification"));
			Assert.Equal("Beat a friend!", Text("Beat Friend Text"));
			Assert.True(box.GetBool("Appear"));
		}

		[Fact]
		public void AnAccountChallengeCompletesInARoundWithItsRewardNotificationAchievementAndProgress()
		{
			const string api = "REFLECT_20_BALLS";
			// Clears the challenge's stored flag for a signed-in player so that the challenge can
			// complete in this round.
			if (PlayFabStandIn.LoggedInPlayFabId != null)
				PlayFabStandIn.SetUserData(PlayFabStandIn.LoggedInPlayFabId, api, null);
			SteamStandIn.DefineAchievement(api);
			SteamStandIn.DefineStat(api + "_PROGRESS");
			// At 19 reflected balls, one paddle hit completes the 20-reflect challenge.
			PlayFabStatManager.SetStat(TrackedStat.BallsReflected, 19);
			var run = Run.Game();
			int total = Stat(TrackedStat.TotalScore);
			var achievementText = Scene.GetField<TextMeshProUGUI>(UnityEngine.Object.FindObjectOfType<NotificationBox>(), "achievementText");
			var shown = new List<(MacroChallenge, string)>();
			// Captures the achievement text at each completion, so the text shown for this
			// challenge can be checked afterwards.
			Action<MacroChallenge> completed = challenge => shown.Add((challenge, achievementText.text));
			MacroChallengeManager.OnChallengeComplete += completed;
			var events = new List<RecordedEvent>();
			PlayRound(run, events, out _);
			// Removed so the static event does not keep calling into this test's list.
			MacroChallengeManager.OnChallengeComplete -= completed;

			Assert.Contains(shown, s => s.Item1.ChallengeAPIName == api && s.Item2 == "Hit the ball with the paddle 20 times.");
			// Total score must grow by every score and combo event of the round plus the reward of
			// each account challenge completed.
			int scored = events.Where(e => e.EventType == F.ScoreIncreased || e.EventType == F.ScoreComboBonus).Sum(e => e.Data);
			Assert.Equal(total + scored + shown.Sum(s => s.Item1.AccountScoreReward), Stat(TrackedStat.TotalScore));
			Assert.True(SteamStandIn.IsAchievementStored(api));
			Assert.Equal(20, SteamStandIn.GetStoredStat(api + "_PROGRESS"));
			Assert.Equal("True", PlayFabStandIn.GetUserData(PlayFabStandIn.LoggedInPlayFabId)[api]);
		}

		[Fact]
		public void AccountChallengesPushNothingAtGameEndBeforeTheServersFlagsArrive()
		{
			var run = Run.Game();
			string player = PlayFabStandIn.LoggedInPlayFabId;
			PlayFabStandIn.SetUserData(player, "LONG_GAME", "True");
			// As while the fetch of the player's flags is still pending, or failed.
			foreach (var (field, value) in new[] { ("challengesRetrived", false), ("retreivingUserData", true) })
				typeof(MacroChallengeManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
			// Starts and launches a round, which EndGame then ends directly.
			run.Type("click Start", "wait 0.2", "press A_1", "wait 0.2");
			GameManager.EndGame();
			run.Type("wait 0.2");
			// The server flag still reads "True", so nothing was pushed over it.
			Assert.Equal("True", PlayFabStandIn.GetUserData(player)["LONG_GAME"]);
		}

		[Fact]
		public void AccountChallengesPushTheirFlagsAndProgressInRequestsOfAtMostTenKeys()
		{
			// A challenge without progress first puts one with progress on a request's tenth key.
			var run = Run.Game();
			// One FirstVolley without progress and five stat challenges that stay incomplete give
			// 1 + 5 × 2 = 11 keys; BATCH_5 is the tenth, so its BATCH_5_PROGRESS must move into a
			// second request.
			var macros = new MacroChallenge[] { StatsScene.Macro<FirstVolley>("BATCH_0", "Test", "Volley.", 0) }.Concat(Enumerable.Range(1, 5)
				.Select(i => StatsScene.Macro<StatMacroChallenge>("BATCH_" + i, "Test", "Reflect.", 0, ("targetStatistic", TrackedStat.BallsReflected), ("requiredValue", 1000000)))).ToArray();
			var holder = new GameObject("Batch Challenge Manager");
			// Inactive while the challenges are set, so the manager's Awake runs only on
			// activation and finds them in place.
			holder.SetActive(false);
			Scene.Set(holder.AddComponent<MacroChallengeManager>(), "challenges", macros);
			holder.SetActive(true);
			run.Type("wait 0.2");
			var stored = PlayFabStandIn.GetUserData(PlayFabStandIn.LoggedInPlayFabId);
			// Finding both the first key and the last shows that every request was sent.
			Assert.Contains("BATCH_0", stored.Keys);
			Assert.Contains("BATCH_5_PROGRESS", stored.Keys);
		}
	}
}
