/*
 * Tests toolbox utilities in the simulated world that the World base class builds fresh for each
 * test. Timers advance through Engine.Run, local storage persists across Restart in encrypted
 * form, localization lookups and currency and relative-time formatting are checked, and queued
 * messages arrive on Engine.Step. The tests share singletons such as TimerManager.Instance and
 * StorageManager.Local, and the base file disables parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GaltaRio.ToolBox.Common.Extensions;
using GaltaRio.ToolBox.Common.Utilities;
using GaltaRio.ToolBox.Common.Utilities.Storage;
using GaltaRio.ToolBox.Common.Utilities.Timer;
using InfinityEngine.Localization;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace LudoParty.Tests
{
	public class ToolBoxTests : World
	{
		[Fact]
		public void TimersFireOnTheirClockAndStopWhenRemoved()
		{
			List<string> fired = new List<string>();
			TimerManager timers = TimerManager.Instance;
			// All three timer ids come from the same shared TimerManager; only the periodic and
			// removed ids are kept for later removal.
			timers.addTimer(TimerType.ONESHOT, TimerClock.GAMETIME, 0.5f, "once", (id, ctx) => fired.Add((string)ctx));
			long periodic = timers.addTimer(TimerType.PERIODIC, TimerClock.REALTIME, 0.2f, "tick", (id, ctx) => fired.Add((string)ctx));
			long removed = timers.addTimer(TimerType.ONESHOT, TimerClock.REALTIME, 0.3f, "never", (id, ctx) => fired.Add((string)ctx));
			timers.removeTimer(removed);
			// A zero-second timer with a null context is refused with -1 instead of an id.
			Assert.Equal(-1, timers.addTimer(TimerType.ONESHOT, TimerClock.GAMETIME, 0f, null, (id, ctx) => {}));

			Engine.Run(1.05f);
			Assert.Single(fired, "once");
			// At 0.2 s over 1.05 s the ideal ticks are 0.2, 0.4, 0.6, 0.8 and 1.0, which makes
			// five, and the range allows frame stepping to land past the last one.
			Assert.InRange(fired.FindAll(s => s == "tick").Count, 4, 5);
			Assert.DoesNotContain("never", fired);

			timers.removeTimer(periodic);
			// The count is frozen here, so any later tick from the removed periodic timer would
			// make the next assertion fail.
			int ticks = fired.Count;
			Engine.Run(1f);
			Assert.Equal(ticks, fired.Count);

			// A realtime timer keeps running while the game is paused (time scale 0).
			Time.timeScale = 0f;
			timers.addTimer(TimerType.ONESHOT, TimerClock.REALTIME, 0.3f, "paused", (id, ctx) => fired.Add((string)ctx));
			Engine.Run(0.5f);
			Assert.Contains("paused", fired);
		}

		[Fact]
		public void LocalStorageSurvivesARestartAndIsNotPlainText()
		{
			Assert.Equal(ReturnCode.OK, StorageManager.Local.set("Notifications", "notifdata", "pending-invite"));
			Restart();

			string value = null;
			Assert.Equal(ReturnCode.OK, StorageManager.Local.get("notifications", "notifdata", ref value));
			Assert.Equal("pending-invite", value);
			Assert.Equal(ReturnCode.KEY_NOT_FOUND, StorageManager.Local.get("notifications", "NotifData", ref value));
			Assert.Equal(ReturnCode.SECTION_NOT_FOUND, StorageManager.Local.get("acdata", "ltjnt", ref value));
			// The saved prefs file must not contain the value in readable form.
			Assert.DoesNotContain("pending-invite", File.ReadAllText(Path.Combine(Settings.DeviceFolder, "playerprefs.json")));
		}

		[Fact]
		public void StorageStartsEmptyWhenTheSavedDataDoesNotDecrypt()
		{
			StorageManager.Local.set("acdata", "ltjnt", "1");
			Restart();
			// Overwrites the stored blob with text that cannot be decrypted, so storage loads as
			// empty and the ref argument is left untouched.
			PlayerPrefs.SetString("local-storage".ToMD5(), "not encrypted");
			string value = "unchanged";
			Assert.Equal(ReturnCode.SECTION_NOT_FOUND, StorageManager.Local.get("acdata", "ltjnt", ref value));
			Assert.Equal("unchanged", value);
		}

		[Fact]
		public void LocalizedTextsAreLookedUpAndFormatted()
		{
			Assert.Equal("Settings", ISILocalization.GetValueOf("settings"));
			Assert.Equal("Settings", R3.strings.settings.ToString());
			Assert.Contains("5", ISILocalization.GetFormatedValueOf("seconds_ago", 5));
			// A missing key comes back as the lookup text itself.
			Assert.Equal("a typed chat line", ISILocalization.GetValueOf("a typed chat line"));
		}

		[Fact]
		public void MiscUtilityFormatsCurrencyAndTimeSince()
		{
			// Invariant culture fixes "." as the decimal separator and "," for grouping.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			Assert.Equal("2K", MiscUtility.ConvertToCurrencyString(2000));
			// 1500 gives "1.50K" with two decimals, but an even 2000 drops them and 950 stays
			// unscaled.
			Assert.Equal("1.50K", MiscUtility.ConvertToCurrencyString(1500));
			Assert.Equal("1.23M", MiscUtility.ConvertToCurrencyString(1234567));
			Assert.Equal("950", MiscUtility.ConvertToCurrencyString(950));
			Assert.Equal("1,234,567.89", MiscUtility.DigitGroup3("1234567.89"));

			Assert.Equal(ISILocalization.GetFormatedValueOf("minutes_ago", 10), MiscUtility.getTimeSinceString(DateTime.UtcNow.AddMinutes(-10)));
			// Thirty hours back counts as yesterday, seventy-five days as two months, and a future
			// time yields an empty string.
			Assert.Equal(ISILocalization.GetValueOf("yesterday"), MiscUtility.getTimeSinceString(DateTime.UtcNow.AddHours(-30)));
			Assert.Equal(ISILocalization.GetFormatedValueOf("months_ago", 2), MiscUtility.getTimeSinceString(DateTime.UtcNow.AddDays(-75)));
			Assert.Equal(string.Empty, MiscUtility.getTimeSinceString(DateTime.UtcNow.AddHours(1)));
		}

		/// <summary>
		/// Records each value that reaches OnScore through a message sent by name.
		/// </summary>
		private class Receiver : MonoBehaviour
		{
			public readonly List<object> Got = new List<object>();
			void OnScore(object value) { Got.Add(value); }
		}

		[Fact]
		public void MessageQueueDeliversToANamedObjectOnTheNextFrame()
		{
			Receiver receiver = new GameObject("ScoreBoard").AddComponent<Receiver>();
			MessageQueue.Instance.PushMessage("ScoreBoard", "OnScore", 7);
			MessageQueue.Instance.PushMessage("Nobody", "OnScore", 8);
			// Pushed messages are not delivered until the next engine step, and the one for
			// "Nobody" must not reach this receiver.
			Assert.Empty(receiver.Got);
			Engine.Step();
			Assert.Equal(new List<object> { 7 }, receiver.Got);
		}
	}
}
