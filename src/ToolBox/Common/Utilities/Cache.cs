using System;
using System.Collections.Generic;

namespace GaltaRio.ToolBox.Common.Utilities
{
	/// <summary>
	/// Values kept by key for a number of seconds; an expired value is gone.
	/// </summary>
	public class Cache<T>
	{
		private Dictionary<string, KeyValuePair<DateTime, T>> _entries = new Dictionary<string, KeyValuePair<DateTime, T>>();

		public void add(string aKey, T aValue, int aTtlSeconds)
		{
			_entries[aKey] = new KeyValuePair<DateTime, T>(DateTime.UtcNow.AddSeconds(aTtlSeconds), aValue);
		}

		public bool hasKey(string aKey)
		{
			KeyValuePair<DateTime, T> entry;
			if(_entries.TryGetValue(aKey, out entry) && entry.Key <= DateTime.UtcNow)
			{
				_entries.Remove(aKey);
			}
			return _entries.ContainsKey(aKey);
		}

		public T getValue(string aKey)
		{
			return hasKey(aKey) ? _entries[aKey].Value : default(T);
		}
	}
}
