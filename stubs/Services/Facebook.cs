// Stand-in for the Facebook Unity SDK (Facebook.Unity): login, Graph API calls, app requests and feed shares are
// answered by the stand-in server's Facebook service for this device's Facebook user (setting LUDO_FACEBOOK_USER).
using System;
using System.Collections.Generic;
using PlayFab.Json;
using StandIn.Services;
using UnityEngine.StandIn;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		bool Cancelled { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}
	public interface ILoginResult : IResult {}
	public interface IGraphResult : IResult {}
	public interface IAppRequestResult : IResult {}
	public interface IShareResult : IResult {}

	internal class Result : ILoginResult, IGraphResult, IAppRequestResult, IShareResult
	{
		public string Error { get; private set; }
		public string RawResult { get; private set; }
		public bool Cancelled { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }

		public Result(int status, string text)
		{
			RawResult = text;
			try { ResultDictionary = JsonWrapper.DeserializeObject(text) as IDictionary<string, object>; } catch (Exception) {}
			ResultDictionary = ResultDictionary ?? new Dictionary<string, object>();
			Cancelled = ResultDictionary.TryGetValue("cancelled", out object c) && c is bool b && b;
			if (status != 200) Error = (ResultDictionary.TryGetValue("error", out object e) ? e as string : null) ?? text;
		}
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; private set; }
		public string TokenString { get; private set; }
		public string UserId { get; private set; }

		internal static void Clear() { CurrentAccessToken = null; }

		internal static void Set(IDictionary<string, object> login)
		{
			// Only the token string and user id are filled in from the login answer, unlike the
			// SDK's token, which also carries expiry and permissions.
			CurrentAccessToken = new AccessToken { TokenString = (string)login["access_token"], UserId = (string)login["user_id"] };
		}
	}

	public static class FB
	{
		public static string GraphApiVersion { get; set; } = "v2.11";
		public static bool IsInitialized { get; private set; }

		static FB()
		{
			Engine.Resetting += () => { IsInitialized = false; AccessToken.Clear(); };
		}
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		private static string Token { get { return AccessToken.CurrentAccessToken?.TokenString; } }

		private static void Call<T>(string path, object body, FacebookDelegate<T> callback) where T : IResult
		{
			StandInConnection.Post("/facebook/" + path, body, (status, text) => callback?.Invoke((T)(IResult)new Result(status, text)));
		}

		public static void Init(InitDelegate onInitComplete)
		{
			Engine.Post(() => { IsInitialized = true; onInitComplete?.Invoke(); });
		}

		/// <summary>App events are not recorded by the stand-in.</summary>
		public static void ActivateApp() {}

		/// <summary>
		/// No login dialog is shown and the permissions are just sent along, so the callback never
		/// comes back cancelled by a user, unlike the SDK.
		/// </summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			string user = Environment.GetEnvironmentVariable("LUDO_FACEBOOK_USER") ?? "fb-" + Settings.DeviceName;
			Call<ILoginResult>("login", new { user, name = Environment.GetEnvironmentVariable("LUDO_FACEBOOK_NAME"), permissions }, r =>
			{
				if (r.Error == null) AccessToken.Set(r.ResultDictionary);
				callback?.Invoke(r);
			});
		}

		/// <summary>
		/// This stub has no form-data argument, unlike the SDK's API call, which accepts one for
		/// POST requests.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			Call("graph", new { query, method = method.ToString(), access_token = Token }, callback);
		}

		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			Call("apprequest", new { access_token = Token, message, to, exclude_ids = excludeIds, max_recipients = maxRecipients, data, title }, callback);
		}

		public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, string mediaSource, FacebookDelegate<IShareResult> callback)
		{
			Call("feed", new { access_token = Token, to = toId, link = link?.ToString(), name = linkName, caption = linkCaption, description = linkDescription, picture = picture?.ToString(), source = mediaSource }, callback);
		}
	}
}
