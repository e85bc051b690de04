// Stand-in for the PlayFab client SDK's PlayFabClientAPI: each call is served at once by the
// service's stand-in (PlayFabStandIn), and its result or error callback is delivered on a later
// frame by a hidden object's Update, never inside the call. Sign-in, links and display names are
// logged with their outcome, as the service's log shows them.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
	public static class PlayFabClientAPI
	{
		const int MaxUserDataKeysPerCall = 10;
		const int DefaultLeaderboardCount = 10;

		// --- Sign-in and linked identities ---
		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Serve(request, false, resultCallback, errorCallback, customData, () =>
			{
				Require(request.CustomId, nameof(request.CustomId));
				PlayFabStandIn.Account account = PlayFabStandIn.accounts.FirstOrDefault(a => a.CustomIds.Contains(request.CustomId));
				if (account == null)
				{
					if (request.CreateAccount != true)
						throw new Refusal(PlayFabErrorCode.AccountNotFound, "User not found");
					account = PlayFabStandIn.NewAccount();
					account.CustomIds.Add(request.CustomId);
					PlayFabStandIn.Save();
				}
				PlayFabStandIn.session = account;
				return new LoginResult { PlayFabId = account.PlayFabId };
			}, nameof(LoginWithCustomID));
		}

		public static void LoginWithSteam(LoginWithSteamRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Serve(request, false, resultCallback, errorCallback, customData, () =>
			{
				// The service checks the ticket with Steam; here the id is read from the ticket's
				// own bytes, so any ticket text naming a nonzero id is accepted.
				ulong steamId = SteamIdFromTicket(request.SteamTicket);
				PlayFabStandIn.Account account = PlayFabStandIn.accounts.FirstOrDefault(a => a.SteamId == steamId);
				if (account == null)
				{
					if (request.CreateAccount != true)
						throw new Refusal(PlayFabErrorCode.AccountNotFound, "User not found");
					account = PlayFabStandIn.NewAccount();
					account.SteamId = steamId;
					PlayFabStandIn.Save();
				}
				PlayFabStandIn.session = account;
				return new LoginResult { PlayFabId = account.PlayFabId };
			}, nameof(LoginWithSteam));
		}

		public static void LinkSteamAccount(LinkSteamAccountRequest request, Action<LinkSteamAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Serve(request, true, resultCallback, errorCallback, customData, () =>
			{
				ulong steamId = SteamIdFromTicket(request.SteamTicket);
				PlayFabStandIn.Account self = PlayFabStandIn.session;
				PlayFabStandIn.Account holder = PlayFabStandIn.accounts.FirstOrDefault(a => a.SteamId == steamId);
				bool force = request.ForceLink == true;
				if (holder != null && holder != self && !force)
					throw new Refusal(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "This Steam account is already linked to another player");
				if (self.SteamId != 0 && self.SteamId != steamId && !force)
					throw new Refusal(PlayFabErrorCode.AccountAlreadyLinked, "This player already has another Steam account linked");
				if (holder != null)
					holder.SteamId = 0;
				self.SteamId = steamId;
				PlayFabStandIn.Save();
				return new LinkSteamAccountResult();
			}, nameof(LinkSteamAccount));
		}

		public static void LinkCustomID(LinkCustomIDRequest request, Action<LinkCustomIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Serve(request, true, resultCallback, errorCallback, customData, () =>
			{
				Require(request.CustomId, nameof(request.CustomId));
				PlayFabStandIn.Account self = PlayFabStandIn.session;
				PlayFabStandIn.Account holder = PlayFabStandIn.accounts.FirstOrDefault(a => a.CustomIds.Contains(request.CustomId));
				if (holder != null && holder != self)
				{
					if (request.ForceLink != true)
						throw new Refusal(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "This custom id is already linked to another player");
					holder.CustomIds.Remove(request.CustomId);
				}
				self.CustomIds.Add(request.CustomId);
				PlayFabStandIn.Save();
				return new LinkCustomIDResult();
			}, nameof(LinkCustomID));
		}

		// --- Display name ---
		public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Serve(request, true, resultCallback, errorCallback, customData, () =>
			{
				Require(request.DisplayName, nameof(request.DisplayName));
				PlayFabStandIn.session.DisplayName = request.DisplayName;
				PlayFabStandIn.Save();
				return new UpdateUserTitleDisplayNameResult();
			}, nameof(UpdateUserTitleDisplayName) + " \"" + request?.DisplayName + "\"");
		}

		public static void GetPlayerProfile(GetPlayerProfileRequest request, Action<GetPlayerProfileResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Serve(request, true, resultCallback, errorCallback, customData, () =>
			{
				PlayFabStandIn.Account account = request.PlayFabId == null ? PlayFabStandIn.session
					: PlayFabStandIn.accounts.FirstOrDefault(a => a.PlayFabId == request.PlayFabId) ?? throw new Refusal(PlayFabErrorCode.AccountNotFound, "User not found");
				// Only the display name is filled in; the service's profile also carries other
				// fields, such as PlayerId.
				return new GetPlayerProfileResult { PlayerProfile = new PlayerProfileModel { DisplayName = account.DisplayName } };
			});
		}

		// --- User data ---
		public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Serve(request, true, resultCallback, errorCallback, customData, () =>
			{
				var data = new Dictionary<string, UserDataRecord>();
				// Records carry only Value here; the service's records also hold LastUpdated and
				// Permission.
				foreach (var pair in PlayFabStandIn.session.UserData)
					if (request.Keys == null || request.Keys.Contains(pair.Key))
						data[pair.Key] = new UserDataRecord { Value = pair.Value };
				return new GetUserDataResult { Data = data };
			});
		}

		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Serve(request, true, resultCallback, errorCallback, customData, () =>
			{
				if (request.Data == null)
					throw new Refusal(PlayFabErrorCode.InvalidParams, "Invalid input parameters", nameof(request.Data), "Data is required");
				if (request.Data.Count > MaxUserDataKeysPerCall)
					throw new Refusal(PlayFabErrorCode.InvalidParams, "Invalid input parameters", nameof(request.Data),
						"At most " + MaxUserDataKeysPerCall + " keys may be updated in one call; " + request.Data.Count + " were sent");
				Dictionary<string, string> userData = PlayFabStandIn.session.UserData;
				foreach (var pair in request.Data)
					if (pair.Value == null)
						userData.Remove(pair.Key);
					else
						userData[pair.Key] = pair.Value;
				PlayFabStandIn.Save();
				return new UpdateUserDataResult();
			});
		}

		// --- Statistics and leaderboards ---
		public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Serve(request, true, resultCallback, errorCallback, customData, () =>
			{
				var stored = PlayFabStandIn.session.Statistics;
				IEnumerable<string> names = request.StatisticNames == null || request.StatisticNames.Count == 0
					? stored.Keys
					: request.StatisticNames.Distinct().Where(stored.ContainsKey);
				return new GetPlayerStatisticsResult
				{
					Statistics = names.Select(n => new StatisticValue { StatisticName = n, Value = stored[n].Value }).ToList()
				};
			});
		}

		public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Serve(request, true, resultCallback, errorCallback, customData, () =>
			{
				if (request.Statistics == null || request.Statistics.Count == 0)
					throw new Refusal(PlayFabErrorCode.InvalidParams, "Invalid input parameters", nameof(request.Statistics), "At least one statistic is required");
				foreach (StatisticUpdate update in request.Statistics)
					Require(update?.StatisticName, nameof(StatisticUpdate.StatisticName));
				foreach (StatisticUpdate update in request.Statistics)
					PlayFabStandIn.SetStatistic(PlayFabStandIn.session, update.StatisticName, update.Value);
				PlayFabStandIn.Save();
				return new UpdatePlayerStatisticsResult();
			});
		}

		/// <summary>Ranks every player who has the statistic, and the signed-in player (at 0 if
		/// without it), best first, equal values by who reached them first; returns up to
		/// MaxResultsCount entries centred on the signed-in player.</summary>
		public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Serve(request, true, resultCallback, errorCallback, customData, () =>
			{
				Require(request.StatisticName, nameof(request.StatisticName));
				int count = request.MaxResultsCount ?? DefaultLeaderboardCount;
				if (count < 1)
					throw new Refusal(PlayFabErrorCode.InvalidParams, "Invalid input parameters", nameof(request.MaxResultsCount), "Must be at least 1");
				string name = request.StatisticName;
				PlayFabStandIn.Account self = PlayFabStandIn.session;
				var ranked = PlayFabStandIn.accounts
					.Where(a => a == self || a.Statistics.ContainsKey(name))
					.Select(a => (account: a, statistic: a.Statistics.TryGetValue(name, out var s) ? s : new PlayFabStandIn.Statistic { Stamp = long.MaxValue }))
					.OrderByDescending(r => r.statistic.Value)
					.ThenBy(r => r.statistic.Stamp)
					.ToList();
				int own = ranked.FindIndex(r => r.account == self);
				int first = Math.Max(0, Math.Min(own - count / 2, ranked.Count - count));
				return new GetLeaderboardAroundPlayerResult
				{
					Leaderboard = ranked.Skip(first).Take(count).Select((r, i) => new PlayerLeaderboardEntry
					{
						PlayFabId = r.account.PlayFabId,
						DisplayName = r.account.DisplayName,
						StatValue = r.statistic.Value,
						Position = first + i
					}).ToList()
				};
			});
		}

		// --- Steam friends ---
		public static void GetPlayFabIDsFromSteamIDs(GetPlayFabIDsFromSteamIDsRequest request, Action<GetPlayFabIDsFromSteamIDsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Serve(request, true, resultCallback, errorCallback, customData, () =>
			{
				if (request.SteamStringIDs == null)
					throw new Refusal(PlayFabErrorCode.InvalidParams, "Invalid input parameters", nameof(request.SteamStringIDs), "SteamStringIDs is required");
				return new GetPlayFabIDsFromSteamIDsResult
				{
					Data = request.SteamStringIDs.Select(s => new SteamPlayFabIdPair
					{
						SteamStringId = s,
						PlayFabId = ulong.TryParse(s, out ulong steamId) ? PlayFabStandIn.FindBySteamId(steamId) : null
					}).ToList()
				};
			});
		}

		// --- Title data ---
		public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			// Every title data entry is returned; the service filters by the request's Keys, which
			// this stub does not read.
			Serve(request, true, resultCallback, errorCallback, customData, () =>
				new GetTitleDataResult { Data = new Dictionary<string, string>(PlayFabStandIn.titleData) });
		}

		// --- Serving a call ---
		sealed class Refusal : Exception
		{
			public readonly PlayFabErrorCode Code;
			public readonly Dictionary<string, List<string>> Details;

			public Refusal(PlayFabErrorCode code, string message, string field = null, string detail = null) : base(message)
			{
				Code = code;
				if (field != null)
					Details = new Dictionary<string, List<string>> { { field, new List<string> { detail } } };
			}
		}

		static void Require(string value, string field)
		{
			if (string.IsNullOrEmpty(value))
				throw new Refusal(PlayFabErrorCode.InvalidParams, "Invalid input parameters", field, field + " is required");
		}

		/// <summary>A Steam ticket is the hex of the bytes the Steam stand-in wrote: the first 8 are
		/// the Steam id, little-endian.</summary>
		static ulong SteamIdFromTicket(string ticket)
		{
			byte[] bytes = null;
			try { bytes = Convert.FromHexString(ticket ?? ""); }
			catch (FormatException) { }
			ulong steamId = bytes != null && bytes.Length >= 8 ? BinaryPrimitives.ReadUInt64LittleEndian(bytes) : 0;
			if (steamId == 0)
				throw new Refusal(PlayFabErrorCode.InvalidSteamTicket, "Steam API AuthenticateUserTicket error: invalid ticket");
			return steamId;
		}

		/// <summary>Answers the call now and queues its callback for a later frame. Calls given a
		/// name to log (sign-in, links, the display name) are logged with their outcome, as the
		/// service's own log would show them.</summary>
		static void Serve<TResult>(object request, bool needsLogin, Action<TResult> resultCallback, Action<PlayFabError> errorCallback, object customData, Func<TResult> answer, string logAs = null)
			where TResult : PlayFabResultCommon
		{
			TResult result = null;
			PlayFabError error = null;
			if (request == null)
				error = new PlayFabError { Error = PlayFabErrorCode.InvalidParams, ErrorMessage = "The request is missing" };
			else if (needsLogin && PlayFabStandIn.session == null)
				error = new PlayFabError { Error = PlayFabErrorCode.NotAuthenticated, ErrorMessage = "Must be logged in to call this method" };
			else
			{
				try { result = answer(); }
				catch (Refusal refusal)
				{
					error = new PlayFabError { Error = refusal.Code, ErrorMessage = refusal.Message, ErrorDetails = refusal.Details };
				}
			}

			if (logAs != null)
				Debug.Log("PlayFab " + logAs + ": " + (result != null ? "player " + PlayFabStandIn.session.PlayFabId : error.ToString()));
			if (result != null)
			{
				result.CustomData = customData;
				Enqueue(() => resultCallback?.Invoke(result));
			}
			else
			{
				error.CustomData = customData;
				Enqueue(() => errorCallback?.Invoke(error));
			}
		}

		// --- Delivery on a later frame ---
		static readonly List<(int frame, Action deliver)> pending = new List<(int, Action)>();
		static GameObject pumpObject;

		static void Enqueue(Action deliver)
		{
			if (pumpObject == null)
			{
				pumpObject = new GameObject("PlayFabCallbacks");
				UnityEngine.Object.DontDestroyOnLoad(pumpObject);
				pumpObject.AddComponent<CallbackPump>();
			}
			pending.Add((Time.frameCount, deliver));
		}

		internal static void DropPending() => pending.Clear();

		/// <summary>Delivers, in call order, what was queued before this frame; what the callbacks
		/// call in turn waits for the next frame.</summary>
		static void DeliverPending()
		{
			int frame = Time.frameCount;
			var due = pending.Where(p => p.frame != frame).ToList();
			pending.RemoveAll(p => p.frame != frame);
			foreach (var entry in due)
			{
				try { entry.deliver(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		sealed class CallbackPump : MonoBehaviour
		{
			void Update() => DeliverPending();
		}
	}
}
