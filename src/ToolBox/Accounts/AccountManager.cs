/*
 * Signs the player in as a guest (by device identity), through Facebook, or through Google Play
 * Games, turns that sign-in into a PlayFab login, and then keeps one local player profile in step
 * with PlayFab: nickname, avatar, custom data, inventory, friends and statistics. Login runs in
 * two asynchronous stages. _generateSessionToken gets a provider token, and _login sends it to the
 * matching PlayFab login call. _loginHandler then copies the returned combined info into
 * _localPlayer and _titleData and finishes with a location lookup. Each public static method
 * forwards to an instance method on the singleton, and every result arrives through a callback
 * carrying a ReturnCode; _loginTypeInProgress acts as a lock so that only one login runs at a
 * time.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Facebook.Unity;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using GaltaRio.ToolBox.Common;
using GaltaRio.ToolBox.Common.Extensions;
using GaltaRio.ToolBox.Common.Utilities;
using GaltaRio.ToolBox.Common.Utilities.Storage;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;
#pragma warning disable 618

namespace GaltaRio.ToolBox.Accounts
{
    /// <summary>
    /// Singleton owner of the account state: static wrappers reach the one instance through
    /// Instance, and the private instance methods do the work. Profile, inventory and friend calls
    /// go through the PlayFab client session opened by login, and only the Photon token request
    /// checks IsLoggedIn before sending anything.
    /// </summary>
    public class AccountManager : GaltaRio.ToolBox.Common.Core.SingletonBehaviour<AccountManager>
    {
        #region Callback Signatures
        /// <summary>
        /// Each callback reports its outcome as a ReturnCode. Failures are reported through the
        /// same callback rather than by throwing, so a caller must check the code before using any
        /// other argument.
        /// </summary>
        public delegate void CallbackLogin(ReturnCode aRetCode);
        public delegate void CallbackSetNickname(ReturnCode aRetCode);
        public delegate void CallbackSetAvatar(ReturnCode aRetCode);
        public delegate void CallbackUpdateData(ReturnCode aRetCode);
        public delegate void CallbackRefreshInventory(ReturnCode aRetCode);
        /// <summary>
        /// Called once per friend whose profile fetch completes, with a running count and the
        /// total, or once with zeros when the list is empty or the list request fails.
        /// </summary>
        public delegate void CallbackRefreshFriendList(ReturnCode aRetCode, int aCurFriend, int aTotalFriends, string aFriendId);
        public delegate void CallbackRefreshPlayerProfile(ReturnCode aRetCode);
        /// <summary>
        /// Receives the profile that was built on success, and null on bad arguments or a failed
        /// request.
        /// </summary>
        public delegate void CallbackPlayerProfile(ReturnCode aRetCode, Player aPlayerProfile);
        public delegate void CallbackPhotonToken(ReturnCode aRetCode, string aToken);
        public delegate void CallbackProfile(ReturnCode aRetCode);
        #endregion


        #region Constants
        /// <summary>
        /// Keys into PlayFab's virtual currency dictionaries; they are read with the indexer, so
        /// the title must define both currencies or the lookup throws.
        /// </summary>
        private static readonly string VC_COINS = "CO";
        private static readonly string VC_GEMS = "GE";
        /// <summary>
        /// Used as a prefix with Helpers.getNumericString(5) appended, whenever a guest, or a
        /// Google Play user with no user name, has no display name yet.
        /// </summary>
        private static readonly string PROFILE_DEFAULT_NICKNAME = "Player";
        private static readonly string PROFILE_DEFAULT_AVATAR = "https://cdn.example/content/ludo/avatars/default.png";
        #endregion


        #region Variables
        /// <summary>
        /// Starts false and becomes true the first time LateUpdate sees FacebookManager ready; it
        /// is never reset afterwards.
        /// </summary>
        private bool _isInitialized = false;
        /// <summary>
        /// Copied from LoginResult.NewlyCreated on each successful PlayFab login, so it describes
        /// only the most recent login.
        /// </summary>
        private bool _newAccount = false;
        /// <summary>
        /// Non-UNKNOWN while a login is running; _login rejects new attempts with BUSY until one of
        /// the completion paths puts it back to UNKNOWN.
        /// </summary>
        private AccountType _loginTypeInProgress = AccountType.UNKNOWN;
        /// <summary>
        /// Turns true after the first successful Google Play authentication, so that later logins
        /// ask for a fresh server auth code instead of reusing the first one.
        /// </summary>
        private bool _gpgFirstLoginComplete = false;

        /// <summary>
        /// The one profile instance for the signed-in player; login resets and refills it in place,
        /// so references handed out through LocalPlayer stay valid across logins.
        /// </summary>
        private MutablePlayer _localPlayer = new MutablePlayer();
        /// <summary>
        /// Provider credential sent to PlayFab (hashed device id, Facebook access token or Google
        /// server auth code); it is cleared at the start of each login and on a PlayFab login
        /// error.
        /// </summary>
        private string _sessionToken = string.Empty;
        /// <summary>
        /// PlayFab's own session ticket, taken from the login result.
        /// </summary>
        private string _sessionTicket = string.Empty;
        /// <summary>
        /// Title configuration from the last login; it is cleared and refilled on each successful
        /// login.
        /// </summary>
        private Dictionary<string, string> _titleData = new Dictionary<string, string>();
        #endregion

        #region Properties
        public static bool IsReady { get => Instance._isInitialized; }
        public static Player LocalPlayer { get => Instance._localPlayer; }
        /// <summary>
        /// Depends only on the account type that _loginHandler sets; _login resets the player
        /// before each attempt.
        /// </summary>
        public static bool IsLoggedIn { get => Instance._localPlayer.AccountType != AccountType.UNKNOWN; }
        public static bool NewAccount { get => Instance._newAccount; }
        public static string SessionToken { get => Instance._sessionToken; }
        public static string SessionTicket { get => Instance._sessionTicket; }
        /// <summary>
        /// Returns the live dictionary rather than a copy, so a later login changes what earlier
        /// callers hold.
        /// </summary>
        public static Dictionary<string, string> TitleData { get => Instance._titleData; }
        #endregion


        #region Life-Cycle
        /// <summary>
        /// Polls every frame until Facebook reports ready; once _isInitialized is true the check is
        /// skipped, so IsReady never goes back to false.
        /// </summary>
        private void LateUpdate()
        {
            // Manually initialize things that require components which may not be ready
            // at the time of Awake():
            if (!_isInitialized)
            {
                _isInitialized = FacebookManager.IsReady;
            }
        }

        /// <summary>
        /// Configures and activates Google Play Games when the singleton starts, before any login
        /// can ask it for a server auth code.
        /// </summary>
        protected override void initialize()  // Override from SingletonBehaviour
        {
            // The base setup runs first, so singleton state exists before the platform is
            // configured.
            base.initialize();

            // Setup Google Play Games:
            PlayGamesClientConfiguration config =
                new PlayGamesClientConfiguration.Builder()
                    .AddOauthScope("profile")
                    .RequestServerAuthCode(false)
                    .Build();

            // The configuration must be installed before Activate. Activate makes Play Games the
            // active Social platform, which the Social.localUser calls and the PlayGamesLocalUser
            // cast elsewhere in this class rely on.
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.DebugLogEnabled = true;
            PlayGamesPlatform.Activate();
        }
        #endregion


        #region Login
        /// <summary>
        /// Produces the provider credential for a login type and always answers through
        /// aSessionTokenCallback, possibly later. On failure it still passes the token variable,
        /// which stays empty, so _login can detect failure from the empty token alone.
        /// </summary>
        private void _generateSessionToken(AccountType aType, Action<ReturnCode, string> aSessionTokenCallback)
        {
            string sessionToken = string.Empty;

            // Generate session token:
            switch (aType)
            {
                // A guest needs no remote sign-in, so the callback fires at once, before this
                // method returns.
                case AccountType.GUEST:
                    // Use device ID as session token
                    sessionToken = Helpers.getDeviceUniqueIdentifier().ToSHA1().ToLower();
                    aSessionTokenCallback(ReturnCode.OK, sessionToken);
                    break;
                // Facebook login is asynchronous; the token is read from FacebookManager.Session
                // only after login reports OK.
                case AccountType.FACEBOOK:
                    // Login to Facebook and then use Access Token as session token
                    FacebookManager.login((ReturnCode aRetCode) =>
                    {
                        // Check for errors:
                        if (aRetCode == ReturnCode.OK)
                        {
                            Logger.Log.Info("ACCOUNTS: LOGIN: {0}: SESSION: Success => {1} => {2}", aType, FacebookManager.CurrentUser.UID, FacebookManager.CurrentUser.Nickname);

                            sessionToken = FacebookManager.Session.TokenString;
                            aSessionTokenCallback(ReturnCode.OK, sessionToken);
                        }
                        else
                        {
                            Logger.Log.Error("ACCOUNTS: LOGIN: {0}: SESSION: Failed => {1}", aType, aRetCode);
                            // Forwards Facebook's own return code together with the still-empty
                            // token.
                            aSessionTokenCallback(aRetCode, sessionToken);
                        }
                    });
                    break;
                case AccountType.GOOGLEPLAY:
                // Google Play and Game Center share this path through Social.localUser; for both,
                // the token is a Play Games server auth code.
                case AccountType.GAMECENTER:
                    // Authenticate to Google Play Games and then use Server Auth Code as session token
                    Action<bool, string> authCallback = (bool aSuccess, string aErrMsg) =>
                    {
                        // Check for errors:
                        if (aSuccess)
                        {
                            Logger.Log.Info("ACCOUNTS: LOGIN: {0}: SESSION: Success => id={1} name={2}\n{1}",
                                aType, Social.localUser.id, Social.localUser.userName);

                            // Shared by both auth code sources; an empty or null code counts as a
                            // session error.
                            Action<string> authCodeHandler = (string aAuthCode) =>
                            {
                                // Check for errors:
                                if (!string.IsNullOrEmpty(aAuthCode))
                                {
                                    sessionToken = aAuthCode;
                                    Logger.Log.Debug("ACCOUNTS: LOGIN: {0}: SESSION: AuthCode received", aType);
                                    aSessionTokenCallback(ReturnCode.OK, sessionToken);
                                }
                                else
                                {
                                    Logger.Log.Error("ACCOUNTS: LOGIN: {0}: SESSION: Failed => AuthCode could not be generated!", aType);
                                    aSessionTokenCallback(ReturnCode.SESSION_ERROR, sessionToken);
                                }
                            };

                            // The first login uses the code issued with authentication. Later
                            // logins request another one through GetAnotherServerAuthCode, passing
                            // true, and the result arrives through the lambda.
                            if (_gpgFirstLoginComplete)
                            {
                                PlayGamesPlatform.Instance.GetAnotherServerAuthCode(true, (string code) => authCodeHandler(code));
                            }
                            else
                            {
                                authCodeHandler(PlayGamesPlatform.Instance.GetServerAuthCode());
                            }

                            // Set after the handler is called or queued, so the current login
                            // still uses the first-code branch.
                            _gpgFirstLoginComplete = true;
                        }
                        else
                        {
                            Logger.Log.Error("ACCOUNTS: LOGIN: {0}: SESSION: Failed => {1}", aType, aErrMsg);
                            aSessionTokenCallback(ReturnCode.SESSION_ERROR, sessionToken);
                        }
                    };

                    // Skips a second authentication prompt when the user is already signed in, and
                    // runs the same success path directly.
                    if (Social.localUser.authenticated)
                    {
                        authCallback(true, null);
                    }
                    else
                    {
                        Social.localUser.Authenticate(authCallback);
                    }
                    break;
                default:
                    Logger.Log.Error("ACCOUNTS: LOGIN: {0}: SESSION: Account type not supported!", aType);
                    // Any other type answers NOT_SUPPORTED with an empty token.
                    aSessionTokenCallback(ReturnCode.NOT_SUPPORTED, sessionToken);
                    return;
            }
        }

        /// <summary>
        /// Releases the login lock and clears the provider token before reporting ERROR, so a new
        /// login can start at once.
        /// </summary>
        private void _loginErrorHandler(PlayFabError aError, CallbackLogin aCallback)
        {
            Logger.Log.Error("ACCOUNTS: LOGIN: {0}\n{1}", _loginTypeInProgress, JsonConvert.SerializeObject(aError));
            _loginTypeInProgress = AccountType.UNKNOWN;
            _sessionToken = string.Empty;

            aCallback(ReturnCode.ERROR);
        }

        /// <summary>
        /// Fills _localPlayer and _titleData from a successful PlayFab login, fills in a missing
        /// nickname or avatar, then resolves the location. The lock is released and OK reported
        /// only after the location step, which may wait on a download.
        /// </summary>
        private void _loginHandler(LoginResult aResult, CallbackLogin aCallback)
        {
            Logger.Log.Debug("ACCOUNTS: LOGIN: {0}: Response =>\n{1}", _loginTypeInProgress, JsonConvert.SerializeObject(aResult));
            _sessionTicket = aResult.SessionTicket;
            _newAccount = aResult.NewlyCreated;

            // Read the Info Results for easier usage
            GetPlayerCombinedInfoResultPayload infoResult = aResult.InfoResultPayload;

            // Add game configuration data:
            _titleData.Clear();
            // Copies the title data entry by entry into the existing dictionary, so references
            // from TitleData see the new values.
            foreach (KeyValuePair<string, string> dataEntry in infoResult.TitleData)
            {
                _titleData.Add(dataEntry.Key, dataEntry.Value);
            }

            // Fetch player profile:
            _localPlayer.reset();
            _localPlayer.setAccountType(_loginTypeInProgress);
            _localPlayer.setId(aResult.PlayFabId);
            // A missing last login time, for example on the very first login, is recorded as the
            // current UTC time.
            _localPlayer.setLastLoginTime(aResult.LastLoginTime != null ? aResult.LastLoginTime.Value : DateTime.UtcNow);

            // Editable user data and read-only user data go into one Data dictionary.
            foreach (KeyValuePair<string, UserDataRecord> dataEntry in infoResult.UserData)
            {
                _localPlayer.Data.Add(dataEntry.Key, dataEntry.Value.Value);
            }

            foreach (KeyValuePair<string, UserDataRecord> dataEntry in infoResult.UserReadOnlyData)
            {
                _localPlayer.Data.Add(dataEntry.Key, dataEntry.Value.Value);
            }

            foreach (StatisticValue stat in infoResult.PlayerStatistics)
            {
                _localPlayer.Stats.Add(stat.StatisticName, stat.Value);
            }

            // Missing purchase or expiry dates become DateTime.MinValue, which stands for no date
            // in the Item.
            foreach (ItemInstance item in infoResult.UserInventory)
            {
                Item inventoryItem = new Item
                {
                    InstanceId = item.ItemInstanceId,
                    Id = item.ItemId,
                    Name = item.DisplayName,
                    PurchaseDate = item.PurchaseDate ?? DateTime.MinValue,
                    ExpiryDate = item.Expiration ?? DateTime.MinValue,
                };

                _localPlayer.Inventory.Add(inventoryItem);
            }

            // The display name and avatar stored on PlayFab win; the provider values below fill in
            // only when these are null or empty.
            string nickname = infoResult.AccountInfo.TitleInfo.DisplayName;
            string avatar = infoResult.AccountInfo.TitleInfo.AvatarUrl;

            // Set default avatar:
            switch (_loginTypeInProgress)
            {
                case AccountType.GUEST:
                    // Guests have no provider picture, so the original avatar is always the
                    // default image.
                    _localPlayer.setAvatarOriginal(PROFILE_DEFAULT_AVATAR);

                    if (string.IsNullOrEmpty(nickname))
                    {
                        // The generated name is both sent to PlayFab and used locally; the
                        // callback passed to _setNickname ignores the result, so a failed update
                        // is only logged.
                        nickname = PROFILE_DEFAULT_NICKNAME + Helpers.getNumericString(5);
                        _setNickname(nickname, (ReturnCode code) => { });
                    }

                    if (string.IsNullOrEmpty(avatar))
                    {
                        avatar = _localPlayer.AvatarOriginal;
                        _setAvatar(avatar, (ReturnCode code) => { });
                    }
                    break;
                case AccountType.FACEBOOK:
                    // Facebook users take their Facebook photo as the original avatar.
                    _localPlayer.setAvatarOriginal(FacebookManager.CurrentUser.PhotoURL);

                    if (string.IsNullOrEmpty(nickname))
                    {
                        nickname = FacebookManager.CurrentUser.Nickname;
                        _setNickname(nickname, (ReturnCode code) => { });
                    }

                    if (string.IsNullOrEmpty(avatar))
                    {
                        avatar = _localPlayer.AvatarOriginal;
                        _setAvatar(avatar, (ReturnCode code) => { });
                    }
                    break;
                case AccountType.GOOGLEPLAY:
                case AccountType.GAMECENTER:
                    // The cast relies on Play Games being the active Social platform from
                    // initialize; an empty avatar URL falls back to the default image.
                    string avatarURL = (Social.localUser as PlayGamesLocalUser).AvatarURL;
                    _localPlayer.setAvatarOriginal(string.IsNullOrEmpty(avatarURL) ? PROFILE_DEFAULT_AVATAR : avatarURL);

                    if (string.IsNullOrEmpty(nickname))
                    {
                        // Prefers the platform user name, for example the Google Play name, and
                        // generates a numbered default name only when that is empty.
                        nickname = string.IsNullOrEmpty(Social.localUser.userName) ? PROFILE_DEFAULT_NICKNAME + Helpers.getNumericString(5) : Social.localUser.userName;
                        _setNickname(nickname, (ReturnCode code) => { });
                    }

                    if (string.IsNullOrEmpty(avatar))
                    {
                        avatar = _localPlayer.AvatarOriginal;
                        _setAvatar(avatar, (ReturnCode code) => { });
                    }
                    break;
            }

            // The local profile gets the chosen values at once, without waiting for the server
            // updates started above.
            _localPlayer.setNickname(nickname);
            _localPlayer.setAvatar(avatar);
            // Balances come from the same login payload, keyed by VC_COINS and VC_GEMS.
            _localPlayer.setCoins(infoResult.UserVirtualCurrency[VC_COINS]);
            _localPlayer.setGems(infoResult.UserVirtualCurrency[VC_GEMS]);

            // Retrieve location data:
            if (_localPlayer.Data.ContainsKey("location"))
            {
                // The stored value is expected to be a flat JSON object of strings, for example
                // {"city":"X","country":"Y","continent":"Z"}.
                Dictionary<string, string> locData = JsonConvert.DeserializeObject<Dictionary<string, string>>(_localPlayer.Data["location"]);
                if (locData.ContainsKey("city"))
                {
                    _localPlayer.setCity(locData["city"]);
                }
                if (locData.ContainsKey("country"))
                {
                    _localPlayer.setCountry(locData["country"]);
                }
                if (locData.ContainsKey("continent"))
                {
                    _localPlayer.setContinent(locData["continent"]);
                }

                // The lock is released before the callback, so the caller may start another login
                // from inside it.
                _loginTypeInProgress = AccountType.UNKNOWN;

                Logger.Log.Info("ACCOUNTS: LOGIN: {0}: Title Data =>\n{1}", _localPlayer.AccountType, JsonConvert.SerializeObject(_titleData));
                Logger.Log.Info("ACCOUNTS: LOGIN: {0}: Success =>\n{1}", _localPlayer.AccountType, _localPlayer.ToString());

                aCallback(ReturnCode.OK);
            }
            else
            {
                // Fetch location from Geo-IP-Service
                DownloadManager.get(Constants.GeoIPServiceURL, Download.Priority.Highest, Constants.DownloadGroup, (Download entry) =>
                {
                    // An empty reply, or one whose values are not all plain, gives no location, and the
                    // default country below is used.
                    Dictionary<string, string> jsGeoInfo = new Dictionary<string, string>();
                    try
                    {
                        // A JSON null reply deserializes to null, so the coalesce keeps the empty
                        // dictionary in place.
                        jsGeoInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(entry.AsString) ?? jsGeoInfo;
                    }
                    catch (JsonException)
                    {
                    }
                    if (jsGeoInfo.ContainsKey("city"))
                    {
                        _localPlayer.setCity(jsGeoInfo["city"]);
                    }
                    // This service names the field country_code, unlike the stored location's
                    // country key.
                    if (jsGeoInfo.ContainsKey("country_code"))
                    {
                        _localPlayer.setCountry(jsGeoInfo["country_code"]);
                    }
                    // Any gap in the reply leaves the country empty, and the default country then
                    // fills it, so the player always ends up with a country.
                    if (string.IsNullOrEmpty(_localPlayer.Country))
                    {
                        _localPlayer.setCountry(Constants.DefaultCountry);
                    }

                    _loginTypeInProgress = AccountType.UNKNOWN;
                    Logger.Log.Info("ACCOUNTS: LOGIN: {0}: Title Data =>\n{1}", _localPlayer.AccountType, JsonConvert.SerializeObject(_titleData));
                    Logger.Log.Info("ACCOUNTS: LOGIN: {0}: Success =>\n{1}", _localPlayer.AccountType, LocalPlayer.ToString());

                    aCallback(ReturnCode.OK);
                },
                (Download entry, string errMsg) =>
                {
                    // A failed download does not fail the login; the player only gets the default
                    // country.
                    _localPlayer.setCountry(Constants.DefaultCountry);

                    _loginTypeInProgress = AccountType.UNKNOWN;
                    Logger.Log.Info("ACCOUNTS: LOGIN: {0}: Title Data =>\n{1}", _localPlayer.AccountType, JsonConvert.SerializeObject(_titleData));
                    Logger.Log.Info("ACCOUNTS: LOGIN: {0}: Success =>\n{1}", _localPlayer.AccountType, LocalPlayer.ToString());

                    aCallback(ReturnCode.OK);
                });
            }
        }

        /// <summary>
        /// Public entry for login; the outcome arrives only through aCallback.
        /// </summary>
        public static void login(AccountType aType, CallbackLogin aCallback)
        {
            Instance._login(aType, aCallback);
        }
        /// <summary>
        /// Checks arguments and the lock, clears session state, then chains token generation into
        /// the matching PlayFab login call.
        /// </summary>
        private void _login(AccountType aType, CallbackLogin aCallback)
        {
            // Check arguments:
            if (aType == AccountType.UNKNOWN)
            {
                Logger.Log.Error("ACCOUNTS: LOGIN: Bad arguments => {0}", aType);
                aCallback(ReturnCode.BAD_ARGUMENTS);
                return;
            }

            // Check if we are already logging in (locked?):
            if (_loginTypeInProgress != AccountType.UNKNOWN)
            {
                Logger.Log.Error("ACCOUNTS: LOGIN: Attempt already in progress => type={0}", _loginTypeInProgress);
                aCallback(ReturnCode.BUSY);
                return;
            }

            _loginTypeInProgress = aType;

            _sessionToken = string.Empty;
            _sessionTicket = string.Empty;
            // Resetting here makes IsLoggedIn report false for the whole attempt, and after a
            // failed login as well.
            _localPlayer.reset();

            _loginTypeInProgress = aType;
            StorageProvider storage = StorageManager.Local;

            // Login to target service to generate the session token:
            Logger.Log.Info("ACCOUNTS: LOGIN: {0}: In-Progress", aType);
            // Every path of this callback either releases the lock or hands over to _loginHandler
            // or _loginErrorHandler, which release it.
            _generateSessionToken(aType, (ReturnCode aRetCode, string aToken) =>
            {
                // Failure is judged by the empty token. The provider's own code, for example
                // SESSION_ERROR or NOT_SUPPORTED, is passed on unchanged.
                if (String.IsNullOrEmpty(aToken))
                {
                    Logger.Log.Error("ACCOUNTS: LOGIN: Session token could not be generated => type={0}", aType);
                    _loginTypeInProgress = AccountType.UNKNOWN;

                    aCallback(aRetCode);
                    return;
                }

                Logger.Log.Debug("ACCOUNTS: LOGIN: {0}: Token generated", aType);
                _sessionToken = aToken;

                switch (aType)
                {
                    case AccountType.GUEST:
                        // Guest accounts log in through the Android device id call with the hashed
                        // identifier. CreateAccount makes PlayFab create the account on first use,
                        // and the combined info request asks for everything _loginHandler reads.
                        PlayFabClientAPI.LoginWithAndroidDeviceID(
                            new LoginWithAndroidDeviceIDRequest
                            {
                                AndroidDeviceId = aToken,
                                AndroidDevice = SystemInfo.deviceModel,
                                OS = SystemInfo.operatingSystem,
                                CreateAccount = true,
                                InfoRequestParameters = new GetPlayerCombinedInfoRequestParams
                                {
                                    GetUserAccountInfo = true,
                                    GetPlayerProfile = true,
                                    GetPlayerStatistics = true,
                                    GetTitleData = true,
                                    GetUserData = true,
                                    GetUserReadOnlyData = true,
                                    GetUserVirtualCurrency = true,
                                    GetUserInventory = true,
                                    ProfileConstraints = new PlayerProfileViewConstraints
                                    {
                                        ShowDisplayName = true,
                                        ShowAvatarUrl = true,
                                        ShowLastLogin = true,
                                        ShowStatistics = true
                                    }
                                }
                            },
                            (LoginResult result) => _loginHandler(result, aCallback),
                            (PlayFabError error) => _loginErrorHandler(error, aCallback));
                        break;
                    case AccountType.FACEBOOK:
                        // Facebook login sends the access token and requests the same combined
                        // info as the guest path.
                        PlayFabClientAPI.LoginWithFacebook(
                            new LoginWithFacebookRequest
                            {
                                AccessToken = aToken,
                                CreateAccount = true,
                                InfoRequestParameters = new GetPlayerCombinedInfoRequestParams
                                {
                                    GetUserAccountInfo = true,
                                    GetPlayerProfile = true,
                                    GetPlayerStatistics = true,
                                    GetTitleData = true,
                                    GetUserData = true,
                                    GetUserReadOnlyData = true,
                                    GetUserVirtualCurrency = true,
                                    GetUserInventory = true,
                                    ProfileConstraints = new PlayerProfileViewConstraints
                                    {
                                        ShowDisplayName = true,
                                        ShowAvatarUrl = true,
                                        ShowLastLogin = true,
                                        ShowStatistics = true
                                    }
                                }
                            },
                            (LoginResult result) => _loginHandler(result, aCallback),
                            (PlayFabError error) => _loginErrorHandler(error, aCallback));
                        break;
                    case AccountType.GOOGLEPLAY:
                        // Google Play login sends the server auth code as the credential and
                        // requests the same combined info.
                        PlayFabClientAPI.LoginWithGoogleAccount(
                            new LoginWithGoogleAccountRequest
                            {
                                ServerAuthCode = aToken,
                                CreateAccount = true,
                                InfoRequestParameters = new GetPlayerCombinedInfoRequestParams
                                {
                                    GetUserAccountInfo = true,
                                    GetPlayerProfile = true,
                                    GetPlayerStatistics = true,
                                    GetTitleData = true,
                                    GetUserData = true,
                                    GetUserReadOnlyData = true,
                                    GetUserVirtualCurrency = true,
                                    GetUserInventory = true,
                                    ProfileConstraints = new PlayerProfileViewConstraints
                                    {
                                        ShowDisplayName = true,
                                        ShowAvatarUrl = true,
                                        ShowLastLogin = true,
                                        ShowStatistics = true
                                    }
                                }
                            },
                            (LoginResult result) => _loginHandler(result, aCallback),
                            (PlayFabError error) => _loginErrorHandler(error, aCallback));
                        break;
                    // Any other type, Game Center included, releases the lock and reports
                    // NOT_SUPPORTED here.
                    default:
                        _loginTypeInProgress = AccountType.UNKNOWN;
                        Logger.Log.Error("ACCOUNTS: LOGIN: Unsupported account type => {0}", aType);
                        aCallback(ReturnCode.NOT_SUPPORTED);
                        break;
                }
            });
        }
        #endregion

        #region Photon
        /// <summary>
        /// Public entry for getting a Photon custom authentication token through PlayFab.
        /// </summary>
        public static void getPhotonToken(string aAppId, CallbackPhotonToken aCallback)
        {
            Instance._getPhotonToken(aAppId, aCallback);
        }
        /// <summary>
        /// Needs a logged-in player and a non-empty Photon app id. Each failure answers with a null
        /// token, and success passes PlayFab's token on unchanged.
        /// </summary>
        public void _getPhotonToken(string aAppId, CallbackPhotonToken aCallback)
        {
            if (!IsLoggedIn)
            {
                Logger.Log.Error("ACCOUNTS: PHOTON: TOKEN: Need to be logged-in to get Photon token!");
                aCallback(ReturnCode.NOT_READY, null);
                return;
            }

            if (String.IsNullOrEmpty(aAppId))
            {
                Logger.Log.Error("ACCOUNTS: PHOTON: TOKEN: Photon AppId cannot be null or empty!");
                aCallback(ReturnCode.BAD_ARGUMENTS, null);
                return;
            }

            Logger.Log.Info("ACCOUNTS: PHOTON: TOKEN: {0}: Attempting to get Photon token", _localPlayer.Id);

            // The request carries only the Photon application id; PlayFab ties the token to the
            // current session.
            PlayFabClientAPI.GetPhotonAuthenticationToken(
                new GetPhotonAuthenticationTokenRequest
                {
                    PhotonApplicationId = aAppId
                },
                (GetPhotonAuthenticationTokenResult result) =>
                {
                    Logger.Log.Info("ACCOUNTS: PHOTON: TOKEN: {0}: Token received", _localPlayer.Id);
                    aCallback(ReturnCode.OK, result.PhotonCustomAuthenticationToken);
                },
                (PlayFabError error) =>
                {
                    Logger.Log.Error("ACCOUNTS: PHOTON: TOKEN: {0}: Failed =>\n{1}", _localPlayer.Id, JsonConvert.SerializeObject(error));
                    aCallback(ReturnCode.ERROR, null);
                });
        }
        #endregion

        #region Profile
        /// <summary>
        /// Public entry for changing the PlayFab display name.
        /// </summary>
        public static void setNickname(string aName, CallbackSetNickname aCallback)
        {
            Instance._setNickname(aName, aCallback);
        }
        /// <summary>
        /// Updates the title display name on PlayFab and copies it into the local profile only
        /// after the server accepts it.
        /// </summary>
        private void _setNickname(string aName, CallbackSetNickname aCallback)
        {
            // Null or empty names are rejected locally with BAD_ARGUMENTS, and no request is sent.
            if (!string.IsNullOrEmpty(aName))
            {
                Logger.Log.Info("ACCOUNTS: PROFILE: NICKNAME: {0}: Attempting to set nickname => {1}", _localPlayer.Id, aName);
                PlayFabClientAPI.UpdateUserTitleDisplayName(
                    new UpdateUserTitleDisplayNameRequest { DisplayName = aName },
                    (UpdateUserTitleDisplayNameResult result) =>
                    {
                        Logger.Log.Info("ACCOUNTS: PROFILE: NICKNAME: {0}: Updated => {1}", _localPlayer.Id, aName);
                        // On success the local nickname changes too, so the value set during login
                        // is confirmed or replaced.
                        _localPlayer.setNickname(aName);
                        aCallback(ReturnCode.OK);
                    },
                    (PlayFabError error) =>
                    {
                        Logger.Log.Error("ACCOUNTS: PROFILE: NICKNAME: {0}: Failed =>\n{1}", _localPlayer.Id, JsonConvert.SerializeObject(error));
                        aCallback(ReturnCode.ERROR);
                    });
            }
            else
            {
                Logger.Log.Error("ACCOUNTS: PROFILE: NICKNAME: {0}: Nickname can't be null or empty: {1}", _localPlayer.Id, aName);
                aCallback(ReturnCode.BAD_ARGUMENTS);
            }
        }

        /// <summary>
        /// Public entry for changing the avatar URL.
        /// </summary>
        public static void setAvatar(string aAvatarURL, CallbackSetAvatar aCallback)
        {
            Instance._setAvatar(aAvatarURL, aCallback);
        }
        /// <summary>
        /// Same pattern as _setNickname: validate, send the update to PlayFab, and change the local
        /// avatar only on success.
        /// </summary>
        private void _setAvatar(string aAvatarURL, CallbackSetAvatar aCallback)
        {
            if (!string.IsNullOrEmpty(aAvatarURL))
            {
                Logger.Log.Info("ACCOUNTS: PROFILE: AVATAR: {0}: Attempting to set avatar => {1}", _localPlayer.Id, aAvatarURL);
                PlayFabClientAPI.UpdateAvatarUrl(
                    new UpdateAvatarUrlRequest { ImageUrl = aAvatarURL },
                    (EmptyResult result) =>
                    {
                        Logger.Log.Info("ACCOUNTS: PROFILE: AVATAR: {0}: Updated => {1}", _localPlayer.Id, aAvatarURL);
                        // Only the displayed avatar changes; AvatarOriginal keeps the provider
                        // picture set at login.
                        _localPlayer.setAvatar(aAvatarURL);
                        aCallback(ReturnCode.OK);
                    },
                    (PlayFabError error) =>
                    {
                        Logger.Log.Error("ACCOUNTS: PROFILE: AVATAR: {0}: Failed =>\n{1}", _localPlayer.Id, JsonConvert.SerializeObject(error));
                        aCallback(ReturnCode.ERROR);
                    });
            }
            else
            {
                Logger.Log.Error("ACCOUNTS: PROFILE: AVATAR: {0}: Avatar can't be null or empty: {1}", _localPlayer.Id, aAvatarURL);
                aCallback(ReturnCode.BAD_ARGUMENTS);
            }
        }
        /// <summary>
        /// Public entry for writing or removing custom user data.
        /// </summary>
        public static void updateData(Dictionary<string, string> aDataList, bool aPrivate, CallbackUpdateData aCallback)
        {
            Instance._updateData(aDataList, aPrivate, aCallback);
        }
        /// <summary>
        /// Splits the input into writes and removals, sends them as one PlayFab update, and mirrors
        /// the change locally only when it succeeds.
        /// </summary>
        private void _updateData(Dictionary<string, string> aDataList, bool aPrivate, CallbackUpdateData aCallback)
        {
            // A null or empty dictionary is rejected with BAD_ARGUMENTS, and no request is sent.
            if (aDataList != null && aDataList.Count > 0)
            {
                UpdateUserDataRequest updateReq = new UpdateUserDataRequest();
                updateReq.Data = new Dictionary<string, string>();
                updateReq.KeysToRemove = new List<string>();
                // One permission covers every key written in this call; mixing public and private
                // keys takes separate calls.
                updateReq.Permission = aPrivate ? UserDataPermission.Private : UserDataPermission.Public;

                foreach (KeyValuePair<string, string> data in aDataList)
                {
                    // A null value marks its key for removal. For example {"a":"1","b":null} sends
                    // Data {a:1} and KeysToRemove [b], and the success log shows updated=1
                    // removed=1.
                    if (data.Value == null)
                    {
                        updateReq.KeysToRemove.Add(data.Key);
                    }
                    else
                    {
                        updateReq.Data.Add(data.Key, data.Value);
                    }
                }

                PlayFabClientAPI.UpdateUserData(
                    updateReq,
                    (UpdateUserDataResult result) =>
                    {
                        Logger.Log.Info("ACCOUNTS: PROFILE: DATA: {0}: Success => updated={1} removed={2}", _localPlayer.Id, updateReq.Data.Count, updateReq.KeysToRemove.Count);

                        // The request object is reused in the callback, so the local copy gets
                        // exactly what was sent.
                        foreach (KeyValuePair<string, string> data in updateReq.Data)
                        {
                            _localPlayer.addData(data.Key, data.Value);
                        }
                        foreach (string dataKey in updateReq.KeysToRemove)
                        {
                            _localPlayer.removeData(dataKey);
                        }

                        aCallback(ReturnCode.OK);
                    },
                    (PlayFabError error) =>
                    {
                        Logger.Log.Error("ACCOUNTS: PROFILE: DATA: {0}: Failed =>\n{1}", _localPlayer.Id, JsonConvert.SerializeObject(error));
                        aCallback(ReturnCode.ERROR);
                    });
            }
            else
            {
                Logger.Log.Error("ACCOUNTS: DATA: ADD: {0}: Arguments can't be null or empty!", _localPlayer.Id);
                aCallback(ReturnCode.BAD_ARGUMENTS);
            }
        }
        #endregion

        #region Item
        /// <summary>
        /// Public entry for reloading balances and items from PlayFab.
        /// </summary>
        public static void refreshInventory(CallbackRefreshInventory aCallback)
        {
            Instance._refreshInventory(aCallback);
        }
        /// <summary>
        /// Fetches the full inventory and replaces the local balances and item list with the
        /// server's.
        /// </summary>
        private void _refreshInventory(CallbackRefreshInventory aCallback)
        {
            Logger.Log.Info("ACCOUNTS: INVENTORY: {0}: Refreshing...", _localPlayer.Id);
            GetUserInventoryRequest request = new GetUserInventoryRequest();

            PlayFabClientAPI.GetUserInventory(
                request,
                (GetUserInventoryResult result) =>
                {
                    // The currency dictionary is read with the indexer, so both codes must be
                    // present in the reply.
                    _localPlayer.setCoins(result.VirtualCurrency[VC_COINS]);
                    _localPlayer.setGems(result.VirtualCurrency[VC_GEMS]);
                    // Clears only after a successful reply, so a failed refresh leaves the old
                    // inventory in place.
                    _localPlayer.Inventory.Clear();
                    foreach (ItemInstance item in result.Inventory)
                    {
                        Item inventoryItem = new Item
                        {
                            InstanceId = item.ItemInstanceId,
                            Id = item.ItemId,
                            Name = item.DisplayName,
                            PurchaseDate = item.PurchaseDate ?? DateTime.MinValue,
                            ExpiryDate = item.Expiration ?? DateTime.MinValue,
                        };

                        _localPlayer.Inventory.Add(inventoryItem);
                    }

                    Logger.Log.Info("ACCOUNTS: INVENTORY: {0}: Refreshed => Coins[{1}] Gems[{2}]\nInventory => {3}", _localPlayer.Id, _localPlayer.Coins, _localPlayer.Gems, JsonConvert.SerializeObject(_localPlayer.Inventory));
                    aCallback(ReturnCode.OK);
                },
                (PlayFabError error) =>
                {
                    Logger.Log.Error("ACCOUNTS: INVENTORY: {0}: Refresh failed =>\n{1}", _localPlayer.Id, JsonConvert.SerializeObject(error));
                    aCallback(ReturnCode.ERROR);
                }
            );
        }
        #endregion

        #region Friend
        /// <summary>
        /// Public entry for rebuilding the friend list.
        /// </summary>
        public static void refreshFriendList(CallbackRefreshFriendList aCallback)
        {
            Instance._refreshFriendList(aCallback);
        }
        /// <summary>
        /// Fetches the friend ids, including Facebook friends, then fetches each friend's profile
        /// separately, reporting progress through aCallback once per completed fetch.
        /// </summary>
        private void _refreshFriendList(CallbackRefreshFriendList aCallback)
        {
            Logger.Log.Info("ACCOUNTS: FRIENDS: LIST: {0}: Refreshing friend list...", _localPlayer.Id);
            PlayFabClientAPI.GetFriendsList(
                new GetFriendsListRequest { IncludeFacebookFriends = true },
                (GetFriendsListResult result) =>
                {
                    // The list is cleared at once, so while fetches are in flight Friends holds
                    // only the profiles that have arrived so far.
                    _localPlayer.clearFriendList();

                    int totalFriends = result.Friends.Count;
                    // With no friends the callback still fires once, with zero counts and an empty
                    // id.
                    if (totalFriends == 0)
                    {
                        Logger.Log.Debug("ACCOUNTS: FRIENDS: LIST: {0}: No friends found!", _localPlayer.Id);
                        aCallback(ReturnCode.OK, 0, 0, string.Empty);
                    }
                    else
                    {
                        int currentFriendIndex = 0;

                        // All profile fetches start at once; their replies may arrive in any
                        // order.
                        foreach (FriendInfo friendInfo in result.Friends)
                        {
                            // Fetch player profile:
                            fetchPlayerProfile(friendInfo.FriendPlayFabId, (ReturnCode aCode, Player aProfile) =>
                            {
                                // The fetched profile is copied before it is stored as a friend. A failed
                                // fetch adds no friend and reports its progress with the fetch's code.
                                MutablePlayer newProfile = new MutablePlayer();
                                newProfile.copyFrom(aProfile);

                                if (aCode == ReturnCode.OK)
                                {
                                    _localPlayer.addFriend(newProfile);
                                }
                                // Counts completed fetches rather than list positions. With 3
                                // friends the callback sees 1/3, 2/3 and 3/3, and the call with
                                // aCurFriend equal to aTotalFriends is the last.
                                currentFriendIndex++;

                                Logger.Log.Debug("ACCOUNTS: FRIENDS: LIST: {0}: Updated => {1}/{2} =>\n{3}", _localPlayer.Id, currentFriendIndex, totalFriends, JsonConvert.SerializeObject(_localPlayer.Friends));
                                aCallback(aCode, currentFriendIndex, totalFriends, newProfile.Id);
                            });
                        }
                    }
                },
                (PlayFabError error) =>
                {
                    Logger.Log.Error("ACCOUNTS: FRIENDS: LIST: {0}: Failed =>\n{1}", _localPlayer.Id, JsonConvert.SerializeObject(error));
                    aCallback(ReturnCode.ERROR, 0, 0, null);
                }
            );
        }
        #endregion

        #region PlayerProfile
        /// <summary>
        /// Public entry for reloading the local player's data and statistics.
        /// </summary>
        public static void refreshPlayerProfile(CallbackRefreshPlayerProfile aCallback)
        {
            Instance._refreshPlayerProfile(aCallback);
        }
        /// <summary>
        /// Fetches the player's own profile by PlayFab id and merges its data and statistics into
        /// _localPlayer; nickname, avatar and location are left as they are.
        /// </summary>
        private void _refreshPlayerProfile(CallbackRefreshPlayerProfile aCallback)
        {
            Logger.Log.Info("ACCOUNTS: PLAYER PROFILE: Local Player: Refreshing...");
            // Refresh local player profile:
            _fetchPlayerProfile(_localPlayer.Id, (ReturnCode aCode, Player aProfile) =>
            {
                if (aCode == ReturnCode.OK)
                {
                    // Keys are overwritten or added; local keys missing from the reply are kept,
                    // so nothing is removed here.
                    foreach (KeyValuePair<string, string> data in aProfile.Data)
                    {
                        if (_localPlayer.Data.ContainsKey(data.Key))
                        {
                            _localPlayer.Data[data.Key] = data.Value;
                        }
                        else
                        {
                            _localPlayer.Data.Add(data.Key, data.Value);
                        }
                    }

                    // Statistics merge the same way, key by key.
                    foreach (KeyValuePair<string, int> stat in aProfile.Stats)
                    {
                        if (_localPlayer.Stats.ContainsKey(stat.Key))
                        {
                            _localPlayer.Stats[stat.Key] = stat.Value;
                        }
                        else
                        {
                            _localPlayer.Stats.Add(stat.Key, stat.Value);
                        }
                    }

                    aCallback(ReturnCode.OK);
                }
                else
                {
                    Logger.Log.Error("ACCOUNTS: PLAYER PROFILE: Local player: Refresh failed");
                    aCallback(ReturnCode.ERROR);
                }
            });
        }
        #endregion

        #region FetchPlayerProfile
        /// <summary>
        /// Public entry for loading any player's profile by PlayFab id, used for friends and for
        /// the local refresh.
        /// </summary>
        public static void fetchPlayerProfile(string aUID, CallbackPlayerProfile aCallback)
        {
            Instance._fetchPlayerProfile(aUID, aCallback);
        }
        /// <summary>
        /// Builds a new MutablePlayer from a combined info request and returns it through the
        /// callback; it does not touch _localPlayer.
        /// </summary>
        private void _fetchPlayerProfile(string aUID, CallbackPlayerProfile aCallback)
        {
            // An empty id answers BAD_ARGUMENTS with a null profile, and no request is sent.
            if (string.IsNullOrEmpty(aUID))
            {
                Logger.Log.Error("ACCOUNTS: PROFILE: FETCH: Player UID cannot be null or empty!");
                aCallback(ReturnCode.BAD_ARGUMENTS, null);
                return;
            }

            GetPlayerCombinedInfoRequest request = new GetPlayerCombinedInfoRequest();
            request.PlayFabId = aUID;
            // Only the location key is requested from read-only data, while all editable user data
            // is returned; statistics are read from the profile model.
            request.InfoRequestParameters = new GetPlayerCombinedInfoRequestParams
            {
                GetPlayerProfile = true,
                GetPlayerStatistics = true,
                GetUserData = true,
                GetUserReadOnlyData = true,
                UserReadOnlyDataKeys = new List<string> { "location" },
                ProfileConstraints = new PlayerProfileViewConstraints
                {
                    ShowDisplayName = true,
                    ShowAvatarUrl = true,
                    ShowLastLogin = true,
                    ShowStatistics = true
                }
            };

            Logger.Log.Info("ACCOUNTS: PROFILE: FETCH: Requesting profile for => {0}", aUID);

            PlayFabClientAPI.GetPlayerCombinedInfo(
                request,
                (GetPlayerCombinedInfoResult result) =>
                {
                    Logger.Log.Debug("ACCOUNTS: PROFILE: FETCH: {0}\n{1}", aUID, JsonConvert.SerializeObject(result));
                    GetPlayerCombinedInfoResultPayload infoResultPayload = result.InfoResultPayload;

                    MutablePlayer newPlayer = new MutablePlayer();
                    newPlayer.setId(aUID);
                    // Name and avatar come from PlayerProfile, not from title account info as in
                    // the login handler.
                    newPlayer.setNickname(infoResultPayload.PlayerProfile.DisplayName);
                    newPlayer.setAvatar(infoResultPayload.PlayerProfile.AvatarUrl);
                    // A missing last login time becomes DateTime.MinValue here, while the login
                    // handler uses the current time.
                    newPlayer.setLastLoginTime(infoResultPayload.PlayerProfile.LastLogin != null ? infoResultPayload.PlayerProfile.LastLogin.Value : DateTime.MinValue);

                    // Only editable user data goes into Data; the read-only location is parsed
                    // below instead of stored.
                    foreach (KeyValuePair<string, UserDataRecord> data in infoResultPayload.UserData)
                    {
                        newPlayer.addData(data.Key, data.Value.Value);
                    }

                    foreach (StatisticModel stat in infoResultPayload.PlayerProfile.Statistics)
                    {
                        newPlayer.setStat(stat.Name, stat.Value);
                    }

                    // A stored location is parsed like in the login handler. Without one, only the
                    // default country is set, and no geo-IP lookup is made for other players.
                    if (infoResultPayload.UserReadOnlyData.ContainsKey("location"))
                    {
                        Dictionary<string, string> locData = JsonConvert.DeserializeObject<Dictionary<string, string>>(infoResultPayload.UserReadOnlyData["location"].Value);
                        if (locData.ContainsKey("city"))
                        {
                            newPlayer.setCity(locData["city"]);
                        }
                        if (locData.ContainsKey("country"))
                        {
                            newPlayer.setCountry(locData["country"]);
                        }
                        if (locData.ContainsKey("continent"))
                        {
                            newPlayer.setContinent(locData["continent"]);
                        }
                    }
                    else
                    {
                        newPlayer.setCountry(Constants.DefaultCountry);
                    }

                    aCallback(ReturnCode.OK, newPlayer);
                },
                (PlayFabError error) =>
                {
                    Logger.Log.Error("ACCOUNTS: PROFILE: FETCH: {0}\n{1}", aUID, JsonConvert.SerializeObject(error));
                    // Request failures report ERROR with a null profile.
                    aCallback(ReturnCode.ERROR, null);
                }
            );
        }
        #endregion
    }
}
