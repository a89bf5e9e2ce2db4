/*
 * Sets up OneSignal push notifications when the singleton initializes, using the app and sender
 * ids from the current game profile. It keeps the player id and push token that OneSignal reports
 * and tells the optional Listener whether both arrived. Received and opened notifications both go
 * to HandleNotification, which pulls the title out of the extra data, logs everything, and sends
 * each stacked message, or else the single message, to the Listener. SendPushNotification checks
 * its inputs, builds a notification dictionary, posts it through OneSignal and reports the result
 * through onOneSignalPushSent. Without a Listener, results and incoming notifications are only
 * logged.
 */
using System;
using System.Collections.Generic;
using GaltaRio.GameProfile;
using GaltaRio.ToolBox.Common.Utilities;
using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;
using PlayFab.Json;

namespace GaltaRio.ToolBox.Services
{
    public class OneSignalManager : Common.Core.SingletonBehaviour<OneSignalManager>
    {
        /// <summary>
        /// Read from the current profile on each access, so the profile active when initialize runs
        /// supplies the ids.
        /// </summary>
        private static string kOneSignalAppID { get { return GameProfileHandler.CurrentProfile.OnesignalIDText; } }
        private static string kGCMProjectID { get { return GameProfileHandler.CurrentProfile.GCMSenderIDText; } }

        /// <summary>
        /// Both fields stay empty until OneSignal's IdsAvailable callback fills them.
        /// </summary>
        private string _playerUID = string.Empty;
        private string _pushToken = string.Empty;

        public IListener Listener { get; set; }
        public string m_playerUID { get { return _playerUID; } }
        public string m_pushToken { get { return _pushToken; } }

        /// <summary>
        /// True only when both the player id and the push token are non-empty.
        /// </summary>
        public bool m_isReady { get { return ((!string.IsNullOrEmpty(_playerUID)) && (!string.IsNullOrEmpty(_pushToken))); } }

        protected override void initialize()
        {
            Logger.Log.Info("OneSignalManager: initialize");

            // Debug builds log verbosely and show errors; release builds log only errors and use
            // NONE for the second level.
            if (UnityEngine.Debug.isDebugBuild)
            {
                OneSignal.SetLogLevel(OneSignal.LOG_LEVEL.VERBOSE, OneSignal.LOG_LEVEL.ERROR);
            }
            else
            {
                OneSignal.SetLogLevel(OneSignal.LOG_LEVEL.ERROR, OneSignal.LOG_LEVEL.NONE);
            }

            // The handlers and the in-focus option are set before EndInit. With
            // OSInFocusDisplayOption.None, a notification that arrives while the app is in focus
            // is still delivered to HandleNotificationReceived.
            OneSignal.StartInit(kOneSignalAppID, kGCMProjectID).
                HandleNotificationReceived(new OneSignal.NotificationReceived(HandleNotificationReceived)).
                HandleNotificationOpened(new OneSignal.NotificationOpened(HandleNotificationOpened)).
                InFocusDisplaying(OneSignal.OSInFocusDisplayOption.None).                
                EndInit();

            // The result counts as ready only when both values are non-empty; an empty push token
            // reports false even if a player id exists.
            OneSignal.IdsAvailable(delegate(string playerID, string pushToken)
            {
                _playerUID = playerID;
                _pushToken = pushToken;
                    
                Logger.Log.Info("OneSignalManager: User: UID => {0} : Token => {1}", m_playerUID, m_pushToken);      
                    
                if (!string.IsNullOrEmpty(_playerUID) && !string.IsNullOrEmpty(_pushToken))
                {
                    Logger.Log.Info("OneSignalManager: We are ready to rummbbbllllllllle!!");
                    if (null != Listener)
                    {
                        Listener.onOneSignalReady(true);                            
                    }
                }
                else
                {
                    Logger.Log.Error("OneSignalManager: Initialization failed!");
                    if (null != Listener)
                    {
                        Listener.onOneSignalReady(false);                            
                    }
                }
            });
            
        }

        private void HandleNotificationReceived(OSNotification a_Notification)
        {
            HandleNotification(a_Notification.payload.body, a_Notification.payload.additionalData, a_Notification.isAppInFocus);
        }
        
        private void HandleNotificationOpened(OSNotificationOpenedResult a_Result)
        {
            HandleNotification(a_Result.notification.payload.body, a_Result.notification.payload.additionalData, a_Result.notification.isAppInFocus);
        }      
        
        private void HandleNotification(string aMessage,IDictionary<string, object> aPayload, bool aIsActive )
        {
            string title = string.Empty;
            // The title is taken from the extra data and removed from it, so the payload passed to
            // the Listener no longer has a "title" key; this changes the notification's own
            // dictionary.
            if (null != aPayload && aPayload.ContainsKey("title"))
            {
                title = aPayload["title"].ToString();
                aPayload.Remove("title");
            }
                 
            
            Logger.Log.Info("OneSignalManager: Push Recieved: Title: {0}", title);
            Logger.Log.Info("OneSignalManager: Push Recieved: Message: {0}", aMessage);
            Logger.Log.Info("OneSignalManager: Push Recieved: Player Active: {0}", aIsActive);
            
            if (null != aPayload)
            {
                foreach(KeyValuePair<string, object> kVP in aPayload)
                {
	                Logger.Log.Info("OneSignalManager: Push Recieved: Payload: {0} => {1}", kVP.Key, kVP.Value.ToString());
                    
	                // "stacked_notifications" is expected to be a List<object> of
	                // Dictionary<string, object>; the casts here and below throw for any other
	                // shape.
	                if(kVP.Key == "stacked_notifications")
	                {		                
		                int messageIndex = 0;
		                foreach(Dictionary<string,object> stackedItem in (List<object>)kVP.Value)
		                {
			                Logger.Log.Info("Message => {0}", messageIndex);
			                foreach(KeyValuePair<string, object> payloadKVP in stackedItem)
			                {
				                Logger.Log.Info("Payload => {0} => {1}", payloadKVP.Key, payloadKVP.Value.ToString());
			                }
			                messageIndex++;
		                }
	                }	                 	
                }
            }
            
            // Logging happens before this check, so notifications are logged even when no Listener
            // is set.
            if (null == Listener)
            {
                Logger.Log.Warning("OneSignalManager: HandleNotification: Aborting further processing as there is no Listener set!");
                return;
            }

            // For a stacked notification the outer title and message are not forwarded; each
            // stacked entry becomes its own Listener call. For example, two entries give two
            // calls.
            if (null != aPayload && aPayload.ContainsKey("stacked_notifications"))
            {
                List<object> listOfStackedMessages = (List<object>)aPayload["stacked_notifications"];
                foreach (object itemOb in listOfStackedMessages)
                {
                    Dictionary<string, object> itemPayload = (Dictionary<string, object>)itemOb;

                    string stackedHeading = string.Empty;
                    string stackedMessage = string.Empty;
                    if (itemPayload.ContainsKey("title"))
                    {
                        // Each entry's title and message are removed from its dictionary before it
                        // is passed on as the payload; a missing key gives an empty string.
                        stackedHeading = (string)itemPayload["title"];
                        itemPayload.Remove("title");
                    }

                    if (itemPayload.ContainsKey("message"))
                    {
                        stackedMessage = (string)itemPayload["message"];
                        itemPayload.Remove("message");
                    }

                    Listener.onOneSignalPushRecieved(stackedHeading, stackedMessage, itemPayload, aIsActive);
                }
            }
            else
            { 
                // The title is empty if the extra data had none, and aPayload may be null here.
                Listener.onOneSignalPushRecieved(title, aMessage, aPayload, aIsActive); 
            }            
        }

        public void SendPushNotification(IList<string> aPlayerUIDList, IDictionary<string,string> aTitleList, IDictionary<string,string> aMessageList, string aLargeIcon = null, IDictionary<string, object> aPayload = null, string aStackingGroupName = null, uint aDelayInSeconds = 0)
        {
            // Failed checks report false to the Listener synchronously and post nothing.
            if (null == aPlayerUIDList || null == aTitleList || null == aMessageList || aPlayerUIDList.Count == 0 || aTitleList.Count == 0 || aMessageList.Count == 0)
            {
                Logger.Log.Error("OneSignalManager: SendNotification: Player list, titles and messages cannot be null or empty!");
                
                if (null != Listener)
                {
                    Listener.onOneSignalPushSent(false);                            
                }
                return;
            }
            
            // Both dictionaries are keyed by language code, and an "en" entry is required in each;
            // other languages are optional.
            if (!aTitleList.ContainsKey("en") || !aMessageList.ContainsKey("en")) 
            {
                Logger.Log.Error("OneSignalManager: SendNotification: An entry for English locale (en) is mandatory!");
                
                if (null != Listener)
                {
                    Listener.onOneSignalPushSent(false);                            
                }
                return;
            }
            
            // The keys are OneSignal notification field names; the optional fields below are added
            // only when a value is given.
            var notification = new Dictionary<string, object>();
            notification["headings"] = aTitleList;
            notification["contents"] = aMessageList; 
            notification["include_player_ids"] = aPlayerUIDList;
            // Both flags are set, so the notification targets iOS and Android devices.
            notification["isIos"] = true;
            notification["isAndroid"] = true;
            
            if (!string.IsNullOrEmpty(aLargeIcon))
            {
                notification["large_icon"] = aLargeIcon;    
            }

            if (null != aPayload)
            {
                notification["data"] = aPayload;
            }
            
            if (!string.IsNullOrEmpty(aStackingGroupName))
            {
                notification["android_group"] = aStackingGroupName;
            }

            if (aDelayInSeconds > 0)
            {
                // The delay is added to the current time in UTC, so the send time does not depend
                // on the device's time zone. For example, 60 sends the push one minute from now.
                // The ISO 8601 form ends in its zone (Z) and reads the same in every culture.
                notification["send_after"] = DateTime.Now.ToUniversalTime().AddSeconds(aDelayInSeconds).ToString("o");
            }
            
            OneSignal.PostNotification(notification, 
                (Dictionary<string, object> responseSuccess)=>{                                        
                    Logger.Log.Info("OneSignalManager: SendNotification: Success: {0}", JsonWrapper.SerializeObject(responseSuccess));
                    if (null != Listener)
                    {
                        Listener.onOneSignalPushSent(true);                            
                    }
                }, 
                (Dictionary<string, object> responseFailure)=>{
                    Logger.Log.Error("OneSignalManager: SendNotification: Failure: {0}", JsonWrapper.SerializeObject(responseFailure));
                    if (null != Listener)
                    {
                        Listener.onOneSignalPushSent(false);                            
                    }
                });           
        }
        
        /// <summary>
        /// Wraps the single title and message as English-only entries, which meets the "en"
        /// requirement of the overload it calls.
        /// </summary>
        public void SendPushNotification(IList<string> aPlayerUIDList, string aTitle, string aMessage, string aLargeIcon = null, IDictionary<string, object> aPayload = null, string aStackingGroupName = null, uint aDelayInSeconds = 0)
        {
            Dictionary<string, string> title = new Dictionary<string, string>();
            title.Add("en", aTitle);
                
            Dictionary<string, string> message = new Dictionary<string, string>();
            message.Add("en", aMessage);

            SendPushNotification(aPlayerUIDList, title, message, aLargeIcon, aPayload, aStackingGroupName, aDelayInSeconds); 
        }

        /// <summary>
        /// Forwarded straight to OneSignal; no Listener callback reports the result.
        /// </summary>
        public void setTag(string aTagName, string aTagValue) 
        {
            OneSignal.SendTag(aTagName, aTagValue);      
        }

        public void setTags(Dictionary<string, string> aTagList) 
        {
            // Sends every tag in the dictionary in one OneSignal call; as with setTag, no Listener
            // callback reports the result.
            OneSignal.SendTags(aTagList);      
        }
        
        /// <summary>
        /// Implemented by the app to receive readiness, send results and incoming notifications;
        /// each method is called only when Listener is set.
        /// </summary>
        public interface IListener
        {
            void onOneSignalReady(bool aReady);     //callback for OneSignal initialization
            void onOneSignalPushSent(bool aSuccess);    //callback for success/failure of push created and sent successfully
            void onOneSignalPushRecieved(string aTitle, string aMessage, IDictionary<string, object> aPayload, bool aUserIsActive);      //callback to notify the app of push notification (read/unread)            
        }
    }
}
