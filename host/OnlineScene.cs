// The scene's online parts, built in code as the engine would load them (art is left out): the
// PlayFab manager, the friend scoreboard, the world rank and account level screens and the name
// entry modal; and, once per process, what the Steam client and the PlayFab service hold before the
// game starts: what they kept in the data folder, else what they are seeded with.
using System.Collections;
using System.Collections.Generic;
using Calnetra;
using PlayFab;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.Scene;

namespace Host
{
	public static class OnlineScene
	{
		public const ulong LocalSteamId = 76561198000000001;
		public const string LocalPersonaName = "Calla";
		/// <summary>The local user's Steam friends: the first two have PlayFab accounts with these
		/// high scores, the third has none.</summary>
		public static readonly (ulong steamId, string name, int highscore)[] Friends =
		{
			(76561198000000002, "Ada", 500),
			(76561198000000003, "Bram", 50000),
			(76561198000000004, "Cato", 0),
		};
		/// <summary>The world rank tiers' lower bounds, as whole percentages of the players below.</summary>
		public static readonly int[] TierThresholds = { 0, 20, 40, 60, 70, 80, 90 };
		public static readonly string[] TierNames = { "Iron", "Bronze", "Silver", "Gold", "Platinum", "Diamond", "Champion" };

		static bool seeded;

		public static void Build()
		{
			if (!seeded)
			{
				seeded = true;
				SeedSteam();
				if (!PlayFabStandIn.Load())
					SeedPlayFab();
			}

			Transform canvas = GameScene.Canvas;
			new GameObject("PlayFab Manager").AddComponent<PlayFabManager>();
			var clips = new GameObject("Online Screen Clips").AddComponent<OnlineScreenClips>();
			clips.menu = GetField<Animator>(GameScene.GameManager, "menuAnimator");
			clips.scoreboard = BuildScoreboard(canvas);
			clips.worldRank = BuildWorldRank(canvas);
			clips.accountLevel = BuildAccountLevel(canvas);
			BuildNameEntry(canvas);
		}

		// The Steam client: the signed-in user, the friends, and, where Steam's servers hold none yet,
		// an achievement and an int progress stat for every account challenge in the scene (the
		// progress stat only where it reports progress).
		static void SeedSteam()
		{
			SteamStandIn.SetLocalUser(LocalSteamId, LocalPersonaName);
			foreach (var friend in Friends)
				SteamStandIn.AddFriend(friend.steamId, friend.name);
			if (SteamStandIn.Load())
				return;
			foreach (MacroChallenge challenge in GetField<MacroChallenge[]>(Object.FindObjectOfType<MacroChallengeManager>(), "challenges"))
			{
				SteamStandIn.DefineAchievement(challenge.ChallengeAPIName);
				if (challenge.ReportsProgress())
					SteamStandIn.DefineStat(challenge.ChallengeAPIName + "_PROGRESS");
			}
		}

		/// <summary>The PlayFab service before this player's first sign-in: the friends with accounts
		/// (linked to their Steam ids) and high scores, and the title data the world rank is read
		/// from. Tests that empty the service call it again.</summary>
		public static void SeedPlayFab()
		{
			foreach (var friend in Friends)
				if (friend.highscore > 0)
					PlayFabStandIn.AddPlayer(steamId: friend.steamId, displayName: friend.name, statistics: new Dictionary<string, int> { { TrackedStat.Highscore.ToString(), friend.highscore } });
			// The players with a score, as the title counts them: the two friends and this player.
			PlayFabStandIn.SetTitleData("GlobalScoreCount", "3");
			for (int i = 0; i < TierThresholds.Length; i++)
				PlayFabStandIn.SetTitleData("GlobalLevel-" + i, TierThresholds[i].ToString());
		}

		static Animator Anim(GameObject go, params (string name, AnimatorControllerParameterType type)[] parameters)
		{
			var animator = go.AddComponent<Animator>();
			foreach (var p in parameters)
				animator.AddParameter(p.name, p.type);
			return animator;
		}

		// The player and the friends with accounts, a row each (from a template), and a message per
		// mode.
		static GameObject BuildScoreboard(Transform canvas)
		{
			GameObject screen = Child("Friend Scoreboard", canvas, active: false);
			var scoreboard = screen.AddComponent<Scoreboard>();

			GameObject row = Child("Scoreboard Row", screen.transform, active: false);
			var entry = row.AddComponent<ScoreboardEntry>();
			System.Type groupType = typeof(ScoreboardEntry).GetNestedType("StyleGroup", System.Reflection.BindingFlags.NonPublic);
			var groups = (IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(groupType));
			foreach (ScoreboardEntry.Style style in new[] { ScoreboardEntry.Style.Self, ScoreboardEntry.Style.Other })
			{
				object group = Set(Create(groupType), "style", style);
				Set(group, "positionText", GameScene.Label(style + " Position", row.transform));
				Set(group, "nameText", GameScene.Label(style + " Name", row.transform));
				Set(group, "scoreText", GameScene.Label(style + " Score", row.transform));
				Set(group, "toggleObjects", new List<GameObject>());
				groups.Add(group);
			}
			Set(entry, "styleGroups", groups);
			Set(entry, "selectable", row.AddComponent<Button>());
			Set(entry, "chevronAnimator", Anim(Child("Row Chevron", row.transform), ("Level", AnimatorControllerParameterType.Int), ("Progress", AnimatorControllerParameterType.Float)));
			Set(scoreboard, "entryTemplate", entry);

			var messages = new List<ScoreboardMessage>();
			foreach (var (mode, text) in new[] { (Scoreboard.Mode.Offline, "Sign in to see your friends' scores."), (Scoreboard.Mode.Loading, "Loading your friends' scores..."), (Scoreboard.Mode.NoFriends, "None of your friends has a score yet."), (Scoreboard.Mode.Scores, "FRIENDS") })
			{
				TextMeshProUGUI label = GameScene.Label("Scoreboard " + mode, screen.transform, text);
				var message = label.gameObject.AddComponent<ScoreboardMessage>();
				message.ActiveMode = mode;
				messages.Add(Set(message, "text", label));
			}
			Set(scoreboard, "messages", messages);
			return screen;
		}

		// The rank's chevron and percentage, and the tooltip with the tier's name.
		static GameObject BuildWorldRank(Transform canvas)
		{
			GameObject screen = Child("World Rank Screen", canvas, active: false);
			var controller = screen.AddComponent<WorldLevelController>();
			Set(controller, "targetAnimator", Anim(Child("World Rank Chevron", screen.transform), ("Level", AnimatorControllerParameterType.Int), ("Progress", AnimatorControllerParameterType.Float)));
			Set(controller, "percentText", GameScene.Label("World Rank Percent", screen.transform));

			var names = ScriptableObject.CreateInstance<WorldRankTierNames>();
			Set(names, "names", TierNames);
			TextMeshProUGUI tooltip = GameScene.Label("World Rank Tier", screen.transform);
			Set(Set(tooltip.gameObject.AddComponent<WorldRankToolTipText>(), "tooltipText", tooltip), "names", names);
			return screen;
		}

		// The level's chevron and the level with its progress.
		static GameObject BuildAccountLevel(Transform canvas)
		{
			GameObject screen = Child("Account Level Screen", canvas, active: false);
			var controller = screen.AddComponent<AccountLevelController>();
			Set(controller, "targetAnimator", Anim(Child("Account Level Chevron", screen.transform), ("Level", AnimatorControllerParameterType.Int), ("Progress", AnimatorControllerParameterType.Float)));
			Set(controller, "levelText", GameScene.Label("Account Level Progress", screen.transform));
			return screen;
		}

		// The modal over everything, with its prompt and the name's input field.
		static void BuildNameEntry(Transform canvas)
		{
			GameObject root = Child("Name Entry", canvas);
			GameObject modal = Child("Name Entry Modal", root.transform);
			GameScene.Label("Name Entry Prompt", modal.transform, "Enter the name your friends will see:");
			GameObject field = Child("Name Input", modal.transform);
			var input = field.AddComponent<TMP_InputField>();
			Set(field.AddComponent<NameEntryField>(), "inputField", input);
			Set(Set(root.AddComponent<NameEntryModal>(), "rootToggle", modal), "targetInput", input);
		}

		/// <summary>The menu animation's part for the online screens: the friend scoreboard is shown
		/// on the stats screen and in its own detail state, the world rank and the account level each
		/// in its detail state.</summary>
		sealed class OnlineScreenClips : MonoBehaviour
		{
			public GameObject scoreboard, worldRank, accountLevel;
			public Animator menu;

			void Update()
			{
				int state = menu.GetInteger("GameState");
				scoreboard.SetActive(state == (int)GameManager.GameState.Stats || state == (int)GameManager.GameState.FriendScoreboardDetail);
				worldRank.SetActive(state == (int)GameManager.GameState.WorldRankingDetail);
				accountLevel.SetActive(state == (int)GameManager.GameState.AccountLevelDetail);
			}
		}
	}
}
