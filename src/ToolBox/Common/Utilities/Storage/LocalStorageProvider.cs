/*
 * Keeps the provider's sectioned key-value store in Unity PlayerPrefs as one encrypted JSON string
 * under an MD5-hashed key. load rebuilds the in-memory store from that string, falling back to an
 * empty store. save stamps the store with the current time, serializes it, encrypts it and writes
 * it back. Every mutating call runs the base change and then saves, so changes reach PlayerPrefs
 * immediately. The passphrase has to be set before initialize, since load decrypts with it.
 */
using UnityEngine;
using Newtonsoft.Json;

using GaltaRio.ToolBox.Common.Extensions;
using GaltaRio.ToolBox.Common.Utilities.Logger;

namespace GaltaRio.ToolBox.Common.Utilities.Storage
{
	public class LocalStorageProvider : StorageProvider
	{
		private static readonly string KEY_STORAGE_LOCAL = "local-storage";

		public LocalStorageProvider() : base() {}

		/// <summary>
		/// The same passphrase is used by load to decrypt and by save to encrypt, so it must match
		/// the one in use when the data was written.
		/// </summary>
		public void setEncryptionPassphrase(string aPassPhrase)
		{
			_encryptionPassphrase = aPassPhrase;
		}

		public override ReturnCode initialize()
		{
			ReturnCode rc = load();
			if(rc != ReturnCode.OK)
			{
				Log.Error("STORAGE: LOCAL: Load failed => {0}", rc);
				return rc;
			}
			return ReturnCode.OK;
		}

		public override ReturnCode load()
		{
			string encryptedData = PlayerPrefs.GetString(KEY_STORAGE_LOCAL.ToMD5());
			// The default JSON is used when decryption yields null or empty, giving a store with
			// no sections and timestamp 0.
			string decryptedData = DEFAULT_STORE_JSON;
			
			if(!string.IsNullOrEmpty(encryptedData))
			{
				string decrypted = encryptedData.Decrypt(_encryptionPassphrase);
				if(!string.IsNullOrEmpty(decrypted))
				{
					decryptedData = decrypted;
				}

				_store = JsonConvert.DeserializeObject<Store>(decryptedData);
				// A JSON null or a missing data map is replaced by a fresh store, so set and get
				// always find a non-null dictionary.
				if(_store == null || _store._data == null)
				{
					_store = new Store();
				}
			}
			else
			{
				// With no saved entry yet the store starts empty, and nothing is written until the
				// first save.
				_store = new Store();
			}

			Log.Debug("STORAGE: LOCAL: Loaded saved data:\n{0}", JsonConvert.SerializeObject(_store));
			return ReturnCode.OK;
		}

		public override ReturnCode save()
		{
			lock(_lock)
			{
				_store._timestamp = Helpers.getUnixEpochTimestamp();

				string serializedData = JsonConvert.SerializeObject(_store);
				// The key is hashed the same way as in load, so both address the same PlayerPrefs
				// entry; PlayerPrefs.Save flushes it at once.
				PlayerPrefs.SetString(KEY_STORAGE_LOCAL.ToMD5(), serializedData.Encrypt(_encryptionPassphrase));
				PlayerPrefs.Save();

				Log.Debug("STORAGE: LOCAL: Saved => encrypted={0}\n{1}", !string.IsNullOrEmpty(_encryptionPassphrase), serializedData);
			}
			return ReturnCode.OK;
		}

		public override ReturnCode set(string aSection, string aKey, string aValue)
		{
			// save runs even when the base call returned an error code and changed nothing; the
			// base result is returned unchanged.
			ReturnCode rc = base.set(aSection, aKey, aValue);
			save();
			return rc;
		}

		public override ReturnCode clearKey(string aSection, string aKey)
		{
			ReturnCode rc = base.clearKey(aSection, aKey);
			save();
			return rc;
		}

		public override ReturnCode clearSection(string aSection)
		{
			ReturnCode rc = base.clearSection(aSection);
			save();
			return rc;
		}

		public override ReturnCode clearAll()
		{
			ReturnCode rc = base.clearAll();
			save();
			return rc;
		}
	}
}
