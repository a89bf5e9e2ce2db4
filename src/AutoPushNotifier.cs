/*
 * Sends the local player's friends a join-table invite push when that player joins a table, at
 * most once per cooldown period. The time of the last send is held in a static field and saved to
 * local storage, so the cooldown carries over between sessions. The first call to
 * OnPlayerJoinedTable loads that time and the cooldown from config. Every call then compares the
 * current UTC time with the stored time, and a cooldown of zero turns the feature off.
 */
using System.Collections.Generic;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Utilities;
using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;
using GaltaRio.ToolBox.Common.Utilities.Storage;
using GaltaRio.ToolBox.Accounts;
using GaltaRio.LudoParty;
using System;
using GaltaRio.LudoParty.GameConfig;

public static class AutoPushNotifier
{
    /// <summary>
    /// Public storage section name; the last-send time is saved in this section under the key
    /// below.
    /// </summary>
    public static readonly string ACCOUNT_DATA              = "acdata";
    private static readonly string LAST_TABLE_AUTO_INVITE_NOTIF_TIME   = "ltjnt";

    /// <summary>
    /// Stays at DateTime.MinValue when nothing was stored or parsing fails, so the elapsed time is
    /// measured from year 1, far beyond a normal cooldown.
    /// </summary>
    private static DateTime s_lastTimeTableJoinNotifSent;
    private static long s_iTableAutoInviteCooldownInSeconds;

    private static bool IsInited { get; set; }
    /// <summary>
    /// Runs once, lazily, from OnPlayerJoinedTable; the cooldown is read from config only here, so
    /// a later config change is not seen for the rest of the process.
    /// </summary>
    private static void Init()
    {
        IsInited = true;
        
        string sLastNotifTime = string.Empty;
        StorageManager.Local.get(ACCOUNT_DATA, LAST_TABLE_AUTO_INVITE_NOTIF_TIME, ref sLastNotifTime);

        if (!string.IsNullOrEmpty(sLastNotifTime))
        {
            // A string that fails to parse leaves the field at DateTime.MinValue, the value
            // TryParse gives on failure, which lets the next invite go out.
            DateTime.TryParse(sLastNotifTime, out s_lastTimeTableJoinNotifSent);
        }
        Logger.Log.Info("AutoPushNotifier: s_lastTimeTableJoinNotifSent: " + s_lastTimeTableJoinNotifSent);
        s_iTableAutoInviteCooldownInSeconds = Config.Generals.AutoNotifCooldownSeconds;
        Logger.Log.Info("AutoPushNotifier: Hours: " + s_iTableAutoInviteCooldownInSeconds + ", notif sent in seonds: " + s_lastTimeTableJoinNotifSent);
    }

    public static void OnPlayerJoinedTable(string a_strTableName, long a_lBetAmount)
    {
        if (!IsInited)
        {
            Init();
        }

        if (s_iTableAutoInviteCooldownInSeconds == 0)
        {
            Logger.Log.Info("AutoPushNotifier: Auto Notification for table invite is disabled since the cool down time is 0");

            return;
        }

        DateTime previousDateTime = s_lastTimeTableJoinNotifSent;
        DateTime currentTime = DateTime.UtcNow;
        long elapsedTicks = currentTime.Ticks - previousDateTime.Ticks;
        TimeSpan elapsedSpan = new TimeSpan(elapsedTicks);
        // Strictly greater, on whole seconds: with a 3600 s cooldown and a last send at 10:00:00,
        // a join at 10:59:59.9 gives 3599 and is skipped, 11:00:00.5 gives 3600 and is still
        // skipped, and 11:00:01 sends.
        if ((long)elapsedSpan.TotalSeconds > s_iTableAutoInviteCooldownInSeconds)
        {
            // The new time is stored and saved before the invite is built and sent, so a send that
            // fails still starts a new cooldown.
            s_lastTimeTableJoinNotifSent = currentTime;
            Logger.Log.Info("AutoPushNotifier: Sending Notifications Now: " + s_lastTimeTableJoinNotifSent);
            // Saved with the default ToString format, which drops fractions of a second; Init
            // reads it back with TryParse.
            StorageManager.Local.set(ACCOUNT_DATA, LAST_TABLE_AUTO_INVITE_NOTIF_TIME, s_lastTimeTableJoinNotifSent.ToString());

            Dictionary < string, Dictionary<string, string>> friendsNotifDatas = new Dictionary<string, Dictionary<string, string>>();
            string sInviteQuickJoinTitle = InfinityEngine.Localization.ISILocalization.GetValueOf("auto_notif_title", true);
            string sInviteQuickJoinMesg = InfinityEngine.Localization.ISILocalization.GetFormatedValueOf("auto_notif_message", AccountManager.LocalPlayer.Nickname);

            foreach(var friendAccount in AccountManager.LocalPlayer.Friends)
            {
                // Dictionary.Add throws on a repeated key, so each friend Id must appear only once
                // in Friends.
                friendsNotifDatas.Add(friendAccount.Id, friendAccount.Data);
            }

            SingletonBehaviour<Game>.Instance.NotificationManager.SendJoinTableInvite(sInviteQuickJoinTitle, sInviteQuickJoinMesg, true, a_strTableName, a_lBetAmount, friendsNotifDatas);

        }
        else
        {
            Logger.Log.Info("Elapsed Time: " + (long)elapsedSpan.TotalSeconds + ", where as cool down time is: " + s_iTableAutoInviteCooldownInSeconds);
        }
    }
}
