/*
 * Base class for key-value storage grouped into named sections, held in memory as a map of section
 * name to a map of key to string value. Subclasses supply initialize, load and save, and must set
 * _store before any accessor runs. The shared accessors validate their arguments, lower-case the
 * section name and change the maps under _lock. Missing sections or keys are reported as
 * ReturnCode values rather than thrown.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

using GaltaRio.ToolBox.Common.Utilities.Logger;

namespace GaltaRio.ToolBox.Common.Utilities.Storage
{
	public abstract class StorageProvider
	{
		/// <summary>
		/// Fields-only serialization writes _timestamp and _data under their field names, which is
		/// the shape DEFAULT_STORE_JSON uses.
		/// </summary>
		[JsonObject(MemberSerialization.Fields)]
		protected class Store
		{
			public int _timestamp;
			public Dictionary<string, Dictionary<string, string>> _data = new Dictionary<string, Dictionary<string, string>>();

			public Store()
			{
				// Set to the current time on construction; deserialization then overwrites it with
				// the stored value.
				this._timestamp = Helpers.getUnixEpochTimestamp();
			}
		}

		public static readonly string DEFAULT_STORE_JSON = @"{""_timestamp"":0,""_data"":{}}";

		protected Store _store;
		protected string _encryptionPassphrase = string.Empty;
		protected object _lock = new object();

		protected StorageProvider()
		{
		}

		public abstract ReturnCode initialize();
		public abstract ReturnCode load();
		public abstract ReturnCode save();

		public virtual ReturnCode set(string aSection, string aKey, string aValue)
		{
			// An empty value string is allowed, but a null value is rejected with BAD_ARGUMENTS.
			if(string.IsNullOrEmpty(aSection) || string.IsNullOrEmpty(aKey) || aValue == null)
			{
				Log.Error("STORAGE: PROVIDER: SET: Invalid arguments => section={0} key={1} value={2}", aSection, aKey, aValue);
				return ReturnCode.BAD_ARGUMENTS;
			}

			// Each accessor that takes a section lower-cases it, so "Audio" and "audio" share one
			// section, while keys stay case-sensitive.
			aSection = aSection.ToLower();

			lock(_lock)
			{
				if(!_store._data.ContainsKey(aSection))
				{
					_store._data.Add(aSection, new Dictionary<string, string>());
				}

				// Indexer assignment overwrites an existing key instead of failing on duplicates.
				_store._data[aSection][aKey] = aValue;
			}

			Log.Debug("STORAGE: PROVIDER: SET: section={0} key={1} value={2}", aSection, aKey, aValue);
			return ReturnCode.OK;
		}

		/// <summary>
		/// aValue is left as it was unless the result is OK, so a caller can preset a default
		/// before calling.
		/// </summary>
		public virtual ReturnCode get(string aSection, string aKey, ref string aValue)
		{
			if(string.IsNullOrEmpty(aSection) || string.IsNullOrEmpty(aKey))
			{
				Log.Error("STORAGE: PROVIDER: GET: Invalid arguments => section={0} key={1}", aSection, aKey);
				return ReturnCode.BAD_ARGUMENTS;
			}

			aSection = aSection.ToLower();

			lock(_lock)
			{
				if(!_store._data.ContainsKey(aSection))
				{
					Log.Debug("STORAGE: PROVIDER: GET: Section does not exist => section={0}", aSection);
					return ReturnCode.SECTION_NOT_FOUND;
				}

				if(!_store._data[aSection].ContainsKey(aKey))
				{
					Log.Debug("STORAGE: PROVIDER: GET: Key does not exist => key={0}", aKey);
					return ReturnCode.KEY_NOT_FOUND;
				}

				aValue = _store._data[aSection][aKey];
			}

			Log.Debug("STORAGE: PROVIDER: GET: section={0} key={1} value={2}", aSection, aKey, aValue);
			return ReturnCode.OK;
		}

		public virtual ReturnCode clearSection(string aSection)
		{
			if(string.IsNullOrEmpty(aSection))
			{
				Log.Error("STORAGE: PROVIDER: CLEAR-SECTION: Invalid arguments => section={0}", aSection);
				return ReturnCode.BAD_ARGUMENTS;
			}

			aSection = aSection.ToLower();

			lock(_lock)
			{
				if(!_store._data.ContainsKey(aSection))
				{
					Log.Debug("STORAGE: PROVIDER: CLEAR-SECTION: Section does not exist => section={0}", aSection);
					return ReturnCode.SECTION_NOT_FOUND;
				}

				// Removes the section together with all its keys.
				_store._data.Remove(aSection);
			}

			Log.Debug("STORAGE: PROVIDER: CLEAR-SECTION: section={0}", aSection);
			return ReturnCode.OK;
		}

		public virtual ReturnCode clearKey(string aSection, string aKey)
		{
			if(string.IsNullOrEmpty(aSection) || string.IsNullOrEmpty(aKey))
			{
				Log.Error("STORAGE: PROVIDER: CLEAR-KEY: Invalid arguments => section={0} key={1}", aSection, aKey);
				return ReturnCode.BAD_ARGUMENTS;
			}

			aSection = aSection.ToLower();

			lock(_lock)
			{
				if(!_store._data.ContainsKey(aSection))
				{
					Log.Debug("STORAGE: PROVIDER: CLEAR-KEY: Section does not exist => section={0}", aSection);
					return ReturnCode.SECTION_NOT_FOUND;
				}

				if(!_store._data[aSection].ContainsKey(aKey))
				{
					Log.Debug("STORAGE: PROVIDER: CLEAR-KEY: Key does not exist => key={0}", aKey);
					return ReturnCode.KEY_NOT_FOUND;
				}

				// An emptied section stays in the map; only clearSection removes the section
				// itself.
				_store._data[aSection].Remove(aKey);
			}

			Log.Debug("STORAGE: PROVIDER: CLEAR-KEY: section={0} key={1}", aSection, aKey);
			return ReturnCode.OK;
		}

		public virtual ReturnCode clearAll()
		{
			lock(_lock)
			{
				// Removes every section but leaves _timestamp as it is.
				_store._data.Clear();
			}

			Log.Debug("STORAGE: PROVIDER: CLEAR-ALL: All sections cleared!");
			return ReturnCode.OK;
		}
	}
}
