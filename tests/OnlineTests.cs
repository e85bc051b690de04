using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Calnetra;
using Host;
using PlayFab;
using Steamworks;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class OnlineTests
	{
		static string FriendId(int index) => PlayFabStandIn.FindBySteamId(OnlineScene.Friends[index].steamId);

		/// <summary>A fresh scene, signed in.</summary>
		static Run SignedIn()
		{
			return Run.Game();
		}

		/// <summary>The connection to the service drops, as its error reports; the game signs in
		/// again. Returns what the service logged meanwhile.</summary>
		static string SignInAgain(Run run)
		{
			var log = new System.Text.StringBuilder();
			Application.LogCallback logged = (text, trace, type) => log.AppendLine(text);
			Application.logMessageReceived += logged;
			PlayFabManager.UnhandledPlayFabError(new PlayFabError { Error = PlayFabErrorCode.ServiceUnavailable, ErrorMessage = "Connection lost" });
			for (int i = 0; i < 50 && !PlayFabManager.IsLoggedIn; i++)
				run.Type("wait 0.1");
			run.Type("wait 0.3");
			Application.logMessageReceived -= logged;
			return log.ToString();
		}

		[Fact]
		public void SignInTriesTheMachineIdThenTheDeviceGuidThenSteamAndLinksThemToTheSteamAccount()
		{
			var run = SignedIn();
			string machineId = SystemInfo.deviceUniqueIdentifier + "-" + System.Environment.UserName.GetHashCode();
			string guid = PlayerPrefs.GetString("Custom Device GUID");
			Assert.Equal(PlayFabManager.PlayFabID, PlayFabStandIn.FindBySteamId(OnlineScene.LocalSteamId));
			Assert.Equal(PlayFabManager.PlayFabID, PlayFabStandIn.FindByCustomId(machineId));

			// A service where the device GUID signs in to one player and the Steam account to another.
			PlayFabStandIn.Reset();
			OnlineScene.SeedPlayFab();
			PlayFabStandIn.AddPlayer(customId: guid);
			string steamPlayer = PlayFabStandIn.AddPlayer(steamId: OnlineScene.LocalSteamId, statistics: new Dictionary<string, int> { { "Highscore", 1234 } });
			var seen = new List<string>();
			System.Action loggedIn = () => seen.Add(PlayFabManager.PlayFabID);
			PlayFabManager.OnLoggedIn += loggedIn;
			string log = SignInAgain(run);
			PlayFabManager.OnLoggedIn -= loggedIn;
			// Who listens to the sign-in finds the player signed in to.
			Assert.Equal(new[] { steamPlayer }, seen);
			Assert.Matches(@"LoginWithCustomID: AccountNotFound[^\n]*\n(.*\n)*PlayFab LoginWithCustomID: player[^\n]*\n(.*\n)*PlayFab LinkSteamAccount: LinkedAccountAlreadyClaimed(.*\n)*PlayFab LoginWithSteam: player " + steamPlayer, log);
			Assert.Equal(steamPlayer, PlayFabManager.PlayFabID);
			Assert.Equal(steamPlayer, PlayFabStandIn.FindByCustomId(machineId));
			Assert.Equal(steamPlayer, PlayFabStandIn.FindByCustomId(guid));
			Assert.Equal(1234, PlayFabStatManager.GetStatValue(TrackedStat.Highscore));

			log = SignInAgain(run);
			Assert.Contains("LoginWithCustomID: player " + steamPlayer, log);
			Assert.DoesNotContain("LoginWithSteam", log);
		}

		[Fact]
		public void NameTypedInTheModalIsTheDisplayNameAndSigningInAgainKeepsIt()
		{
			var run = SignedIn();
			PlayerPrefs.SetInt("ModalShown", 0);
			run.Type("wait 0.1");
			Assert.NotNull(GameObject.Find("Name Entry Modal"));
			run.Type("type Ada's Rival", "press Return", "wait 0.2");
			Assert.Equal("Ada's Rival", PlayFabStandIn.GetDisplayName(PlayFabManager.PlayFabID));
			Assert.Null(GameObject.Find("Name Entry Modal"));
			// The scoreboard shown fetches the rows again, with the name.
			Assert.Contains("[Self Name] Ada's Rival", run.Type("click Stats", "wait 0.2"));
			run.Type("click Back");

			SignInAgain(run);
			Assert.Equal("Ada's Rival", PlayFabStandIn.GetDisplayName(PlayFabManager.PlayFabID));
			Assert.Equal("Ada's Rival", Scene.GetField<TMP_InputField>(GameObject.Find("Name Entry").GetComponent<NameEntryModal>(), "targetInput").text);

			// The scene loaded again wakes the name field while the name is known.
			SignedIn();
			Assert.Equal("Ada's Rival", PlayFabStandIn.GetDisplayName(PlayFabManager.PlayFabID));
		}

		[Fact]
		public void FriendsAreTheSteamFriendsWithAnAccount()
		{
			SignedIn();
			Assert.Equal(OnlineScene.Friends.Take(2).Select(f => f.steamId.ToString()), PlayFabFriendsManager.FriendPlayfabIDs.Select(f => f.SteamStringId));
			Assert.Equal(OnlineScene.Friends[0].steamId.ToString(), PlayFabFriendsManager.GetSteamIDFromPlayfabId(FriendId(0)));
		}

		[Fact]
		public void RoundThatPassesOneFriendPutsThePlayerBetweenTheFriendsAndRanksThePlayer()
		{
			// The challenge is not yet complete on the server either; the scene loaded after that
			// reads the flags afresh.
			SignedIn();
			PlayFabStandIn.SetUserData(PlayFabManager.PlayFabID, "BEAT_A_FRIEND", null);
			var run = SignedIn();
			var beaten = new List<string>();
			System.Action<MacroChallenge> completed = c => beaten.Add((c as BeatFriendMacroChallenge)?.FriendName);
			MacroChallengeManager.OnChallengeComplete += completed;
			// The player's record starts below Ada's, the last on the scoreboard shown; the round
			// scores past it and ends.
			PlayFabStatManager.SetStat(TrackedStat.Highscore, 0);
			PlayFabStandIn.SetStatistic(PlayFabManager.PlayFabID, "Highscore", 0);
			run.Type("click Stats", "wait 0.2", "click Back", "wait 0.2");
			run.Type("click Start", "wait 0.5", "press A_1", "wait 0.5");
			GameManager.AddPoints(OnlineScene.Friends[0].highscore + 100);
			GameManager.EndGame();
			string postGame = "";
			for (int i = 0; i < 10 && GameManager.CurrentGameState != GameManager.GameState.PostGame; i++)
				postGame += run.Type("wait 0.5");
			postGame += run.Type("wait 0.5");
			Assert.Contains("[Celebration] You got a new high score, and beat a friend's high score too!", postGame);
			int highscore = PlayFabStatManager.GetStatValue(TrackedStat.Highscore);
			Assert.InRange(highscore, OnlineScene.Friends[0].highscore + 1, OnlineScene.Friends[1].highscore - 1);
			Assert.Equal(highscore, PlayFabStandIn.GetStatistics(PlayFabManager.PlayFabID)["Highscore"]);

			Assert.Equal(new[] { FriendId(1), PlayFabManager.PlayFabID, FriendId(0) }, Scoreboard.FriendScores.Select(e => e.PlayFabId));
			Assert.Contains("[Self Score] " + highscore.ToString("N0"), run.Type("click Stats", "wait 0.2"));
			string screen = run.Type("click World Rank", "wait 0.2");
			Assert.Contains("[World Rank Percent] You are in the top 50.0% of all players!", screen);
			Assert.Contains("[World Rank Tier] WORLD RANKING\nSilver TIER", screen);

			// The challenge is judged on the scores fetched when the round ended.
			MacroChallengeManager.OnChallengeComplete -= completed;
			var beatFriend = Enumerable.Range(0, MacroChallengeManager.ChallengeCount).Select(MacroChallengeManager.GetChallenge).OfType<BeatFriendMacroChallenge>().Single();
			Assert.Contains("Ada", beaten);
			Assert.Equal(100, beatFriend.CheckProgress());
			Assert.True(SteamStandIn.IsAchievementStored(beatFriend.ChallengeAPIName));
		}

		[Fact]
		public void AccountLevelScreenShowsTheLevelAndTheProgressFromTheTotalScore()
		{
			var run = SignedIn();
			run.Type("click Stats", "wait 0.2", "click Account Level", "wait 0.2");
			PlayFabStatManager.SetStat(TrackedStat.TotalScore, 30000);
			Assert.Contains("[Account Level Progress] Account level 1, 10% of the way to level 2", run.Type("wait 0.1"));
		}

		[Fact]
		public void RankTierComesFromTheTitleDataThresholdsAndThePosition()
		{
			SignedIn();
			// Three players have a score: the first is above all others, the second above half.
			WorldLevelController.RankData top = WorldLevelController.GetRankData(0, 0), middle = WorldLevelController.GetRankData(1, 0);
			Assert.Equal((6, 1f), (top.Level, top.Progress));
			Assert.Equal(2, middle.Level);
			Assert.Equal(0.5f, middle.Progress, 3);
			Assert.Equal(0, WorldLevelController.GetRankData(2, 0).Level);
		}
	}
}
