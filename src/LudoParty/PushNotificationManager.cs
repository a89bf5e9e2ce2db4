/*
 * Builds, sends, receives and keeps push notifications through the OneSignal manager singleton.
 * Outgoing messages carry a custom-data dictionary keyed by
 * NotificationEntry.NotificationDataKeys. Incoming payloads are parsed into typed
 * NotificationEntry subclasses, each of which stores every field in one shared dictionary.
 * Received entries go into a pending list that loads lazily from local storage on first access.
 * The list is saved as JSON after each change, and the static onPushNotificationRecieved delegate
 * is handed the whole list when the local player is ready and is the addressee. Invites are kept
 * to one per sender, and each entry's timestamp doubles as its lookup id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GaltaRio.ToolBox.Accounts;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Extensions;
using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;
using GaltaRio.ToolBox.Common.Utilities.Storage;
using GaltaRio.ToolBox.Services;
using InfinityEngine.Localization;

namespace GaltaRio.LudoParty
{
	/// <summary>
	/// The component sets itself as OneSignalManager's listener in Awake, so push callbacks arrive
	/// through the explicit IListener methods below.
	/// </summary>
	public class PushNotificationManager : MonoBehaviour, OneSignalManager.IListener
	{
		#region Register Callbacks
		/// <summary>
		/// The handler gets the full pending list, not just the newest entry. The bool it returns
		/// is ignored by the caller in this class.
		/// </summary>
		public delegate bool CallbackPushNotificationRecieved(List<NotificationEntry> a_lstNotifications);

		/// <summary>
		/// Static, so one handler slot is shared by every instance. When it is null, received
		/// entries are still stored and saved, and only the notification call is skipped.
		/// </summary>
		public static CallbackPushNotificationRecieved onPushNotificationRecieved = null;
		#endregion

		#region Push Notifications Types
		/// <summary>
		/// Member names, or their numeric values, travel under the "type" key and are parsed back
		/// with Enum.Parse on both the receive and storage paths.
		/// </summary>
		public enum PushNotificationType	
		{
			AUTO_INVITE_TABLE = 0,
			INVITE_TABLE,
			NEWS_FEED,
			GIFT_COINS,
			FRIEND_REQUEST,
			OPEN_SCREEN,
			/// <summary>
			/// Never created by the factory or by processNotification: parsing "NONE" falls into
			/// their default branches, which only log a warning.
			/// </summary>
			NONE
		}
		#endregion

		#region Notifications Entities
		#region Base Notification Entry
		/// <summary>
		/// Each property reads and writes one key in m_data, so RawData alone holds an entry's
		/// whole state. That dictionary is what gets serialized, restored and swapped between
		/// entries when duplicates are merged.
		/// </summary>
		public abstract class NotificationEntry
		{
			
			/// <summary>
			/// Shared vocabulary for outgoing custom data, incoming payloads and stored
			/// dictionaries. The send methods that use string literals must keep them equal to
			/// these values.
			/// </summary>
			public static class NotificationDataKeys
			{
				public const string TYPE 			= "type";
				public const string TIMESTAMP 		= "timestamp"; 
				public const string SENDERID 		= "senderid";
				public const string SENDERNAME 		= "sendername";
				/// <summary>
				/// The value is spelled "recieverid", and every literal in this class uses the same
				/// spelling. A sender and receiver that disagree would silently lose the receiver
				/// filter.
				/// </summary>
				public const string RECEIVERID 		= "recieverid";
				public const string TABLEID 		= "tableid";
				public const string TABLEPWD 		= "tablepwd";
				public const string BETAMOUNT 		= "betamount";
				public const string NEWSFEED 		= "newsfeed";
				public const string COINS 			= "coins";
				public const string SENDERAVATARURL = "senderavurl";
				public const string ISRECEIVEDREQUEST = "isreceivedrequest";
				public const string SCREEN_TO_OPEN = "screentoopen";
				public const string TOP_TAB_TO_OPEN = "toptabtoopen";
			}

			/// <summary>
			/// Leaves m_data empty, so every getter throws KeyNotFoundException until RawData is
			/// assigned, as CreateFromRawData does.
			/// </summary>
			public NotificationEntry() {}

			/// <summary>
			/// Each assignment goes through SetCustomData, which writes the key and logs the value.
			/// Optional ids default to empty strings rather than null.
			/// </summary>
			public NotificationEntry(PushNotificationType a_type, int a_iTimeStamp, string a_strSenderID = "", string a_strSenderAvatarURL = "", string a_strReceiverID = ""  )
			{
				NotificationType 	= a_type;
				TimeStamp 			= a_iTimeStamp;
				SenderID 			= a_strSenderID;
				SenderAvatarURL 	= a_strSenderAvatarURL;
				ReceiverID 			= a_strReceiverID;
			}

			/// <summary>
			/// Assigning replaces the backing dictionary outright, so later property writes on this
			/// entry also change the assigned dictionary object.
			/// </summary>
			public Dictionary<string, object> RawData
			{
				get
				{ 
					return m_data;
				}
				set
				{
					m_data = value;
				}
			}

			#region Static methods

			/// <summary>
			/// Rebuilds a typed entry from a stored dictionary. The "type" value must be a string,
			/// or the cast throws. It must also name an enum member or be a numeric string, or
			/// Enum.Parse throws ArgumentException. An undefined value such as "42" parses without
			/// error but reaches the default branch, and null is returned.
			/// </summary>
			public static NotificationEntry CreateFromRawData(Dictionary<string, object> a_rawData)
			{
				PushNotificationType type = (PushNotificationType)Enum.Parse(typeof (PushNotificationManager.PushNotificationType), (string)a_rawData["type"]);
				// The parsed enum overwrites the string in place, because the NotificationType
				// getter unboxes the stored value directly as PushNotificationType.
				a_rawData["type"] = type;
				NotificationEntry entry = null;

				switch(type)
				{
					
					case PushNotificationType.AUTO_INVITE_TABLE : 
						entry = new AutoTableInviteNotificationEntry();
						break;
					case PushNotificationType.INVITE_TABLE : 
						entry = new TableInviteNotificationEntry();
						break;
					case PushNotificationType.NEWS_FEED : 
						entry = new NewsFeedNotificationEntry();
						break;
					case PushNotificationType.GIFT_COINS : 
						entry = new CoinGiftNotificationEntry();
						break;
					case PushNotificationType.FRIEND_REQUEST : 
						entry = new FriendRequestNotificationEntry();
						break;
					case PushNotificationType.OPEN_SCREEN : 
						entry = new OpenScreenNotificationEntry();
						break;
					default : 
						Logger.Log.Warning("Unexpected Notification type: {0}", type);
						break;
				}

				// The caller's dictionary becomes the entry's storage without being copied.
				if(entry != null)
				{
					entry.RawData = a_rawData;
				}

				return entry;
			}
			#endregion Static methods

			#region Custom Getters/Setters
			public PushNotificationType NotificationType
			{
				get
				{
					// The unbox works only when the stored object is a PushNotificationType. That
					// holds after a constructor or CreateFromRawData sets it.
					return GetCustomData<PushNotificationType> (NotificationDataKeys.TYPE);
				}
				protected set
				{
					SetCustomData<PushNotificationType> (NotificationDataKeys.TYPE, value);
				}
			}

			public int TimeStamp
			{
				get
				{
					// Uses the int overload, which parses the value's text. Any numeric boxing
					// (int, long) therefore reads back correctly, whereas a direct (int) unbox of
					// a boxed long would throw.
					return GetCustomData(NotificationDataKeys.TIMESTAMP);
				}
				protected set
				{
					SetCustomData<int> (NotificationDataKeys.TIMESTAMP, value);
				}
			}

			public string SenderID
			{
				get
				{
					return GetCustomData<string> (NotificationDataKeys.SENDERID);
				}
				protected set
				{
					SetCustomData<string> (NotificationDataKeys.SENDERID, value);
				}
			}

			public string SenderAvatarURL
			{
				get
				{
					return GetCustomData<string> (NotificationDataKeys.SENDERAVATARURL);
				}
				protected set
				{
					SetCustomData<string> (NotificationDataKeys.SENDERAVATARURL, value);
				}
			}

			public string ReceiverID
			{
				get
				{
					return GetCustomData<string> (NotificationDataKeys.RECEIVERID);
				}
				protected set
				{
					SetCustomData<string> (NotificationDataKeys.RECEIVERID, value);
				}
			}

			/// <summary>
			/// A straight unbox or cast. The stored object must be exactly T, so a bool or long
			/// restored from storage has to come back as that type, or the getter throws
			/// InvalidCastException.
			/// </summary>
			protected T GetCustomData<T>(string a_strKey)
			{
				return (T)m_data[a_strKey];
			}

			/// <summary>
			/// Parses ToString() so the stored number's boxed type does not matter. For example, a
			/// boxed 1700000000L yields 1700000000. A value outside the int range throws
			/// OverflowException.
			/// </summary>
			protected int GetCustomData(string a_strKey)
			{
				return int.Parse(m_data[a_strKey].ToString());
			}

			/// <summary>
			/// Writes by indexer, so an existing key is overwritten instead of throwing, as
			/// Dictionary.Add would.
			/// </summary>
			protected void SetCustomData<T>(string a_strKey, T a_data)
			{
				Logger.Log.Info("Setting Custom Data: {0} with a key {1}", a_data, a_strKey);
				m_data[a_strKey] = a_data;
			}
			#endregion Custom Getters/Setters


			#region Abstract Method
			/// <summary>
			/// The text shown for the entry. Most subclasses format a localized string with
			/// SenderName, and the news feed and open-screen entries return their stored text.
			/// </summary>
			public abstract string getMessage();
			#endregion Abstract Method

			/// <summary>
			/// Starts empty for entries built with the parameterless constructors. The base
			/// constructor with arguments fills it through the property setters.
			/// </summary>
			private Dictionary<string, object> m_data = new Dictionary<string, object>();
		}
		#endregion Notification Entry

		#region Open Screen Notification Entry
		/// <summary>
		/// Carries a screen name and a top tab. Its base fields are forced to empty sender, avatar
		/// and receiver ids.
		/// </summary>
		public class OpenScreenNotificationEntry : NotificationEntry
		{

			#region Constructors
			public OpenScreenNotificationEntry(int a_iTimeStamp, string a_strScreenToOpen, string a_strTopTabToOpen) : base(PushNotificationType.OPEN_SCREEN, a_iTimeStamp, string.Empty, string.Empty, string.Empty)
			{
				ScreenToOpen = a_strScreenToOpen;
				// Stored under TOP_TAB_TO_OPEN even though the property is spelled TopTap.
				TopTapToOpen = a_strTopTabToOpen;
			}

			public OpenScreenNotificationEntry() : base() {}
			#endregion Constructors

			#region Custom Getters/Setters
			public string ScreenToOpen
			{
				get
				{
					return GetCustomData<string> (NotificationDataKeys.SCREEN_TO_OPEN);
				}
				set
				{
					SetCustomData<string> (NotificationDataKeys.SCREEN_TO_OPEN, value);
				}
			}

			public string TopTapToOpen
			{
				get
				{
					return GetCustomData<string> (NotificationDataKeys.TOP_TAB_TO_OPEN);
				}
				set
				{
					SetCustomData<string> (NotificationDataKeys.TOP_TAB_TO_OPEN, value);
				}
			}
			#endregion Custom Getters/Setters

			#region Override methods
			/// <summary>
			/// Returns the raw screen name, not a localized message.
			/// </summary>
			public override string getMessage()
			{
				return ScreenToOpen;
			}
			#endregion Override methods
		}
		#endregion Open Screen Notification Entry

		#region Friend Request Notification Entry
		/// <summary>
		/// One type covers both a new request and a reply. IsReceivedRequest selects which
		/// localized message is used.
		/// </summary>
		public class FriendRequestNotificationEntry : NotificationEntry
		{

			#region Constructors
			public FriendRequestNotificationEntry(int a_iTimeStamp, string a_strSenderID, string a_strSenderAvatarURL, string a_strReceiverID, string a_strSenderName, bool a_bIsReceivedRequest	) : base(PushNotificationType.FRIEND_REQUEST, a_iTimeStamp, a_strSenderID, a_strSenderAvatarURL, a_strReceiverID)
			{
				SenderName		  = a_strSenderName;
				IsReceivedRequest = a_bIsReceivedRequest;
			}

			public FriendRequestNotificationEntry() : base() {}
			#endregion Constructors

			#region Custom Getters/Setters
			public string SenderName
			{
				get
				{
					return GetCustomData<string> (NotificationDataKeys.SENDERNAME);
				}
				set
				{
					SetCustomData<string> (NotificationDataKeys.SENDERNAME, value);
				}
			}

			public bool IsReceivedRequest
			{
				get
				{
					// The bool unbox requires the stored value to be a boxed bool.
					return GetCustomData<bool> (NotificationDataKeys.ISRECEIVEDREQUEST);
				}
				set
				{
					SetCustomData<bool> (NotificationDataKeys.ISRECEIVEDREQUEST, value);
				}
			}
			#endregion Custom Getters/Setters

			#region Override methods
			/// <summary>
			/// For example, true formats "notif_friend_req_received" and false formats
			/// "notif_friend_req_response", both with the sender's name.
			/// </summary>
			public override string getMessage()
			{
				if(IsReceivedRequest)
				{
					return ISILocalization.GetFormatedValueOf("notif_friend_req_received", SenderName);
				}

				return ISILocalization.GetFormatedValueOf("notif_friend_req_response", SenderName);

			}
			#endregion Override methods
		}

		#endregion Friend Request Notification Entry

		#region Invite To Table Notification Entry
		/// <summary>
		/// Holds what a receiver needs to join a table: table id, password and bet amount.
		/// processNotification builds it only when both the receiver id and the table id are
		/// present.
		/// </summary>
		public class TableInviteNotificationEntry : NotificationEntry
		{
			

			#region Constructors
			/// <summary>
			/// TableID and TablePWD have private setters, so only this constructor or a RawData
			/// assignment can set them.
			/// </summary>
			public TableInviteNotificationEntry(int a_iTimeStamp, string a_strSenderID, string a_strSenderAvatarURL, string a_strReceiverID, string a_strSenderName, string a_strTableID, string a_TablePassword, long a_lBetAmount	) : base(PushNotificationType.INVITE_TABLE, a_iTimeStamp, a_strSenderID, a_strSenderAvatarURL, a_strReceiverID)
			{
				SenderName 	= a_strSenderName;
				TableID 	= a_strTableID;
				TablePWD 	= a_TablePassword;
				BetAmount 	= a_lBetAmount;
			}

			public TableInviteNotificationEntry() : base() {}
			#endregion Constructors

			#region Custom Getters/Setters
			public string SenderName
			{
				get
				{
					return GetCustomData<string> (NotificationDataKeys.SENDERNAME);
				}
				set
				{
					SetCustomData<string> (NotificationDataKeys.SENDERNAME, value);
				}
			}

			public string TableID
			{
				get
				{
					return GetCustomData<string> (NotificationDataKeys.TABLEID);
				}
				private set
				{
					SetCustomData<string> (NotificationDataKeys.TABLEID, value);
				}
			}

			public string TablePWD
			{
				get
				{
					return GetCustomData<string> (NotificationDataKeys.TABLEPWD);
				}
				private set
				{
					SetCustomData<string> (NotificationDataKeys.TABLEPWD, value);
				}
			}

			public long BetAmount
			{
				get
				{
					return GetCustomData<long> (NotificationDataKeys.BETAMOUNT);
				}
				set
				{
					SetCustomData<long> (NotificationDataKeys.BETAMOUNT, value);
				}
			}
			#endregion Custom Getters/Setters

			#region Override methods
			public override string getMessage()
			{
				return ISILocalization.GetFormatedValueOf("join_table_message", SenderName);
			}

			#endregion Override methods
		}
		#endregion Invite To Table Notification Entry

		#region Auto Invite To Table Notification Entry
		/// <summary>
		/// Reuses every invite field and differs only in its type value and message key. The
		/// duplicate checks therefore treat both invite kinds as the same sender's invite.
		/// </summary>
		public class AutoTableInviteNotificationEntry : TableInviteNotificationEntry
		{
			#region Constructors
			public AutoTableInviteNotificationEntry(int a_iTimeStamp, string a_strSenderID, string a_strSenderAvatarURL, string a_strReceiverID, string a_strSenderName, string a_strTableID, string a_TablePassword, long a_lBetAmount	) : base(a_iTimeStamp, a_strSenderID, a_strSenderAvatarURL, a_strReceiverID, a_strSenderName, a_strTableID, a_TablePassword, a_lBetAmount)
			{
				// The base constructor stored INVITE_TABLE. This overwrite must run after it so
				// the entry reports AUTO_INVITE_TABLE.
				NotificationType = PushNotificationType.AUTO_INVITE_TABLE;
			}

			public AutoTableInviteNotificationEntry() : base() {}
			#endregion Constructors

			#region Override Methods
			public override string getMessage()
			{
				return ISILocalization.GetFormatedValueOf("auto_notif_join_message", SenderName);
			}
			#endregion Override Methods
		}
		#endregion Auto Invite To Table Notification Entry

		#region News Feed Notification Entry
		/// <summary>
		/// Stores free text under the "newsfeed" key. The sender, avatar and receiver ids are
		/// optional.
		/// </summary>
		public class NewsFeedNotificationEntry : NotificationEntry
		{
			#region Constructors
			public NewsFeedNotificationEntry(int a_iTimeStamp, string a_strNewsFeed, string a_strSenderID = "", string a_strSenderAvatarURL = "", string a_strReceiverID = "") : base(PushNotificationType.NEWS_FEED, a_iTimeStamp, a_strSenderID, a_strSenderAvatarURL, a_strReceiverID)
			{
				Text = a_strNewsFeed;
			}

			public NewsFeedNotificationEntry() : base() {}
			#endregion Constructors

			#region Custom Getter/Setter
			public string Text
			{
				get
				{
					return GetCustomData<string> (NotificationDataKeys.NEWSFEED);
				}
				private set
				{
					SetCustomData<string> (NotificationDataKeys.NEWSFEED, value);
				}
			}
			#endregion Custom Getter/Setter

			#region Override Methods
			/// <summary>
			/// Returns the stored text without localization. Senders supply text that has already
			/// been formatted.
			/// </summary>
			public override string getMessage ()
			{
				return Text;
			}
			#endregion Override Methods
		}

		#endregion News Feed Notification Entry

		#region Coin Gift Notification Entry
		/// <summary>
		/// Sender name and coin amount. The message is localized with the sender's name only, not
		/// the amount.
		/// </summary>
		public class CoinGiftNotificationEntry : NotificationEntry
		{

			#region Constructors
			public CoinGiftNotificationEntry(int a_iTimeStamp, string a_strSenderID, string a_strSenderAvatarURL, string a_strReceiverID, string a_strSenderName, long a_iCoins	) : base(PushNotificationType.GIFT_COINS, a_iTimeStamp, a_strSenderID, a_strSenderAvatarURL, a_strReceiverID)
			{
				SenderName 	= a_strSenderName;
				Coins 		= a_iCoins;
			}

			public CoinGiftNotificationEntry() : base() {}
			#endregion Constructors

			#region Custom Getters/Setters
			public string SenderName
			{
				get
				{
					return GetCustomData<string> (NotificationDataKeys.SENDERNAME);
				}
				set
				{
					SetCustomData<string> (NotificationDataKeys.SENDERNAME, value);
				}
			}

			public long Coins
			{
				get
				{
					// Unboxes as long, so the stored amount must be a boxed long.
					return GetCustomData<long>(NotificationDataKeys.COINS);
				}
				set
				{
					SetCustomData<long> (NotificationDataKeys.COINS, value);
				}
			}
			#endregion Custom Getters/Setters

			#region Override Methods
			public override string getMessage()
			{
				return ISILocalization.GetFormatedValueOf("notif_msg_gift_coins", SenderName);
			}
			#endregion Override Methods
		}
		#endregion Coin Gift Notification Entry
		#endregion Notifications Entities

		#region Invite List
		/// <summary>
		/// Pairs an account id, which goes into the payload's receiver id, with a push notification
		/// id, which addresses the delivery.
		/// </summary>
		public struct InviteList
		{
			public InviteList(string a_strPlayfabID, string a_strPushNotificationID)
			{
				strPlayfabID = a_strPlayfabID;
				strPushNotificationID = a_strPushNotificationID;
			}

			public string strPlayfabID;
			public string strPushNotificationID;
		}
		#endregion Invite List

		#region Internal Data
		/// <summary>
		/// Storage key used together with the "notifications" section for the serialized pending
		/// list.
		/// </summary>
		private const string NOTIFICATION_DATA_KEY = "notifdata";
		/// <summary>
		/// Backing list for PendingNotifications. Read it through that property so the lazy load
		/// from storage happens first.
		/// </summary>
		private List<NotificationEntry> lstPendingNotifications = new List<NotificationEntry> ();
		private readonly string NOTIFCATIONS_SECTION = "notifications";
		#endregion

		void Awake()
		{
			// Requires the OneSignalManager singleton to exist when this component wakes.
			SingletonBehaviour<OneSignalManager>.Instance.Listener = this;
		}

		/// <summary>
		/// The first read loads the list from storage. After that, the same list instance is
		/// returned and mutated in place by callers and by this class.
		/// </summary>
		public List<NotificationEntry> PendingNotifications
		{
			get
			{
				if(!LoadedFromPlayerPref)
				{
					ReadAllNotificationsFromPlayerPrefs();
				}
				return lstPendingNotifications;
			}
		}

		private void Init()
		{
			Logger.Log.Info("PushNotificationManager::initialize");
			SingletonBehaviour<OneSignalManager>.Instance.Listener = this;
		}

		/// <summary>
		/// Setting this back to false makes the next PendingNotifications read reload from storage,
		/// replacing the in-memory list.
		/// </summary>
		public bool LoadedFromPlayerPref { get; set; }

		/// <summary>
		/// Serializes each entry's RawData dictionary as one JSON array and overwrites the stored
		/// value. Every mutation in this class calls it afterwards, so storage follows the
		/// in-memory list.
		/// </summary>
		public void SaveAllNotificationsToPlayerPrefs()
		{
			List<IDictionary> lstNotif = new List<IDictionary> (PendingNotifications.Count);
			foreach( NotificationEntry entry in PendingNotifications)
			{
				lstNotif.Add(entry.RawData);
			}

			string strSerializedData = PlayFab.Json.JsonWrapper.SerializeObject(lstNotif);

			StorageManager.Local.set(NOTIFCATIONS_SECTION, NOTIFICATION_DATA_KEY, strSerializedData);
		}

		/// <summary>
		/// Rebuilds the pending list from the stored JSON array. An empty or missing value clears
		/// the in-memory list instead.
		/// </summary>
		private void ReadAllNotificationsFromPlayerPrefs()
		{
			string strNotifData = string.Empty;
			StorageManager.Local.get(NOTIFCATIONS_SECTION, NOTIFICATION_DATA_KEY, ref strNotifData);
			if(!string.IsNullOrEmpty(strNotifData))
			{
				// Assumes the top-level JSON is an array. Each element is then treated as a
				// Dictionary<string, object>, and the foreach cast throws if it is not.
				IList entries = (IList)PlayFab.Json.JsonWrapper.DeserializeObject(strNotifData);
				Logger.Log.Info("Reading Notifications, total found: {0}", entries.Count);
				List<NotificationEntry> lstEntries = new List<NotificationEntry>();
				foreach(Dictionary<string, object> item in entries)
				{
					Logger.Log.Info("itemt: {0}", item.ToString());
					IDictionary col = item;
					Dictionary<string, object> dictData = new Dictionary<string, object>();
					foreach(object key in col.Keys)
					{
						Logger.Log.Info("Adding Data With key: {0}, data: {1}", key.ToString(), col[key].ToString());
						dictData.Add(key.ToString(), col[key]);
					}
					// The deserialized dictionary itself becomes the entry's RawData, with its
					// "type" string replaced by the enum.
					NotificationEntry entry = NotificationEntry.CreateFromRawData(item);
					if(entry != null)
					{
						Logger.Log.Info("Entry created type: {0}", entry.GetType().ToString());
						// Applies the same one-invite-per-sender rule as CheckReadyAndNotify. A
						// later stored invite from a sender overwrites the earlier one's data in
						// place, keeping the earlier list position.
						NotificationEntry entryToRemove = lstEntries.Find(e => (e.NotificationType == PushNotificationType.AUTO_INVITE_TABLE || e.NotificationType == PushNotificationType.INVITE_TABLE) && e.SenderID == entry.SenderID );
						if(entryToRemove != null)
						{
							entryToRemove.RawData = entry.RawData;
						}
						else
						{
							lstEntries.Add(entry);
						}
					}
					else
					{
						Logger.Log.Warning("Notification entry deserialized was null!!");
					}
				}

				// A new list replaces the old one, so references held to the previous
				// PendingNotifications list stop tracking changes.
				lstPendingNotifications = lstEntries;
			}
			else
			{
				lstPendingNotifications.Clear();
			}

			// Set even when nothing was stored, so an empty store is not re-read on every access.
			LoadedFromPlayerPref = true;
		}

      		/// <summary>
      		/// Sent as a NEWS_FEED type, so the receiver stores it as a news entry whose text is
      		/// the localized offline-join message, with no table data. Returns false without
      		/// sending when OneSignal is not ready.
      		/// </summary>
      		public bool SendOfflineInvite(string a_strFriendPushNotificationID, string a_strFriendPlayfabID)
		{
			if (!SingletonBehaviour<OneSignalManager>.Instance.m_isReady)
			{
				return false;
			}

			Dictionary<string, object> customData = new Dictionary<string, object>();
			// The enum object goes into the custom data. On receipt, Enum.Parse accepts either a
			// member name or its numeric text.
			customData.Add("type", PushNotificationType.NEWS_FEED);
			customData.Add("newsfeed", ISILocalization.GetFormatedValueOf("join_friend_table_offline_msg", AccountManager.LocalPlayer.Nickname));
			customData.Add("recieverid", a_strFriendPlayfabID);
			customData.Add(NotificationEntry.NotificationDataKeys.SENDERNAME, AccountManager.LocalPlayer.Nickname);
			customData.Add(NotificationEntry.NotificationDataKeys.SENDERID, AccountManager.LocalPlayer.Id);
			customData.Add(NotificationEntry.NotificationDataKeys.SENDERAVATARURL, AccountManager.LocalPlayer.Avatar);

			
			List<string> lstPlayers = new List<string> ();
			lstPlayers.Add(a_strFriendPushNotificationID);
			// The push id addresses the device. The account id travels only inside the custom data
			// as "recieverid".
			SingletonBehaviour<OneSignalManager>.Instance.SendPushNotification(lstPlayers, ISILocalization.GetValueOf("notif_invite_friend"), ISILocalization.GetFormatedValueOf("join_friend_table_offline_invite_message", AccountManager.LocalPlayer.Nickname), AccountManager.LocalPlayer.Avatar, customData);
			return true;
		}

		/// <summary>
		/// Skips players whose profile has no notification id. The bool result of each send is
		/// discarded, so a not-ready OneSignal makes this silently do nothing.
		/// </summary>
		public void SendJoinTableInvite(string a_strTitle, string a_strMessage, bool a_bAutoInvite, string a_strTableName, long a_lBetAmount, Dictionary<string, Dictionary<string, string>> a_dictPlayerData)
		{
			foreach(var otherPlayer in a_dictPlayerData)
			{
				Game.ProfileData profileData = Game.ProfileDataHandler.GetOtherPlayerData(otherPlayer.Value);
				if(!string.IsNullOrEmpty(profileData.NotificationID))
				{
					InviteList item  = new InviteList(otherPlayer.Key, profileData.NotificationID);
					Logger.Log.Info("Push Notification Manager: Send Join table Invite : Sending invite to player => {0} with notification ID => {1}", otherPlayer.Key, profileData.NotificationID);
					// Sends one invitation per qualifying player, each with a one-element friend
					// list.
					this.SendJoinTableInvitation(a_strTitle, a_strMessage, a_bAutoInvite, a_strTableName, a_lBetAmount, item);
				}
			}
		}

		/// <summary>
		/// The screen name is used both as the custom data and as the visible message. The receiver
		/// ignores this type when the user is active.
		/// </summary>
		public bool SendOpenScreenNotification(string a_strReceiverID, string a_strScreenToOpen)
		{
			if (!SingletonBehaviour<OneSignalManager>.Instance.m_isReady)
			{
				return false;
			}
			
			Dictionary<string, object> customData = new Dictionary<string, object>();
			customData.Add("type", PushNotificationType.OPEN_SCREEN);
			customData.Add(NotificationEntry.NotificationDataKeys.SENDERID, AccountManager.LocalPlayer.Id);
			customData.Add("recieverid", a_strReceiverID);
			customData.Add("senderavurl", AccountManager.LocalPlayer.Avatar);
			customData.Add(PushNotificationManager.NotificationEntry.NotificationDataKeys.SCREEN_TO_OPEN, a_strScreenToOpen);


			string titleToSend = "Ludo Party"; 
			string messageToSend = a_strScreenToOpen;
			
			List<string> lstPlayers = new List<string> ();
			lstPlayers.Add(a_strReceiverID);
			SingletonBehaviour<OneSignalManager>.Instance.SendPushNotification(lstPlayers, titleToSend, messageToSend, AccountManager.LocalPlayer.Avatar, customData);
			return true;
		}

		/// <summary>
		/// a_bIsFriendRequest picks both the localized title and message pair and the
		/// ISRECEIVEDREQUEST flag. The receiver casts that flag directly to bool.
		/// </summary>
		public bool SendFriendRequest(string a_strOtherPlayerPushNotificationID, bool a_bIsFriendRequest, string a_strPlayfabID)
		{
			if (!SingletonBehaviour<OneSignalManager>.Instance.m_isReady)
			{
				return false;
			}
			
			Dictionary<string, object> customData = new Dictionary<string, object>();
			customData.Add("type", PushNotificationType.FRIEND_REQUEST);
			customData.Add(NotificationEntry.NotificationDataKeys.SENDERID, AccountManager.LocalPlayer.Id);
			customData.Add("recieverid", a_strPlayfabID);
			customData.Add("senderavurl", AccountManager.LocalPlayer.Avatar);
			customData.Add(NotificationEntry.NotificationDataKeys.ISRECEIVEDREQUEST, a_bIsFriendRequest);
			customData.Add(NotificationEntry.NotificationDataKeys.SENDERNAME, AccountManager.LocalPlayer.Nickname);

			string titleToSend = a_bIsFriendRequest ? ISILocalization.GetValueOf("notif_offline_friend_request_ttl") : ISILocalization.GetValueOf("notif_offline_friend_request_accepted_ttl"); 
			string messageToSend = ISILocalization.GetFormatedValueOf( a_bIsFriendRequest ? "notif_offline_friend_request_msg" : "notif_offline_friend_request_accepted_msg", AccountManager.LocalPlayer.Nickname);
			
			List<string> lstPlayers = new List<string> ();
			lstPlayers.Add(a_strOtherPlayerPushNotificationID);
			SingletonBehaviour<OneSignalManager>.Instance.SendPushNotification(lstPlayers, titleToSend, messageToSend, AccountManager.LocalPlayer.Avatar, customData);
			return true;
		}

		/// <summary>
		/// Convenience overload with localized title and message, and a manual (not auto) invite.
		/// </summary>
		public bool SendJoinTableInvite(string a_strTableName, long a_lBetAmount, params InviteList[] a_FriendList)
		{
			return SendJoinTableInvitation(ISILocalization.GetValueOf("notif_invite_friend"), ISILocalization.GetFormatedValueOf("notif_message_join_table", AccountManager.LocalPlayer.Nickname), false, a_strTableName, a_lBetAmount, a_FriendList);
		}

		public void SendStatusUpdateNotification(string a_strTitle, string a_strMessage, params string[] a_playfabIDs)
		{
			
		}

		/// <summary>
		/// Sends title and message with no custom data. A receiver's processNotification therefore
		/// returns early for lack of a "type" key, and nothing is stored.
		/// </summary>
		public bool SendStatusUpdateNotification(string a_strTitle, string a_strMessage, params InviteList[] a_FriendList)
		{
			if (!SingletonBehaviour<OneSignalManager>.Instance.m_isReady)
			{
				return false;
			}

			for (int i = 0; i < a_FriendList.Length; i++) 
			{
				// One push per friend, so each call addresses exactly one push id.
				List<string> lstPlayers = new List<string> ();
				lstPlayers.Add(a_FriendList[i].strPushNotificationID);
				SingletonBehaviour<OneSignalManager>.Instance.SendPushNotification(lstPlayers, a_strTitle, a_strMessage, AccountManager.LocalPlayer.Avatar);
			}
			return true;
		}

		/// <summary>
		/// Returns false before sending anything when OneSignal is not ready. Otherwise it returns
		/// true once every call is made, whatever the delivery result, which arrives only as a
		/// logged onOneSignalPushSent.
		/// </summary>
		public bool SendJoinTableInvitation(string a_strTitle, string a_strMessage, bool a_bAutoInvite, string a_strTableName, long a_lBetAmount, params InviteList[] a_FriendList)
		{
			if (!SingletonBehaviour<OneSignalManager>.Instance.m_isReady)
			{
				return false;
			}

			// A fresh dictionary per friend, because RECEIVERID differs for each one.
			for (int i = 0; i < a_FriendList.Length; i++) 
			{
				Dictionary<string, object> customData = new Dictionary<string, object>();
				// Picks the stored type. The receiver's duplicate rule still treats both kinds as
				// one invite per sender.
				customData.Add("type", a_bAutoInvite ? PushNotificationType.AUTO_INVITE_TABLE : PushNotificationType.INVITE_TABLE);
				customData.Add(NotificationEntry.NotificationDataKeys.SENDERNAME, AccountManager.LocalPlayer.Nickname);
				customData.Add(NotificationEntry.NotificationDataKeys.SENDERID, AccountManager.LocalPlayer.Id);
				customData.Add(NotificationEntry.NotificationDataKeys.RECEIVERID, a_FriendList[i].strPlayfabID);
				customData.Add(NotificationEntry.NotificationDataKeys.SENDERAVATARURL, AccountManager.LocalPlayer.Avatar);
				customData.Add(NotificationEntry.NotificationDataKeys.TABLEID, a_strTableName);
				// Always sends an empty password.
				customData.Add(NotificationEntry.NotificationDataKeys.TABLEPWD, string.Empty);
				customData.Add(NotificationEntry.NotificationDataKeys.BETAMOUNT, a_lBetAmount);

				
				List<string> lstPlayers = new List<string> ();
				lstPlayers.Add(a_FriendList[i].strPushNotificationID);
				SingletonBehaviour<OneSignalManager>.Instance.SendPushNotification(lstPlayers, a_strTitle, a_strMessage, AccountManager.LocalPlayer.Avatar, customData);
			}
			return true;
		}

		/// <summary>
		/// Stores the localized title as the news text while the push shows the formatted message.
		/// The saved entry on the receiver therefore displays the title.
		/// </summary>
		public bool SendNewFBLoginNotification(params InviteList[] a_FriendList)
		{
			if (!SingletonBehaviour<OneSignalManager>.Instance.m_isReady)
			{
				return false;
			}

			string titleToSend = ISILocalization.GetValueOf("notif_new_fb_login_title"); 
			string messageToSend = ISILocalization.GetFormatedValueOf("notif_new_fb_login_message", AccountManager.LocalPlayer.Nickname);

			for (int i = 0; i < a_FriendList.Length; i++) 
			{
				Dictionary<string, object> customData = new Dictionary<string, object>();
				customData.Add("type", PushNotificationType.NEWS_FEED);
				customData.Add("newsfeed", titleToSend);
				customData.Add(NotificationEntry.NotificationDataKeys.SENDERNAME, AccountManager.LocalPlayer.Nickname);
				customData.Add(NotificationEntry.NotificationDataKeys.SENDERID, AccountManager.LocalPlayer.Id);
				customData.Add(NotificationEntry.NotificationDataKeys.RECEIVERID, a_FriendList[i].strPlayfabID);
				customData.Add(NotificationEntry.NotificationDataKeys.SENDERAVATARURL, AccountManager.LocalPlayer.Avatar);
				
				List<string> lstPlayers = new List<string> ();
				lstPlayers.Add(a_FriendList[i].strPushNotificationID);
				SingletonBehaviour<OneSignalManager>.Instance.SendPushNotification(lstPlayers, titleToSend, messageToSend, AccountManager.LocalPlayer.Avatar, customData);
			}
			return true;
		}

		public bool SendNewFBLoginNotification(params string[] a_playfabIDs)
		{
			return false;
		}

		public void SendGiftCoins(params string[] a_playfabIDs)
		{
			
		}

		/// <summary>
		/// One localized title and message are built once and reused for every friend. Each friend
		/// still gets an individual push carrying their own receiver id.
		/// </summary>
		public bool SendGiftCoins(params InviteList[] a_FriendList)
		{
			if (!SingletonBehaviour<OneSignalManager>.Instance.m_isReady)
			{
				return false;
			}

			string titleToSend = ISILocalization.GetValueOf("notif_ttl_gift_coins"); 
			string messageToSend = ISILocalization.GetFormatedValueOf("notif_msg_gift_coins", AccountManager.LocalPlayer.Nickname);
			
			for (int i = 0; i < a_FriendList.Length; i++) 
			{
				Dictionary<string, object> customData = new Dictionary<string, object>();
				customData.Add("type", PushNotificationType.GIFT_COINS);
				customData.Add(NotificationEntry.NotificationDataKeys.SENDERNAME, AccountManager.LocalPlayer.Nickname);
				customData.Add(NotificationEntry.NotificationDataKeys.SENDERID, AccountManager.LocalPlayer.Id);
				customData.Add(NotificationEntry.NotificationDataKeys.SENDERAVATARURL, AccountManager.LocalPlayer.Avatar);
				customData.Add(NotificationEntry.NotificationDataKeys.RECEIVERID, a_FriendList[i].strPlayfabID);
				// The coin amount is sent as zero, boxed as long to match the receiver's (long)
				// unbox.
				customData.Add(NotificationEntry.NotificationDataKeys.COINS, 0L);
				
				List<string> lstPlayers = new List<string> ();
				lstPlayers.Add(a_FriendList[i].strPushNotificationID);
				SingletonBehaviour<OneSignalManager>.Instance.SendPushNotification(lstPlayers, titleToSend, messageToSend, AccountManager.LocalPlayer.Avatar, customData);
			}
			return true;
		}
	

		#region Notification Callbacks
		/// <summary>
		/// Readiness and send results are only logged here. The send methods check m_isReady
		/// themselves.
		/// </summary>
		void OneSignalManager.IListener.onOneSignalReady(bool aReady)
		{
			Logger.Log.Info("PushNotificationManager::onOneSignalReady: {0}", aReady);
		}

		void OneSignalManager.IListener.onOneSignalPushSent(bool aSuccess)
		{
			Logger.Log.Info("PushNotificationManager::onOneSignalPushSent: {0}", aSuccess);
		}

		/// <summary>
		/// A separate check from m_isReady: true only when OneSignal has both a player UID and a
		/// push token.
		/// </summary>
		public bool IsReadyToSendInvite
		{
			get
			{
				return (!string.IsNullOrEmpty(SingletonBehaviour<OneSignalManager>.Instance.m_playerUID)
					&&
				       !string.IsNullOrEmpty(SingletonBehaviour<OneSignalManager>.Instance.m_pushToken));
			}
		}

		/// <summary>
		/// A payload-less push is only logged. Anything else goes through processNotification,
		/// which decides whether an entry is created.
		/// </summary>
		void OneSignalManager.IListener.onOneSignalPushRecieved(string aTitle, string aMessage, IDictionary<string, object> aPayload, bool aUserIsActive)
		{
			Logger.Log.Info("PushNotificationManager::onOneSignalPushRecieved: aTitle: {0}, aMessage: {1}, aUserIsActive: {2}", aTitle, aMessage, aUserIsActive);
			if(aPayload != null)
			{
				processNotification(aPayload, aUserIsActive);
			}
		}

		/// <summary>
		/// Turns a payload into a typed entry with the local receive time as its timestamp and
		/// passes it to CheckReadyAndNotify. Payloads without "type", with an unparsable type, or
		/// failing a case's required keys are dropped with a log.
		/// </summary>
		private void processNotification(IDictionary<string, object> aPayload, bool a_bUserIsActive)
		{
			
			if(!aPayload.ContainsKey("type"))
			{
				return;
			}

			PushNotificationType type = PushNotificationType.NONE;
			try
			{
				// Enum.Parse accepts the member name, such as "INVITE_TABLE", or numeric text,
				// such as "1". Both map to the same type.
				type = (PushNotificationType)Enum.Parse (typeof (PushNotificationManager.PushNotificationType), aPayload["type"].ToString() );
				Logger.Log.Info("PushNotificationManager::onOneSignalPushRecieved ePushNotificationType: {0}", type.ToString() );

			}
			catch(Exception ex)
			{
				// An unparsable type is logged at info level and the payload is dropped.
				Logger.Log.Info("PushNotificationManager::onOneSignalPushRecieved Invalid ePushNotificationType: {0}", ex.Message);
				return;
			}
			switch(type)
			{
				case PushNotificationType.AUTO_INVITE_TABLE:
				{
					// Both invite kinds need the receiver id and the table id. Every other field
					// falls back to empty, or to 0 for the bet.
					if(!aPayload.ContainsKey("recieverid") || !aPayload.ContainsKey("tableid"))
					{
						Logger.Log.Warning("PushNotificationManager::onOneSignalPushRecieved Invalid data on PushNotificationType.AUTO_INVITE_TABLE");
						break;
					}
					// betamount is parsed from text with long.Parse, so a non-numeric value
					// throws.
					AutoTableInviteNotificationEntry item = new AutoTableInviteNotificationEntry(MiscUtility.getTimeStamp(), 
					                                                                             aPayload.ContainsKey("senderid") ? aPayload["senderid"].ToString() : string.Empty, aPayload.ContainsKey("senderavurl") ? aPayload["senderavurl"].ToString() : string.Empty, 
					                                                                             aPayload["recieverid"].ToString(), aPayload.ContainsKey("sendername") ? aPayload["sendername"].ToString() : string.Empty,  
					                                                                             aPayload["tableid"].ToString(), aPayload.ContainsKey("tablepwd") ? aPayload["tablepwd"].ToString() : string.Empty, 
					                                                                             aPayload.ContainsKey("betamount") ? long.Parse(aPayload["betamount"].ToString()) : 0L);
					CheckReadyAndNotify(item, aPayload);
				}
					break;
				case PushNotificationType.INVITE_TABLE:
				{
					if(!aPayload.ContainsKey("recieverid") || !aPayload.ContainsKey("tableid"))
					{
						Logger.Log.Warning("PushNotificationManager::onOneSignalPushRecieved Invalid data on PushNotificationType.INVITE_TABLE");
						break;
					}
					TableInviteNotificationEntry item = new TableInviteNotificationEntry(MiscUtility.getTimeStamp(),
					                                                                     aPayload.ContainsKey("senderid") ? aPayload["senderid"].ToString() : string.Empty, aPayload.ContainsKey("senderavurl") ? aPayload["senderavurl"].ToString() : string.Empty,
					                                                                     aPayload["recieverid"].ToString(), aPayload.ContainsKey("sendername") ? aPayload["sendername"].ToString() : string.Empty, 
					                                                                     aPayload["tableid"].ToString(), aPayload.ContainsKey("tablepwd") ? aPayload["tablepwd"].ToString() : string.Empty, 
					                                                                     aPayload.ContainsKey("betamount") ? long.Parse(aPayload["betamount"].ToString()) : 0L);
					CheckReadyAndNotify(item, aPayload);
				}
					break;
				case PushNotificationType.NEWS_FEED:
				{
					if(!aPayload.ContainsKey("newsfeed"))
					{
						Logger.Log.Warning("PushNotificationManager::onOneSignalPushRecieved Invalid data on PushNotificationType.NEWS_FEED");
						break;
					}
					// Only the news text is required. The ids default to empty, and an empty
					// receiver id makes the entry visible to every user in
					// getNotificationsForUser.
					NewsFeedNotificationEntry entry = new NewsFeedNotificationEntry(MiscUtility.getTimeStamp(), aPayload["newsfeed"].ToString(),
					                                                                aPayload.ContainsKey("senderid") ? aPayload["senderid"].ToString() : string.Empty, aPayload.ContainsKey("senderavurl") ? aPayload["senderavurl"].ToString() : string.Empty,
					                                                                aPayload.ContainsKey("recieverid") ? aPayload["recieverid"].ToString() : string.Empty);
					CheckReadyAndNotify(entry, aPayload);
				}
					break;
				case PushNotificationType.GIFT_COINS:
				{
					// No key is required here. The coins value, when present, must be a boxed long
					// or the cast throws.
					CoinGiftNotificationEntry item = new CoinGiftNotificationEntry(MiscUtility.getTimeStamp(),
					                                                               aPayload.ContainsKey("senderid") ? aPayload["senderid"].ToString() : string.Empty, aPayload.ContainsKey("senderavurl") ? aPayload["senderavurl"].ToString() : string.Empty,
					                                                               aPayload.ContainsKey("recieverid") ? aPayload["recieverid"].ToString() : string.Empty, aPayload.ContainsKey("sendername") ? aPayload["sendername"].ToString() : string.Empty, 
					                                                               aPayload.ContainsKey("coins") ? (long)aPayload["coins"] : 0L);
					CheckReadyAndNotify(item, aPayload);
				}
					break;
				case PushNotificationType.FRIEND_REQUEST:
				{
					// ISRECEIVEDREQUEST is read without a ContainsKey check and cast to bool. A
					// payload missing it, or holding another type, throws here.
					FriendRequestNotificationEntry entry = new FriendRequestNotificationEntry(MiscUtility.getTimeStamp(), aPayload.ContainsKey("senderid") ? aPayload["senderid"].ToString() : string.Empty,
					                                                                          aPayload.ContainsKey("senderavurl") ? aPayload["senderavurl"].ToString() : string.Empty,
					                                                                          aPayload.ContainsKey("recieverid") ? aPayload["recieverid"].ToString() : string.Empty, 
					                                                                          aPayload.ContainsKey("sendername") ? aPayload["sendername"].ToString() : string.Empty, 
					                                                                          (bool)aPayload[NotificationEntry.NotificationDataKeys.ISRECEIVEDREQUEST]);
					CheckReadyAndNotify(entry, aPayload);
				}
					break;
				case PushNotificationType.OPEN_SCREEN:	
				{
					// When the user is already active the push is dropped, so an open-screen entry
					// is stored only from a push received while the user was not active.
					if(a_bUserIsActive)
					{
						break;
					}

					OpenScreenNotificationEntry entry = new OpenScreenNotificationEntry(MiscUtility.getTimeStamp(), aPayload.ContainsKey(NotificationEntry.NotificationDataKeys.SCREEN_TO_OPEN) ? aPayload[NotificationEntry.NotificationDataKeys.SCREEN_TO_OPEN].ToString() : string.Empty, 
						                                                                    aPayload.ContainsKey(NotificationEntry.NotificationDataKeys.TOP_TAB_TO_OPEN) ? aPayload[NotificationEntry.NotificationDataKeys.TOP_TAB_TO_OPEN].ToString() : string.Empty);
					
					CheckReadyAndNotify(entry, aPayload);
				}
					break;
				default:
					Logger.Log.Warning("PushNotificationManager::onOneSignalPushRecieved Invalid PushNotificationType");
				break;
			}
		}

		/// <summary>
		/// Stores a received entry, saves the list, then tries to notify. Storing happens even when
		/// the player is not ready, so the entry waits in the pending list and in storage.
		/// </summary>
		public void CheckReadyAndNotify(NotificationEntry a_entry, IDictionary<string, object> a_payload)
		{
			// The timestamp is the entry's id, so one received in the same second as another takes the next free one.
			while(getNotificationWithID(a_entry.TimeStamp) != null)
			{
				// For example, with stored ids 100 and 101, a new entry stamped 100 is bumped to
				// 101, then to 102, and stops there.
				a_entry.RawData[NotificationEntry.NotificationDataKeys.TIMESTAMP] = a_entry.TimeStamp + 1;
			}

			// Invites are limited to one per sender. A newer invite from the same sender replaces
			// the older one, whichever of the two invite kinds either is.
			if(a_entry.NotificationType == PushNotificationType.AUTO_INVITE_TABLE || a_entry.NotificationType == PushNotificationType.INVITE_TABLE)
			{
				NotificationEntry entryToRemove = PendingNotifications.Find(entry => (entry.NotificationType == PushNotificationType.INVITE_TABLE ||  entry.NotificationType == PushNotificationType.AUTO_INVITE_TABLE) && entry.SenderID == a_entry.SenderID );
				if(entryToRemove == null)
				{
					PendingNotifications.Add(a_entry);
				}
				else
				{
					// The existing entry object takes the new data, including the new timestamp.
					// Removing it and adding it back moves it to the end of the list, where new
					// entries go.
					entryToRemove.RawData = a_entry.RawData;
					PendingNotifications.Remove(entryToRemove);
					PendingNotifications.Add(entryToRemove);
				}
			}
			else
			{
				PendingNotifications.Add(a_entry);
			}

			//Save Notifications to Player Prefs
			SaveAllNotificationsToPlayerPrefs();
			
			CheckReadyAndNotify(a_payload);
		}

		/// <summary>
		/// Fires the static callback with the full pending list when the game singleton and local
		/// player exist. The payload must have no receiver id, or one equal to the local player's
		/// id.
		/// </summary>
		private void CheckReadyAndNotify(IDictionary<string, object> aPayload)
		{
			// Both conditions are needed before the player id comparison below can dereference
			// LocalPlayer.
			bool bLocalPlayerReady = SingletonBehaviour<Game>.Instance != null && AccountManager.LocalPlayer != null;
			
			Logger.Log.Warning("PushNotificationManager::onOneSignalPushRecieved bLocalPlayerReady: {0}", bLocalPlayerReady);

			Logger.Log.Warning("PushNotificationManager::onOneSignalPushRecieved ContainsKey RECEIVERID: {0}", aPayload.ContainsKey("recieverid"));
			Logger.Log.Warning("PushNotificationManager::onOneSignalPushRecieved bLocalPlayerReady: {0}", AccountManager.LocalPlayer != null ? AccountManager.LocalPlayer.Id : string.Empty);
			if(bLocalPlayerReady)
			{
				// A payload without "recieverid" counts as addressed to everyone.
				if(aPayload == null || (aPayload.ContainsKey("recieverid") ? aPayload["recieverid"].ToString().Equals(AccountManager.LocalPlayer.Id) : true))
				{
					if(aPayload.ContainsKey("recieverid"))
					{
						Logger.Log.Warning("PushNotificationManager::onOneSignalPushRecieved ContainsKey RECEIVERID: {0}", aPayload["recieverid"].ToString());
					}

					if(onPushNotificationRecieved != null)
					{
						// Passes the live pending list, so a handler that changes it changes this
						// manager's state.
						onPushNotificationRecieved(PendingNotifications);
					}
				}
			}
			else
			{
				Logger.Log.Warning("PushNotificationManager::CheckReadyAndNotify bLocalPlayerReady: {0}", bLocalPlayerReady);
			}

		}
		#endregion

		#region Push Notifications Getters
		/// <summary>
		/// Linear scan using the timestamp as the id. The first match is returned, and null when no
		/// entry has it.
		/// </summary>
		public NotificationEntry getNotificationWithID(int a_iID)
		{
			foreach(NotificationEntry entry in PendingNotifications)
			{
				if(entry.TimeStamp == a_iID)
				{
					return entry;
				}
			}
			return null;
		}

		/// <summary>
		/// Requires a logged-in local player, because it reads LocalPlayer.Id.
		/// </summary>
		public List<NotificationEntry> getNotificationsForUser()
		{
			return getNotificationsForUser(AccountManager.LocalPlayer.Id);
		}

		public List<NotificationEntry> getNotificationsForUser(string a_strUserID)
		{
			// Entries with a null or empty receiver id are included for any user. Others must
			// match exactly.
			return PendingNotifications.FindAll(entry => string.IsNullOrEmpty(entry.ReceiverID) || entry.ReceiverID == a_strUserID);
		}

		/// <summary>
		/// Returns a new list holding the same entry objects. With no types given, it returns an
		/// empty list.
		/// </summary>
		public List<NotificationEntry> FilterNotificationsByType(List<NotificationEntry> lstNotifications, params PushNotificationType[] types)
		{
			return lstNotifications.FindAll(entry => { foreach(var type in types){ if(entry.NotificationType == type) { return true;} } return false; });
		}

		public List<NotificationEntry> FilterNotificationsByType( params PushNotificationType[] types)
		{
			return FilterNotificationsByType(PendingNotifications, types);
		}

		/// <summary>
		/// Looks up the entry by id and then clears every invite from that entry's sender. An
		/// unknown id does nothing and skips the save.
		/// </summary>
		internal void OnTableInviteConsumedForSenderID(int a_iNotifID)
		{
			NotificationEntry entry = getNotificationWithID(a_iNotifID);
			
			if(entry == null)
			{
				return;
			}

			OnTableInviteConsumedForSenderID(entry.SenderID);
		}

		/// <summary>
		/// Removes both invite kinds for the sender, then saves.
		/// </summary>
		internal void OnTableInviteConsumedForSenderID(string a_strSenderID)
		{
			PendingNotifications.RemoveAll(entry => (entry.NotificationType == PushNotificationType.INVITE_TABLE ||  entry.NotificationType == PushNotificationType.AUTO_INVITE_TABLE) && entry.SenderID == a_strSenderID );
			SaveAllNotificationsToPlayerPrefs();
		}

		/// <summary>
		/// Removes every friend request from that sender, then saves.
		/// </summary>
		internal void OnFriendRequestConsumedForSenderID(string a_strSenderID)
		{
			PendingNotifications.RemoveAll(entry => entry.NotificationType == PushNotificationType.FRIEND_REQUEST && entry.SenderID == a_strSenderID );
			SaveAllNotificationsToPlayerPrefs();
		}
		
		/// <summary>
		/// Removes just the one entry with that id and saves. An unknown id returns without saving.
		/// </summary>
		internal void OnNotificationConsumed(int a_iNotifID, bool a_bUpdateNotificationCount = true)
		{
			NotificationEntry entry = getNotificationWithID(a_iNotifID);
			
			if(entry == null)
			{
				return;
			}

			PendingNotifications.Remove(entry);
			SaveAllNotificationsToPlayerPrefs();
		}
		#endregion
	}
}
