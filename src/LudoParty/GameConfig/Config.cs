using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace GaltaRio.LudoParty.GameConfig
{
	/// <summary>
	/// The game's tuning values, read from Resources/GameConfig the first time any of them is used
	/// and kept for the rest of the session.
	/// </summary>
	public static class Config
	{
		public class GeneralsConfig
		{
			/// <summary>
			/// Appended to every share and invite text.
			/// </summary>
			public string MarketingURL;
			public int ConnectionErrRetryMaxAttempts;
			/// <summary>
			/// Rejoin attempt i (from 0) runs ConnectionErrRetryBaseDelay +
			/// ConnectionErrRetryDurationMultiplier * i seconds after the connection dropped.
			/// </summary>
			public float ConnectionErrRetryBaseDelay;
			public float ConnectionErrRetryDurationMultiplier;
			public bool ShowRatingOnWin;
			public long FBLoginBonus;
			public long AutoNotifCooldownSeconds;
			public string LikeUsURL;
			public string PrivacyPolicyURL;
			public string XPBoosterIconURL;
		}

		public class GameOptionsConfig
		{
			/// <summary>
			/// Seconds between two bots joining a quick match that is not full yet.
			/// </summary>
			public float BotAddTimerDelayOnline;
			/// <summary>
			/// Seconds the undo offer stays up after a roll.
			/// </summary>
			public float DieUnrollDuration;
			/// <summary>
			/// Gem price of the first, second, ... undo in a match; the last price holds for every
			/// undo after that. Must not be empty.
			/// </summary>
			public long[] DieUnrollGems;
			public List<long> Bets_Classic;
			public List<long> Bets_Master;
			public List<long> Bets_Quick;
		}

		public class ChatPresetsConfig
		{
			/// <summary>
			/// Localization keys of the preset chat lines.
			/// </summary>
			public List<string> TextLocalKeys;
		}

		public class MedalMappingConfig
		{
			/// <summary>
			/// Localization keys of the medal names, lowest medal first.
			/// </summary>
			public List<string> TextLocalKeys;
			/// <summary>
			/// Level at which medal i + 1 is earned, so it is one shorter than TextLocalKeys: the
			/// first medal needs no level.
			/// </summary>
			public List<int> LevelToAchieve;
		}

		public class SlotsConfig
		{
			public long GemsForSpin;
			/// <summary>
			/// The coin prizes on the reels run from ChipsStart to ChipsEnd in steps of ChipsStep,
			/// and the ChipsIcons are spread over them in order, so there must be at least as many
			/// steps as icons.
			/// </summary>
			public long ChipsStart;
			public long ChipsEnd;
			public long ChipsStep;
			public List<string> ChipsIcons;
		}

		private class ConfigData
		{
			public GeneralsConfig Generals;
			public GameOptionsConfig GameOptions;
			public ChatPresetsConfig ChatPresets;
			public List<string> Avatars;
			public MedalMappingConfig medalMapping;
			public SlotsConfig SlotsData;
		}

		private static ConfigData _current;

		private static ConfigData Current
		{
			get
			{
				if(_current == null)
				{
					_current = JsonConvert.DeserializeObject<ConfigData>(Resources.Load<TextAsset>("GameConfig").text);
				}
				return _current;
			}
		}

		public static GeneralsConfig Generals
		{
			get { return Current.Generals; }
		}

		public static GameOptionsConfig GameOptions
		{
			get { return Current.GameOptions; }
		}

		public static ChatPresetsConfig ChatPresets
		{
			get { return Current.ChatPresets; }
		}

		/// <summary>
		/// Avatar picture URLs offered to players and shown while searching. Must not be empty.
		/// </summary>
		public static List<string> Avatars
		{
			get { return Current.Avatars; }
		}

		public static MedalMappingConfig medalMapping
		{
			get { return Current.medalMapping; }
		}

		public static SlotsConfig SlotsData
		{
			get { return Current.SlotsData; }
		}
	}
}

namespace GameConfig
{
	/// <summary>
	/// PlayerProfileUI and SearchingPlayers import the namespace GameConfig at file level, which
	/// names this one and not GaltaRio.LudoParty.GameConfig; it hands on the one value they read.
	/// </summary>
	public static class Config
	{
		public static List<string> Avatars
		{
			get { return GaltaRio.LudoParty.GameConfig.Config.Avatars; }
		}
	}
}
