/*
 * Defines the common base for every kind of Ludo participant. Subclasses supply the team, corner,
 * tokens, dice rolls and connection behaviour. The base class holds the manager reference, the id,
 * the type and the undo counter. A static factory chooses the subclass from a PlayerType.
 * Protected helpers build the Photon room options, the lobby and the matchmaking filter from a
 * game type and bet amount, for subclasses to use when they create or find games.
 */
using GaltaRio.Ludo.Gameplay.Unity;

using Newtonsoft.Json;

using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;



namespace GaltaRio.Ludo.Gameplay {

	public abstract class Player {

		protected GameplayManager _manager;
		protected PlayerType _type;
		protected int _id;

		private short _undoCount;

		public abstract Team Team { get; set; }
		public abstract Corner Corner { get; set; }
		public abstract int[] Tokens { get; set; }
		public abstract JointToken[] JointTokens { get; set; }
		public abstract int Kills { get; set; }

		public abstract int[] DiceRolls { get; set; }

		public abstract bool CanRoll { get; set; }
		public abstract bool CanUndoRoll { get; set; }
		public abstract bool IsMaster { get; }
		public abstract bool IsLocal { get; }
		public abstract bool IsActive { get; }
		public abstract bool IsBot { get; }
		public abstract bool IsKicked { get; set; }

		public abstract string UserId { get; }
		public abstract string Nickname { get; }
		public abstract string Avatar { get; }

		public PlayerType Type {
			get { return _type; }
		}

		public int Id {
			get { return _id;  }
			set { _id = value; }
		}

		/// <summary>
		/// Returns the newest roll, or 0 when no rolls are held; for example, rolls {6, 3} give 3.
		/// </summary>
		public int LastRoll {
			get { return DiceRolls.Length > 0 ? DiceRolls[DiceRolls.Length - 1] : 0; }
		}

		public bool HasRolls {
			get { return DiceRolls.Length > 0; }
		}

		public short UndoCount {
			get { return _undoCount;  }
			set { _undoCount = value; }
		}


		/// <summary>
		/// The stored manager is read later by _getRoomOptionsForGameType, which uses its IsPrivate
		/// flag.
		/// </summary>
		public Player(GameplayManager aManager) {
			_manager = aManager;
		}


		public abstract void connect();
		public abstract void disconnect();
		public abstract void update();

		public abstract void createGame(GameType aType, byte aMaxPlayers, int aBetAmount, short aPinCode);
		public abstract void joinGame(string aRoomId);
		public abstract void findGame(GameType aType, byte aMaxPlayers, int aBetAmount);
		public abstract void rejoinGame(string aRoomId);

		/// <summary>
		/// Only the Native case uses the requested nickname and avatar. Any PlayerType value not
		/// listed here returns null.
		/// </summary>
		public static Player create(GameplayManager aManager, PlayerType aType, string aReqNickname = null, string aReqAvatar = null) {
			Player _player = null;
			switch (aType) {
			case PlayerType.Local :
				_player = new PlayerLocal(aManager);
				break;
			case PlayerType.Remote :
				_player = new PlayerRemote(aManager);
				break;
			case PlayerType.Bot :
				_player = new PlayerBot(aManager);
				break;
			case PlayerType.Native :
				_player = new PlayerNative(aManager, aReqNickname, aReqAvatar);
				break;
			}
			return _player;
		}

		/// <summary>
		/// Newtonsoft serializes the public properties, so the abstract members are read through
		/// whichever subclass this object is.
		/// </summary>
		public string toJSON() {
			return JsonConvert.SerializeObject(this);
		}

		public override string ToString() {
			return toJSON();
		}


		/// <summary>
		/// Visibility is the inverse of the manager's IsPrivate flag, so private games stay out of
		/// lobby listings. PlayerTtl keeps a dropped player's slot for 120000 ms (two minutes), and
		/// EmptyRoomTtl keeps an empty room for 180000 ms (three minutes). The pin code is stored
		/// on the room but is not exposed to the lobby.
		/// </summary>
		protected RoomOptions _getRoomOptionsForGameType(GameType aType, byte aMaxPlayers, int aBetAmount, short aPinCode) {
			RoomOptions _roomOptions = new RoomOptions();
			_roomOptions.CheckUserOnJoin   = true;
			_roomOptions.IsOpen            = true;
			_roomOptions.IsVisible         = !_manager.IsPrivate;
			_roomOptions.MaxPlayers        = aMaxPlayers;
			_roomOptions.PublishUserId     = true;
			_roomOptions.PlayerTtl         = 2 * 60 * 1000;
			_roomOptions.EmptyRoomTtl      = 3 * 60 * 1000;
			_roomOptions.CustomRoomProperties = new Hashtable();
			_roomOptions.CustomRoomProperties.Add(Constants.PropGameType,      aType);
			_roomOptions.CustomRoomProperties.Add(Constants.PropGameBetAmount, aBetAmount);
			_roomOptions.CustomRoomProperties.Add(Constants.PropGamePinCode,   aPinCode);
			_roomOptions.CustomRoomPropertiesForLobby = new string[] {
				Constants.PropGameType,
				Constants.PropGameBetAmount
			};
			return _roomOptions;
		}

		/// <summary>
		/// Any game type other than Classic, Master or Quick falls back to the main lobby.
		/// </summary>
		protected TypedLobby _getLobbyForGameType(GameType aType) {
			TypedLobby _lobby = Constants.LobbyMain;
			switch (aType) {
			case GameType.Classic :
				_lobby = Constants.LobbyClassic;
				break;
			case GameType.Master :
				_lobby = Constants.LobbyMaster;
				break;
			case GameType.Quick :
				_lobby = Constants.LobbyQuick;
				break;
			}
			return _lobby;
		}

		/// <summary>
		/// Uses the same two keys that _getRoomOptionsForGameType exposes to the lobby, so
		/// matchmaking matches rooms by type and bet. The pin code never takes part in the match.
		/// </summary>
		protected Hashtable _getExpectedRoomProperties(GameType aType, int aBetAmount) {
			Hashtable _expectedRoomProperties = new Hashtable();
			_expectedRoomProperties.Add(Constants.PropGameType,      aType);
			_expectedRoomProperties.Add(Constants.PropGameBetAmount, aBetAmount);
			return _expectedRoomProperties;
		}

	}
	
}
