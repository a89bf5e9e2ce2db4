// Stand-in for the PlayFab client SDK (PlayFabSettings, PlayFabClientAPI, ClientModels, Json.JsonWrapper):
// each call is POSTed to the stand-in server's PlayFab REST route /playfab/Client/{Op}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using StandIn.Services;

namespace PlayFab
{
	public static class PlayFabSettings
	{
		public static string TitleId = "LUDO";
	}

	public class PlayFabError
	{
		public int HttpCode;
		public string HttpStatus;
		public string Error;
		public int ErrorCode;
		public string ErrorMessage;
		public override string ToString() { return HttpCode + " " + Error + ": " + ErrorMessage; }
	}

	public static class PlayFabClientAPI
	{
		private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
		{
			NullValueHandling = NullValueHandling.Ignore,
			Converters = { new StringEnumConverter() }
		};
		private static string s_sessionTicket;

		static PlayFabClientAPI()
		{
			// Clears the stored login when the simulated engine resets. Without this, a ticket
			// from the previous run would be sent as X-Authentication.
			UnityEngine.StandIn.Engine.Resetting += () => s_sessionTicket = null;
		}

		/// <summary>POSTs the request like the REST API; the envelope's data or error reaches a callback on the main thread.</summary>
		private static void Call<TResult>(string op, object request, Action<TResult> onResult, Action<PlayFabError> onError)
		{
			StandInConnection.Post("/playfab/Client/" + op, JsonConvert.SerializeObject(request, s_settings), (status, text) =>
			{
				JObject envelope = null;
				// A body that is not JSON, such as an unreachable server, gives an error with
				// HttpCode set to the transport status (0 when unreachable), Error
				// "ServiceUnavailable" and the raw text as ErrorMessage. Error is a string here,
				// where the SDK uses an error-code enum.
				try { envelope = JObject.Parse(text); } catch (Exception) {}
				// Only an envelope whose code is 200 counts as success. Its data member is
				// converted to TResult, and the callback runs on the main thread through
				// StandInConnection.
				if ((int?)envelope?["code"] == 200) { onResult?.Invoke(envelope["data"].ToObject<TResult>()); return; }
				onError?.Invoke(new PlayFabError
				{
					HttpCode = (int?)envelope?["code"] ?? status, HttpStatus = (string)envelope?["status"], Error = (string)envelope?["error"] ?? "ServiceUnavailable",
					ErrorCode = (int?)envelope?["errorCode"] ?? 0, ErrorMessage = (string)envelope?["errorMessage"] ?? text
				});
			}, s_sessionTicket);
		}

		private static void Login(string op, object request, Action<LoginResult> onResult, Action<PlayFabError> onError)
		{
			Call<LoginResult>(op, request, r => { s_sessionTicket = r.SessionTicket; onResult?.Invoke(r); }, onError);
		}

		public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) { Login("LoginWithAndroidDeviceID", request, resultCallback, errorCallback); }
		public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) { Login("LoginWithFacebook", request, resultCallback, errorCallback); }
		public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) { Login("LoginWithGoogleAccount", request, resultCallback, errorCallback); }
		public static void GetPhotonAuthenticationToken(GetPhotonAuthenticationTokenRequest request, Action<GetPhotonAuthenticationTokenResult> resultCallback, Action<PlayFabError> errorCallback) { Call("GetPhotonAuthenticationToken", request, resultCallback, errorCallback); }
		public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback) { Call("UpdateUserTitleDisplayName", request, resultCallback, errorCallback); }
		public static void UpdateAvatarUrl(UpdateAvatarUrlRequest request, Action<EmptyResult> resultCallback, Action<PlayFabError> errorCallback) { Call("UpdateAvatarUrl", request, resultCallback, errorCallback); }
		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback) { Call("UpdateUserData", request, resultCallback, errorCallback); }
		public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback) { Call("GetUserInventory", request, resultCallback, errorCallback); }
		public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback) { Call("GetFriendsList", request, resultCallback, errorCallback); }
		public static void GetPlayerCombinedInfo(GetPlayerCombinedInfoRequest request, Action<GetPlayerCombinedInfoResult> resultCallback, Action<PlayFabError> errorCallback) { Call("GetPlayerCombinedInfo", request, resultCallback, errorCallback); }
		public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback) { Call("GetCatalogItems", request, resultCallback, errorCallback); }
		public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback) { Call("ValidateGooglePlayPurchase", request, resultCallback, errorCallback); }
	}
}

namespace PlayFab.Json
{
	public static class JsonWrapper
	{
		public static string SerializeObject(object obj) { return JsonConvert.SerializeObject(obj, new StringEnumConverter()); }

		/// <summary>Objects become Dictionary&lt;string,object&gt;, arrays List&lt;object&gt;, integers long; date strings stay strings.</summary>
		public static object DeserializeObject(string json)
		{
			using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
				return Plain(JToken.ReadFrom(reader));
		}

		private static object Plain(JToken token)
		{
			switch (token)
			{
				case JObject o: return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
				case JArray a: return a.Select(Plain).ToList();
				case JValue v: return v.Value;
				default: return null;
			}
		}
	}
}

namespace PlayFab.ClientModels
{
	public enum UserDataPermission { Private, Public }

	public class PlayerProfileViewConstraints { public bool ShowDisplayName, ShowAvatarUrl, ShowLastLogin, ShowStatistics; }

	/// <summary>
	/// These model classes carry only some of the SDK's members. JSON members with no matching
	/// field here are dropped when the answer is converted.
	/// </summary>
	public class GetPlayerCombinedInfoRequestParams
	{
		public bool GetUserAccountInfo, GetPlayerProfile, GetPlayerStatistics, GetTitleData, GetUserData, GetUserReadOnlyData, GetUserVirtualCurrency, GetUserInventory;
		public List<string> UserReadOnlyDataKeys;
		public PlayerProfileViewConstraints ProfileConstraints;
	}

	public class LoginWithAndroidDeviceIDRequest { public string AndroidDeviceId, AndroidDevice, OS; public bool? CreateAccount; public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
	public class LoginWithFacebookRequest { public string AccessToken; public bool? CreateAccount; public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
	public class LoginWithGoogleAccountRequest { public string ServerAuthCode; public bool? CreateAccount; public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
	public class GetPhotonAuthenticationTokenRequest { public string PhotonApplicationId; }
	public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
	public class UpdateAvatarUrlRequest { public string ImageUrl; }
	public class UpdateUserDataRequest { public Dictionary<string, string> Data; public List<string> KeysToRemove; public UserDataPermission? Permission; }
	public class GetUserInventoryRequest {}
	public class GetFriendsListRequest { public bool? IncludeFacebookFriends; }
	public class GetPlayerCombinedInfoRequest { public string PlayFabId; public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
	public class GetCatalogItemsRequest { public string CatalogVersion; }
	public class ValidateGooglePlayPurchaseRequest { public string ReceiptJson, Signature; }

	public class UserDataRecord { public string Value; }
	public class StatisticValue { public string StatisticName; public int Value; }
	public class StatisticModel { public string Name; public int Value; }
	public class ItemInstance { public string ItemInstanceId, ItemId, DisplayName; public DateTime? PurchaseDate, Expiration; }
	public class UserTitleInfo { public string DisplayName, AvatarUrl; }
	public class UserAccountInfo { public UserTitleInfo TitleInfo; }
	public class PlayerProfileModel { public string DisplayName, AvatarUrl; public DateTime? LastLogin; public List<StatisticModel> Statistics; }
	public class FriendInfo { public string FriendPlayFabId; }

	public class GetPlayerCombinedInfoResultPayload
	{
		public UserAccountInfo AccountInfo;
		public PlayerProfileModel PlayerProfile;
		public List<StatisticValue> PlayerStatistics;
		public Dictionary<string, string> TitleData;
		public Dictionary<string, UserDataRecord> UserData, UserReadOnlyData;
		public Dictionary<string, int> UserVirtualCurrency;
		public List<ItemInstance> UserInventory;
	}

	public class LoginResult { public string SessionTicket, PlayFabId; public bool NewlyCreated; public DateTime? LastLoginTime; public GetPlayerCombinedInfoResultPayload InfoResultPayload; }
	public class GetPlayerCombinedInfoResult { public GetPlayerCombinedInfoResultPayload InfoResultPayload; }
	public class GetPhotonAuthenticationTokenResult { public string PhotonCustomAuthenticationToken; }
	public class UpdateUserTitleDisplayNameResult {}
	public class EmptyResult {}
	public class UpdateUserDataResult {}
	public class GetUserInventoryResult { public List<ItemInstance> Inventory; public Dictionary<string, int> VirtualCurrency; }
	public class GetFriendsListResult { public List<FriendInfo> Friends; }
	public class ValidateGooglePlayPurchaseResult {}

	public class CatalogItemConsumableInfo { public uint? UsageCount, UsagePeriod; }
	public class CatalogItemBundleInfo { public Dictionary<string, uint> BundledVirtualCurrencies; }
	public class CatalogItem
	{
		public string ItemId, ItemClass, DisplayName, Description, ItemImageUrl, CustomData;
		public Dictionary<string, uint> VirtualCurrencyPrices;
		public CatalogItemConsumableInfo Consumable;
		public CatalogItemBundleInfo Bundle;
	}
	public class GetCatalogItemsResult { public List<CatalogItem> Catalog; }
}
