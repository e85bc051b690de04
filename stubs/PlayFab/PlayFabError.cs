// Stand-in for the PlayFab client SDK's error: what an error callback receives when the service
// refuses a call.
using System.Collections.Generic;

namespace PlayFab
{
	public enum PlayFabErrorCode
	{
		Unknown,
		ServiceUnavailable,
		InvalidParams,
		NotAuthenticated,
		AccountNotFound,
		InvalidSteamTicket,
		AccountAlreadyLinked,
		LinkedAccountAlreadyClaimed
	}

	public class PlayFabError
	{
		public PlayFabErrorCode Error;
		public string ErrorMessage;
		/// <summary>Per request field, what was wrong with it; null when no field is to blame.</summary>
		public Dictionary<string, List<string>> ErrorDetails;
		/// <summary>The customData the call was made with.</summary>
		public object CustomData;

		public override string ToString() => Error + ": " + ErrorMessage;
	}
}
