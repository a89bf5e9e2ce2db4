using System;
using System.Collections.Generic;
using UnityEngine;

using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Utilities.Logger;

namespace GaltaRio.ToolBox.Common.Utilities.Timer
{
	/// <summary>
	/// Runs one-shot and repeating timers. Additions and removals are queued and applied after each
	/// pass, so callbacks can add or remove timers without changing the dictionary being iterated.
	/// </summary>
	public class TimerManager : SingletonBehaviour<TimerManager> 
	{
		private class TimerEntry
		{
			public TimerType Type = TimerType.ONESHOT;
			public TimerClock ClockType = TimerClock.REALTIME;
			
			public float Interval = 0f;
			public float CurrentTime = 0f;

			public object Context = null;
			public Action<long, object> TimerCallback = null;
		}

		private long _timerIdCounter = 0;
		private object _lock = new object();

		private Dictionary<long, TimerEntry> _timerList = new Dictionary<long, TimerEntry>();
		private Dictionary<long, TimerEntry> _timersToAdd = new Dictionary<long, TimerEntry>();
		private List<long> _timersToRemove = new List<long>();

		protected override void initialize()
		{
			base.initialize();
		}

		public long addTimer(TimerType aType, TimerClock aClockType, float aInterval, object aContext, Action<long, object> aTimerCallback)
		{
			if(aInterval <= 0f || aTimerCallback == null)
			{
				Log.Error("TIMER: AddTimer: Invalid argument => interval={0} callback={1}", aInterval, aTimerCallback);
				return -1;
			}

			lock(_lock)
			{
				// Ids start at 1 and are never reused, and -1 means the arguments were rejected.
				long addedTimerId = _timerIdCounter + 1;

				TimerEntry entry = new TimerEntry();
				entry.Type = aType;
				entry.ClockType = aClockType;
				entry.Interval = aInterval;
				entry.Context = aContext;
				entry.TimerCallback = aTimerCallback;

				_timersToAdd.Add(addedTimerId, entry);
				
				_timerIdCounter++;
				return addedTimerId;
			}
		}

		public void removeTimer(long aId)
		{
			// Zero and negative ids, including the -1 error value, are ignored.
			if(aId <= 0)
			{
				return;
			}

			lock(_lock)
			{
				if(_timerList.ContainsKey(aId))
				{
					_timersToRemove.Add(aId);
				}
				else
				{
					// A timer still in the pending list is dropped directly.
					_timersToAdd.Remove(aId);
				}
			}
		}

		private void _internalUpdate(TimerClock aClockType, float aDT)
		{
			//-- Iterate over all enabled timers, skip any timers which are queued for removal
			foreach(KeyValuePair<long, TimerEntry> kvp in _timerList)
			{
				TimerEntry currentTimer = kvp.Value;

				//-- Skip timers of irrelevant type, and those queued for removal
				if(currentTimer.ClockType != aClockType || _timersToRemove.Contains(kvp.Key))
				{
					continue;
				}

				currentTimer.CurrentTime += aDT;

				//-- Check if current timer has expired
				if(currentTimer.CurrentTime >= currentTimer.Interval)
				{
					//-- Timer expired!

					//-- Call the callback
					currentTimer.TimerCallback(kvp.Key, currentTimer.Context);
					// Resetting to zero discards overshoot. With an interval of 1.0 and a frame
					// reaching 1.03, the next firing comes 1.0 after that frame, not at 2.0.
					currentTimer.CurrentTime = 0f;

					//-- Check if timer is a oneshot, if so add it to timer removal queue
					if(currentTimer.Type == TimerType.ONESHOT)
					{
						_timersToRemove.Add(kvp.Key);
					}
				}
			}

			lock(_lock)
			{
				//-- Process timers queued up for removal
				foreach(long removedTimerId in _timersToRemove)
				{
					_timerList.Remove(removedTimerId);
				}
				
				_timersToRemove.Clear();

				//-- Process newly added timers
				foreach(KeyValuePair<long, TimerEntry> kvp in _timersToAdd)
				{
					_timerList.Add(kvp.Key, kvp.Value);
				}

				_timersToAdd.Clear();
			}
		}

		void Update()
		{
			// Game-time timers advance by the scaled frame time, while realtime timers advance by
			// the unscaled one, so they keep their pace when the time scale is changed or 0 (pause).
			_internalUpdate(TimerClock.GAMETIME, Time.deltaTime);
			_internalUpdate(TimerClock.REALTIME, Time.unscaledDeltaTime);
		}
	}
}
