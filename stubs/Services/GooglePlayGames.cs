// Stand-in for Google Play Games (GooglePlayGames, GooglePlayGames.BasicApi) and Unity's Social API: sign-in and
// server auth codes come from the stand-in server's Google service for this device's Google user (LUDO_GOOGLE_USER).
using System;
using GooglePlayGames.BasicApi;
using Newtonsoft.Json.Linq;
using StandIn.Services;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.StandIn;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		string id { get; }
		string userName { get; }
		bool authenticated { get; }
		void Authenticate(Action<bool, string> callback);
	}
}

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, where Social.localUser always returns a user from the default platform, this
	/// stub gives null until Activate is called.
	/// </summary>
	public static class Social
	{
		/// <summary>Set by the active platform (PlayGamesPlatform.Activate).</summary>
		public static ILocalUser localUser { get; internal set; }
	}
}

namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration
	{
		internal bool RequestsServerAuthCode;

		public class Builder
		{
			private readonly PlayGamesClientConfiguration m_config = new PlayGamesClientConfiguration();
			/// <summary>
			/// The scope is ignored here, unlike the plugin's builder, which adds it to the
			/// configuration.
			/// </summary>
			public Builder AddOauthScope(string scope) { return this; }
			/// <summary>
			/// forceRefresh is ignored here, unlike the plugin, which keeps it in the
			/// configuration.
			/// </summary>
			public Builder RequestServerAuthCode(bool forceRefresh) { m_config.RequestsServerAuthCode = true; return this; }
			public PlayGamesClientConfiguration Build() { return m_config; }
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesLocalUser : ILocalUser
	{
		public string id { get; private set; } = "";
		public string userName { get; private set; } = "";
		public bool authenticated { get; private set; }
		/// <summary>Stand-in Google users have no picture.</summary>
		public string AvatarURL { get { return ""; } }
		internal string ServerAuthCode;

		public void Authenticate(Action<bool, string> callback)
		{
			string user = Environment.GetEnvironmentVariable("LUDO_GOOGLE_USER") ?? "g-" + Settings.DeviceName;
			string name = Environment.GetEnvironmentVariable("LUDO_GOOGLE_NAME");
			StandInConnection.Post("/google/signin", new { user, name }, (status, text) =>
			{
				if (status != 200) { callback?.Invoke(false, text); return; }
				JObject r = JObject.Parse(text);
				id = (string)r["id"];
				userName = (string)r["name"];
				ServerAuthCode = (string)r["code"];
				authenticated = true;
				callback?.Invoke(true, null);
			});
		}
	}

	public class PlayGamesPlatform
	{
		private static PlayGamesClientConfiguration s_config;
		private readonly PlayGamesLocalUser m_user = new PlayGamesLocalUser();
		public static bool DebugLogEnabled;
		public static PlayGamesPlatform Instance { get; private set; } = new PlayGamesPlatform();

		static PlayGamesPlatform()
		{
			Engine.Resetting += () => { Instance = new PlayGamesPlatform(); s_config = null; Social.localUser = null; };
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration) { s_config = configuration; }

		public static PlayGamesPlatform Activate()
		{
			Social.localUser = Instance.m_user;
			return Instance;
		}

		/// <summary>The code from sign-in, if the configuration asked for one.</summary>
		public string GetServerAuthCode() { return s_config != null && s_config.RequestsServerAuthCode && m_user.authenticated ? m_user.ServerAuthCode : null; }

		/// <summary>
		/// reAuthenticate is ignored here, unlike the plugin, which can sign in again first.
		/// </summary>
		public void GetAnotherServerAuthCode(bool reAuthenticate, Action<string> callback)
		{
			StandInConnection.Post("/google/code", new { id = m_user.id }, (status, text) => callback?.Invoke(status == 200 ? (string)JObject.Parse(text)["code"] : null));
		}
	}
}
