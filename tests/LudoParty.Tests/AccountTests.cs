using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GaltaRio.ToolBox.Accounts;
using GaltaRio.ToolBox.Common.Utilities;
using LudoHost;
using StandIn.Services;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace LudoParty.Tests
{
	public class AccountTests : Online
	{
		/// <summary>
		/// Fails the test if the screen takes more than 10 seconds of game time to read "Ready!",
		/// so every later step starts from a fully started screen.
		/// </summary>
		private StagingLogin StartStagingLogin()
		{
			Scene.Load("staging-login");
			StagingLogin screen = Object.FindObjectOfType<StagingLogin>();
			Assert.True(Engine.RunUntil(() => screen.Status.text == "Ready!", 10));
			return screen;
		}

		/// <summary>
		/// Turns the callback login into a return value: the nullable stays null until the callback
		/// stores a code, the wait allows 30 seconds, and .Value is read only after the assertion
		/// has proved that it is set.
		/// </summary>
		private static ReturnCode Login(AccountType type)
		{
			ReturnCode? result = null;
			AccountManager.login(type, code => result = code);
			Assert.True(Engine.RunUntil(() => result != null, 30));
			return result.Value;
		}

		[Fact]
		public void StagingLoginShowsTheNewAccountAfterGooglePlayLogin()
		{
			StagingLogin screen = StartStagingLogin();
			// Taps onLoginNative through the host's typed command, as a player's press would.
			new Commands(null).Run("press StagingLogin.onLoginNative");
			Engine.RunUntil(() => screen.Avatar.overrideSprite != null, 10);

			// A new account's generated nickname is "Player" and exactly five digits, for example
			// Player04217.
			Assert.Matches(new Regex("^Player[0-9]{5}$"), screen.Nickname.text);
			Assert.Equal(AccountManager.LocalPlayer.Id, screen.PlayfabUID.text);
			Assert.Equal("5000 Coins", screen.Status.text);
			Assert.Equal("https://cdn.example/content/ludo/avatars/default.png", screen.Avatar.overrideSprite.texture.name);
		}

		[Fact]
		public void FacebookLoginOnASecondPhoneListsTheFirstAsFriend()
		{
			SwitchDevice("phone-a");
			StartStagingLogin().onLoginFacebook();
			Assert.True(Engine.RunUntil(() => AccountManager.IsLoggedIn, 10));
			string first = AccountManager.LocalPlayer.Id;
			string firstName = AccountManager.LocalPlayer.Nickname;
			Assert.StartsWith("fb-phone-a", firstName);

			SwitchDevice("phone-b");
			StartStagingLogin().onLoginFacebook();
			// The friend list loads after the login completes, so the test waits for the first
			// phone's Id to appear rather than checking at once.
			Assert.True(Engine.RunUntil(() => AccountManager.LocalPlayer.Friends.Any(f => f.Id == first), 10));
			Assert.Equal(firstName, AccountManager.LocalPlayer.Friends.Single(f => f.Id == first).Nickname);

			// A refresh whose profile fetches fail (the network drops after the list came) adds no blank friend.
			List<ReturnCode> codes = new List<ReturnCode>();
			// The callback also gets progress counters; only the code of each report is kept.
			AccountManager.refreshFriendList((code, cur, total, id) => codes.Add(code));
			StandInConnection.Offline = true;
			Engine.RunUntil(() => codes.Count > 0, 10);
			// The connection is restored before the assertions, so a failing assertion cannot
			// leave the shared offline flag set.
			StandInConnection.Offline = false;
			Assert.NotEmpty(codes);
			Assert.All(codes, code => Assert.Equal(ReturnCode.ERROR, code));
			// An empty Id would mark a friend whose profile never arrived.
			Assert.DoesNotContain(AccountManager.LocalPlayer.Friends, f => f.Id == string.Empty);
		}

		[Fact]
		public void AReturningAccountKeepsItsOwnNickname()
		{
			StartStagingLogin();
			Assert.Equal(ReturnCode.OK, Login(AccountType.GOOGLEPLAY));
			// The first GOOGLEPLAY login on this device creates the account.
			Assert.True(AccountManager.NewAccount);
			ReturnCode? renamed = null;
			AccountManager.setNickname("Zed", code => renamed = code);
			Assert.True(Engine.RunUntil(() => renamed == ReturnCode.OK, 10));

			// After Restart the same login must find the existing account: NewAccount is false and
			// the nickname set before the restart is kept.
			Restart();
			StartStagingLogin();
			Assert.Equal(ReturnCode.OK, Login(AccountType.GOOGLEPLAY));
			Assert.False(AccountManager.NewAccount);
			Assert.Equal("Zed", AccountManager.LocalPlayer.Nickname);
		}

		[Fact]
		public void LoginFailsWhenTheServerIsDownAndCanBeTriedAgain()
		{
			StartStagingLogin();
			string url = StandInConnection.ServerUrl;
			// Nothing listens on a free port, so the login gets no server and reports ERROR.
			StandInConnection.ServerUrl = "http://127.0.0.1:" + StandIn.Server.StandInServer.FreePort();
			Assert.Equal(ReturnCode.ERROR, Login(AccountType.GUEST));
			Assert.False(AccountManager.IsLoggedIn);

			// With the real URL back, a second login on the same AccountManager shows that the
			// failed attempt left nothing that blocks a retry.
			StandInConnection.ServerUrl = url;
			Assert.Equal(ReturnCode.OK, Login(AccountType.GUEST));
		}

		[Fact]
		public void LoginEndsWithTheDefaultCountryWhenTheGeoIPReplyIsEmptyOrNotFlat()
		{
			StartStagingLogin();
			// One reply is an empty body; the other is JSON whose location sits in a nested
			// object. Both must leave the country at the default "US".
			foreach (string reply in new[] { "", "{\"country_code\":\"KE\",\"location\":{\"city\":\"Nairobi\"}}" })
			{
				Server.Map("/geoip/", r => reply);
				// The finally re-registers the normal GeoIP handler even when the login assertion
				// fails, so the replaced reply does not reach later tests.
				try { Assert.Equal(ReturnCode.OK, Login(AccountType.GUEST)); }
				finally { StandIn.Server.GeoIPService.Register(Server); }
				Assert.Equal("US", AccountManager.LocalPlayer.Country);
			}
		}

		[Fact]
		public void ADownloadFromAnUnreachableHostEndsInOneError()
		{
			List<string> outcomes = new List<string>();
			// Each callback appends a word, so the one-element list checks for exactly one error
			// and no success after two seconds of game time.
			DownloadManager.get("https://nowhere.invalid/avatar.png", Download.Priority.Low, null, d => outcomes.Add("ok"), (d, err) => outcomes.Add("error"), null);
			Engine.Run(2);
			Assert.Equal(new List<string> { "error" }, outcomes);
		}
	}
}
