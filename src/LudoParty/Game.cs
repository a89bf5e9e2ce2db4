using GaltaRio.ToolBox.Common.Core;

namespace GaltaRio.LudoParty
{
	/// <summary>
	/// The app's main object: the session the player chose and everything the screens share.
	/// </summary>
	public class Game : SingletonBehaviour<Game>
	{
		/// <summary>
		/// The kind of session, apart from the rules (GaltaRio.Ludo.Gameplay.GameType).
		/// </summary>
		public enum GameType
		{
			Quick,
			Private,
			Online,
			Computer,
			Local
		}

		public GameType CurrentGameType { get; set; }
	}
}
