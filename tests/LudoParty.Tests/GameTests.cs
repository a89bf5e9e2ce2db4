/*
 * Drives the main scene through Lobby's helpers. StartApp clears the back-key stack and loads the
 * scene. Do runs typed host commands such as "press Handler" or "back". Shown reads the text print
 * of what is on screen, where screens appear as bracketed names and fields as Name: "value". The
 * tests cover the first screen shown, the main menu after each login type, a login failure,
 * settings kept across a restart, the settings links, and how the back key walks down the stack of
 * open screens.
 */
using System.Text.RegularExpressions;
using GaltaRio.LudoParty;
using GaltaRio.ToolBox.Accounts;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace LudoParty.Tests
{
	public class GameTests : Lobby
	{
		[Fact]
		public void ANewPhoneStartsAtTheLoginScreenAndAReturningOneAtTheMainMenu()
		{
			StartApp();
			// A new phone has no stored login, so the login screen comes first.
			Assert.Contains("[LoginScreenUI]", Shown);
			Assert.DoesNotContain("[MainMenuUI]", Shown);
			Do("press LoginScreenUI.OnClickGuestLogin");
			Until("[MainMenuUI]");

			// Restart followed by StartApp plays a relaunch: the stored guest login takes the app
			// straight to the main menu within 10 seconds.
			Restart();
			StartApp();
			Until("[MainMenuUI]", 10);
			Assert.DoesNotContain("[LoginScreenUI]", Shown);
		}

		[Fact]
		public void GooglePlayLoginFillsTheMainMenu()
		{
			LogIn();
			Assert.Matches(new Regex("NameText: \"Player[0-9]{5}\""), Shown);
			Assert.Contains("Avatar: https://cdn.example/content/ludo/avatars/default.png", Shown);
			// The main menu prints the starting coins with a thousands separator ("5,000"), while
			// the staging screen shows "5000 Coins".
			Assert.Contains("CoinBalance: \"5,000\"", Shown);
			Assert.Contains("GemBalance: \"20\"", Shown);
			Assert.Contains("LevelText: \"0\"", Shown);
			Assert.Equal(AccountType.GOOGLEPLAY, AccountManager.LocalPlayer.AccountType);
		}

		[Fact]
		public void FacebookLoginFillsTheMainMenuWithTheFacebookName()
		{
			LogIn("LoginScreenUI.OnClickFacebookLogin");
			// The nickname is "fb-" followed by the device name.
			Assert.Contains("NameText: \"fb-" + Settings.DeviceName + "\"", Shown);
			Assert.Contains("Avatar: https://graph.facebook.com/", Shown);
			Assert.Equal(AccountType.FACEBOOK, AccountManager.LocalPlayer.AccountType);
		}

		[Fact]
		public void ALoginFailureShowsTheLoginError()
		{
			StartApp();
			// The server URL is changed only after StartApp, so only the login press meets the
			// unreachable server.
			StandIn.Services.StandInConnection.ServerUrl = "http://127.0.0.1:" + StandIn.Server.StandInServer.FreePort();
			Do("press LoginScreenUI.OnClickGuestLogin");
			// The error text is looked up through the localization table at run time, so the test
			// follows the current language.
			Until(InfinityEngine.Localization.ISILocalization.GetValueOf("login_error"));
			Assert.Contains("[LoginScreenUI]", Shown);
		}

		[Fact]
		public void SettingsAreKeptAcrossARestartAndSoundSwitchesTheMusic()
		{
			LogIn();
			Do("press MainMenuUI.OnClickSettings");
			// Music plays by default, before any setting is changed.
			Assert.True(Object.FindObjectOfType<GaltaRio.LudoParty.BGMusic>().GetComponent<AudioSource>().isPlaying);
			// Each press flips one setting; notifications are left at their default of true.
			Do("press SettingsUI.OnClickSound", "press SettingsUI.OnClickVibration");
			Assert.False(Object.FindObjectOfType<GaltaRio.LudoParty.BGMusic>().GetComponent<AudioSource>().isPlaying);

			Restart();
			StartApp();
			Until("[MainMenuUI]", 10);
			// These values are read after a relaunch, so they must have been stored and loaded
			// again.
			Assert.False(Game.Instance.SettingsData.Sounds);
			Assert.False(Game.Instance.SettingsData.Vibration);
			Assert.True(Game.Instance.SettingsData.Notifications);
			Assert.False(Object.FindObjectOfType<GaltaRio.LudoParty.BGMusic>().GetComponent<AudioSource>().isPlaying);
		}

		[Fact]
		public void SettingsLinksOpenTheirPagesAndTheFacebookButtonFollowsTheAccount()
		{
			LogIn("LoginScreenUI.OnClickFacebookLogin");
			// Cleared so the list holds only the URLs opened by this test's presses, in order.
			Application.OpenedURLs.Clear();
			Do("press MainMenuUI.OnClickSettings", "press SettingsUI.OnClickRate", "press SettingsUI.OnClickPrivacyPolicy", "press SettingsUI.OnClickShare");
			// Rate opens the store page for the app's identifier and the privacy policy follows.
			// Share opens no URL; instead it hands text containing the marketing URL to
			// NativeShare.
			Assert.Equal(new[] { "market://details?id=" + Application.identifier, GaltaRio.LudoParty.GameConfig.Config.Generals.PrivacyPolicyURL }, Application.OpenedURLs);
			Assert.Contains(GaltaRio.LudoParty.GameConfig.Config.Generals.MarketingURL, NativeShare.LastShared);
			Assert.Contains("\"Log out of Facebook\" -> SettingsUI.OnClickFacebook", Shown);

			// Logging out of the social account returns to the login screen. After a guest login,
			// the settings button must offer logging in instead.
			Do("press SettingsUI.OnClickFacebook", "press LoginScreenUI.OnClickGuestLogin");
			Until("NameText: \"Player");
			Do("press MainMenuUI.OnClickSettings");
			Assert.Contains("\"Log in with Facebook\" -> SettingsUI.OnClickFacebook", Shown);
		}

		[Fact]
		public void TheBackKeyClosesTheScreenOnTopAndAsksToQuitAtTheLoginScreenAndTheMainMenu()
		{
			StartApp();
			Do("back");
			Assert.Contains("Are you sure you want to quit?", Shown);
			// The first back only closes the quit prompt; the second press is the login tap.
			Do("back", "press LoginScreenUI.OnClickGuestLogin");
			Until("[MainMenuUI]");
			// Settings is open when Play Offline is pressed, so GameOptions lies on top of it and
			// each back removes one layer: GameOptions, then Settings. On the main menu, back asks
			// to quit.
			Do("press MainMenuUI.OnClickSettings", "press MainMenuUI.OnClickPlayOffline");
			Assert.Contains("[GameOptions]", Shown);
			Do("back");
			Assert.DoesNotContain("[GameOptions]", Shown);
			Assert.Contains("[SettingsUI]", Shown);
			Do("back");
			Assert.DoesNotContain("[SettingsUI]", Shown);
			Assert.Contains("[MainMenuUI]", Shown);
			Do("back");
			Assert.Contains("Are you sure you want to quit?", Shown);
		}
	}
}
