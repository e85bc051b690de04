// The scene's challenge, stats and notification parts, built in code as the engine would load
// them (art is left out; icons and arrows are placeholder labels): the single-game challenges with
// their bar and post-game icons, the account challenges, the stats screen with its chart and
// average, the post-game line and the notification box.
using Calnetra;
using Calnetra.Challenges;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.Scene;

namespace Host
{
	/// <summary>
	/// Builds the challenge, stats and notification objects in code, filling private serialized
	/// fields by name through Scene's Set, which returns its target so calls chain.
	/// </summary>
	public static class StatsScene
	{
		/// <summary>
		/// Adds an Animator and declares each named parameter with its type, so code that sets
		/// these parameters finds them declared.
		/// </summary>
		static Animator Anim(GameObject go, params (string name, AnimatorControllerParameterType type)[] parameters)
		{
			var animator = go.AddComponent<Animator>();
			foreach (var p in parameters)
				animator.AddParameter(p.name, p.type);
			return animator;
		}

		/// <summary>
		/// Creates a ScriptableObject named after its type and assigns each listed private field by
		/// name, in the order given.
		/// </summary>
		static T Asset<T>(params (string field, object value)[] fields) where T : ScriptableObject
		{
			var asset = ScriptableObject.CreateInstance<T>();
			asset.name = typeof(T).Name;
			foreach (var (field, value) in fields)
				Set(asset, field, value);
			return asset;
		}

		public static T Challenge<T>(int reward, SingleGameChallenge.Difficulty difficulty, params (string field, object value)[] fields) where T : SingleGameChallenge
		{
			T challenge = Asset<T>(fields);
			// Reward, difficulty and an empty display text are set after the extra fields, so they
			// win over any same-named entry in fields.
			Set(Set(Set(challenge, "scoreWhenAchieved", reward), "difficulty", difficulty), "displayText", "");
			return challenge;
		}

		public static T Macro<T>(string api, string name, string description, int reward, params (string field, object value)[] fields) where T : MacroChallenge
		{
			T challenge = Asset<T>(fields);
			// Sets the API name, display name, description and account reward after the
			// kind-specific fields.
			Set(Set(Set(Set(challenge, "challengeAPIName", api), "challengeDisplayName", name), "challengeDescription", description), "accountScoreReward", reward);
			return challenge;
		}

		public static void Build()
		{
			Transform canvas = GameScene.Canvas;
			// One manifest instance is shared by the stats screen, the celebration line and the
			// notification box, so all three show the same names and formats.
			StatDisplayDataManifest manifest = Manifest();
			BuildChallenges(canvas);
			BuildStatsScreen(canvas, manifest);

			// The celebration writes into the TextMeshPro text of the label it sits on.
			var celebration = GameScene.Label("Celebration", canvas).gameObject.AddComponent<PostGameCelebrationText>();
			Set(celebration, "text", celebration.GetComponent<TextMeshProUGUI>());
			// Every TextType value, in ascending order of its value, forms the priority order.
			Set(celebration, "priorityOrder", new System.Collections.Generic.List<PostGameCelebrationText.TextType>((PostGameCelebrationText.TextType[])System.Enum.GetValues(typeof(PostGameCelebrationText.TextType))));
			Set(celebration, "recordStatPriorityOrder", new System.Collections.Generic.List<TrackedStat> { TrackedStat.MostBricksBroken, TrackedStat.MostChallengesCompleted, TrackedStat.LongestGame, TrackedStat.MostBallsReflected, TrackedStat.MostWallsHit });
			Set(celebration, "genericPositiveStrings", new[] { "Well played!", "Nice run!", "Great game!" });
			Set(celebration, "statDisplayData", manifest);

			// The notification box; its panels are off until one is shown.
			GameObject box = Child("Notification Box", canvas);
			var notification = box.AddComponent<NotificationBox>();
			Set(notification, "animator", Anim(box, ("Appear", AnimatorControllerParameterType.Trigger)));
			// Each tuple names a panel, the manager field that holds it, its label and the field
			// for that label; every panel starts inactive under the box.
			foreach (var (panel, field, label, textField) in new[] { ("Beat Friend", "beatFriendObject", "Beat Friend Text", "friendScoreBeatText"), ("High Score", "highScoreObject", "High Score Text", "highScoreText"), ("Record", "beatRecordObject", "Record Text", "recordTextDescription"), ("Achievement", "achievementObject", "Achievement Text", "achievementText") })
			{
				GameObject shown = Child(panel + " Notification", box.transform, active: false);
				Set(notification, field, shown);
				Set(notification, textField, GameScene.Label(label, shown.transform));
				// Only the beat-friend panel also gets a label for the friend's name.
				if (field == "beatFriendObject")
					Set(notification, "friendText", GameScene.Label("Friend Name", shown.transform));
			}
			Set(notification, "statDisplayData", manifest);
			Set(notification, "minimumTimeBeforeRecords", 3f);
		}

		// Every TrackedStat with the name the stats screen shows; the history slots and the game
		// count behind the average are not shown, play times are shown as times.
		static StatDisplayDataManifest Manifest()
		{
			var entries = new System.Collections.Generic.List<StatDisplayData>();
			foreach (TrackedStat stat in System.Enum.GetValues(typeof(TrackedStat)))
			{
				// A space goes between a lower-case and an upper-case letter: MostBricksBroken
				// becomes Most Bricks Broken. Highscore has no such pair, so it gets its name on
				// the next line.
				string name = System.Text.RegularExpressions.Regex.Replace(stat.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
				var entry = Create<StatDisplayData>();
				Set(entry, "statistic", stat);
				Set(entry, "descriptiveName", stat == TrackedStat.Highscore ? "High Score" : name);
				// Only total play time and the longest game are shown as times.
				Set(entry, "asTime", stat == TrackedStat.TimePlayed || stat == TrackedStat.LongestGame);
				// The three average-score bookkeeping stats are kept off the display.
				Set(entry, "forceNoDisplay", stat == TrackedStat.AverageScoreGameCount || stat == TrackedStat.AverageScoreHistorical || stat == TrackedStat.AverageScoreHistoricalTimeStamp);
				entries.Add(entry);
			}
			return Asset<StatDisplayDataManifest>(("statDisplayData", entries));
		}

		// One asset of each single-game challenge kind, with targets a short round can meet.
		static void BuildChallenges(Transform canvas)
		{
			var cool = SingleGameChallenge.Difficulty.B_Cool;
			var mild = SingleGameChallenge.Difficulty.B_Mild;
			var spicy = SingleGameChallenge.Difficulty.B_Spicy;
			// Each entry sets a reward, a difficulty and the kind's own target fields; the manager
			// receives this array as its single-game challenge list.
			SingleGameChallenge[] challenges =
			{
				Challenge<SurviveForPeriod>(100, cool, ("timeToSurvive", 3f)),
				Challenge<ScoreWithoutLosingBall>(150, cool, ("requiredScore", 200)),
				Challenge<ReflectBallInPeriod>(100, cool, ("periodToReflectIn", 30), ("requiredReflects", 2)),
				Challenge<XBallScore>(150, mild, ("requiredScore", 150), ("ballCount", 1), ("compareType", ValueComparison.GreaterThanOrEqualTo)),
				Challenge<DestroyBricksInPeriod>(150, mild, ("bricksToDestroy", 2), ("timePeriod", 20)),
				Challenge<DontTouchBallInPeriod>(200, mild, ("timePeriod", 1), ("logicComparison", LogicComparison.AllCombined)),
				Challenge<JuggleBalls>(100, cool, ("ballsToJuggle", 1), ("timeToJuggle", 2), ("valueComparison", ValueComparison.GreaterThanOrEqualTo)),
				Challenge<BallDestroyBricks>(250, spicy, ("bricksToDestroy", 2), ("combinationLogic", LogicComparison.AnySingular)),
				Challenge<BallTouchBricks>(200, mild, ("bricksToTouch", 2), ("combinationLogic", LogicComparison.AllCombined)),
				Challenge<BallTouchWalls>(200, mild, ("wallsToTouch", 3), ("combinationLogic", LogicComparison.AnySingular)),
				Challenge<DestroyBricksInExplosion>(300, spicy, ("bricksToDestroy", 2)),
				Challenge<DestroyBricksInExplosionChain>(300, spicy, ("bricksToDestroy", 3)),
			};

			// The bar: its text animation (layer 4) rests in the idle state, where the text swaps.
			GameObject bar = Child("Challenge Bar", canvas);
			var challengeBar = bar.AddComponent<ChallengeBar>();
			// Declares the progress, pause and game-state parameters and three triggers on the
			// bar's animator.
			Animator barAnimator = Anim(bar, ("Progress", AnimatorControllerParameterType.Float), ("Paused", AnimatorControllerParameterType.Bool), ("GameState", AnimatorControllerParameterType.Int), ("scoreIncrease", AnimatorControllerParameterType.Trigger), ("scoreDecrease", AnimatorControllerParameterType.Trigger), ("Failed", AnimatorControllerParameterType.Trigger));
			barAnimator.SetState(4, "ChallengeTextIdle");
			Set(challengeBar, "animator", barAnimator);
			Set(challengeBar, "description", GameScene.Label("Challenge", bar.transform));
			Set(challengeBar, "altDescription", GameScene.Label("Next Challenge", bar.transform));
			Set(challengeBar, "scoreText", GameScene.Label("Challenge Reward", bar.transform));

			// The manager sits on its own root object outside the canvas and is given the
			// challenge array and the bar.
			var manager = new GameObject("Game Challenge Manager").AddComponent<GameChallengeManager>();
			Set(Set(manager, "singleGameChallenges", challenges), "challengeBar", challengeBar);

			// One icon per challenge completed in the game, on the post-game screen.
			GameObject icons = Child("Challenge Icons", canvas);
			// The inactive icon is a template under its parent, with a star label standing for its
			// art.
			GameObject icon = Child("Challenge Icon", icons.transform, active: false);
			GameScene.Label("Challenge Icon Art", icon.transform, "*");
			// References is a non-public nested type, so it is found and created by reflection,
			// then filled with the template, the parent and the manager.
			var reference = Create(typeof(ChallengeCompletionIconController).GetNestedType("References", System.Reflection.BindingFlags.NonPublic));
			Set(Set(Set(reference, "challengeIconTemplate", icon), "challengeIconParent", icons.transform), "challengeManager", manager);
			// The component's field is an array of that non-public type, which code cannot name,
			// so a one-element array of it is made with Array.CreateInstance.
			var references = System.Array.CreateInstance(reference.GetType(), 1);
			references.SetValue(reference, 0);
			Set(icons.AddComponent<ChallengeCompletionIconController>(), "references", references);

			// One account challenge of each kind.
			MacroChallenge[] macros =
			{
				Macro<KeepBalls>("KEEP_A_BALL", "Keeper", "Keep a ball in play for 15 seconds.", 1000, ("ballsRequired", 1), ("timeToKeep", 15), ("dontLoseAny", true)),
				Macro<LongGame>("LONG_GAME", "Marathon", "Play a game for 3 minutes.", 2000, ("requiredTime", 180)),
				Macro<AccountLevelChallenge>("ACCOUNT_LEVEL_1", "Regular", "Reach account level 1.", 1000, ("requiredAccountLevel", 0)),
				Macro<BeatFriendMacroChallenge>("BEAT_A_FRIEND", "Rival", "Beat a friend's high score.", 1000),
				Macro<HighWorldRankingChallenge>("WORLD_RANK_3", "Contender", "Reach world rank tier 3.", 2000, ("rankTarget", 3)),
				Macro<StatMacroChallenge>("REFLECT_20_BALLS", "Bouncer", "Hit the ball with the paddle 20 times.", 1000, ("targetStatistic", TrackedStat.BallsReflected), ("requiredValue", 20)),
				Macro<FirstVolley>("FIRST_VOLLEY", "Opening Shot", "Make a multiball brick spawn a ball before anything else happens.", 1500, ("brickHitType", System.Enum.ToObject(typeof(FirstVolley).GetNestedType("BrickType", System.Reflection.BindingFlags.NonPublic), 1))),
				Macro<FastForward>("FAST_FORWARD", "In A Hurry", "Fast-forward for 30 seconds in one game.", 1000, ("requiredTotalTime", 30)),
			};
			// The account challenges go to a manager on its own root object.
			Set(new GameObject("Macro Challenge Manager").AddComponent<MacroChallengeManager>(), "challenges", macros);
		}

		// The stats screen, shown in Stats and its detail states: a row per stat and per account
		// challenge, the score history chart, the average score and the two detail buttons.
		static void BuildStatsScreen(Transform canvas, StatDisplayDataManifest manifest)
		{
			// The screen starts inactive; StatsScreenClips switches it on and off.
			GameObject screen = Child("Stats Screen", canvas, active: false);
			// The clips component sits on a separate object because an inactive GameObject's
			// Update does not run, and it must keep watching while the screen is hidden.
			var shown = new GameObject("Stats Screen Clips").AddComponent<StatsScreenClips>();
			shown.screen = screen;
			// Reads the GameManager's private menu animator, whose GameState parameter decides
			// when the screen shows.
			shown.menu = GetField<Animator>(GameScene.GameManager, "menuAnimator");

			var display = screen.AddComponent<StatsDetailDisplay>();
			// The exit button reuses the Back button already built on the canvas, so that button
			// must exist before this runs.
			Set(display, "exitButton", canvas.Find("Back").GetComponent<Button>());
			Set(display, "statDisplayDataManifest", manifest);
			// Two scroll lists, stats and account challenges, each get a viewport with a rows
			// object inside it, wired as the display's scroll rect and item parent.
			foreach (var (list, scrollField, parentField) in new[] { ("Stat", "statScrollRect", "statItemParent"), ("Challenge", "challengeScrollRect", "challengeItemParent") })
			{
				GameObject view = Child(list + " List", screen.transform);
				var scroll = view.AddComponent<ScrollRect>();
				scroll.viewport = (RectTransform)Child(list + " Viewport", view.transform).transform;
				scroll.content = (RectTransform)Child(list + " Rows", scroll.viewport).transform;
				Set(Set(display, scrollField, scroll), parentField, scroll.content);
			}

			// Row templates start inactive and carry a button plus labels for the name and the
			// value.
			GameObject statRow = Child("Stat (Template)", screen.transform, active: false);
			var statItem = statRow.AddComponent<PlayerStatItemDisplay>();
			Set(statItem, "selectable", statRow.AddComponent<Button>());
			Set(statItem, "descriptionText", GameScene.Label("Stat Name", statRow.transform));
			Set(statItem, "valueText", GameScene.Label("Stat Value", statRow.transform));
			Set(display, "statDisplayTemplate", statItem);

			GameObject challengeRow = Child("Challenge (Template)", screen.transform, active: false);
			var challengeItem = challengeRow.AddComponent<ChallengeItemDisplay>();
			Set(challengeItem, "selectable", challengeRow.AddComponent<Button>());
			Set(challengeItem, "descriptionText", GameScene.Label("Account Challenge", challengeRow.transform));
			Set(challengeItem, "percentageText", GameScene.Label("Account Challenge Progress", challengeRow.transform));
			Set(challengeItem, "completedText", GameScene.Label("Account Challenge Complete", challengeRow.transform, "Complete!"));
			Set(display, "challengeDisplayTemplate", challengeItem);

			GameObject chart = Child("Score History", screen.transform);
			var histogram = chart.AddComponent<ScoreHistogram>();
			var area = (RectTransform)Child("Score History Area", chart.transform).transform;
			// The area where history points are placed is sized to 380 by 160 units.
			area.sizeDelta = new Vector2(380, 160);
			// The inactive point template carries an animator with a selection flag and its
			// relative X and Y, a button, a score label and its own Canvas.
			GameObject point = Child("History Point", chart.transform, active: false);
			var historyPoint = point.AddComponent<HistogramPoint>();
			Set(historyPoint, "targetAnimator", Anim(point, ("Selected", AnimatorControllerParameterType.Bool), ("relativePositionX", AnimatorControllerParameterType.Float), ("relativePositionY", AnimatorControllerParameterType.Float)));
			Set(historyPoint, "selectable", point.AddComponent<Button>());
			Set(historyPoint, "scoreText", GameScene.Label("History Score", point.transform));
			Set(historyPoint, "canvas", point.AddComponent<Canvas>());
			// The histogram gets the point template, an inactive line template and the point area.
			Set(Set(Set(histogram, "dataPointTemplate", historyPoint), "lineTemplate", Child("History Line", chart.transform, active: false)), "dataPointArea", area);

			GameObject average = Child("Average Score", screen.transform);
			var averageDisplay = average.AddComponent<ScoreAverageDisplay>();
			Set(averageDisplay, "oldAverageScoreText", GameScene.Label("Previous Average", average.transform));
			Set(averageDisplay, "newAverageScoreText", GameScene.Label("Average", average.transform));
			// The up and down arrows are the text labels ^ and v, passed as their GameObjects.
			Set(averageDisplay, "upArrow", GameScene.Label("Average Up", average.transform, "^").gameObject);
			Set(averageDisplay, "downArrow", GameScene.Label("Average Down", average.transform, "v").gameObject);

			// The two detail buttons call GameManager methods chosen by name.
			GameScene.Button("Account Level", screen.transform, GameScene.GameManager, "OpenLevelDetail");
			GameScene.Button("World Rank", screen.transform, GameScene.GameManager, "OpenRankDetail");
		}

		/// <summary>The menu animation's part for the stats screen: it is shown while the menu
		/// animator is in Stats or one of its detail states.</summary>
		sealed class StatsScreenClips : MonoBehaviour
		{
			public GameObject screen;
			public Animator menu;

			void Update()
			{
				// Polls the menu animator's GameState integer every frame; the range check counts
				// on the detail states' enum numbers lying between Stats and AccountLevelDetail,
				// and any other value hides the screen.
				int state = menu.GetInteger("GameState");
				screen.SetActive(state >= (int)GameManager.GameState.Stats && state <= (int)GameManager.GameState.AccountLevelDetail);
			}
		}
	}
}
