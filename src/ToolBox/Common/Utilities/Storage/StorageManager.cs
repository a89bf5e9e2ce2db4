/*
 * Singleton that owns the local storage provider, exposes it through the static Local property and
 * saves it when the application quits. In initialize it derives the encryption passphrase as the
 * SHA-256 of the application identifier and sets it before loading, so stored data decrypts with
 * that same derived value.
 */
using UnityEngine;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Extensions;
using GaltaRio.ToolBox.Common.Utilities.Logger;

namespace GaltaRio.ToolBox.Common.Utilities.Storage
{
	public class StorageManager : SingletonBehaviour<StorageManager>
	{
		private LocalStorageProvider	_localStorageProvider = new LocalStorageProvider();

		public static StorageProvider Local { get { return Instance._localStorageProvider; } }

		public void OnApplicationQuit()
		{
			_localStorageProvider.save();
		}

		protected override void initialize()
		{
			base.initialize();

			string encryptionPassphrase = Application.identifier.ToSHA256();
			
			_localStorageProvider.setEncryptionPassphrase(encryptionPassphrase);
			ReturnCode rc = _localStorageProvider.initialize();

			if(rc == ReturnCode.OK)
			{
				Log.Debug("STORAGE: LOCAL: Storage initialized!");
			}
			else
			{
				Log.Error("STORAGE: LOCAL: Initialization failed => {0}", rc);
			}
		}
	}
}
