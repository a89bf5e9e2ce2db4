/*
 * Signs a player in to PlayFab with a custom ID and then fetches a Photon authentication token,
 * sending both as JSON POST requests through BestHTTP. Results are kept in _stateCache per custom
 * ID, using SESSION_EXPIRY_TIME as the expiry. Because getPhotonToken reads the session ticket
 * from that cache, login must succeed first. Each method reports through a callback that receives
 * the user id plus the ticket or token, or two nulls on any failure.
 */
using System;
using Newtonsoft.Json;
using BestHTTP;
using System.Text;
using GaltaRio.ToolBox.Common.Utilities;
using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;
using PlayFab;

namespace GaltaRio.Ludo.Gameplay
{
	public static class PlayfabHelpers
	{
		/// <summary>
		/// These request and response classes are serialized to and from the JSON bodies, so field
		/// names must match the JSON keys.
		/// </summary>
		private class BaseRequest
		{
			public string TitleId;
		}

		private class BasePayload
		{
			public string PlayFabId = string.Empty;
			public string SessionTicket = string.Empty;
			public string PhotonCustomAuthenticationToken = string.Empty;
		}

		/// <summary>
		/// Code is the status inside the JSON body and is checked separately from the HTTP status
		/// code.
		/// </summary>
		private class BaseResponse
		{
			public int Code;
			public string Status;

			/// <summary>
			/// Maps the JSON "Data" object onto Payload.
			/// </summary>
			[JsonProperty("Data")]
			public BasePayload Payload;
		}

		private class CustomLoginRequest : BaseRequest
		{
			public string CustomId;
			public bool CreateAccount;
		}

		private class CustomLoginResponse : BaseResponse {}

		private class PhotonTokenRequest
		{
			public string PhotonApplicationId;
		}

		private class PhotonTokenResponse : BaseResponse {}

		/// <summary>
		/// Holds one cache entry per custom ID. PhotonToken stays empty until getPhotonToken fills
		/// it in on the same object.
		/// </summary>
		private class SessionInfo
		{
			public string UserId = string.Empty;
			public string SessionTicket = string.Empty;
			public string PhotonToken = string.Empty;
			public override string ToString() { return JsonConvert.SerializeObject(this); }
		}

		/// <summary>
		/// Passed to _stateCache each time an entry is added, both after login and after a token
		/// fetch.
		/// </summary>
		private const int SESSION_EXPIRY_TIME = 3600;
		
		
		private static Cache< SessionInfo > _stateCache = new Cache< SessionInfo >();
		
		public static void login(string aCustomId, Action< string, string > aCallback)
		{
			// A cached session skips the network call, so the callback runs before login returns.
			if (_stateCache.hasKey(aCustomId))
			{
				var lInfo = _stateCache.getValue(aCustomId);
				Logger.Log.Info("HELPERS: PLAYFAB: LOGIN: {0}: CACHED => userId={1}", aCustomId, lInfo.UserId);
				aCallback?.Invoke(lInfo.UserId, lInfo.SessionTicket);
				return;
			}
			
			var lLoginReqUri = new Uri(string.Format("https://{0}.playfabapi.com/Client/LoginWithCustomID", PlayFabSettings.TitleId));
			// CreateAccount asks PlayFab to create an account when the custom ID is new.
			var lLoginReqDataText = JsonConvert.SerializeObject(new CustomLoginRequest()
			{
				TitleId = PlayFabSettings.TitleId,
				CustomId = aCustomId,
				CreateAccount = true
			});
			
			
			var loginReq = new HTTPRequest(lLoginReqUri);
			loginReq.MethodType = HTTPMethods.Post;
            loginReq.SetHeader("Content-Type", "application/json");
			loginReq.RawData = Encoding.UTF8.GetBytes (lLoginReqDataText);

			// Runs when BestHTTP finishes. A null response means no reply arrived, and the error
			// is then read from loginReq.Exception.
			loginReq.Callback = (req, resp) =>
			{
				if (resp != null)
				{
					if (resp.StatusCode == 200)
					{
						var lRespText = resp.DataAsText;
						var lRespJson = JsonConvert.DeserializeObject< CustomLoginResponse >(lRespText);
						
						// Only a body Code of 200 caches the session; any other code still reaches
						// the callback, as two nulls.
						if (lRespJson.Code == 200)
						{
							Logger.Log.Info("HELPERS: PLAYFAB: LOGIN: {0}: RESPONSE => {1}", aCustomId, resp.StatusCode);

							var lInfo = new SessionInfo();
							
							lInfo.UserId = lRespJson.Payload.PlayFabId;
							lInfo.SessionTicket = lRespJson.Payload.SessionTicket;
							
							_stateCache.add(aCustomId, lInfo, SESSION_EXPIRY_TIME);
							
							aCallback?.Invoke(lInfo.UserId, lInfo.SessionTicket);
						}
						else
						{
							Logger.Log.Error("HELPERS: PLAYFAB: LOGIN: {0}: Failed => {1} {2}", aCustomId, lRespJson.Code, lRespJson.Status);
							aCallback?.Invoke(null, null);
						}
					}
					else
					{
						Logger.Log.Error("HELPERS: PLAYFAB: LOGIN: {0}: Failed => {1} {2}\n{3}", aCustomId, resp.StatusCode, resp.Message, resp.DataAsText);
						aCallback?.Invoke(null, null);
					}
				}
				else
				{
					Logger.Log.Error("HELPERS: PLAYFAB: LOGIN: {0}: Failed =>\n{1}", aCustomId, loginReq.Exception?.ToString());
					aCallback?.Invoke(null, null);
				}
			};
			
			loginReq.Send ();
		}
		
		public static void getPhotonToken(string aCustomId, string aPhotonAppId, Action< string, string > aCallback)
		{
			var lSession = _stateCache.getValue(aCustomId);
			
			// A cached token is reused only when the session exists and already holds a non-empty
			// PhotonToken; a fresh login entry always has it empty.
			if (lSession != null && !string.IsNullOrEmpty(lSession.PhotonToken))
			{
				lSession = _stateCache.getValue(aCustomId);

				Logger.Log.Info("HELPERS: PLAYFAB: PHOTON: {0}: CACHED => uid={1}", aPhotonAppId, aCustomId);
				aCallback?.Invoke(lSession.UserId, lSession.PhotonToken);
				return;
			}
			
			// Without a cached login there is no session ticket to authenticate with, so the call
			// fails at once.
			if (lSession == null)
			{
				Logger.Log.Error("HELPERS: PLAYFAB: PHOTON: {0}: Player is not logged-in => {1}!", aPhotonAppId, aCustomId);
				aCallback?.Invoke(null, null);
				return;
			}
			
			var lTokenReqUri = new Uri(string.Format("https://{0}.playfabapi.com/Client/GetPhotonAuthenticationToken", PlayFabSettings.TitleId));
			var lTokenReqDataText = JsonConvert.SerializeObject(new PhotonTokenRequest()
			{
				PhotonApplicationId = aPhotonAppId
			});
			
			
			var tokenReq = new HTTPRequest(lTokenReqUri);
			tokenReq.MethodType = HTTPMethods.Post;
            tokenReq.SetHeader("Content-Type", "application/json");
			// The session ticket obtained by login authenticates this request through the
			// X-Authentication header.
			tokenReq.SetHeader("X-Authentication", lSession.SessionTicket);
			tokenReq.RawData = Encoding.UTF8.GetBytes (lTokenReqDataText);
			
			tokenReq.Callback = (req, resp) =>
			{
				if (resp != null)
				{
					if (resp.StatusCode == 200)
					{
						var lRespText = resp.DataAsText;
						var lRespJson = JsonConvert.DeserializeObject< PhotonTokenResponse >(lRespText);
						
						if (lRespJson.Code == 200)
						{
							Logger.Log.Info("HELPERS: PLAYFAB: PHOTON: {0}: {1}: RESPONSE => {2}", 
							          		aPhotonAppId, aCustomId, resp.StatusCode);

							// Stores the token in the cached SessionInfo and adds the entry again
							// with SESSION_EXPIRY_TIME, so later calls reuse it.
							lSession.PhotonToken = lRespJson.Payload.PhotonCustomAuthenticationToken;
							_stateCache.add(aCustomId, lSession, SESSION_EXPIRY_TIME);

							aCallback?.Invoke(lSession.UserId, lSession.PhotonToken);
						}
						else
						{
							Logger.Log.Error("HELPERS: PLAYFAB: PHOTON: {0}: {1}: Failed => {2} {3}", aPhotonAppId, aCustomId, lRespJson.Code, lRespJson.Status);
							aCallback?.Invoke(null, null);
						}
					}
					else
					{
						Logger.Log.Error("HELPERS: PLAYFAB: PHOTON: {0}: Failed => {1} {2}", aPhotonAppId, resp.StatusCode, resp.Message);
						aCallback?.Invoke(null, null);
					}
				}
				else
				{
					Logger.Log.Error("HELPERS: PLAYFAB: LOGIN: {0}: {1}: Failed =>\n{2}", aPhotonAppId, aCustomId, tokenReq.Exception?.ToString());
					aCallback?.Invoke(null, null);
				}
			};
			
			tokenReq.Send ();
		}
	}
}
