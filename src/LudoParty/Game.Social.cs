/*
 * Drives player profiles, the country picker and flags, edits to name, avatar and country, the
 * friends screen, and incoming push notifications. A profile comes from the local account, from a
 * server fetch or from a bot's id, and _showProfile fills the shared profile screen from it. The
 * edit handlers use _profileIsLocal, which that call sets, so that input is ignored while another
 * player's profile is showing. Country names and codes come from one list built from .NET culture
 * data. Notifications are tracked in _presentedNotifications so that each one is asked once, and
 * each stays there until the player's choice consumes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

using InfinityEngine.Localization;
using GaltaRio.ToolBox.Accounts;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Utilities;
using GaltaRio.ToolBox.Services;
using GaltaRio.LudoParty.UI;

using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;
using NotificationEntry = GaltaRio.LudoParty.PushNotificationManager.NotificationEntry;
using NotificationType = GaltaRio.LudoParty.PushNotificationManager.PushNotificationType;

namespace GaltaRio.LudoParty
{
    /// <summary>
    /// Profiles, friends, invites and push notifications.
    /// </summary>
    public partial class Game
    {
        /// <summary>
        /// Format with the country code in lower case; the same string is both the download address
        /// and the image-cache key.
        /// </summary>
        private const string FLAG_URL = "https://cdn.example/content/ludo/flags/{0}.png";
        private const string KEY_LOCATION = "location";

        /// <summary>
        /// Every country by its code and English name, in name order (built on first use).
        /// </summary>
        private static List<KeyValuePair<string, string>> s_countries;
        /// <summary>
        /// Set by every _showProfile call; the edit handlers ignore input while it is false.
        /// </summary>
        private bool _profileIsLocal = false;
        /// <summary>
        /// The code of the profile whose flag was asked for last, so that a slow download for an
        /// earlier profile cannot replace the current flag.
        /// </summary>
        private string _profileCountry;
        /// <summary>
        /// Cleared at each login, so the first local profile opened after that fills the country
        /// picker again.
        /// </summary>
        private bool _countriesListed = false;
        /// <summary>
        /// The notifications already handed to the player in this run, so each is asked once.
        /// </summary>
        private HashSet<NotificationEntry> _presentedNotifications = new HashSet<NotificationEntry>();

        private void _wireSocial()
        {
            PlayerProfileUI profile = UI.PlayerProfileUI;
            profile.OnClickMedalCallback = () => UI.MedalInfoScreen.Show();
            profile.OnClickCloseCallback = () => profile.Hide();
            profile.OnNameEditedCallback = _onNameEdited;
            profile.OnAvatarChangedCallback = _onAvatarChanged;
            profile.OnCountryEditedCallback = _onCountryEdited;

            FriendsScreenUI friends = UI.FriendsScreen;
            // The friends list is refreshed each time before the screen is shown.
            UI.MainMenu.OnBuddiesButtonClickedCallback = () =>
            {
                _refreshFriends();
                friends.Show();
            };
            friends.OnChallengeButtonClickedCallback = _challengeFriend;
            friends.OnFriendAvatarClickedCallback = setupAndShowPlayerProfileScreen;
            friends.OnFacebookLoginButtonClickedCallback = () =>
            {
                friends.Hide();
                _login(AccountType.FACEBOOK);
            };
            friends.OnAddButtonClickedCallback = _inviteFacebookFriends;

            // The handler returns false while logged out; it records nothing then, so those
            // entries are still pending later.
            PushNotificationManager.onPushNotificationRecieved = _onPushNotificationsReceived;
        }

        private void _onLoggedInSocial()
        {
            // Runs after login: it resets the picker, loads the menu flag, publishes the push id
            // and goes through the notifications that arrived while logged out.
            _countriesListed = false;
            _showMenuFlag();
            StartCoroutine(_publishNotificationID());
            _onPushNotificationsReceived(NotificationManager.PendingNotifications);
        }

        #region Profile
        /// <summary>
        /// A bot's profile, the same every time for the same bot.
        /// </summary>
        public Player getFakeBotProfile(string a_strUserId, string a_strNickname, string a_strAvatar)
        {
            // The seed is a hash of the id: start at 17, then h*31 + each char, wrapping on
            // overflow. For "ab" it is 17*31+97 = 624, then 624*31+98 = 19442. The same id gives
            // the same draws, as long as the draw order below stays the same.
            System.Random rng = new System.Random(a_strUserId.Aggregate(17, (h, c) => h * 31 + c));
            MutablePlayer bot = new MutablePlayer();
            bot.setId(a_strUserId);
            bot.setNickname(a_strNickname);
            bot.setAvatar(a_strAvatar);
            bot.setCountry("US");
            // Games played is 20 to 499 and level 1 to 39; wins run from 0 up to half of played
            // minus one, so 100 games played gives 0 to 49 wins.
            int played = rng.Next(20, 500);
            bot.setStat("level", rng.Next(1, 40));
            bot.setStat("games_played", played);
            bot.setStat(WIN_STATS[0], rng.Next(0, played / 2));
            return bot;
        }

        public int getTotalWin(Dictionary<string, int> a_Stats)
        {
            int wins;
            // Adds the counts of every win stat; a stat the player lacks counts as 0.
            return WIN_STATS.Sum(s => a_Stats.TryGetValue(s, out wins) ? wins : 0);
        }

        public void setupAndShowPlayerProfileScreen(bool a_bIsLocalPlayer, string a_strPlayerId)
        {
            if (a_bIsLocalPlayer)
            {
                _showProfile(AccountManager.LocalPlayer, true);
                return;
            }
            // The overlay covers the fetch and is hidden on both success and failure.
            UI.ConnectingOverlay.Show();
            AccountManager.fetchPlayerProfile(a_strPlayerId, (ReturnCode a_Code, Player a_Profile) =>
            {
                UI.ConnectingOverlay.Hide();
                if (a_Code == ReturnCode.OK)
                {
                    // The fetch reads the country from read-only data only; the player's own choice
                    // is kept in the public location (_onCountryEdited).
                    Dictionary<string, string> location = a_Profile.Data.ContainsKey(KEY_LOCATION) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(a_Profile.Data[KEY_LOCATION]) : null;
                    // The stored location is used only when it names a country; if not, the
                    // country from the fetch stays.
                    if (location != null && location.ContainsKey("country"))
                    {
                        ((MutablePlayer)a_Profile).setCountry(location["country"]);
                    }
                    _showProfile(a_Profile, false);
                }
                else
                {
                    ShowNetworkError("err_generic");
                }
            });
        }

        public void setupAndShowFakeBotProfileScreen(string a_strUserId, string a_strNickname, string a_strAvatar)
        {
            _showProfile(getFakeBotProfile(a_strUserId, a_strNickname, a_strAvatar), false);
        }

        private void _showProfile(Player a_Player, bool a_bIsLocalPlayer)
        {
            PlayerProfileUI profile = UI.PlayerProfileUI;
            int stat;
            // Set before anything else so that the edit callbacks match the profile now being
            // shown.
            _profileIsLocal = a_bIsLocalPlayer;
            profile.Name = a_Player.Nickname;
            profile.AvatarURL = a_Player.Avatar;
            profile.EnableEditName = a_bIsLocalPlayer;
            profile.EnableChangeAvatar = a_bIsLocalPlayer;
            profile.Medal = getMedalForLevel(_getLevel(a_Player));
            _showCountry(a_Player.Country);
            profile.LevelText = _getLevel(a_Player).ToString();
            // The XP value is shown only for the local player, and only when an "xp" stat exists.
            profile.LevelSliderText = a_bIsLocalPlayer && a_Player.Stats.TryGetValue("xp", out stat) ? stat.ToString() : string.Empty;
            // The booster icon appears only for the local player, and only while an xp_booster
            // item has not yet expired in UTC.
            profile.XPBonusImageURL = a_bIsLocalPlayer && a_Player.Inventory.Any(i => i.Id == "xp_booster" && i.ExpiryDate > DateTime.UtcNow) ? GameConfig.Config.Generals.XPBoosterIconURL : null;
            profile.ClearProfileEntries();
            // Win rate uses integer division: 7 wins in 20 games gives 35%, 1 in 3 gives 33%, and
            // no games gives "0%".
            int played = a_Player.Stats.TryGetValue("games_played", out stat) ? stat : 0;
            int won = getTotalWin(a_Player.Stats);
            string[,] rows = {
                { "stat_player_id", a_Player.Id },
                { "stat_games_played", played.ToString() },
                { "stat_games_won", won.ToString() },
                { "stat_win_rate", played == 0 ? "0%" : (100 * won / played) + "%" },
                { "stat_2_player_win", (a_Player.Stats.TryGetValue(WIN_STATS[0], out stat) ? stat : 0).ToString() },
                { "stat_4_player_win", (a_Player.Stats.TryGetValue(WIN_STATS[1], out stat) ? stat : 0).ToString() },
                { "stat_tem_win", (a_Player.Stats.TryGetValue(WIN_STATS[2], out stat) ? stat : 0).ToString() },
            };
            for (int i = 0; i < rows.GetLength(0); i++)
            {
                ProfileEntry entry = profile.AddProfileEntry();
                entry.SetText(ISILocalization.GetValueOf(rows[i, 0]), rows[i, 1]);
                // Rows alternate in background starting with row 0; only the player-id row copies
                // its value when tapped.
                entry.SetBG(i % 2 == 0);
                entry.CopyOnClick = i == 0;
            }
            // Remote and bot profiles never rebuild the picker.
            if (a_bIsLocalPlayer && !_countriesListed)
            {
                // The picker lists every country once a session, the player's own selected.
                _countriesListed = true;
                profile.ClearCountryEntries();
                foreach (KeyValuePair<string, string> country in _getCountries())
                {
                    // Each entry gets the lower-case flag address and English name, and only the
                    // player's own country is marked selected.
                    profile.AddCountryEntry(string.Format(FLAG_URL, country.Key.ToLower()), country.Value, country.Key == a_Player.Country);
                }
            }
            // If the screen is already open, its contents are only replaced.
            if (!profile.IsShown)
            {
                profile.Show();
            }
        }

        private void _showCountry(string a_strCode)
        {
            // With no match FirstOrDefault gives a pair whose Value is null, so the screen shows
            // the raw code instead.
            KeyValuePair<string, string> country = _getCountries().FirstOrDefault(c => c.Key == a_strCode);
            UI.PlayerProfileUI.CountryName = country.Value ?? a_strCode;
            // The old flag is cleared first, so it does not stay visible while the new one loads.
            UI.PlayerProfileUI.CountryFlag = null;
            _profileCountry = a_strCode;
            _loadFlag(a_strCode, (Sprite a_Flag) => { if (_profileCountry == a_strCode) UI.PlayerProfileUI.CountryFlag = a_Flag; });
        }

        private void _showMenuFlag()
        {
            string code = AccountManager.LocalPlayer.Country;
            // The menu flag is applied only if the player's country has not changed since the
            // request.
            _loadFlag(code, (Sprite a_Flag) => { if (AccountManager.LocalPlayer.Country == code) UI.MainMenu.CountryFlag = a_Flag; });
        }

        /// <summary>
        /// The country's flag from the image cache or, when not cached yet, downloaded into it the
        /// way ImageLoadingUI loads its images. A failed download leaves the flag as it is.
        /// </summary>
        private void _loadFlag(string a_strCode, Action<Sprite> a_Callback)
        {
            // A null code is treated as empty.
            string url = string.Format(FLAG_URL, (a_strCode ?? string.Empty).ToLower());
            Sprite cached = GetFromImageCache(url);
            // A cached flag reaches the callback synchronously, before this method returns; a
            // downloaded one arrives later.
            if (cached != null)
            {
                a_Callback(cached);
                return;
            }
            DownloadManager.get(url, Download.Priority.Low, null, (Download a_Download) =>
            {
                Texture2D texture = a_Download.AsTexture;
                // The sprite covers the whole texture with a centred pivot, and goes into the
                // cache before the callback so that later requests find it there.
                Sprite flag = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                AddToImageCache(url, flag);
                a_Callback(flag);
            }, (Download a_Download, string a_strError) => { }, null);
        }

        private static List<KeyValuePair<string, string>> _getCountries()
        {
            if (s_countries == null)
            {
                // Cultures whose name gives no RegionInfo are dropped, as are regions whose code
                // is not two characters or does not start with a letter. Cultures sharing a
                // region, such as en-US and es-US, are grouped so each code appears once with the
                // first one's English name. The list is sorted by that name, built once and shared
                // by every instance.
                s_countries = CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(c => { try { return new RegionInfo(c.Name); } catch (ArgumentException) { return null; } })
                    .Where(r => r != null && r.TwoLetterISORegionName.Length == 2 && char.IsLetter(r.TwoLetterISORegionName[0]))
                    .GroupBy(r => r.TwoLetterISORegionName).Select(g => new KeyValuePair<string, string>(g.Key, g.First().EnglishName))
                    .OrderBy(c => c.Value).ToList();
            }
            return s_countries;
        }

        private void _onNameEdited(string a_strName)
        {
            // Surrounding spaces are removed and a null becomes empty; an unchanged name sends no
            // request.
            string name = (a_strName ?? string.Empty).Trim();
            string current = AccountManager.LocalPlayer.Nickname;
            if (!_profileIsLocal || name == current)
            {
                return;
            }
            UI.ConnectingOverlay.Show();
            AccountManager.setNickname(name, (ReturnCode a_Code) =>
            {
                UI.ConnectingOverlay.Hide();
                // Both labels are reset from the account's nickname whatever the result, so after
                // a failed edit they show the name the account still holds.
                UI.PlayerProfileUI.Name = AccountManager.LocalPlayer.Nickname;
                UI.MainMenu.PlayerName = AccountManager.LocalPlayer.Nickname;
                if (a_Code != ReturnCode.OK)
                {
                    UI.MessageDialog.SetDataAndShow(ISILocalization.GetValueOf("ERROR"), null, ISILocalization.GetValueOf("nickname_change_error"), ISILocalization.GetValueOf("OK"), null, null, null);
                }
            });
        }

        /// <summary>
        /// The picker also reports the avatar it selects while being filled, and rows without one:
        /// neither is a change.
        /// </summary>
        private void _onAvatarChanged(string a_strAvatarURL)
        {
            if (!_profileIsLocal || string.IsNullOrEmpty(a_strAvatarURL) || a_strAvatarURL == AccountManager.LocalPlayer.Avatar)
            {
                return;
            }
            AccountManager.setAvatar(a_strAvatarURL, (ReturnCode a_Code) =>
            {
                if (a_Code == ReturnCode.OK)
                {
                    // The profile, the menu and the avatar picker change only when the server
                    // accepts the new avatar.
                    UI.PlayerProfileUI.AvatarURL = a_strAvatarURL;
                    UI.MainMenu.PlayerAvatarURL = a_strAvatarURL;
                    UI.PlayerProfileUI.HideAvatarSelectScreen();
                }
                else
                {
                    UI.MessageDialog.SetDataAndShow(ISILocalization.GetValueOf("ERROR"), null, ISILocalization.GetValueOf("avatar_change_error"), ISILocalization.GetValueOf("OK"), null, null, null);
                }
            });
        }

        /// <summary>
        /// The picker names the country; it is kept as its code in the player's own location data,
        /// which the login reads back.
        /// </summary>
        private void _onCountryEdited(string a_strCountryName)
        {
            // Reverse lookup from name to code; an unknown name gives the default pair, whose Key
            // is null, and so returns early.
            string code = _getCountries().FirstOrDefault(c => c.Value == a_strCountryName).Key;
            if (!_profileIsLocal || code == null || code == AccountManager.LocalPlayer.Country)
            {
                return;
            }
            // The saved JSON keeps the city if the player has one, e.g.
            // {"country":"FR","city":"Lyon"}.
            Dictionary<string, string> location = new Dictionary<string, string> { { "country", code } };
            if (!string.IsNullOrEmpty(AccountManager.LocalPlayer.City))
            {
                location["city"] = AccountManager.LocalPlayer.City;
            }
            AccountManager.updateData(new Dictionary<string, string> { { KEY_LOCATION, JsonConvert.SerializeObject(location) } }, false, (ReturnCode a_Code) =>
            {
                if (a_Code == ReturnCode.OK)
                {
                    ((MutablePlayer)AccountManager.LocalPlayer).setCountry(code);
                    _showCountry(code);
                    _showMenuFlag();
                    UI.PlayerProfileUI.HideCountrySelectScreen();
                }
                else
                {
                    ShowNetworkError("err_generic");
                }
            });
        }
        #endregion

        #region Friends
        /// <summary>
        /// A challenge is a private table: the player picks its rules and bet, and the friend is
        /// invited once the table is open (GameController).
        /// </summary>
        private void _challengeFriend(string a_strFriendId)
        {
            UI.FriendsScreen.Hide();
            _showGameOptions(GameType.Private);
            UI.GameOptions.Heading = ISILocalization.GetValueOf("challenge");
            UI.GameOptions.SetCodeJoinOption(false);
            // These two values are set after the options screen opens; they mark the next table as
            // a challenge and name the friend to invite.
            IsChallangeOrInvited = true;
            FriendToChallenge = a_strFriendId;
        }

        private void _inviteFacebookFriends()
        {
            FacebookManager.appRequest(ISILocalization.GetValueOf("fb_custom_invite_message"), null, null, null, null, string.Empty, ISILocalization.GetValueOf("fb_custom_invite_title"), (ReturnCode a_Code, string a_strError) =>
            {
                // A cancelled request shows nothing; any other result shows success or error.
                if (a_Code != ReturnCode.USER_CANCELLED)
                {
                    UI.MessageDialog.SetDataAndShow(ISILocalization.GetValueOf("fb_custom_invite_title"), null, ISILocalization.GetValueOf(a_Code == ReturnCode.OK ? "fb_custom_invite_success_message" : "fb_custom_invite_error_message"), ISILocalization.GetValueOf("OK"), null, null, null);
                }
            });
        }
        #endregion

        #region Push notifications
        /// <summary>
        /// Publishes this device's push id in the public profile once OneSignal has one, so that
        /// friends can invite this account.
        /// </summary>
        private IEnumerator _publishNotificationID()
        {
            // The account is captured before waiting, so if a different account is logged in by
            // the time the id is ready, nothing is saved.
            string account = AccountManager.LocalPlayer.Id;
            yield return new WaitUntil(() => NotificationManager.IsReadyToSendInvite);
            ProfileData data = ProfileDataHandler.GetLocalPlayerData();
            string id = SingletonBehaviour<OneSignalManager>.Instance.m_playerUID;
            if (account == AccountManager.LocalPlayer.Id && data.NotificationID != id)
            {
                data.NotificationID = id;
                ProfileDataHandler.SaveLocalPlayerData(data);
            }
        }

        /// <summary>
        /// Hands the pending notifications of this account to the player, each once: invites ask
        /// to join or decline, the others are told and consumed. Dialogs wait for the lobby.
        /// </summary>
        private bool _onPushNotificationsReceived(List<NotificationEntry> a_lstNotifications)
        {
            if (!AccountManager.IsLoggedIn)
            {
                return false;
            }
            // A copy is walked because consuming an entry removes it from the pending list, which
            // may be the very list passed in.
            foreach (NotificationEntry entry in a_lstNotifications.ToList())
            {
                // Entries for another account are skipped, and an entry with no receiver fits any
                // account; an entry already in the set is skipped until it is consumed.
                if ((!string.IsNullOrEmpty(entry.ReceiverID) && entry.ReceiverID != AccountManager.LocalPlayer.Id) || !_presentedNotifications.Add(entry))
                {
                    continue;
                }
                Logger.Log.Info("GAME: PUSH: {0} from {1}", entry.NotificationType, entry.SenderID);
                switch (entry.NotificationType)
                {
                    case NotificationType.INVITE_TABLE:
                    case NotificationType.AUTO_INVITE_TABLE:
                        PushNotificationManager.TableInviteNotificationEntry invite = (PushNotificationManager.TableInviteNotificationEntry)entry;
                        // Decline consumes the invite; join consumes it and goes to the table.
                        UI.MessageDialog.SetDataAndShow(ISILocalization.GetValueOf(entry.NotificationType == NotificationType.AUTO_INVITE_TABLE ? "auto_notif_invite_ttl" : "notif_invite_ttl"), null, invite.getMessage(),
                            ISILocalization.GetValueOf("decline"), () => _consumeNotification(invite),
                            ISILocalization.GetValueOf("join"), () => _joinInvitedTable(invite), true, true);
                        break;
                    case NotificationType.OPEN_SCREEN:
                        // The entry is consumed before its screen opens, so it is not offered
                        // again.
                        _consumeNotification(entry);
                        _openScreen((PushNotificationManager.OpenScreenNotificationEntry)entry);
                        break;
                    default:
                        string title = entry.NotificationType == NotificationType.GIFT_COINS ? "notif_ttl_gift_coins" : entry.NotificationType == NotificationType.FRIEND_REQUEST ? "notif_offline_friend_request_ttl" : "notification";
                        UI.MessageDialog.SetDataAndShow(ISILocalization.GetValueOf(title), null, entry.getMessage(), ISILocalization.GetValueOf("OK"), () =>
                        {
                            // Tapping OK consumes the entry; a friend request also refreshes the
                            // friends list, and gifted coins refresh the wallet.
                            _consumeNotification(entry);
                            if (entry.NotificationType == NotificationType.FRIEND_REQUEST) _refreshFriends();
                            if (entry.NotificationType == NotificationType.GIFT_COINS) RefreshInventory((ReturnCode a_Code) => UpdateUIForInvetory(true));
                        }, null, null, true, true);
                        break;
                }
            }
            return true;
        }

        private void _consumeNotification(NotificationEntry a_Entry)
        {
            // Leaving the set lets the entry be shown again if it arrives again. An invite is
            // cleared through its sender's id; any other type is removed from the pending list and
            // the list is saved.
            _presentedNotifications.Remove(a_Entry);
            if (a_Entry is PushNotificationManager.TableInviteNotificationEntry)
            {
                NotificationManager.OnTableInviteConsumedForSenderID(a_Entry.SenderID);
            }
            else
            {
                NotificationManager.PendingNotifications.Remove(a_Entry);
                NotificationManager.SaveAllNotificationsToPlayerPrefs();
            }
        }

        /// <summary>
        /// Takes the player to the invite's table, as a guest of a private table (no pin panel, no
        /// invite back). The entry holds the sender's latest invite; the table's rules, size and bet
        /// come from the table itself.
        /// </summary>
        private void _joinInvitedTable(PushNotificationManager.TableInviteNotificationEntry a_Invite)
        {
            // The table id is read before the invite is consumed.
            string tableId = a_Invite.TableID;
            _consumeNotification(a_Invite);
            // Any of these screens that is open is closed, so the table is not hidden behind them.
            foreach (UIBase screen in new UIBase[] { UI.FriendsScreen, UI.PlayerProfileUI, UI.GameOptions })
            {
                if (screen.IsShown)
                {
                    screen.Hide();
                }
            }
            // The player joins as a guest: it counts as an invite, but there is no friend to
            // invite back.
            IsChallangeOrInvited = true;
            FriendToChallenge = null;
            JoinTable(tableId, null);
        }

        private void _openScreen(PushNotificationManager.OpenScreenNotificationEntry a_Entry)
        {
            IAPType tab;
            // The screen name is matched ignoring case; a null or unknown name opens nothing.
            switch ((a_Entry.ScreenToOpen ?? string.Empty).ToLower())
            {
                // The shop tab is parsed ignoring case; a value that does not parse opens the
                // coins tab.
                case "shop": UI.IAPScreen.ShowWithTab(Enum.TryParse(a_Entry.TopTapToOpen, true, out tab) ? tab : IAPType.COINS); break;
                case "friends": UI.FriendsScreen.Show(); break;
                case "settings": UI.SettingsUI.Show(); break;
                case "profile": setupAndShowPlayerProfileScreen(true, AccountManager.LocalPlayer.Id); break;
            }
        }
        #endregion
    }
}
