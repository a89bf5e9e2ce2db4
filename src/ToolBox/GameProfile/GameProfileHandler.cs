/*
 * Reads the GameProfile text asset on first access and parses it as JSON into the two id fields.
 * The parsed profile is then kept and returned on every later call.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace GaltaRio.GameProfile
{
	/// <summary>
	/// The build's service ids, read from Resources/GameProfile.
	/// </summary>
	public class GameProfile
	{
		public string OnesignalIDText;
		public string GCMSenderIDText;
	}

	public static class GameProfileHandler
	{
		private static GameProfile _current;

		public static GameProfile CurrentProfile
		{
			get
			{
				if(_current == null)
				{
					_current = JsonConvert.DeserializeObject<GameProfile>(Resources.Load<TextAsset>("GameProfile").text);
				}
				return _current;
			}
		}
	}
}
