/*
 * Static helpers for display text. They shorten large numbers with a K/M/B/T suffix and comma
 * grouping, build mailto links from escaped fields, give the Unix time in seconds, and turn
 * elapsed or remaining time into localized phrases or fixed-width counters. Every time helper
 * measures against DateTime.UtcNow by ticks, and an input on the wrong side of now logs a warning
 * and returns an empty or "unavailable" string.
 */
using System;
using System.Text.RegularExpressions;

using InfinityEngine.Localization;

using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;

using UnityEngine;

public class MiscUtility
{
    /// <summary>
    /// Used as multipliers: 60 seconds per minute, 60 minutes per hour, 24 hours per day, and a
    /// month of 30 days.
    /// </summary>
    private const int MINUTES_IN_SECONDS = 60;
    private const int HOUR_IN_MINUTES = 60;
    private const int DAY_IN_HOURS = 24;
    private const int MONTH_IN_DAYS = 30;

    public static string ConvertToCurrencyString (decimal a_fValue)
    {
        string l_strResult = string.Empty;
        string l_strSuffix;
        // Checks thresholds from largest to smallest, so each value takes the biggest unit it
        // reaches. The ".00" format rounds to two decimals, for example 1234567 becomes "1.23"
        // with suffix M.
        if (a_fValue >= 1000000000000)
        {
            l_strResult = (a_fValue / 1000000000000).ToString (".00");
            l_strSuffix = "T";
        }
        else if (a_fValue >= 1000000000)
        {
            l_strResult = (a_fValue / 1000000000).ToString (".00");
            l_strSuffix = "B";
        }
        else if (a_fValue >= 1000000)
        {
            l_strResult = (a_fValue / 1000000).ToString (".00");
            l_strSuffix = "M";
        }
        else if (a_fValue >= 1000)
        {
            l_strResult = (a_fValue / 1000).ToString (".00");
            l_strSuffix = "K";
        }
        else
        {
            l_strResult = a_fValue.ToString ();
            l_strSuffix = string.Empty;
        }
        // Strips only an exact ".00" ending: 2000 gives "2.00" and then "2K", but 1500 gives
        // "1.50K".
        l_strResult = Regex.Replace (l_strResult, @"\.00$", string.Empty);
        return DigitGroup3 (l_strResult) + l_strSuffix;
    }

    /// <summary>
    /// Inserts a comma every three digits in the part before the last '.', leaving the fraction
    /// unchanged: "1234567.89" becomes "1,234,567.89". Null or empty input is returned as is.
    /// </summary>
    public static string DigitGroup3 (string a_strInput)
    {
        if (string.IsNullOrEmpty (a_strInput))
        {
            return a_strInput;
        }
        int l_iLength = a_strInput.LastIndexOf ('.');
        string l_strBeforeDecimal = string.Empty, l_strAfterDecimal = string.Empty;
        if (l_iLength != -1)
        {
            l_strBeforeDecimal = a_strInput.Substring (0, l_iLength);
            l_strAfterDecimal = a_strInput.Substring (l_iLength);
        }
        else
        {
            l_strBeforeDecimal = a_strInput;
        }
        // Steps leftward from three places before the end. The bound stops before index 0, or
        // before index 1 when there is a leading '-', so "-123" is unchanged and "-1234" becomes
        // "-1,234".
        for (int l_iDigitIndex = l_strBeforeDecimal.Length - 3; l_iDigitIndex > (l_strBeforeDecimal.StartsWith ('-') ? 1 : 0); l_iDigitIndex -= 3)
            l_strBeforeDecimal = l_strBeforeDecimal.Insert (l_iDigitIndex, ",");
        return l_strBeforeDecimal + l_strAfterDecimal;
    }

    /// <summary>
    /// Each argument goes through FormatURL, which calls string methods on it, so none may be null;
    /// the defaults are empty strings.
    /// </summary>
    public static void MailTo (string a_to = "", string a_subject = "", string a_body = "", string a_cc = "")
    {
        Application.OpenURL ("mailto:" + FormatURL (a_to) + "?subject=" + FormatURL (a_subject) + "&body=" + FormatURL (a_body) + "&cc=" + FormatURL (a_cc));
    }

    /// <summary>
    /// Escapes '%' first so the percent signs added by later replacements are not escaped again; "a
    /// &amp; b" becomes "a%20%26%20b".
    /// </summary>
    public static string FormatURL (string a_strURL)
    {            
        // Line breaks, tabs, spaces and the characters that end or split a mail link's field are
        // encoded. A tab becomes four spaces, and each line break becomes CRLF.
        return Regex.Replace (a_strURL.Replace ("%", "%25"), @"(\r\n|\n|\r)", "%0D%0A").Replace ("\t", "%20%20%20%20").Replace (" ", "%20").Replace ("&", "%26").Replace ("?", "%3F");
    }

    public static int getTimeStamp ()
    {
        // Counts seconds since the Unix epoch in UTC, with the fractional part dropped by the int
        // cast.
        DateTime l_DateTime = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        return (int)(DateTime.UtcNow - l_DateTime).TotalSeconds;
    }

    public static string getTimeSinceString (DateTime aPast)
    {
        // Ticks ignore DateTimeKind, so aPast is treated as UTC whatever its Kind.
        TimeSpan l_TimeSpan = new TimeSpan (DateTime.UtcNow.Ticks - aPast.Ticks);

        double l_TotalSeconds = l_TimeSpan.TotalSeconds;

        if (l_TotalSeconds < 0.0)
        {
            Logger.Log.Warning ("MiscUtility : getTimeSinceString : Input date is in the future. Current date => {0}, input date => {1}",
                DateTime.UtcNow.ToString (),
                aPast.ToString ()
            );

            return string.Empty;
        }

        // Only an exact zero difference gives "right_now"; a gap under one second falls to the
        // next branch and reports 0 seconds.
        if (l_TotalSeconds == 0.0)
        { //'now'
            return ISILocalization.GetValueOf ("right_now");
        }
        if (l_TotalSeconds < 1 * MINUTES_IN_SECONDS)
        {
            return l_TimeSpan.Seconds == 1 ?
                ISILocalization.GetFormatedValueOf ("second_ago", l_TimeSpan.Seconds) :
                ISILocalization.GetFormatedValueOf ("seconds_ago", l_TimeSpan.Seconds);
        }
        // From here the bands are: under 2 min "minute_ago", under 45 min "minutes_ago", under 90
        // min "hour_ago", under 24 h "hours_ago", under 48 h "yesterday", and under 30 days
        // "days_ago".
        if (l_TotalSeconds < 2 * MINUTES_IN_SECONDS)
        {
            //'a minute ago'
            return ISILocalization.GetFormatedValueOf ("minute_ago", l_TimeSpan.Minutes);
        }
        if (l_TotalSeconds < 45 * MINUTES_IN_SECONDS)
        {
            //'n minutes ago'
            return ISILocalization.GetFormatedValueOf ("minutes_ago", l_TimeSpan.Minutes);
        }
        if (l_TotalSeconds < 90 * MINUTES_IN_SECONDS)
        {
            // 'an hour ago'
            return ISILocalization.GetFormatedValueOf ("hour_ago", l_TimeSpan.Hours);
        }
        if (l_TotalSeconds < 24 * HOUR_IN_MINUTES * MINUTES_IN_SECONDS)
        {
            //'n hours ago'
            return ISILocalization.GetFormatedValueOf ("hours_ago", l_TimeSpan.Hours);
        }
        if (l_TotalSeconds < 48 * HOUR_IN_MINUTES * MINUTES_IN_SECONDS)
        {
            //'yesterday'
            return ISILocalization.GetValueOf ("yesterday");
        }
        if (l_TotalSeconds < 30 * DAY_IN_HOURS * HOUR_IN_MINUTES * MINUTES_IN_SECONDS)
        {
            //'n days ago'
            return ISILocalization.GetFormatedValueOf ("days_ago", l_TimeSpan.Days);
        }
        if (l_TotalSeconds < 12 * MONTH_IN_DAYS * DAY_IN_HOURS * HOUR_IN_MINUTES * MINUTES_IN_SECONDS)
        {
            // Counts whole 30-day months: 75 days gives 2 with "months_ago", while 30–59 days give
            // 1 with "month_ago" and the text "1".
            int l_iMonths = Convert.ToInt32 (Math.Floor ((double) l_TimeSpan.Days / MONTH_IN_DAYS));
            return l_iMonths <= 1 ? ISILocalization.GetFormatedValueOf ("month_ago", "1") : ISILocalization.GetFormatedValueOf ("months_ago", l_iMonths);
        }
        // Past 360 days, time is counted in 365-day years, so 360–729 days read as one year and
        // 800 days as 2.
        int l_iYears = Convert.ToInt32 (Math.Floor ((double) l_TimeSpan.Days / 365));
        return l_iYears <= 1 ? ISILocalization.GetFormatedValueOf ("year_ago", "1") : ISILocalization.GetFormatedValueOf ("years_ago", l_iYears);
    }

    /// <summary>
    /// Shows the remaining time as its two largest units, each zero-padded to at least two digits:
    /// 1 day 5 h gives "01d 05h", 3 h 7 min gives "03h 07m", and 42 s gives "00m 42s".
    /// </summary>
    public static string getTimeTo (DateTime aTo)
    {
        TimeSpan l_TimeSpan = new TimeSpan (aTo.Ticks - DateTime.UtcNow.Ticks);
        if (l_TimeSpan.TotalSeconds <= 0.0)
        {
            Logger.Log.Warning ("Misc Utility : getTimeTo : Required Date has already passed. Current time => {0}, required time {1}",
                DateTime.UtcNow.ToString (),
                aTo.ToString ()
            );

            return ISILocalization.GetValueOf ("unavailable");
        }

        if (l_TimeSpan.Days > 0)
        {
            return string.Format ("{0:D2}d {1:D2}h", l_TimeSpan.Days, l_TimeSpan.Hours);
        }
        if (l_TimeSpan.Hours > 0)
        {
            return string.Format ("{0:D2}h {1:D2}m", l_TimeSpan.Hours, l_TimeSpan.Minutes);
        }
        return string.Format ("{0:D2}m {1:D2}s", l_TimeSpan.Minutes, l_TimeSpan.Seconds);
    }

    /// <summary>
    /// Uses the same thresholds as getTimeTo, but each number is followed directly by its localized
    /// unit word with no space.
    /// </summary>
    public static string getTimeToString (DateTime aTo)
    {
        TimeSpan l_TimeSpan = new TimeSpan (aTo.Ticks - DateTime.UtcNow.Ticks);
        if (l_TimeSpan.TotalSeconds <= 0.0)
        {
            Logger.Log.Warning ("Misc Utility : getTimeTo : Required Date has already passed. Current time => {0}, required time {1}",
                DateTime.UtcNow.ToString (),
                aTo.ToString ()
            );

            return ISILocalization.GetValueOf ("unavailable");
        }

        if (l_TimeSpan.Days > 0)
        {
            return string.Format ("{0:D2}{1} {2:D2}{3}",
                l_TimeSpan.Days, ISILocalization.GetValueOf ("days"),
                l_TimeSpan.Hours, ISILocalization.GetValueOf ("hours"));
        }
        if (l_TimeSpan.Hours > 0)
        {
            return string.Format ("{0:D2}{1} {2:D2}{3}",
                l_TimeSpan.Hours, ISILocalization.GetValueOf ("hours"),
                l_TimeSpan.Minutes, ISILocalization.GetValueOf ("minutes"));
        }
        return string.Format ("{0:D2}{1} {2:D2}{3}",
            l_TimeSpan.Minutes, ISILocalization.GetValueOf ("minutes"),
            l_TimeSpan.Seconds, ISILocalization.GetValueOf ("seconds"));
    }

    public static string getTimeSince (DateTime aFrom)
    {
        TimeSpan l_TimeSpan = new TimeSpan (DateTime.UtcNow.Ticks - aFrom.Ticks);
        if (l_TimeSpan.TotalSeconds < 0.0)
        {
            Logger.Log.Warning ("Misc Utility : getTimeSince : Input date is in the future. Current date => {0}, input date => {1}",
                DateTime.UtcNow.ToString (),
                aFrom.ToString ()
            );

            return string.Empty;
        }

        // Prints only the Minutes and Seconds components, so hours and days are not shown: 62 min
        // 3 s reads "02:03".
        return string.Format ("{0:D2}:{1:D2}", l_TimeSpan.Minutes, l_TimeSpan.Seconds);
    }
}
