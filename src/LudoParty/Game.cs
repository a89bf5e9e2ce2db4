/*
 * Runs the app's start-up and lobby: Start launches a coroutine that shows the loading screen,
 * applies the saved settings, wires every lobby callback, waits for the account layer, then logs
 * in with the saved account type or shows the login screen. A successful login fills the main
 * menu, starts a periodic wallet refresh and opens the social and shop parts. Play and join
 * requests go through _connectToGame to the GameController, which later calls back into
 * ExitToLobby to restore the lobby. Settings, wallet balances, lazily created sound sources and an
 * image cache live on this singleton and are read by the other screens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Spine.Unity;

using InfinityEngine.Localization;
using GaltaRio.ToolBox.Accounts;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Utilities;
using GaltaRio.ToolBox.Common.Utilities.Storage;
using GaltaRio.ToolBox.Common.Utilities.Timer;
using GaltaRio.ToolBox.Services;
using GaltaRio.LudoParty.UI;

using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;

namespace GaltaRio.LudoParty
{
    /// <summary>
    /// The app's main object: it starts the app (loading, settings, login), fills and wires the lobby
    /// screens, and keeps what the screens share (settings, wallet, sounds, images, the session).
    /// </summary>
    public partial class Game : SingletonBehaviour<Game>
    {
        /// <summary>
        /// The kind of session, apart from the rules (GaltaRio.Ludo.Gameplay.GameType).
        /// </summary>
        public enum GameType
        {
            Quick,
            Private,
            Online,
            Computer,
            Local
        }

        /// <summary>
        /// Missing keys in stored settings JSON keep these initial values, because Newtonsoft
        /// builds the object with its default constructor before setting the properties it finds.
        /// </summary>
        public class GameSettings
        {
            public bool Sounds { get; set; } = true;
            public bool Notifications { get; set; } = true;
            public bool Vibration { get; set; } = true;
            public string Language { get; set; } = "English";
        }

        /// <summary>
        /// The private table the player is at.
        /// </summary>
        public class TableInfo
        {
            public string TableID { get; set; }
            public long TableBet { get; set; }
            public string TablePin { get; set; }
            public byte MaxPlayers { get; set; }
            public GaltaRio.Ludo.Gameplay.GameType Type { get; set; }

            /// <summary>
            /// Plain holder of the backend's table description; every value is stored exactly as
            /// given.
            /// </summary>
            public TableInfo(string a_strTableID, long a_lBet, string a_strPin, byte a_bMaxPlayers, GaltaRio.Ludo.Gameplay.GameType a_Type)
            {
                TableID = a_strTableID;
                TableBet = a_lBet;
                TablePin = a_strPin;
                MaxPlayers = a_bMaxPlayers;
                Type = a_Type;
            }
        }

        /// <summary>
        /// What a player publishes to others in the public user data: the push id friends invite
        /// through, and the private table being played.
        /// </summary>
        public class ProfileData
        {
            public TableInfo TableInfo { get; set; }
            public string NotificationID { get; set; }
        }

        public static class ProfileDataHandler
        {
            /// <summary>
            /// The profile is stored as one JSON string under this single key of the player's data
            /// dictionary.
            /// </summary>
            private const string KEY_PROFILE = "profile";

            public static ProfileData GetLocalPlayerData()
            {
                // Reads the local player's own copy of the data dictionary through the same path
                // used for other players.
                return GetOtherPlayerData(AccountManager.LocalPlayer.Data);
            }

            /// <summary>
            /// Only the profile key is sent in the update; the result code is logged and not
            /// otherwise acted on.
            /// </summary>
            public static void SaveLocalPlayerData(ProfileData a_Data)
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data[KEY_PROFILE] = JsonConvert.SerializeObject(a_Data);
                AccountManager.updateData(data, false, (ReturnCode a_Code) =>
                {
                    Logger.Log.Info("GAME: PROFILE: Saved => {0}", a_Code);
                });
            }

            /// <summary>
            /// A null dictionary, a missing key or an empty string all yield a new, empty
            /// ProfileData instead of a parse attempt.
            /// </summary>
            public static ProfileData GetOtherPlayerData(Dictionary<string, string> a_PlayerData)
            {
                string json;
                if (a_PlayerData != null && a_PlayerData.TryGetValue(KEY_PROFILE, out json) && !string.IsNullOrEmpty(json))
                {
                    return JsonConvert.DeserializeObject<ProfileData>(json);
                }
                return new ProfileData();
            }
        }

        private const string STORAGE_SECTION = "game";
        private const string KEY_SETTINGS = "settings";
        private const string KEY_ACCOUNT_TYPE = "accounttype";
        /// <summary>
        /// Seconds between the periodic wallet refreshes started by _startWalletTimer.
        /// </summary>
        private const float WALLET_REFRESH_INTERVAL = 30f;
        private static readonly string[] WIN_STATS = { "wins_2p", "wins_4p", "wins_team" };
        /// <summary>
        /// With one entry, _changeLanguage wraps back to English in either direction.
        /// </summary>
        private static readonly string[] LANGUAGES = { "English" };

        /// <summary>
        /// Sound effects, each named by the key the code plays it with.
        /// </summary>
        public List<AudioClip> SoundClips = new List<AudioClip>();

        /// <summary>
        /// One AudioSource per sound key, created the first time the key is asked for and kept for
        /// the object's lifetime.
        /// </summary>
        private Dictionary<string, AudioSource> _soundSources = new Dictionary<string, AudioSource>();
        /// <summary>
        /// Sprites by URL; entries are only added or replaced, never removed.
        /// </summary>
        private Dictionary<string, Sprite> _imageCache = new Dictionary<string, Sprite>();
        /// <summary>
        /// -1 means no wallet timer is running; any other value is the TimerManager id of the
        /// running one.
        /// </summary>
        private long _walletTimer = -1;
        private int _levelBeforeGame = -1;
        /// <summary>
        /// Read and cleared in ExitToLobby, so the rating dialog shows once per time this is set.
        /// </summary>
        private bool _showRatingOnExitToLobby = false;
        private GameController _gameController;
        private PushNotificationManager _notificationManager;

        public GameType CurrentGameType { get; set; }
        public GameSettings SettingsData { get; private set; }
        public bool IsInLobby { get; private set; }
        public bool IsChallangeOrInvited { get; set; }
        public string FriendToChallenge { get; set; }
        public long PlayerCoins { get; private set; }
        public long PlayerGems { get; private set; }

        /// <summary>
        /// Finds the manager in the scene on first access and caches it; if none is found, the
        /// lookup repeats on each access.
        /// </summary>
        public PushNotificationManager NotificationManager
        {
            get
            {
                if (_notificationManager == null) _notificationManager = FindObjectOfType<PushNotificationManager>();
                return _notificationManager;
            }
        }

        /// <summary>
        /// Resolves the UI singleton on every access rather than caching it.
        /// </summary>
        private UIController UI { get { return SingletonBehaviour<UIController>.Instance; } }

        /// <summary>
        /// Starts from defaults and replaces them with the stored settings only when local storage
        /// returns them successfully.
        /// </summary>
        protected override void initialize()
        {
            base.initialize();
            SettingsData = new GameSettings();
            string settings = null;
            if (StorageManager.Local.get(STORAGE_SECTION, KEY_SETTINGS, ref settings) == ReturnCode.OK)
            {
                SettingsData = JsonConvert.DeserializeObject<GameSettings>(settings);
            }
        }

        #region Start-up
        /// <summary>
        /// Without a UIController in the scene no start-up runs, since every step drives its
        /// screens.
        /// </summary>
        private void Start()
        {
            _gameController = FindObjectOfType<GameController>();
            if (FindObjectOfType<UIController>() != null) StartCoroutine(_startUp());
        }

        private IEnumerator _startUp()
        {
            // The progress label and bar advance through three stages: settings to 0.3, config to
            // 0.6, account ready to 1.
            LoadingUI loading = UI.LoadingScreen;
            loading.Show();
            loading.ProgressLabel = ISILocalization.GetValueOf("loading");
            loading.StartLoadingAnimation();

            loading.ProgressLabel = ISILocalization.GetValueOf("loading_settings");
            // A failed language switch only shows an error; start-up carries on with whatever
            // language is active.
            if (!ISILocalization.SetLanguage(SettingsData.Language))
            {
                ShowNetworkError("langugae_download_error");
            }
            OneSignal.SetSubscription(SettingsData.Notifications);
            loading.ProgressAnimated = 0.3f;
            // Yields one frame so the loading screen can draw the new label and progress before
            // the config work.
            yield return null;

            loading.ProgressLabel = ISILocalization.GetValueOf("loading_config");
            // The bar jumps back to 0 when the general config has not been loaded.
            loading.ProgressAnimated = GameConfig.Config.Generals != null ? 0.6f : 0f;
            GaltaRio.Ludo.Gameplay.GameplayManager.initializeGlobal();
            // Callbacks are wired before any login, so the login buttons work whether the login
            // screen appears now or after a failed automatic login.
            _wireLobby();

            // Login cannot start until the account layer reports ready.
            yield return new WaitUntil(() => AccountManager.IsReady);
            loading.ProgressAnimated = 1f;

            string accountType = null;
            if (StorageManager.Local.get(STORAGE_SECTION, KEY_ACCOUNT_TYPE, ref accountType) == ReturnCode.OK)
            {
                // The stored string is the enum name that _login writes after a successful login,
                // so it parses back to the same account type.
                _login((AccountType)Enum.Parse(typeof(AccountType), accountType));
            }
            else
            {
                _showLoginScreen();
            }
        }

        /// <summary>
        /// The loading screen is hidden only after the login screen is shown, so there is no frame
        /// with neither on screen.
        /// </summary>
        private void _showLoginScreen()
        {
            UI.LoginScreen.Version = Application.version;
            UI.LoginScreen.FBBonus = GameConfig.Config.Generals.FBLoginBonus;
            UI.LoginScreen.Show();
            if (UI.LoadingScreen.IsShown)
            {
                UI.LoadingScreen.StopLoadingAnimation();
                UI.LoadingScreen.Hide();
            }
        }

        /// <summary>
        /// The overlay is hidden first in the callback, whatever the result, so it never stays up
        /// after a failed attempt.
        /// </summary>
        private void _login(AccountType a_Type)
        {
            UI.ConnectingOverlay.Show(ISILocalization.GetValueOf("logging_in"));
            AccountManager.login(a_Type, (ReturnCode a_Code) =>
            {
                UI.ConnectingOverlay.Hide();
                if (a_Code != ReturnCode.OK)
                {
                    Logger.Log.Error("GAME: LOGIN: {0} => {1}", a_Type, a_Code);
                    // An automatic start-up login that fails falls back to the login screen; a
                    // failure from the login screen leaves it in place.
                    if (!UI.LoginScreen.IsShown)
                    {
                        _showLoginScreen();
                    }
                    // Cancelling in the provider's own dialog returns to the login screen
                    // silently; every other failure also shows the error dialog.
                    if (a_Code != ReturnCode.USER_CANCELLED)
                    {
                        UI.MessageDialog.SetDataAndShow(ISILocalization.GetValueOf("ERROR"), null, ISILocalization.GetValueOf("login_error"), ISILocalization.GetValueOf("OK"), null, null, null);
                    }
                    return;
                }
                // Saving the type only on success is what makes the next start log in
                // automatically.
                StorageManager.Local.set(STORAGE_SECTION, KEY_ACCOUNT_TYPE, a_Type.ToString());
                _onLoggedIn();
            });
        }

        /// <summary>
        /// Copies the balances from the account before the menu's coin and gem labels are set from
        /// them, then swaps the login and loading screens for the main menu.
        /// </summary>
        private void _onLoggedIn()
        {
            Player player = AccountManager.LocalPlayer;
            PlayerCoins = player.Coins;
            PlayerGems = player.Gems;

            MainMenuUI mainMenu = UI.MainMenu;
            mainMenu.PlayerName = player.Nickname;
            mainMenu.PlayerAvatarURL = player.Avatar;
            _updateLevel();
            UpdateUIForInvetory(false);
            _refreshFriends();

            IsInLobby = true;
            if (SettingsData.Sounds)
            {
                SingletonBehaviour<BGMusic>.Instance.PlayLobbyBGMusic();
            }
            if (UI.LoginScreen.IsShown)
            {
                UI.LoginScreen.Hide();
            }
            if (UI.LoadingScreen.IsShown)
            {
                UI.LoadingScreen.StopLoadingAnimation();
                UI.LoadingScreen.Hide();
            }
            mainMenu.Show();
            UI.SettingsUI.UpdateFacebookButtonText();
            _startWalletTimer();
            _onLoggedInSocial();
            _onLoggedInShop();
            UI.MessageDialog.ShowPendinMessages();
        }

        private int _getLevel(Player a_Player)
        {
            int level;
            // A player with no level stat counts as level 0.
            return a_Player.Stats.TryGetValue("level", out level) ? level : 0;
        }

        private void _updateLevel()
        {
            Player player = AccountManager.LocalPlayer;
            int xp;
            // A missing xp stat leaves xp at 0 and the menu shows "0".
            player.Stats.TryGetValue("xp", out xp);
            UI.MainMenu.PlayerLevel = _getLevel(player).ToString();
            UI.MainMenu.CurrentXP = xp.ToString();
            UI.MainMenu.Medal = getMedalForLevel(_getLevel(player));
        }

        /// <summary>
        /// Both friend lists are cleared first because the refresh adds items one by one through
        /// the callback.
        /// </summary>
        private void _refreshFriends()
        {
            UI.FriendsScreen.ClearFriendEntries();
            UI.InGameFriendsUI.ClearFriendEntries();
            // The add-friend button shows only for Facebook accounts.
            UI.FriendsScreen.ShowAddButton = AccountManager.LocalPlayer.AccountType == AccountType.FACEBOOK;
            AccountManager.refreshFriendList((ReturnCode a_Code, int a_iCurrent, int a_iTotal, string a_strFriendId) =>
            {
                // A failed list comes with a total of 0; a friend whose profile could not be fetched
                // is left out, and the others still show.
                if (a_iTotal == 0)
                {
                    UI.FriendsScreen.ShowNoFriends();
                    UI.InGameFriendsUI.ShowNoFriends();
                    return;
                }
                if (a_Code != ReturnCode.OK) return;
                UI.FriendsScreen.AddFriendItem(a_strFriendId);
                UI.InGameFriendsUI.AddFriendItem(a_strFriendId);
            });
        }

        /// <summary>
        /// On Android the back button arrives as Escape; the quit dialog shows only when
        /// ProcessBackKey returns false.
        /// </summary>
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && !BackButtonHandler.ProcessBackKey())
            {
                UI.MessageDialog.SetDataAndShow(ISILocalization.GetValueOf("QUIT"), null, ISILocalization.GetValueOf("confirm_exit"), ISILocalization.GetValueOf("No"), null, ISILocalization.GetValueOf("Yes"), () => Application.Quit());
            }
        }
        #endregion

        #region Lobby
        /// <summary>
        /// Binds every lobby button to its action once, so repeated logins or logouts do not wire
        /// the same callbacks twice.
        /// </summary>
        private void _wireLobby()
        {
            MainMenuUI mainMenu = UI.MainMenu;
            mainMenu.OnPlayerProfileButtonClickedCallback = setupAndShowPlayerProfileScreen;
            mainMenu.OnBuyCoinsButtonClickedCallback = () => UI.IAPScreen.ShowWithTab(IAPType.COINS);
            mainMenu.OnBuyGemsButtonClickedCallback = () => UI.IAPScreen.ShowWithTab(IAPType.GEMS);
            mainMenu.OnBuyXPBoosterClickedCallback = () => UI.IAPScreen.ShowWithTab(IAPType.XP_BOOSTER);
            mainMenu.OnPlayOnlineCallback = () => _showGameOptions(GameType.Quick);
            mainMenu.OnPlayPrivateCallback = () => _showGameOptions(GameType.Private);
            mainMenu.OnPlayLocalCallback = () => _showGameOptions(GameType.Local);
            mainMenu.OnPlayOfflineCallback = () => _showGameOptions(GameType.Computer);
            mainMenu.OnSettingsButtonClickedCallback = () => UI.SettingsUI.Show();

            UI.LoginScreen.OnClickGuestLoginCallback = () => _login(AccountType.GOOGLEPLAY);
            UI.LoginScreen.OnClickFacebookLoginCallback = () => _login(AccountType.FACEBOOK);

            SettingsUI settings = UI.SettingsUI;
            settings.LanguageText = SettingsData.Language;
            settings.OnClickPreviousLanguageCallback = () => _changeLanguage(-1);
            settings.OnClickNextLanguageCallback = () => _changeLanguage(1);
            settings.OnClickFacebookCallback = _onClickSettingsFacebook;
            settings.OnClickShareCallback = () => NativeShare.Instance.Share(ISILocalization.GetValueOf("link_share_message") + " - " + GameConfig.Config.Generals.MarketingURL, ISILocalization.GetValueOf("share"), ISILocalization.GetValueOf("select_share_app"), string.Empty);
            settings.OnClickRateCallback = _openStorePage;
            settings.OnClickLikeUsCallback = () => Application.OpenURL(GameConfig.Config.Generals.LikeUsURL);
            settings.OnClickPrivacyPolicyCallback = () => Application.OpenURL(GameConfig.Config.Generals.PrivacyPolicyURL);
            settings.OnClickCloseCallback = () => settings.Hide();
            _wireSocial();
            _wireShop();

            GameOptions options = UI.GameOptions;
            options.OnClickCloseCallback = () => options.Hide();
            options.OnClickPlayCallback = _onClickPlay;
            // A code join passes a null table id, which makes JoinTable search by pin.
            options.OnClickJoinWithCodeCallback = (string a_strPin) => JoinTable(null, a_strPin);
            options.OnClickInfoCallback = () => UI.GameInfo.ShowWithTab(options.CurrentVariation.ToString().ToLower());
            // Closing the search and exiting from the pause menu both leave through the same path.
            UI.SearchingPlayersDialog.OnCloseButtonClickedCallback = _leaveTable;
            UI.InGameUI.OnClickExitToLobbyCallback = _leaveTable;
        }

        /// <summary>
        /// Steps through LANGUAGES with wrap-around: adding the length keeps a step of -1 from
        /// going negative; with three entries and index 0, (0 - 1 + 3) % 3 = 2.
        /// </summary>
        private void _changeLanguage(int a_iStep)
        {
            int index = (Array.IndexOf(LANGUAGES, SettingsData.Language) + a_iStep + LANGUAGES.Length) % LANGUAGES.Length;
            // The choice is saved and shown only if the localization switch succeeds, so the
            // stored language always matches one that loaded.
            if (ISILocalization.SetLanguage(LANGUAGES[index]))
            {
                SettingsData.Language = LANGUAGES[index];
                UI.SettingsUI.LanguageText = SettingsData.Language;
                SaveSettings();
            }
            else
            {
                ShowNetworkError("langugae_download_error");
            }
        }

        /// <summary>
        /// A Facebook account logs out to the login screen; any other logs in with Facebook.
        /// </summary>
        private void _onClickSettingsFacebook()
        {
            UI.SettingsUI.Hide();
            if (AccountManager.LocalPlayer.AccountType == AccountType.FACEBOOK)
            {
                // Clearing the stored type means the next app start shows the login screen instead
                // of logging back in automatically.
                StorageManager.Local.clearKey(STORAGE_SECTION, KEY_ACCOUNT_TYPE);
                // The wallet is not refreshed here, since the player is leaving the lobby.
                StopLocalWalletUpdateTimer(false);
                UI.MainMenu.Hide();
                _showLoginScreen();
            }
            else
            {
                _login(AccountType.FACEBOOK);
            }
        }

        private void _openStorePage()
        {
            Application.OpenURL("market://details?id=" + Application.identifier);
        }

        /// <summary>
        /// Resets any challenge or invite state, then shows only the options that fit the mode:
        /// bets and team play for Quick and Private, offline player count for Local and Computer,
        /// player info for Local, and join-with-code for Private.
        /// </summary>
        private void _showGameOptions(GameType a_Type)
        {
            CurrentGameType = a_Type;
            IsChallangeOrInvited = false;
            FriendToChallenge = null;
            GameOptions options = UI.GameOptions;
            bool online = a_Type == GameType.Quick || a_Type == GameType.Private;
            options.Heading = ISILocalization.GetValueOf(a_Type == GameType.Quick ? "mode_online" : a_Type == GameType.Private ? "mode_private" : a_Type == GameType.Local ? "mode_local" : "mode_computer");
            options.SetVariationOption(true);
            options.SetSelectBetOption(online);
            options.SetTeamPlayModeOption(online);
            options.SetPlayerInfoOfflineOption(!online);
            options.SetPlayerInfoOption(a_Type == GameType.Local);
            options.SetCodeJoinOption(a_Type == GameType.Private);
            // The toggles keep the last choice, and the match plays what they show.
            options.CurrentVariation = options.VariationQuick ? GaltaRio.Ludo.Gameplay.GameType.Quick : options.VariationMaster ? GaltaRio.Ludo.Gameplay.GameType.Master : GaltaRio.Ludo.Gameplay.GameType.Classic;
            // The bet list follows the chosen variation, and the index goes back to 0 because the
            // previous index may not exist in the new list.
            options.AvailableBets = options.VariationQuick ? GameConfig.Config.GameOptions.Bets_Quick : options.VariationMaster ? GameConfig.Config.GameOptions.Bets_Master : GameConfig.Config.GameOptions.Bets_Classic;
            options.CurrentBetIndex = 0;
            options.Show();
        }

        /// <summary>
        /// The bet is checked against the locally held PlayerCoins before connecting; a shortfall
        /// offers the coin shop instead.
        /// </summary>
        private void _onClickPlay(long a_lBet)
        {
            GameOptions options = UI.GameOptions;
            if (a_lBet > PlayerCoins)
            {
                UI.MessageDialog.SetDataAndShow(ISILocalization.GetValueOf("insufficient_funds_ttl"), null, ISILocalization.GetValueOf("insufficient_funds_message"), ISILocalization.GetValueOf("CANCEL"), null, ISILocalization.GetValueOf("buy_gold"), () => UI.IAPScreen.ShowWithTab(IAPType.COINS));
                return;
            }
            bool online = CurrentGameType == GameType.Quick || CurrentGameType == GameType.Private;
            // Online matches take their size from team mode: 4 players with teams, 2 without.
            // Offline matches use the count picked on the options screen.
            byte players = (byte)(online ? (options.TeamPlayMode ? 4 : 2) : options.OfflinePlayers);
            options.Hide();
            _connectToGame(options.CurrentVariation, null, a_lBet, players, options.TeamPlayMode);
        }

        private void _connectToGame(GaltaRio.Ludo.Gameplay.GameType a_Variation, string a_strTableID, long a_lBet, byte a_bPlayers, bool a_bTeamPlay)
        {
            // Matchmade games show the searching dialog with the local player in entry 0; private
            // tables show only the connecting overlay.
            if (CurrentGameType != GameType.Private)
            {
                UI.SearchingPlayersDialog.Show(a_bPlayers);
                UI.SearchingPlayersDialog.StopSearchingAndSetData(0, AccountManager.LocalPlayer.Avatar, AccountManager.LocalPlayer.Nickname);
            }
            else
            {
                UI.ConnectingOverlay.Show();
            }
            // Leaving the lobby state and recording the medal happen before the connect call, so
            // later code sees the match as started.
            IsInLobby = false;
            recordMedalBeforeGame();
            if (SettingsData.Sounds)
            {
                SingletonBehaviour<BGMusic>.Instance.PlayInGameBGMusic();
            }
            _gameController.ConnectToGame(a_Variation, a_strTableID, (int)a_lBet, a_bPlayers, a_bTeamPlay, CurrentGameType == GameType.Private, null);
        }

        /// <summary>
        /// Joins a private table, found by its id (an invite) or its pin (join with code) through the
        /// game's backend, which tells its rules, size and bet.
        /// </summary>
        internal void JoinTable(string a_strTableID, string a_strPin)
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            // Exactly one key is sent: table_id when an id is given, otherwise pin.
            query[a_strTableID != null ? "table_id" : "pin"] = a_strTableID ?? a_strPin;
            UI.ConnectingOverlay.Show();
            PandoraHelpers.request("table", query, (string a_strEndpoint, bool a_bOK, string a_strBody) =>
            {
                UI.ConnectingOverlay.Hide();
                if (!a_bOK)
                {
                    UI.MessageDialog.SetDataAndShow(ISILocalization.GetValueOf("ERROR"), null, ISILocalization.GetValueOf("table_not_found"), ISILocalization.GetValueOf("OK"), null, null, null);
                    return;
                }
                // The response is read as a flat string map with bet, type, table_id and
                // max_players; each numeric value is parsed from its string.
                Dictionary<string, string> table = JsonConvert.DeserializeObject<Dictionary<string, string>>(a_strBody);
                long bet = long.Parse(table["bet"]);
                // The table's bet, not any bet chosen on the options screen, is checked against
                // the local balance.
                if (bet > PlayerCoins)
                {
                    UI.MessageDialog.SetDataAndShow(ISILocalization.GetValueOf("insufficient_funds_ttl"), null, ISILocalization.GetValueOf("insufficient_funds_message"), ISILocalization.GetValueOf("OK"), null, null, null);
                    return;
                }
                // Joining a table always counts as a private invited game, whatever mode the
                // options screen was opened for.
                CurrentGameType = GameType.Private;
                IsChallangeOrInvited = true;
                if (UI.GameOptions.IsShown)
                {
                    UI.GameOptions.Hide();
                }
                // The numeric type maps onto the gameplay variation enum and is stored on the
                // options screen, which _connectToGame and the info button read.
                UI.GameOptions.CurrentVariation = (GaltaRio.Ludo.Gameplay.GameType)int.Parse(table["type"]);
                // Joined tables always start without team play.
                _connectToGame(UI.GameOptions.CurrentVariation, table["table_id"], bet, byte.Parse(table["max_players"]), false);
            });
        }

        /// <summary>
        /// Leaves the table from the searching dialog or the pause menu.
        /// </summary>
        private void _leaveTable()
        {
            // The search timers are stopped before the dialog closes; the controller exit runs in
            // both cases.
            if (UI.SearchingPlayersDialog.IsShown)
            {
                UI.SearchingPlayersDialog.StopAllTimers();
                UI.SearchingPlayersDialog.Hide();
            }
            _gameController.ExitToLobby();
        }

        /// <summary>
        /// The screens' side of leaving a match: back to the main menu with the lobby music and a
        /// fresh wallet, then what waits for the lobby (level up, rating, messages).
        /// </summary>
        public void ExitToLobby()
        {
            // Hides every in-match screen that might be open, in whatever state the match ended.
            foreach (UIBase screen in new UIBase[] { UI.InGameUI, UI.EndGameUI, UI.InGameChat, UI.InGameFriendsUI, UI.SearchingPlayersDialog, UI.ConnectingOverlay })
            {
                if (screen.IsShown)
                {
                    screen.Hide();
                }
            }
            IsInLobby = true;
            IsChallangeOrInvited = false;
            FriendToChallenge = null;
            if (SettingsData.Sounds)
            {
                SingletonBehaviour<BGMusic>.Instance.PlayLobbyBGMusic();
            }
            if (!UI.MainMenu.IsShown)
            {
                UI.MainMenu.Show();
            }
            // Restarts the periodic wallet refresh that the match may have stopped; it does
            // nothing if a timer is already running.
            _startWalletTimer();
            // The inventory refresh, level-up check, rating dialog and pending messages all wait
            // for the profile refresh, so they work on the post-match profile.
            AccountManager.refreshPlayerProfile((ReturnCode a_Code) =>
            {
                RefreshInventory((ReturnCode a_InventoryCode) => UpdateUIForInvetory(true));
                _showLevelUp();
                if (_showRatingOnExitToLobby)
                {
                    _showRatingOnExitToLobby = false;
                    _showRatingDialog();
                }
                UI.MessageDialog.ShowPendinMessages();
            });
        }

        public void ShowNetworkError(string a_strLocKey)
        {
            UI.MessageDialog.SetDataAndShow(ISILocalization.GetValueOf("CONNECTION_ERROR"), null, ISILocalization.GetValueOf(a_strLocKey), ISILocalization.GetValueOf("OK"), null, null, null);
        }
        #endregion

        #region Wallet
        /// <summary>
        /// Sets the balances and the menu labels directly, without asking the server; the next
        /// wallet refresh replaces them with the server's values.
        /// </summary>
        public void setLocalWallet(long a_lCoins, long a_lGems, bool a_bAnimateCoins, bool a_bAnimateGems)
        {
            PlayerCoins = a_lCoins;
            PlayerGems = a_lGems;
            UI.MainMenu.SetCoinBalance(a_lCoins, a_bAnimateCoins);
            UI.MainMenu.SetGemBalance(a_lGems, a_bAnimateGems);
        }

        /// <summary>
        /// The local balances are copied only when the refresh succeeds, while the callback gets
        /// the code either way.
        /// </summary>
        public void RefreshInventory(AccountManager.CallbackRefreshInventory a_Callback)
        {
            AccountManager.refreshInventory((ReturnCode a_Code) =>
            {
                if (a_Code == ReturnCode.OK)
                {
                    PlayerCoins = AccountManager.LocalPlayer.Coins;
                    PlayerGems = AccountManager.LocalPlayer.Gems;
                }
                if (a_Callback != null) a_Callback(a_Code);
            });
        }

        /// <summary>
        /// Shows the wallet and the XP booster's state on the main menu.
        /// </summary>
        public void UpdateUIForInvetory(bool a_bSmooth)
        {
            MainMenuUI mainMenu = UI.MainMenu;
            mainMenu.SetCoinBalance(PlayerCoins, a_bSmooth);
            mainMenu.SetGemBalance(PlayerGems, a_bSmooth);
            // Picks the unexpired xp_booster with the latest expiry; with two that end in 1 and 3
            // hours, the 3-hour one is shown.
            Item booster = AccountManager.LocalPlayer.Inventory.Where(i => i.Id == "xp_booster" && i.ExpiryDate > DateTime.UtcNow).OrderByDescending(i => i.ExpiryDate).FirstOrDefault();
            mainMenu.XPBoostURL = booster != null ? GameConfig.Config.Generals.XPBoosterIconURL : null;
            mainMenu.XPBoosterActiveText = ISILocalization.GetValueOf(booster != null ? "active" : "inactive");
            mainMenu.XPBoosterTime = booster != null ? MiscUtility.getTimeTo(booster.ExpiryDate) : ISILocalization.GetValueOf("unavailable");
        }

        private void _startWalletTimer()
        {
            // The -1 check keeps a second timer from starting when the lobby is entered again
            // while one runs.
            if (_walletTimer == -1)
            {
                _walletTimer = SingletonBehaviour<TimerManager>.Instance.addTimer(TimerType.PERIODIC, TimerClock.REALTIME, WALLET_REFRESH_INTERVAL, null, (long a_lId, object a_Context) =>
                {
                    // Each tick fetches the inventory and then updates the menu with animated
                    // balances.
                    RefreshInventory((ReturnCode a_Code) => UpdateUIForInvetory(true));
                });
            }
        }

        /// <summary>
        /// Stops the periodic wallet refresh, so that a match's own arithmetic is not overwritten;
        /// a_bRefreshNow refreshes the wallet once more.
        /// </summary>
        public void StopLocalWalletUpdateTimer(bool a_bRefreshNow)
        {
            SingletonBehaviour<TimerManager>.Instance.removeTimer(_walletTimer);
            // Resetting to -1 lets _startWalletTimer create a new timer later.
            _walletTimer = -1;
            if (a_bRefreshNow)
            {
                RefreshInventory((ReturnCode a_Code) => UpdateUIForInvetory(true));
            }
        }
        #endregion

        #region Settings, sounds and images
        public void SaveSettings()
        {
            StorageManager.Local.set(STORAGE_SECTION, KEY_SETTINGS, JsonConvert.SerializeObject(SettingsData));
        }

        public void Vibrate()
        {
            if (SettingsData.Vibration)
            {
                Handheld.Vibrate();
            }
        }

        /// <summary>
        /// Looks for a clip whose name equals the key; with no such clip, nothing is created or
        /// cached, and later calls look for it again.
        /// </summary>
        private AudioSource _getSoundSource(string a_strKey)
        {
            AudioSource source;
            if (!_soundSources.TryGetValue(a_strKey, out source))
            {
                AudioClip clip = SoundClips.Find(c => c != null && c.name == a_strKey);
                if (clip == null)
                {
                    return null;
                }
                // Each source lives on its own child object, so several sounds can play at once.
                source = new GameObject("Sound " + a_strKey).AddComponent<AudioSource>();
                source.transform.SetParent(transform);
                source.clip = clip;
                _soundSources[a_strKey] = source;
            }
            return source;
        }

        public void PlaySound(string a_strKey, bool a_bLoop = false)
        {
            AudioSource source = _getSoundSource(a_strKey);
            // The source is created even while sounds are off, so StopSound and the duration
            // queries still work on it.
            if (SettingsData.Sounds && source != null)
            {
                source.loop = a_bLoop;
                source.Play();
            }
        }

        public void StopSound(string a_strKey)
        {
            // Stopping works regardless of the sound setting, so a loop started before muting can
            // still be stopped.
            AudioSource source = _getSoundSource(a_strKey);
            if (source != null)
            {
                source.Stop();
            }
        }

        public bool IsSoundBeingPlayed(string a_strKey)
        {
            AudioSource source = _getSoundSource(a_strKey);
            return source != null && source.isPlaying;
        }

        /// <summary>
        /// The clip's length: the match paces dice and moves by it, muted or not.
        /// </summary>
        public float GetSoundDuration(string a_strKey)
        {
            AudioSource source = _getSoundSource(a_strKey);
            return source != null ? source.clip.length : 0f;
        }

        public float GetSoundDurationRemaning(string a_strKey)
        {
            AudioSource source = _getSoundSource(a_strKey);
            // A 2.0 s clip at 0.5 s returns 1.5; a clip that is not playing returns 0.
            return source != null && source.isPlaying ? source.clip.length - source.time : 0f;
        }

        public Sprite GetFromImageCache(string a_strURL)
        {
            Sprite sprite;
            // A miss returns null; callers load the image and store it with AddToImageCache.
            return _imageCache.TryGetValue(a_strURL, out sprite) ? sprite : null;
        }

        public void AddToImageCache(string a_strURL, Sprite a_Sprite)
        {
            // A second sprite for the same URL replaces the first.
            _imageCache[a_strURL] = a_Sprite;
        }
        #endregion

        #region Profiles, medals and level
        /// <summary>
        /// The medal of the highest threshold the level has reached; below the first, the first medal.
        /// </summary>
        public SkeletonDataAsset getMedalForLevel(int a_iLevel)
        {
            // Every threshold is checked with no early exit, so the last one reached wins; with
            // thresholds 5, 10, 20 and level 12, medal 2 is chosen, and level 3 stays at 0.
            List<int> thresholds = GameConfig.Config.medalMapping.LevelToAchieve;
            int medal = 0;
            // The index stays below both the number of medals and the number of thresholds plus
            // one, so it is always a valid medal index.
            for (int i = 1; i < UI.MainMenu.AnimatedMedals.Length && i - 1 < thresholds.Count; i++)
            {
                if (thresholds[i - 1] <= a_iLevel)
                {
                    medal = i;
                }
            }
            return UI.MainMenu.AnimatedMedals[medal];
        }

        #endregion
    }
}
