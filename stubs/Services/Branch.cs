// Stand-in for the Branch (deep links) Unity SDK: a session with no referring link, an identity, short
// links made from their parameters, and events written to the log. Callbacks run on the main thread.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine.StandIn;

/// <summary>
/// Imitates the Branch SDK with local state: initSession, setIdentity and getShortURL run their
/// callbacks through Engine.Post, and the latter two answer with an error until a session has
/// started. A short link is eleven characters, each one SHA-256 byte modulo 62 picked from the
/// digit set, hashed from the identity, canonical identifier, channel, feature and key-sorted
/// control parameters.
/// </summary>
public delegate void BranchCallbackWithBranchUniversalObject(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error);
public delegate void BranchCallbackWithParams(Dictionary<string, object> parameters, string error);
public delegate void BranchCallbackWithUrl(string url, string error);

public class BranchUniversalObject
{
	public string canonicalIdentifier;
	public string ToJsonString() { return JsonConvert.SerializeObject(this); }
}

public class BranchLinkProperties
{
	public string channel;
	public string feature;
	public Dictionary<string, string> controlParams = new Dictionary<string, string>();
	public string ToJsonString() { return JsonConvert.SerializeObject(this); }
}

public static class Branch
{
	private const string LinkDomain = "https://link.example/";

	private static bool s_debug;
	private static bool s_session;
	private static string s_identity;

	public static void setDebug() { s_debug = true; }

	public static void initSession(BranchCallbackWithBranchUniversalObject callback)
	{
		Engine.Post(() =>
		{
			s_session = true;
			Log("session started, no referring link");
			callback(new BranchUniversalObject(), new BranchLinkProperties(), null);
		});
	}

	// What opened the app (first install, latest session): never a link here, so both are empty objects.
	public static BranchUniversalObject getFirstReferringBranchUniversalObject() { return new BranchUniversalObject(); }
	public static BranchUniversalObject getLatestReferringBranchUniversalObject() { return new BranchUniversalObject(); }

	/// <summary>Answers with the install's referring parameters: none, as no link opened the app.</summary>
	public static void setIdentity(string userId, BranchCallbackWithParams callback)
	{
		Engine.Post(() =>
		{
			if (!s_session) { callback(null, "session not initialized"); return; }
			if (string.IsNullOrEmpty(userId)) { callback(null, "identity must not be empty"); return; }
			s_identity = userId;
			Log("identity " + userId);
			callback(new Dictionary<string, object> { { "+clicked_branch_link", false } }, null);
		});
	}

	public static void logout()
	{
		Log("logout " + s_identity);
		s_identity = null;
	}

	/// <summary>The same parameters (and identity) always give the same link.</summary>
	public static void getShortURL(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, BranchCallbackWithUrl callback)
	{
		Engine.Post(() =>
		{
			if (!s_session) { callback(null, "session not initialized"); return; }
			string key = string.Join("\n", s_identity, universalObject?.canonicalIdentifier, linkProperties?.channel, linkProperties?.feature,
				string.Join("&", (linkProperties?.controlParams ?? new Dictionary<string, string>()).OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value)));
			byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(key));
			const string digits = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
			string url = LinkDomain + new string(hash.Take(11).Select(b => digits[b % digits.Length]).ToArray());
			Log("link " + url + " for " + key.Replace("\n", " | "));
			callback(url, null);
		});
	}

	public static void userCompletedAction(string eventName) { userCompletedAction(eventName, null); }

	public static void userCompletedAction(string eventName, Dictionary<string, object> data)
	{
		UnityEngine.Debug.Log("Branch: event " + eventName + (data != null ? " " + BranchThirdParty_MiniJSON.Json.Serialize(data) : "") + (s_identity != null ? " by " + s_identity : ""));
	}

	private static void Log(string message)
	{
		if (s_debug) UnityEngine.Debug.Log("Branch: " + message);
	}
}

namespace BranchThirdParty_MiniJSON
{
	public static class Json
	{
		public static string Serialize(object value) { return JsonConvert.SerializeObject(value); }
	}
}
