/*
 * Wraps the Facebook Unity SDK behind a singleton: static entry points forward to the shared
 * Instance, which makes the SDK calls and reports back through typed callbacks carrying a
 * ReturnCode. Initialization sets the Graph API version and starts the SDK. Login requires that
 * initialization has finished, and on success fetches the user's Graph profile and copies it into
 * the single current-user record. refreshFriends needs an active login and fills that same
 * record's friend list from one Graph friends query. App requests and feed shares go straight to
 * the SDK, and their results are mapped to a code and a message. Profile data leaves through the
 * read-only UserProfile type, and only this class writes it, through the mutable subclass.
 */
using System.Collections;
using System.Collections.Generic;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Utilities;
using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;
using Newtonsoft.Json;
using Facebook.Unity;

namespace GaltaRio.ToolBox.Accounts
{
    public class FacebookManager : SingletonBehaviour<FacebookManager>
    {
        #region CONSTANTS

        /// <summary>
        /// Pinned Graph API version; initialize applies it to the SDK, and _parseProfile also
        /// embeds it in each avatar address, so the two always match.
        /// </summary>
        private static readonly string FB_API_VERSION = "v2.11";

        /// <summary>
        /// Read permissions asked for only when no session exists yet; an existing session skips
        /// the dialog.
        /// </summary>
        private static readonly List<string> LOGIN_PERMISSIONS = new List<string>() { "public_profile", "user_friends" };

        /// <summary>
        /// Avatar address template: {0} is the API version and {1} the user id, asking for a 200 by
        /// 200 square picture.
        /// </summary>
        private static readonly string AVATAR_URL_FORMAT = "https://graph.facebook.com/{0}/{1}/picture?type=square&width=200&height=200";

        /// <summary>
        /// Graph query for one user's profile fields; {0} is the user id, so the same template
        /// serves the logged-in user and any other id.
        /// </summary>
        private static readonly string QUERY_PROFILE_SELF_FORMAT = "{0}?fields=id,first_name,gender,email,age_range,locale";
        
        /// <summary>
        /// Friends query for user {0}, asking for one page of at most 100 entries from offset 0;
        /// _getFriends fills {0} with "me" and may append an after cursor.
        /// </summary>
        private static readonly string QUERY_FRIENDS_FORMAT = "{0}/friends?offset=0&limit=100&fields=id,first_name,gender,email,age_range,locale";
        
        #endregion // CONSTANTS

        #region STRUCT

        /// <summary>
        /// Read-only view of a Graph profile: all fields are protected and only the nested mutable
        /// subclass writes them, so outside code can read values but not change them. Values
        /// missing from the reply stay empty strings, and MinAge stays 0.
        /// </summary>
        public class UserProfile
        {
            #region PROTECTED MEMBERS

            /// <summary>
            /// Lower bound of the reported age range; 0 when the profile had no usable age_range
            /// entry.
            /// </summary>
            protected int _minAge = 0;

            protected string _uid = string.Empty;
            protected string _nickname = string.Empty;
            protected string _photoURL = string.Empty;
            protected string _gender = string.Empty;
            protected string _email = string.Empty;
            protected string _locale = string.Empty;

            /// <summary>
            /// The list instance is never replaced, so a reference taken from Friends reflects
            /// later clears and additions.
            /// </summary>
            protected List<UserProfile> _friends = new List<UserProfile>();
            #endregion // PROTECTED MEMBERS
            
            #region PUBLIC PROPERTIES
            
            public string UID { get { return _uid; }}
            public string Nickname { get { return _nickname; } }
            public string PhotoURL { get { return _photoURL; } }
            public string Gender { get { return _gender; } }
            public string Email { get { return _email; } }
            public string Locale { get { return _locale; } }
            
            public int MinAge { get { return _minAge; } }

            public List<UserProfile> Friends { get { return _friends; } }
            #endregion // PUBLIC PROPERTIES
            
            #region PUBLIC METHODS

            /// <summary>
            /// Serializes the profile's public properties, including nested friend profiles, to
            /// JSON; _parseProfile uses it for its debug log.
            /// </summary>
            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
            #endregion // PUBLIC METHODS
        }
        
        /// <summary>
        /// This class is derived from the UserProfile class but its members are made mutable.
        /// Should only be used internally and prevent leaking the data externally.
        /// </summary>
        private class UserProfileMutable : UserProfile
        {
            #region PUBLIC PROPERTIES
            
            /// <summary>
            /// Write-only setters let this class fill a profile, while callers that hold it as
            /// UserProfile still see only getters.
            /// </summary>
            public string setUID { set { _uid = value; } }
            public string setNickname { set { _nickname = value; } }
            public string setPhotoURL { set { _photoURL = value; } }
            public string setGender { set { _gender = value; } }
            public string setEmail { set { _email = value; } }
            public string setLocale { set { _locale = value; } }

            public int setMinAge { set { _minAge = value; } }
            #endregion // PUBLIC PROPERTIES
            
            #region PUBLIC METHODS

            /// <summary>
            /// Reset class to default values
            /// </summary>
            public void reset()
            {
                // Clears the scalar fields only; the friend list is left as it is, and
                // clearFriends empties it separately.
                _uid = string.Empty;
                _nickname = string.Empty;
                _photoURL = string.Empty;
                _gender = string.Empty;
                _email = string.Empty; 
                _locale = string.Empty;
                _minAge = 0;
            }

            public void clearFriends()
            {
                _friends.Clear();
            }

            /// <summary>
            /// Appends in order without a duplicate check; a null list is ignored, and the profile
            /// objects are shared rather than copied.
            /// </summary>
            public void addFriends(List<UserProfileMutable> aFriendList)
            {
                if(aFriendList == null) return;
                
                foreach (var friend in aFriendList)
                {
                    _friends.Add(friend);
                }
            }

            /// <summary>
            /// Copies the scalar fields only and leaves this object's friend list untouched, so
            /// when login copies in a freshly fetched profile, friends loaded earlier stay in
            /// place. A null argument changes nothing.
            /// </summary>
            public void copyFrom(UserProfile aProfile)
            {
                if(aProfile == null) return;
                
                _uid = aProfile.UID;
                _nickname = aProfile.Nickname;
                _photoURL = aProfile.PhotoURL;
                _gender = aProfile.Gender;
                _email = aProfile.Email; 
                _locale = aProfile.Locale;
                _minAge = aProfile.MinAge;
            }
            #endregion // PUBLIC METHODS
        }
        #endregion // STRUCT

        #region TYPEDEFS

        /// <summary>
        /// Public callbacks each report a ReturnCode; FriendsCallback also gives the number of
        /// friends in this reply and the total as passed on from _getFriends.
        /// </summary>
        public delegate void AppRequestCallback(ReturnCode aRetCode, string aErrorMessage);        
        public delegate void FeedShareCallback(ReturnCode aRetCode, string aErrorMessage);
        public delegate void FriendsCallback(ReturnCode aRetCode, int aFetched, int aTotal);
        public delegate void LoginCallback(ReturnCode aRetCode);
        
        /// <summary>
        /// Internal callbacks; _GetFriendCallback carries a chunk of parsed friends, a total and a
        /// paging token.
        /// </summary>
        private delegate void ProfileCallback(ReturnCode aRetCode, UserProfile aProfile);
        private delegate void _GetFriendCallback(ReturnCode aRetCode, List<UserProfileMutable> aFriendChunk, int aTotalFriends, string aAfterToken);

        #endregion // TYPEDEFS

        #region PRIV MEMBERS

        /// <summary>
        /// The one current-user record; it is never replaced, only overwritten through copyFrom and
        /// the friend methods, so references obtained from CurrentUser stay valid.
        /// </summary>
        private UserProfileMutable _currentUser = new UserProfileMutable();
        #endregion // PRIV MEMBERS

        #region PUBLIC PROPERTIES

        /// <summary>
        /// Returns the mutable record under its read-only type; it is the same object, so callers
        /// see later login and friend updates without fetching it again.
        /// </summary>
        public static UserProfile CurrentUser { get { return Instance._currentUser; } }
        /// <summary>
        /// True once FB.Init has completed; until then login answers NOT_READY.
        /// </summary>
        public static bool IsReady { get { return FB.IsInitialized; } }
        public static bool IsLoggedIn { get { return FB.IsLoggedIn; } }
        /// <summary>
        /// Current SDK access token; login reads its UserId to choose whose profile to fetch.
        /// </summary>
        public static AccessToken Session { get { return AccessToken.CurrentAccessToken; } }
        #endregion // PUBLIC PROPERTIES

        #region PROT METHODS

        /// <summary>
        /// Sets the API version before FB.Init so that Graph calls made after initialization use
        /// it; the Init callback only logs the outcome.
        /// </summary>
        protected override void initialize()
        {
            base.initialize();

            FB.GraphApiVersion = FB_API_VERSION;
            
            FB.Init(() => {
                Logger.Log.Info("FACEBOOK: Initialized => {0}", FB.IsInitialized);
            });
        }
        #endregion // PROT METHODS

        #region PRIVATE METHODS

        /// <summary>
        /// Builds a profile from a Graph user dictionary. The id and the avatar address come from
        /// aUID, and every other field is set only when its key is present, so absent keys leave
        /// empty strings or 0. For age_range {"min": 21}, MinAge becomes 21 through
        /// Convert.ToInt32; an age_range that is not a dictionary, or that has no min, leaves
        /// MinAge at 0.
        /// </summary>
        private UserProfileMutable _parseProfile(string aUID, IDictionary<string, object> aProfileData)
        {
            UserProfileMutable profile = new UserProfileMutable();
            
            profile.setUID = aUID;
            profile.setPhotoURL = string.Format(AVATAR_URL_FORMAT, FB_API_VERSION, aUID);
            
            if (aProfileData.ContainsKey("first_name"))
            {
                profile.setNickname = (string)aProfileData["first_name"];
            }
            
            if (aProfileData.ContainsKey("gender"))
            {
                profile.setGender = (string)aProfileData["gender"];
            }
            
            if (aProfileData.ContainsKey("email"))
            {
                profile.setEmail = (string)aProfileData["email"];
            }
            
            if (aProfileData.ContainsKey("locale"))
            {
                profile.setLocale = (string)aProfileData["locale"];
            }
            
            if (aProfileData.ContainsKey("age_range"))
            {
                Dictionary<string, object> ageRange = aProfileData["age_range"] as Dictionary<string, object>;
                if (ageRange != null && ageRange.ContainsKey("min"))
                {
                    profile.setMinAge = System.Convert.ToInt32(ageRange["min"]);
                }
            }
            
            Logger.Log.Debug("FACEBOOK: PROFILE: {0}:\n{1}", aUID, profile.ToString());
            return profile;
        }

        /// <summary>
        /// Requests one user's profile and answers from the SDK reply: ERROR with a null profile
        /// when the Graph call reports an error, otherwise OK with the parsed profile.
        /// </summary>
        private void _getProfile(string aUID, ProfileCallback aCallback)
        {
            string queryParams = string.Format(QUERY_PROFILE_SELF_FORMAT, aUID);
           
            FB.API(queryParams, HttpMethod.GET, delegate (IGraphResult result)
            {
                if (result.Error != null) 
                {
                    Logger.Log.Error("FACEBOOK: PROFILE: {0}: Failed => {1}\n{2}", aUID, result.Error, result.RawResult);                            
                    aCallback(ReturnCode.ERROR, null);
                }
                else
                {
                    UserProfileMutable profile = _parseProfile(aUID, result.ResultDictionary);
                    aCallback(ReturnCode.OK, profile);
                }
            });
        }
        #endregion // PRIVATE METHODS

        #region PUBLIC METHODS

        /// <summary>
        /// Static entry point; forwards to the singleton, so callers need no instance reference.
        /// </summary>
        public static void login(LoginCallback aCallback)
        {
            Instance._login(aCallback);
        }
        
        /// <summary>
        /// Three paths: an SDK that is not ready gives NOT_READY at once; an existing session skips
        /// the dialog and only refetches the profile; otherwise the user is first asked for
        /// LOGIN_PERMISSIONS. On both success paths OK comes only after the profile fetch succeeds,
        /// so a login whose profile query fails ends with ERROR and leaves _currentUser unchanged.
        /// </summary>
        private void _login(LoginCallback aCallback)
        {
            if (!FB.IsInitialized)
            {
                Logger.Log.Error("FACEBOOK: LOGIN: SDK not initialized!");
                aCallback(ReturnCode.NOT_READY);
                return;
            }
            
            if (FB.IsLoggedIn) // User already logged-in
            {
                _getProfile(Session.UserId, delegate(ReturnCode retCode, UserProfile profile)
                {
                    if (retCode == ReturnCode.OK) // Public FB profile fetched!
                    {
                        // The record is filled before aCallback runs, so the callback can read
                        // CurrentUser right away.
                        FB.ActivateApp();
                        _currentUser.copyFrom(profile);

                        Logger.Log.Info("FBAPI: LOGIN: User is already logged in => {0}", _currentUser.UID);
                        
                        aCallback(ReturnCode.OK);
                    }
                    else
                    {
                        aCallback(ReturnCode.ERROR);
                    }
                });
                return;
            }
            
            // Not logged-in! Get permissions...
            FB.LogInWithReadPermissions(LOGIN_PERMISSIONS, delegate (ILoginResult result)
            {
                // Cancellation is checked before the error, so a cancelled dialog reports
                // USER_CANCELLED rather than ERROR.
                if (result.Cancelled)
                {
                    Logger.Log.Warning("FACEBOOK: LOGIN: User cancelled login!", result.Error);
                    aCallback(ReturnCode.USER_CANCELLED);
                }
                else if (result.Error != null)
                {
                    Logger.Log.Error("FACEBOOK: LOGIN: Failed => {0}\n{1}", result.Error, result.RawResult);
                    aCallback(ReturnCode.ERROR);
                }
                else
                {
                    // Session is read only here, after the SDK has reported a successful login.
                    Logger.Log.Debug("FACEBOOK: LOGIN: Session => {0}", Session.UserId);
                    
                    _getProfile(Session.UserId, delegate(ReturnCode retCode, UserProfile profile)
                    {
                        if (retCode == ReturnCode.OK) // Public FB profile fetched!
                        {
                            FB.ActivateApp();
                            _currentUser.copyFrom(profile);
                            aCallback(ReturnCode.OK);
                        }
                        else
                        {
                            aCallback(ReturnCode.ERROR);
                        }
                    });
                }
           });
        }
        
        /// <summary>
        /// Runs one friends query for the logged-in user and parses each entry of the reply's data
        /// array into a profile. A non-empty aAfterToken is appended as the after cursor, so token
        /// abc adds &amp;after=abc; null or empty asks for the first page. A reply without data
        /// still reports OK, with an empty list.
        /// </summary>
        private void _getFriends(string aAfterToken, _GetFriendCallback aCallback)
        {
            string queryParams = string.Format(QUERY_FRIENDS_FORMAT, "me");
            
            if (!string.IsNullOrEmpty(aAfterToken))
            {
                queryParams += string.Format("&after={0}", aAfterToken);
            }
            
            // A fresh list for each request, so chunks from separate calls never share storage.
            List<UserProfileMutable> friendList = new List<UserProfileMutable>();
            
            FB.API(queryParams, HttpMethod.GET, delegate (IGraphResult result)
            {
                Logger.Log.Debug("FACEBOOK: FRIENDS: RESPONSE:\n{0}", result.RawResult);                            

                if (result.Error != null) 
                {
                    Logger.Log.Error("FACEBOOK: FRIENDS: Failed => {0}\n{1}", result.Error, result.RawResult);            
                    aCallback(ReturnCode.ERROR, null, 0, null);
                }
                else
                {
                    IDictionary<string, object> resp = result.ResultDictionary;
                    
                    if (resp.ContainsKey("data"))
                    {
                        List<object> data = resp["data"] as List<object>;
                        foreach (var userData in data)
                        {
                            Dictionary<string, object> user = userData as Dictionary<string, object>;
                            // Each entry's id becomes both the friend's UID and the key of its
                            // avatar address.
                            string uid = (string)user["id"];
                            UserProfileMutable profile = _parseProfile(uid, user);
                            friendList.Add(profile);
                        }    
                    }
                    
                    aCallback(ReturnCode.OK, friendList, 0, null);
                }
            });
        }

        public static void refreshFriends(FriendsCallback aCallback)
        {
            Instance._refreshFriends(aCallback);
        }
        
        /// <summary>
        /// Requires an active login, otherwise it answers NOT_READY with zero counts. It clears the
        /// current friends first and then fills them from the chunk of one request; on failure the
        /// list stays empty and the code from _getFriends is passed on with zero counts.
        /// </summary>
        private void _refreshFriends(FriendsCallback aCallback)
        {
            if (!IsLoggedIn)
            {
                Logger.Log.Error("FACEBOOK: FRIENDS: User is not logged-in!");
                aCallback(ReturnCode.NOT_READY, 0, 0);
                return;
            }
            
            _currentUser.clearFriends();
            
            string afterCursor = null;
            _getFriends(afterCursor, delegate(ReturnCode aRetCode, List<UserProfileMutable> aFriendChunk, int aTotalFriends, string aAfterToken)
            {
                if (aRetCode == ReturnCode.OK)
                {
                    afterCursor = aAfterToken;

                    // Cleared again on the reply, so a second call made before this one returned
                    // does not leave every friend in the list twice.
                    _currentUser.clearFriends();
                    _currentUser.addFriends(aFriendChunk);

                    // aFetched is the size of this chunk, so a reply with 3 parsed entries gives
                    // 3; aTotalFriends is forwarded as received.
                    aCallback(ReturnCode.OK, aFriendChunk.Count, aTotalFriends);
                }
                else
                {
                    aCallback(aRetCode, 0, 0);
                }
            });
        }

        /// <summary>
        /// Opens the SDK game-request dialog with all arguments passed on unchanged. The optional
        /// callback gets OK with an empty message, USER_CANCELLED, or ERROR with a reason.
        /// </summary>
        public static void appRequest(
            string a_Message,
            IEnumerable<string> a_To = null,
            IEnumerable<object> a_Filters = null,
            IEnumerable<string> a_ExcludeIds = null,
            int? a_MaxRecipients = null,
            string a_Data = "",
            string a_Title = "",
            AppRequestCallback a_Callback = null)
        {
            Instance._appRequest(a_Message, a_To, a_Filters, a_ExcludeIds, a_MaxRecipients, a_Data, a_Title, a_Callback);        
        }

        private void _appRequest(
            string a_Message,
            IEnumerable<string> a_To = null,
            IEnumerable<object> a_Filters = null,
            IEnumerable<string> a_ExcludeIds = null,
            int? a_MaxRecipients = null,
            string a_Data = "",
            string a_Title = "",
            AppRequestCallback a_Callback = null)
        {

            FB.AppRequest(
                a_Message,
                a_To,
                a_Filters,
                a_ExcludeIds,
                a_MaxRecipients,
                a_Data,
                a_Title,
                delegate(IAppRequestResult result)
                {
                    // A null result counts as ERROR. The error check comes before the cancelled
                    // check, so a result carrying both is reported as ERROR.
                    if (result == null)
                    {
                        Logger.Log.Error("FBAPI: AppRequest: Null response from FB SDK! Aborting!");
                        if (a_Callback != null) a_Callback(ReturnCode.ERROR, "AppRequest attempt failed due to null response from SDK!");
                        return;
                    }

                    if (result.Error != null)
                    {
                        Logger.Log.Error("FBAPI: AppRequest: Error: " + result.Error);
                        if (a_Callback != null) a_Callback(ReturnCode.ERROR, result.Error);
                        return;
                    }

                    if (result.Cancelled)
                    {
                        if (a_Callback != null) a_Callback(ReturnCode.USER_CANCELLED, "User cancelled!");
                        return;
                    }

                    if (a_Callback != null) a_Callback(ReturnCode.OK, "");
                    return;
                });
        }

        /// <summary>
        /// Opens the SDK feed-share dialog and maps its result the same way appRequest does: a null
        /// result or an error gives ERROR, a cancellation gives USER_CANCELLED, anything else gives
        /// OK with an empty message. A null callback is skipped.
        /// </summary>
        public static void feedShare(
            string a_ToId = "",
            System.Uri a_Link = null,
            string a_LinkName = "",
            string a_LinkCaption = "",
            string a_LinkDescription = "",
            System.Uri a_Picture = null,
            string a_MediaSource = "",
            FeedShareCallback a_Callback = null)
        {
            Instance._feedShare(a_ToId, a_Link, a_LinkName, a_LinkCaption, a_LinkDescription, a_Picture, a_MediaSource, a_Callback);        
        }

        public void _feedShare(
            string a_ToId = "",
            System.Uri a_Link = null,
            string a_LinkName = "",
            string a_LinkCaption = "",
            string a_LinkDescription = "",
            System.Uri a_Picture = null,
            string a_MediaSource = "",
            FeedShareCallback a_Callback = null)
        {
            FB.FeedShare(
                a_ToId,
                a_Link,
                a_LinkName,
                a_LinkCaption,
                a_LinkDescription,
                a_Picture,
                a_MediaSource,
                delegate (IShareResult result) {
                    if (result == null)
                    {
                        Logger.Log.Error("FBAPI: AppRequest: Null response from FB SDK! Aborting!");
                        if (a_Callback != null) a_Callback(ReturnCode.ERROR, "FeedShare attempt failed due to null response from SDK!");
                        return;
                    }
                    
                    if (result.Error != null)
                    {
                        Logger.Log.Error("FBAPI: PostFeed: Error: " + result.Error);
                        if (a_Callback != null) a_Callback(ReturnCode.ERROR, result.Error);
                        return;
                    } 
                    
                    if (result.Cancelled)
                    {
                        if (a_Callback != null) a_Callback(ReturnCode.USER_CANCELLED, "User cancelled!");
                        return;
                    }
                    
                    if (a_Callback != null) a_Callback(ReturnCode.OK, "");
                    return;
                });
        }
        #endregion // PUBLIC METHODS
    }
}
