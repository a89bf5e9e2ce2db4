using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GaltaRio.LudoParty;
using GaltaRio.LudoParty.UI;
using GaltaRio.ToolBox.Accounts;
using GaltaRio.ToolBox.Services;
using LudoHost;
using StandIn.Server;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace LudoParty.Tests
{
	public class SocialTests : Lobby
	{
		/// <summary>
		/// The login button handler that LogIn is given for these accounts.
		/// </summary>
		private const string Facebook = "LoginScreenUI.OnClickFacebookLogin";

		/// <summary>Opens the friends list filtered to that friend, whose row is then FriendItemUI#1.</summary>
		private void FindFriend(string name)
		{
			// Waits until the friend's name is listed; the search then has to leave exactly that
			// one row.
			Do("press MainMenuUI.OnClickBuddies");
			Until("NameText: \"" + name + "\"");
			Do("type FriendsScreenUI.m_SearchInputField " + name);
			Assert.Equal(new[] { name }, Commands.Shown<FriendItemUI>().Select(f => f.Name));
		}

		[Fact]
		public void AProfileShowsTheStatsOfAFetchedPlayer()
		{
			SwitchDevice("stats-a");
			LogIn(Facebook);
			string name = AccountManager.LocalPlayer.Nickname;
			// Under the store's lock because the server threads share it; the profile expects 10 +
			// 5 + 3 = 18 wins, and 18 out of 40 games shows as 45%.
			lock (Server.Store)
			{
				PlayFabService.Account account = Server.Store.Section<PlayFabService.State>("playfab").Accounts[AccountManager.LocalPlayer.Id];
				account.Statistics["level"] = 12;
				account.Statistics["games_played"] = 40;
				account.Statistics["wins_2p"] = 10;
				account.Statistics["wins_4p"] = 5;
				account.Statistics["wins_team"] = 3;
			}

			SwitchDevice("stats-b");
			LogIn(Facebook);
			FindFriend(name);
			Do("press FriendsScreenUI.OnFriendAvatarClicked FriendItemUI#1");
			Until("[PlayerProfileUI]");
			string profile = Shown.Substring(Shown.IndexOf("[PlayerProfileUI]"));
			foreach (string text in new[] { "\"" + name + "\"", "LevelText: \"12\"", "medal-gold", "\"Games Played\"", "\"40\"", "\"Games Won\"", "\"18\"", "\"45%\"", "\"10\"", "\"5\"", "\"3\"", "United States" })
			{
				Assert.Contains(text, profile);
			}
			// Another player's profile: its only name field, counting inactive ones, cannot be
			// edited.
			Assert.False(Object.FindObjectOfType<PlayerProfileUI>().GetComponentsInChildren<TMPro.TMP_InputField>(true).Single().interactable);
		}

		[Fact]
		public void ANicknameChangeIsSeenByAnotherAccount()
		{
			SwitchDevice("rename-a");
			LogIn(Facebook);
			// The suffix is the random part SwitchDevice added, so each run's name is unique on
			// the long-lived server.
			string name = "Zorro" + Settings.DeviceName.Substring(Settings.DeviceName.Length - 8);
			Do("press MainMenuUI.OnClickPlayerProfile", "type PlayerProfileUI._playerName " + name);
			Until("NameText: \"" + name + "\"");
			Assert.Equal(name, AccountManager.LocalPlayer.Nickname);
			Do("press PlayerProfileUI.ShowCountrySelectScreen");
			// Entries are addressed from 1, so the 0-based index gets 1 added.
			int kenya = Commands.Shown<CountryEntry>().ToList().FindIndex(e => e.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text == "Kenya")) + 1;
			Do("toggle CountryEntry#" + kenya + "._toggle on");
			Until("CountryButton \"Kenya\"");

			SwitchDevice("rename-b");
			LogIn(Facebook);
			FindFriend(name);
			Do("press FriendsScreenUI.OnFriendAvatarClicked FriendItemUI#1");
			Until("CountryButton \"Kenya\"");
			Until("flags/ke.png");
		}

		[Fact]
		public void ADelayedPushSentOnAGermanPhoneWaitsForItsTime()
		{
			OneSignalManager push = OneSignalManager.Instance;
			Assert.True(Engine.RunUntil(() => push.m_isReady, 10));
			CultureInfo culture = CultureInfo.CurrentCulture;
			// German culture is set only around the send and restored before the engine runs.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			push.SendPushNotification(new List<string> { push.m_playerUID }, "Later", "In ten minutes", aDelayInSeconds: 600);
			CultureInfo.CurrentCulture = culture;
			Engine.Run(10);
			// The delay is 600 seconds; requiring more than 5 minutes ahead leaves room for the 10
			// seconds just run.
			lock (Server.Store) Assert.Contains(Server.Store.Section<OneSignalService.State>("onesignal").Pending, n => n.PlayerId == push.m_playerUID && n.SendAfter > System.DateTime.UtcNow.AddMinutes(5));
		}

		[Fact]
		public void ATableInviteIsReceivedByTheFriendWhoJoinsTheTable()
		{
			SwitchDevice("guest");
			// Kept so the test can return to the guest's phone after playing the host.
			string guestDevice = Settings.DeviceName;
			LogIn(Facebook);
			string guest = AccountManager.LocalPlayer.Nickname;
			// The notification id is how the guest's pending push is found on the server.
			Assert.True(Engine.RunUntil(() => Game.ProfileDataHandler.GetLocalPlayerData().NotificationID != null, 10));
			string push = Game.ProfileDataHandler.GetLocalPlayerData().NotificationID;

			// The host challenges the guest: a private table, and an invite pushed to the guest's phone.
			SwitchDevice("host");
			LogIn(Facebook);
			string host = AccountManager.LocalPlayer.Nickname;
			FindFriend(guest);
			Do("press FriendsScreenUI.OnChallengeButtonClicked FriendItemUI#1", "press GameOptions.OnClickPlay");
			Until("[InGameUI]");
			Assert.DoesNotContain("[FriendsScreenUI]", Shown);
			string table = Object.FindObjectOfType<GameController>().Gameplay.CurrentRoom.Name;
			// Waits until the server holds a push addressed to the guest's id.
			Assert.True(Engine.RunUntil(() => { lock (Server.Store) return Server.Store.Section<OneSignalService.State>("onesignal").Pending.Any(n => n.PlayerId == push); }, 10));

			// The guest's phone gets it, and still has it after a restart.
			Settings.DeviceName = guestDevice;
			Restart();
			StartApp();
			Until(host + " invited you to join a Ludo table!");
			// A second restart shows that seeing the invite does not use it up before it is
			// accepted.
			Restart();
			StartApp();
			Until(host + " invited you to join a Ludo table!");
			Do("press MessageDialog.OnGreenButtonClicked");
			Until("[InGameUI]");
			Assert.True(Engine.RunUntil(() => Commands.Shown<PlayerUI>().Count(p => p.LinkedPlayer != null) == 2, 10), Shown);

			Assert.Equal(table, Object.FindObjectOfType<GameController>().Gameplay.CurrentRoom.Name);
			// Sorted on both sides, so seat order does not matter.
			Assert.Equal(new[] { guest, host }.OrderBy(n => n), Commands.Shown<PlayerUI>().Where(p => p.LinkedPlayer != null).Select(p => p.LinkedPlayer.Nickname).OrderBy(n => n));
			// Accepting the invite leaves nothing pending.
			Assert.Empty(Game.Instance.NotificationManager.PendingNotifications);
		}
	}
}
