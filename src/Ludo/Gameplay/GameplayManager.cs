/*
 * Runs one networked Ludo match inside a Photon room. It connects this device's seats (the local
 * player plus any bots or same-device native players), seats everyone once the room is full, and
 * then drives turns, dice, moves, kills, joint tokens, ranking and payout. Only the room master
 * decides outcomes: its actions update the acting player's rolls and tokens, then broadcast an
 * event. Peers handle each broadcast in _onGameEvent, which raises the matching C# event, while
 * the master reacts by sending the next turn. The current turn, bet, pin code and game-over flag
 * live in room custom properties so all peers read the same values, and master-side timers force
 * progress when a player stalls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using Newtonsoft.Json;
using Rei.Random;
using GaltaRio;
using GaltaRio.EventSystem.Runtime;
using GaltaRio.ToolBox.Common.Analytics;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Utilities;
using GaltaRio.ToolBox.Common.Utilities.Logger;
using GaltaRio.ToolBox.Common.Utilities.Serializable;
using GaltaRio.ToolBox.Common.Utilities.Timer;
using GaltaRio.ToolBox.Photon;

namespace GaltaRio.Ludo.Gameplay
{
	/// <summary>
	/// Holds the player list for one table; the public underscore-prefixed methods receive each
	/// seat's connection, join, leave and room-event results and turn them into the events below.
	/// </summary>
	public class GameplayManager
	{
		/// <summary>
		/// Raised with true once the local seat is inside a room, and with false when it could not
		/// connect, rejoin or join.
		/// </summary>
		public event Action<bool> OnInitialized;
		public event Action<Player, bool> OnPlayerJoined;
		public event Action<Player> OnPlayerLeft;
		public event Action<Player, StatusCode> OnGameAborted;
		public event Action OnReady;
		public event Action OnShutdown;
		public event Action<Player> OnTurnBegin;
		public event Action<Player, int/*rollIndex*/> OnDiceRolled;
		public event Action<Player, int/*rollIndex*/> OnRollUndone;
		public event Action<Player, int/*tokenNum*/> OnMoveToken;
		public event Action<Player, int/*first*/, int/*second*/> OnTokenJoined;
		public event Action<Player, int/*first*/, int/*second*/> OnTokenBroken;
		public event Action<Player, int/*attackToken*/, Player, int/*victimToken*/> OnKillToken;
		public event Action<Player, int/*tokenNum*/, int/*xp*/> OnXPGranted;
		public event Action<Player, int/*tokenNum*/> OnTokenHome;
		public event Action<Player> OnTurnEnd;
		public event Action<Player, string> OnChatMessage;
		public event Action<Player> OnBotDone;
		/// <summary>
		/// Rank starts at 1; reward is the share computed by _getRewardAmountFor, which is 0 for
		/// ranks that earn nothing.
		/// </summary>
		public event Action<Player, int/*rank*/, int/*reward*/> OnPlayerRanked;
		public event Action OnEndGame;

		[JsonIgnore]
		public IGameState GameState
		{
			get { return _gameState; }
		}

		public string Region
		{
			get { return _region; }
		}

		public GameType Type
		{
			get { return _type; }
		}

		public byte MaxPlayers
		{
			get { return _maxPlayers; }
		}

		[JsonIgnore]
		public PlayerLocal LocalPlayer
		{
			get { return _playerLocal; }
		}

		public bool IsConnected
		{
			// Reflects the local peer only, not the bot or native seats.
			get { return _playerLocal.Peer.IsConnectedAndReady; }
		}

		public bool AllowProfileUpdates
		{
			get {
				// True only when the app-wide game singleton reports a Quick or Private match; the
				// flag travels inside ranking, XP and in-game events.
				return (SingletonBehaviour<GaltaRio.LudoParty.Game>.Instance.CurrentGameType == GaltaRio.LudoParty.Game.GameType.Quick || SingletonBehaviour<GaltaRio.LudoParty.Game>.Instance.CurrentGameType == GaltaRio.LudoParty.Game.GameType.Private);
			}
		}

		[JsonIgnore]
		public ExitGames.Client.Photon.LoadBalancing.Room CurrentRoom
		{
			get { return _playerLocal.CurrentRoom; }
		}

		public List<Player> Players
		{
			get { return _players; }
		}

		[JsonIgnore]
		public System.Random RNG
		{
			get { return _rng; }
		}

		public Corner CurrentTurn
		{
			get {
				// Room properties win over local fields so every peer agrees; before a room
				// exists, or before the master has written a turn, the result is Corner.None,
				// which _getNextTurnCorner treats as the start of the match.
				if (CurrentRoom != null && CurrentRoom.CustomProperties.ContainsKey(Constants.PropGameCurrentTurn)) {
					return (Corner)(byte)CurrentRoom.CustomProperties[Constants.PropGameCurrentTurn];
				} else {
					return Corner.None;
				}
			}
		}

		public int BetAmount
		{
			get {
				// Falls back to the constructor value until the room carries its own bet, for
				// example while still searching for a room.
				if (CurrentRoom != null && CurrentRoom.CustomProperties.ContainsKey(Constants.PropGameBetAmount)) {
					return (int)CurrentRoom.CustomProperties[Constants.PropGameBetAmount];
				} else {
					return _betAmount;
				}
			}
		}

		public short PinCode
		{
			get {
				// Once joined the pin code comes from the room; before that it is the value drawn
				// in initialize, which createGame sends.
				if (CurrentRoom != null && CurrentRoom.CustomProperties.ContainsKey(Constants.PropGamePinCode)) {
					return (short)CurrentRoom.CustomProperties[Constants.PropGamePinCode];
				} else {
					return _pinCode;
				}
			}
		}

		public bool GameOver
		{
			get {
				// Set to true only by _sendEndGameEvent; while false, _getNextTurnCorner keeps
				// rotating.
				if (CurrentRoom != null && CurrentRoom.CustomProperties.ContainsKey(Constants.PropGameComplete)) {
					return (bool)CurrentRoom.CustomProperties[Constants.PropGameComplete];
				} else {
					return false;
				}
			}
		}

		public Player CurrentTurnPlayer
		{
			get {
				// Null when no seat holds the current corner, including Corner.None before the
				// first turn.
				return getPlayerForCorner(CurrentTurn);
			}
		}

		public bool IsPrivate
		{
			get { return _isPrivate; }
		}

		/// <summary>
		/// Event codes that every peer sends and _onGameEvent switches on, so each value must be
		/// the same on all peers.
		/// </summary>
		private const byte EventGameReady = 1;
		private const byte EventTurnBegin = 2;
		private const byte EventTurnEnd = 3;
		private const byte EventDiceRoll = 4;
		private const byte EventMove = 5;
		private const byte EventKill = 6;
		private const byte EventTokenHome = 7;
		private const byte EventPlayerRanked = 8;
		private const byte EventEndGame = 9;
		private const byte EventXPGranted = 10;
		private const byte EventChat = 11;
		private const byte EventTokenJoined = 12;
		private const byte EventTokenBroken = 13;
		private const byte EventUndoRoll = 14;
		/// <summary>
		/// Sent only to this device's own actor by _sendSelfBotDoneEvent, unlike the codes above,
		/// which go to the whole room.
		/// </summary>
		private const byte EventSelfBotDone = 51;
		/// <summary>
		/// Sent through the webhook path by _sendPlayerInGameEvent rather than as a room event.
		/// </summary>
		private const byte EventPlayerInGame = 101;

		private IGameState _gameState;
		private GameType _type;
		private byte _maxPlayers;
		private PlayerLocal _playerLocal;
		/// <summary>
		/// Seeded from the Unix timestamp in the constructor; it drives dice values and the pin
		/// code.
		/// </summary>
		private System.Random _rng;
		private int _betAmount;
		private short _pinCode;
		private bool _isPrivate;
		/// <summary>
		/// Set by rejoin and cleared the first time the local seat reports ready, so exactly that
		/// ready takes the rejoin path instead of join, create or search.
		/// </summary>
		private bool _rejoining;
		private string _region = string.Empty;
		private List<Player> _players = new List<Player>();
		/// <summary>
		/// Empty or null means no specific room: public play then searches and private play creates
		/// a room.
		/// </summary>
		private string _requestedGameId = string.Empty;
		/// <summary>
		/// Ids of the pending roll and action timers; -1 means none is pending, which the stop
		/// methods check before removing.
		/// </summary>
		private long _turnTimerRollId = -1;
		private long _turnTimerActionId = -1;
		/// <summary>
		/// Periodic timer that ticks this device's seats; removed once none of them is still
		/// connected.
		/// </summary>
		private long _updateTimerId = -1;

		/// <summary>
		/// Rejects a null state, GameType.None, table sizes other than 2 or 4, and bets of zero or
		/// less before any timer is added, so a failed construction leaves nothing running. The
		/// local seat is always the first entry of _players.
		/// </summary>
		public GameplayManager(IGameState aGameState, GameType aType, byte aMaxPlayers, int aBetAmount, bool aPrivate = false, string aRegion = null)
		{
			// Validate inputs
			if (aGameState == null) {
				throw new Exception("GameplayManager: Invalid game state interface!");
			}

			if (aType == GameType.None) {
				throw new Exception(string.Format("GameplayManager: Unsupported game type => {0}", aType));
			}

			if (aMaxPlayers != 2 && aMaxPlayers != 4) {
				throw new Exception(string.Format("GameplayManager: Unsupported number of max players => {0}", aMaxPlayers));
			}

			if (aBetAmount <= 0) {
				throw new Exception(string.Format("GameplayManager: Unsupported bet amount => {0}", aBetAmount));
			}

			// Once we have all the details, we can start the setup process
			_rng = new CompatilizedRandom(new Well(Helpers.getUnixEpochTimestamp()));
			_gameState = aGameState;
			_type = aType;
			_maxPlayers = aMaxPlayers;
			_betAmount = aBetAmount;
			_isPrivate = aPrivate;
			if (!String.IsNullOrEmpty(aRegion)) {
				_region = aRegion;
			}
			// The local seat exists before the update timer starts, so _updateHandler always has a
			// seat to tick.
			_playerLocal = (PlayerLocal)Player.create(this, PlayerType.Local, null, null);
			_players.Add(_playerLocal);
			// Periodic on the real-time clock with this manager as the timer context; its id is
			// kept so _onGameLeft can remove it.
			_updateTimerId = SingletonBehaviour<TimerManager>.Instance.addTimer(TimerType.PERIODIC, TimerClock.REALTIME, Constants.UpdateInterval, this, _updateHandler);
			Log.Info("GAMEPLAY: Created => type={0} maxPlayers={1} region={2} betAmount={3}", Type, MaxPlayers, Region, BetAmount);
		}

		/* Global */

		public static bool initializeGlobal()
		{
			// For each index 1 to 4 this logs in a bot identity and a native identity and then
			// requests a Photon token for each; the callbacks discard their results, and the
			// method returns true without waiting for any of them.
			JointToken.photonRegister();
			GenericHelpers.initializeProfiles();
			for (int i = 1; i <= 4; i++) {
				string appPlayerUID = GenericHelpers.getBotId(i);
				// appPlayerUID is a fresh local on every iteration, so each callback requests the
				// token for its own id.
				PlayfabHelpers.login(appPlayerUID, (aUserId, aTicket) => {
					PlayfabHelpers.getPhotonToken(appPlayerUID, GaltaRio.ToolBox.Photon.Constants.AppId, (aUID, aToken) => { });
				});
				string nativePlayerUID = GenericHelpers.getNativeId(i);
				PlayfabHelpers.login(nativePlayerUID, (aUserId, aTicket) => {
					PlayfabHelpers.getPhotonToken(nativePlayerUID, GaltaRio.ToolBox.Photon.Constants.AppId, (aUID, aToken) => { });
				});
			}
			Log.Info("GAMEPLAY: Global initialization complete!");
			return true;
		}

		private void _updateHandler(long aId, object aContext)
		{
			// Builds a fresh list each tick: the local seat first, then every bot and native seat
			// in _players order; remote players are never updated here.
			List<Player> updatePlayers = new List<Player>();
			updatePlayers.Add(_playerLocal);
			foreach (var player in _players) {
				if (player.Type == PlayerType.Bot || player.Type == PlayerType.Native) {
					updatePlayers.Add(player);
				}
			}
			foreach (var player in updatePlayers) {
				player.update();
			}
		}

		/* Connection */

		public void initialize(string aGameId = null)
		{
			// A null id means search or create rather than join a named room.
			_requestedGameId = aGameId;
			// A new pin code is drawn on each initialize, but PinCode prefers the room's value
			// once one exists.
			_pinCode = Convert.ToInt16(Helpers.Range(_rng, Constants.PinCodeMin, Constants.PinCodeMax));
			// Connecting leads to _onPlayerReady, which picks join, create or search.
			_playerLocal.connect();
		}

		public void rejoin(string aGameId)
		{
			// Makes the next ready of the local seat rejoin aGameId instead of joining afresh.
			_rejoining = true;
			_requestedGameId = aGameId;
			_playerLocal.connect();
		}

		public void shutdown()
		{
			// Timers stop first so no turn callback fires against a seat being disconnected; the
			// counters then reset to 1, so the next manager hands out bot and native ids starting
			// again at -1.
			_stopAllTimers();
			foreach (var player in _players){
				if (player.Type == PlayerType.Bot || player.Type == PlayerType.Native) {
					player.disconnect();
				}
			}
			_playerLocal.disconnect();
			PlayerNative.NativeCounter = 1;
			PlayerBot.BotCounter = 1;
		}

		/* Players */

		public void addBot()
		{
			// Bots get negative ids, -1, -2 and so on, until they enter the room and hold a real
			// actor id; the counter is static, so it is shared across managers until shutdown
			// resets it.
			_addPlayer(PlayerType.Bot, (-1 * PlayerBot.BotCounter));
			PlayerBot.BotCounter++;
		}

		public void addNativePlayer(string aNickname, string aAvatar = null)
		{
			// Native seats use their own static counter with the same negative numbering as bots.
			_addPlayer(PlayerType.Native, (-1 * PlayerNative.NativeCounter), aNickname, aAvatar);
			PlayerNative.NativeCounter++;
		}

		/// <summary>
		/// Used for bot, native and remote seats. The seat is added to _players before connect, so
		/// its later ready and join callbacks find it in the list.
		/// </summary>
		public void _addPlayer(PlayerType aPlayerType, int aId, string aReqNickname = null, string aReqAvatar = null)
		{
			Log.Debug("GAMEPLAY: Adding player => type={0} id={1}", aPlayerType, aId);
			var player = Player.create(this, aPlayerType, aReqNickname, aReqAvatar);
			player.Id = aId;
			_players.Add(player);
			player.connect();
		}

		public void _onPlayerReady(Player aPlayer, bool aReady)
		{
			// On success the local seat picks its route in this order: rejoin if requested, then
			// private join or create, then public join or search. Bot and native seats enter the
			// room the local seat is in, so they must become ready only after the local seat has a
			// room.
			if (aReady) {

				Log.Info("GAMEPLAY: PLAYER: READY: {0}\n{1}", aPlayer.Nickname, aPlayer);
				if (aPlayer.Type == PlayerType.Local) {
					// Without a remembered id a rejoin has nowhere to go, so initialization
					// reports failure.
					if (_rejoining) {
						_rejoining = false;
						if (!String.IsNullOrEmpty(_requestedGameId))  {
							aPlayer.rejoinGame(_requestedGameId);
						} else {
							if (aPlayer.Type != PlayerType.Local) {
								_players.Remove(aPlayer);
							}
							if (aPlayer.Type == PlayerType.Local && OnInitialized != null) {
								OnInitialized(false);
							}
						}
					} else if (IsPrivate) {
						if (!String.IsNullOrEmpty(_requestedGameId))  {
							aPlayer.joinGame(_requestedGameId);
						} else {
							// A private table with no id creates a room carrying the pin code
							// drawn in initialize.
							_playerLocal.createGame(Type, MaxPlayers, BetAmount, PinCode);
						}
					} else if (!String.IsNullOrEmpty(_requestedGameId)) {
						aPlayer.joinGame(_requestedGameId);
					} else {
						// When this search finds nothing, _onFindGame creates a room instead.
						_playerLocal.findGame(_type, MaxPlayers, _betAmount);
					}
				}
				else if (aPlayer.Type == PlayerType.Bot || aPlayer.Type == PlayerType.Native)
				{
					// A seat that has its actor already (a positive id) takes it back.
					if (aPlayer.Id > 0) {
						aPlayer.rejoinGame(_playerLocal.Peer.CurrentRoom.Name);
					} else {
						aPlayer.joinGame(_playerLocal.Peer.CurrentRoom.Name);
					}
				}

			} else {

				// A failed non-local seat is dropped from the table; the local seat stays and the
				// caller hears OnInitialized(false).
				Log.Error("GAMEPLAY: PLAYER: NOT READY: {0}\n{1}", aPlayer.Nickname, aPlayer);
				if (aPlayer.Type != PlayerType.Local) {
					_players.Remove(aPlayer);
				}
				if (aPlayer.Type == PlayerType.Local && OnInitialized != null) {
					OnInitialized(false);
				}

			}
		}

		public void _onFindGame(Player aPlayer, bool aFound)
		{
			if (!aFound) {
				// Creates a room with the same type, size and bet that were searched for.
				_playerLocal.createGame(Type, MaxPlayers, BetAmount, PinCode);
			}
		}

		private void _setupInitialState()
		{
			Log.Info("GAMEPLAY: {0}: Setting up initial state...", _playerLocal.Nickname);
		}
			
		/// <summary>
		/// Walks the fixed seating order from CurrentTurn: two players alternate BottomLeft and
		/// TopRight, four go BottomLeft, BottomRight, TopRight, TopLeft, and Corner.None starts at
		/// BottomLeft. A corner with no player or a kicked (ranked) player is skipped by looping
		/// on. Example with four seats where TopRight is kicked: from BottomRight the loop tries
		/// TopRight, skips it, and returns TopLeft.
		/// </summary>
		private Corner _getNextTurnCorner()
		{
			// Callers send no turn when this returns None.
			if (GameOver) {
				return Corner.None;
			}

			Corner previous = CurrentTurn;
			Corner next = Corner.None;
			do {
				if (MaxPlayers == 2) {
					if (previous == Corner.BottomLeft) {
						next = Corner.TopRight;
					}
					else if (previous == Corner.TopRight) {
						next = Corner.BottomLeft;
					}
					else if (previous == Corner.None) {
						next = Corner.BottomLeft;
					}
				} else if (MaxPlayers == 4){
					if (previous == Corner.BottomLeft) {
						next = Corner.BottomRight;
					}
					else if (previous == Corner.BottomRight) {
						next = Corner.TopRight;
					}
					else if (previous == Corner.TopRight) {
						next = Corner.TopLeft;
					}
					else if (previous == Corner.TopLeft) {
						next = Corner.BottomLeft;
					}
					else if (previous == Corner.None) {
						next = Corner.BottomLeft;
					}
				}
				var player = getPlayerForCorner(next);
				if (player == null || player.IsKicked) {
					previous = next;
					next = Corner.None;
				}
			} while (next == Corner.None);

			Log.Info("GAMEPLAY: TURN: Changing turn => {0} to {1}", previous, next);
			return next;
		}
			
		/* Game */

		private void _getReadyToPlay()
		{
			// Runs on the master when the room is full: it closes and hides the room so nobody
			// else joins, adds a remote seat for any room member it does not know, assigns teams
			// and corners, and then sends the ready event.
			Log.Info("GAMEPLAY: {0}: Getting ready to play...", _playerLocal.Nickname);
			_playerLocal.Peer.CurrentRoom.IsOpen = false;
			_playerLocal.Peer.CurrentRoom.IsVisible = false;

			// Members are matched by user id here, so a seat already known under that user id is
			// not added twice.
			foreach (KeyValuePair<int, ExitGames.Client.Photon.LoadBalancing.Player> entry in CurrentRoom.Players) {
				string userId = entry.Value.UserId;

				var existingPlayer = getPlayerForUserId(userId);
				if (existingPlayer == null) {
					_addPlayer(PlayerType.Remote, entry.Key);
				}
			}

			// With two players the local seat is Team One at BottomLeft and every other seat is
			// Team Two at TopRight.
			if (MaxPlayers == 2) {
				_playerLocal.Team = Team.One;
				_playerLocal.Corner = Corner.BottomLeft;
				Log.Info("GAMEPLAY: PLAYER: {0}: name={1} id={2} team={3} corner={4}", _playerLocal.UserId, _playerLocal.Nickname, _playerLocal.Id, _playerLocal.Team, _playerLocal.Corner);

				foreach (var player in _players) {
					if (player.Type != PlayerType.Local) {
						player.Team = Team.Two;
						player.Corner = Corner.TopRight;
						Log.Info("GAMEPLAY: PLAYER: {0}: name={1} id={2} team={3} corner={4}", player.UserId, player.Nickname, player.Id, player.Team, player.Corner);
					}
				}
			} else if (MaxPlayers == 4) {
				// With four, the local seat takes team and corner value 1 and each other seat the
				// next value in _players order, giving 2, 3 and 4.
				int team = 1; //1-4
				int corner = 1; //1-4
				_playerLocal.Team = (Team)team;
				_playerLocal.Corner = (Corner)corner;
				Log.Info("GAMEPLAY: PLAYER: {0}: name={1} id={2} team={3} corner={4}", _playerLocal.UserId, _playerLocal.Nickname, _playerLocal.Id, _playerLocal.Team, _playerLocal.Corner);

				foreach (var player in _players) {
					if (player.Type != PlayerType.Local) {
						team++;
						corner++;
						player.Team = (Team)team;
						player.Corner = (Corner)corner;
						Log.Info("GAMEPLAY: PLAYER: {0}: name={1} id={2} team={3} corner={4}", player.UserId, player.Nickname, player.Id, player.Team, player.Corner);
					}
				}
			}

			// The ready event goes out from a half-second one-shot timer rather than at once,
			// after the seats and corners above are set; the callback ignores its id and context.
			SingletonBehaviour<TimerManager>.Instance.addTimer(TimerType.ONESHOT, TimerClock.REALTIME, 0.5f, null, 
				(timerId, context) => {
					_sendGameReadyEvent();
				}
			);
		}

		/* Event handlers */

		private void _addExistingPlayers()
		{
			// Unlike _getReadyToPlay, matching here is by actor id, the key of Room.Players.
			foreach (KeyValuePair<int, ExitGames.Client.Photon.LoadBalancing.Player> entry in CurrentRoom.Players)
			{
				int actorId = entry.Key;
				Player existingPlayer = getPlayerForActorId(actorId);
				if (existingPlayer == null) {
					_addPlayer(PlayerType.Remote, actorId);
				}
			}
		}

		/// <summary>
		/// For the local seat, success adds every unknown room member as a remote seat, reconnects
		/// this device's own seats that have dropped, and raises OnInitialized(true); for other
		/// seats it raises OnPlayerJoined. Failure drops a non-local seat and reports false.
		/// </summary>
		public void _onGameJoined(Player aPlayer, bool aReady)
		{
			Log.Info("GAMEPLAY: PLAYER: JOIN: {0}: {1}\n{2}", aPlayer.Id, aReady, aPlayer);
			if (aReady) {
				if (aPlayer.Type == PlayerType.Local) {
					// Only the first member of a fresh room runs the initial setup.
					if (CurrentRoom.PlayerCount == 1) {
						_setupInitialState();
					}
					_addExistingPlayers();
					// The bots and same-device seats that dropped with this device come back after it.
					foreach (var player in _players.ToArray()) {
						if (player != _playerLocal && player is PlayerLocal seat && !seat.Peer.IsConnected) {
							seat.connect();
						}
					}
					if (OnInitialized != null) {
						OnInitialized(true);
					}
				} else if (OnPlayerJoined != null) {
					OnPlayerJoined(aPlayer, true);
				}

				// Ready once, when every seat of the table has entered (has its actor).
				if (CurrentRoom.PlayerCount == MaxPlayers && _playerLocal.IsMaster && _players.TrueForAll(p => p.Id > 0)) {
					// Any peer can pass the count test, but only the master runs the setup, and
					// only when no seat still holds a negative pre-join id.
					_getReadyToPlay();
				}
			}
			else {
				// Failed
				if (aPlayer.Type == PlayerType.Local) {
					if (OnInitialized != null) {
						OnInitialized(false);
					}
				}
				else {
					_players.Remove(aPlayer);
					if (OnPlayerJoined != null) {
						OnPlayerJoined(aPlayer, false);
					}
				}				
			}
		}

		public void _onGameLeft(Player aPlayer)
		{
			Log.Info("GAMEPLAY: PLAYER: LEFT: {0}\n{1}", aPlayer.Id, aPlayer);
			// wasTurn must be computed before removal, because CurrentTurnPlayer searches _players
			// by corner and would find nobody afterwards. A kicked player is already out of the
			// rotation, so their leaving does not start a new turn.
			bool wasTurn = CurrentTurn != Corner.None && CurrentTurnPlayer == aPlayer && !aPlayer.IsKicked;
			_players.Remove(aPlayer);
			if (_playerLocal.Peer.IsConnected && OnPlayerLeft != null) {
				OnPlayerLeft(aPlayer);
			}
			// The turn of a player who leaves a match that is not over moves on to the next seat.
			if (wasTurn && aPlayer != _playerLocal && _playerLocal.Peer.IsConnected && _playerLocal.IsMaster && !GameOver) {
				_stopAllTimers();
				_sendTurnBeginEvent(_getNextTurnCorner());
			}
			// The seats of this device are served until the last of them has left.
			if (!_players.Exists(p => p is PlayerLocal seat && seat.Peer.IsConnected)) {
				SingletonBehaviour<TimerManager>.Instance.removeTimer(_updateTimerId);
			}

			// Only the local seat's own departure ends the session with OnShutdown; bots and
			// natives leaving do not.
			if (aPlayer.Id == _playerLocal.Id) {
				Log.Info("GAMEPLAY: GAME: SHUTDOWN: Complete!");
				if (OnShutdown != null) {
					OnShutdown();
				}
			}
		}

		public void _onGameAborted(Player aPlayer, StatusCode aCode)
		{
			Log.Info("GAMEPLAY: GAME: ABORTED: {0}\n{1}", aPlayer.Id, aPlayer);
			// The seats of this device stay for a rejoin, which keeps their actors.
			if (OnGameAborted != null) {
				OnGameAborted(aPlayer, aCode);
			}
		}

		/* Timers */

		private void _startTurnRollTimer()
		{
			// Stopping first keeps at most one roll timer pending; the stored id is how
			// _turnTimerCallback tells roll expiry from action expiry.
			_stopTurnRollTimer();
			_turnTimerRollId = SingletonBehaviour<TimerManager>.Instance.addTimer(TimerType.ONESHOT, TimerClock.GAMETIME, Constants.TurnRollDuration, null, _turnTimerCallback);
		}

		private void _stopTurnRollTimer()
		{
			if (_turnTimerRollId != -1) {
				SingletonBehaviour<TimerManager>.Instance.removeTimer(_turnTimerRollId);
				_turnTimerRollId = -1;
			}
		}

		private void _startTurnActionTimer()
		{
			_stopTurnActionTimer();
			// Shares _turnTimerCallback with the roll timer; it is started after a roll that
			// leaves a legal move.
			_turnTimerActionId = SingletonBehaviour<TimerManager>.Instance.addTimer(TimerType.ONESHOT, TimerClock.GAMETIME, Constants.TurnActionDuration, null, _turnTimerCallback);
		}

		private void _stopTurnActionTimer()
		{
			if (_turnTimerActionId != -1) {
				SingletonBehaviour<TimerManager>.Instance.removeTimer(_turnTimerActionId);
				_turnTimerActionId = -1;
			}
		}

		private void _stopAllTimers()
		{
			_stopTurnRollTimer();
			_stopTurnActionTimer();
		}

		/// <summary>
		/// Only the master starts these timers. An expired roll timer rolls on the player's behalf,
		/// and if the roll is refused because CanRoll is false the turn is forced closed. An
		/// expired action timer forces the turn closed without a move.
		/// </summary>
		private void _turnTimerCallback(long aId, object aContext)
		{
			// A disconnected device ignores late timers.
			if (!_playerLocal.Peer.IsConnected) {
				return;
			}

			if (aId == _turnTimerRollId) {
				// Roll expired
				Log.Info("GAMEPLAY: TURN: ROLL: {0}: Timer expired!", CurrentTurnPlayer.Nickname);
				if (!actionRoll()) {
					Log.Error("GAMEPLAY: TURN: ROLL: {0}: Logic error - Roll could not be initiated!", CurrentTurnPlayer.Nickname);
					_forceTurnComplete();
				}
			} else if (aId == _turnTimerActionId) {
				// Action expired
				Log.Info("GAMEPLAY: TURN: ACTION: {0}: Timer expired!", CurrentTurnPlayer.Nickname);
				_forceTurnComplete();
			}
		}
			
		/* Events to send */

		private void _sendTurnBeginEvent(Corner aTurnCorner)
		{
			// No timer of the turn before is left to act on this one.
			_stopAllTimers();
			// The player of the new turn may roll at once. The turn is stored in the room
			// properties, which CurrentTurn reads, and is also announced as an event that starts
			// the roll timer on the master.
			var turnPlayer = getPlayerForCorner(aTurnCorner);
			turnPlayer.CanRoll = true;

			// Set turn as a reliable property
			Hashtable webFlagTable = new Hashtable();
			webFlagTable.Add(Constants.PropGameCurrentTurn, (byte)aTurnCorner);
			_playerLocal.Peer.OpSetCustomPropertiesOfRoom(webFlagTable, null, Constants.EventWebFlags);

			// Send turn begin event globally
			Hashtable dataTable = new Hashtable();
			dataTable.Add(Constants.ParamCorner, (byte)aTurnCorner);
			_playerLocal.sendGlobalEvent(EventTurnBegin, dataTable);
		}

		/// <summary>
		/// Clears the player's roll flags before announcing; the master's handler then clears
		/// DiceRolls and starts the next corner.
		/// </summary>
		private void _sendTurnEndEvent()
		{
			CurrentTurnPlayer.CanRoll = false;
			CurrentTurnPlayer.CanUndoRoll = false;

			Hashtable dataTable = new Hashtable();
			dataTable.Add(Constants.ParamCorner, (byte)CurrentTurn);
			_playerLocal.sendGlobalEvent(EventTurnEnd, dataTable);
		}

		/// <summary>
		/// Bot turns end through this event instead of a turn end; it goes only to this device's
		/// own actor, where the handler raises OnBotDone if the bot still holds the turn.
		/// </summary>
		private void _sendSelfBotDoneEvent(Player aBot)
		{
			Hashtable dataTable = new Hashtable();
			dataTable.Add(Constants.ParamCorner, (byte)(aBot.Corner));
			_playerLocal.sendTargetedEvent(new int[]{_playerLocal.Id}, EventSelfBotDone, dataTable);
		}

		/// <summary>
		/// Appends the new value to a copy of the current rolls and stores the new array on the
		/// player before sending, e.g. [6] plus 4 becomes [6, 4]; the event carries the whole list.
		/// </summary>
		private void _sendDiceRollEvent(int aLatestRoll)
		{
			Corner currentTurn = CurrentTurn;
			List<int> diceRolls = new List<int>(CurrentTurnPlayer.DiceRolls);
			diceRolls.Add(aLatestRoll);

			var player = getPlayerForCorner(currentTurn);
			player.DiceRolls = diceRolls.ToArray();

			Hashtable dataTable = new Hashtable();
			dataTable.Add(Constants.ParamCorner, (byte)currentTurn);
			dataTable.Add(Constants.ParamDiceRolls, diceRolls.ToArray());
			_playerLocal.sendGlobalEvent(EventDiceRoll, dataTable);
		}

		/// <summary>
		/// Reports the index of the removed roll and the running UndoCount alongside the player's
		/// user id.
		/// </summary>
		private void _sendUndoRollEvent(int aRollUndone)
		{
			Hashtable dataTable = new Hashtable();
			dataTable.Add(Constants.ParamUserId, CurrentTurnPlayer.UserId);
			dataTable.Add(Constants.ParamCorner, (byte)CurrentTurn);
			dataTable.Add(Constants.ParamDataOne, (byte)aRollUndone);
			dataTable.Add(Constants.ParamDataTwo, CurrentTurnPlayer.UndoCount);
			_playerLocal.sendGlobalEvent(EventUndoRoll, dataTable);
		}

		/// <summary>
		/// Consumes the roll at aRollIndex and writes aNewPosition; for a joint token both halves
		/// land on the same cell. Example: rolls [6, 3], index 0, unjoined token 2 leaves rolls [3]
		/// with token 2 at aNewPosition.
		/// </summary>
		private void _sendMoveTokenEvent(int aTokenNum, int aRollIndex, int aNewPosition)
		{
			Corner currentTurn = CurrentTurn;
			List<int> diceRolls = new List<int>(CurrentTurnPlayer.DiceRolls);
			List<int> tokens = new List<int>(CurrentTurnPlayer.Tokens);

			var player = getPlayerForCorner(currentTurn);
			// jt is EmptyJointToken when the token is not joined, so isValid selects the
			// single-token branch.
			var jt = getJointTokenFor(player, aTokenNum);

			diceRolls.RemoveAt(aRollIndex); //Means the roll has been consumed afterwards
			player.DiceRolls = diceRolls.ToArray();

			if (jt.isValid()) {
				tokens[jt.First] = aNewPosition;
				tokens[jt.Second] = aNewPosition;
				player.Tokens = tokens.ToArray();
			} else {
				tokens[aTokenNum] = aNewPosition;
				player.Tokens = tokens.ToArray();
			}

			Hashtable dataTable = new Hashtable();
			dataTable.Add(Constants.ParamCorner, (byte)currentTurn);
			dataTable.Add(Constants.ParamToken, aTokenNum);
			_playerLocal.sendGlobalEvent(EventMove, dataTable);
		}

		/// <summary>
		/// Setting CanRoll to true grants the extra roll that reaching home earns; the handler then
		/// restarts the turn for the same corner unless the player has just been ranked.
		/// </summary>
		private void _sendTokenHomeEvent(int aTokenNum)
		{
			Corner currentTurn = CurrentTurn;
			var player = getPlayerForCorner(currentTurn);
			player.CanRoll = true;

			Hashtable dataTable = new Hashtable();
			dataTable.Add(Constants.ParamCorner, (byte)currentTurn);
			dataTable.Add(Constants.ParamToken, aTokenNum);
			_playerLocal.sendGlobalEvent(EventTokenHome, dataTable);
		}

		/// <summary>
		/// Only announces the pair; the caller has already written it into the player's
		/// JointTokens.
		/// </summary>
		private void _sendTokenJoinedEvent(JointToken aJT)
		{
			Corner currentTurn = CurrentTurn;
			var player = getPlayerForCorner(currentTurn);

			Hashtable dataTable = new Hashtable();
			dataTable.Add(Constants.ParamCorner, (byte)currentTurn);
			dataTable.Add(Constants.ParamDataOne, aJT.First);
			dataTable.Add(Constants.ParamDataTwo, aJT.Second);
			_playerLocal.sendGlobalEvent(EventTokenJoined, dataTable);
		}

		private void _sendTokenBrokenEvent(JointToken aJT)
		{
			Corner currentTurn = CurrentTurn;
			var player = getPlayerForCorner(currentTurn);

			Hashtable dataTable = new Hashtable();
			dataTable.Add(Constants.ParamCorner, (byte)currentTurn);
			dataTable.Add(Constants.ParamDataOne, aJT.First);
			dataTable.Add(Constants.ParamDataTwo, aJT.Second);
			_playerLocal.sendGlobalEvent(EventTokenBroken, dataTable);
		}

		/// <summary>
		/// Splits the pool of all bets: with two players rank 1 takes it all; with four, rank 1
		/// gets the floor of 75% and rank 2 the floor of 25%; every other rank gets 0. Example: bet
		/// 25 and four players make a pool of 100, so ranks 1 to 4 get 75, 25, 0 and 0.
		/// </summary>
		private int _getRewardAmountFor(int aRank)
		{
			int result = 0;
			int betPool = BetAmount * MaxPlayers;
			if (MaxPlayers == 2) {
				if (aRank == 1) {
					result = betPool;
				}
			}
			else if (MaxPlayers == 4) {
				if(aRank == 1) {
					result = (int)Math.Floor(betPool * 0.75f);
				}
				else if (aRank == 2) {
					result = (int)Math.Floor(betPool * 0.25f);
				}
			}
			return result;
		}

		/// <summary>
		/// Marking the player kicked removes them from the rotation in _getNextTurnCorner and from
		/// the active count used for later ranks. Their XP is sent with token number -1, then the
		/// rank is announced.
		/// </summary>
		private void _sendRankingEvent(Player aPlayer, int aRank, int aReward, short aXPGranted)
		{
			aPlayer.IsKicked = true; //Player is out of the game, no longer needed

			//Grant XP
			_sendXPGrantedEvent(aPlayer, -1, aXPGranted);

			//Announce ranking to the player
			Hashtable dataTable = new Hashtable();
			dataTable.Add(Constants.ParamUserId, aPlayer.UserId);
			dataTable.Add(Constants.ParamCorner, (byte)aPlayer.Corner);
			dataTable.Add(Constants.ParamDataOne, (byte)aRank);
			dataTable.Add(Constants.ParamDataTwo, aReward);
			dataTable.Add(Constants.ParamDataThree, MaxPlayers);
			dataTable.Add(Constants.ParamDataFour, aPlayer.IsBot);
			dataTable.Add(Constants.ParamDataFive, AllowProfileUpdates);
			_playerLocal.sendGlobalEvent(EventPlayerRanked, dataTable);
		}

		/// <summary>
		/// Sent as a webhook, once per player, from _sendGameReadyEvent.
		/// </summary>
		private void _sendPlayerInGameEvent(Player aPlayer)
		{
			Hashtable dataTable = new Hashtable();
			dataTable.Add(Constants.ParamUserId, aPlayer.UserId);
			dataTable.Add(Constants.ParamDataOne, aPlayer.IsBot);
			dataTable.Add(Constants.ParamDataTwo, BetAmount);
			dataTable.Add(Constants.ParamDataThree, MaxPlayers);
            dataTable.Add(Constants.ParamDataFour, AllowProfileUpdates);
			_playerLocal.sendWebhookEvent(EventPlayerInGame, dataTable);
		}

		/// <summary>
		/// Each player's webhook goes before the room-wide ready event, whose handler raises
		/// OnReady and lets the master start the first turn.
		/// </summary>
		private void _sendGameReadyEvent()
		{
			foreach (var player in _players) {
				_sendPlayerInGameEvent(player);
			}
			_playerLocal.sendGlobalEvent(EventGameReady, null);
		}

		/// <summary>
		/// The complete flag is written to the room so GameOver turns true on every peer and
		/// _getNextTurnCorner stops rotating.
		/// </summary>
		private void _sendEndGameEvent()
		{
			Hashtable webFlagTable = new Hashtable();
			webFlagTable.Add(Constants.PropGameComplete, true);
			_playerLocal.Peer.OpSetCustomPropertiesOfRoom(webFlagTable, null, Constants.EventWebFlags);
			
			_playerLocal.sendGlobalEvent(EventEndGame, null);
		}

		/// <summary>
		/// Sends the victim token, or both halves of a joint victim, back to base and frees the
		/// joint slot before announcing. Example: a victim pair of tokens 1 and 3 hit through token
		/// 3 puts both tokens at LocationBase, and the slot holding them becomes EmptyJointToken.
		/// </summary>
		private void _sendKillEvent(Player aAttacker, int aAttackToken, Player aVictim, int aVictimToken)
		{
			JointToken victimJT = getJointTokenFor(aVictim, aVictimToken);
			List<int> tokens = new List<int>(aVictim.Tokens);
			if (victimJT.isValid()) {
				tokens[victimJT.First] = Constants.LocationBase;
				tokens[victimJT.Second] = Constants.LocationBase;
				int jtIndex = getJointTokenIndexFor(aVictim, aVictimToken);
				List<JointToken> jointTokens = new List<JointToken>(aVictim.JointTokens);
				jointTokens[jtIndex] = Constants.EmptyJointToken;
				aVictim.JointTokens = jointTokens.ToArray();
			}
			else {
				tokens[aVictimToken] = Constants.LocationBase;
			}
			aVictim.Tokens = tokens.ToArray();

			Hashtable dataTable = new Hashtable();
			dataTable.Add(Constants.ParamCorner, (byte)aAttacker.Corner);
			dataTable.Add(Constants.ParamToken, (byte)aAttackToken);
			dataTable.Add(Constants.ParamTargetCorner, (byte)aVictim.Corner);
			dataTable.Add(Constants.ParamTargetToken, (byte)aVictimToken);
			_playerLocal.sendGlobalEvent(EventKill, dataTable);
		}

		/// <summary>
		/// The token number is sent as a short, so -1 from ranking XP survives the trip.
		/// </summary>
		private void _sendXPGrantedEvent(Player aPlayer, int aTokenNum, short aXP)
		{
			Hashtable dataTable = new Hashtable();
			dataTable.Add(Constants.ParamUserId, aPlayer.UserId);
			dataTable.Add(Constants.ParamCorner, (byte)aPlayer.Corner);
			dataTable.Add(Constants.ParamToken, (short)aTokenNum);
			dataTable.Add(Constants.ParamDataOne, (int)aXP);
			dataTable.Add(Constants.ParamDataTwo, aPlayer.IsBot);
			dataTable.Add(Constants.ParamDataThree, AllowProfileUpdates);
			_playerLocal.sendGlobalEvent(EventXPGranted, dataTable);
		}

		/// <summary>
		/// Chat carries the sender's corner, which receivers map back to a player.
		/// </summary>
		private void _sendChatEvent(string aMsg)
		{
			Hashtable dataTable = new Hashtable();
			dataTable.Add(Constants.ParamCorner, (byte)_playerLocal.Corner);
			dataTable.Add(Constants.ParamMsg, aMsg);
			_playerLocal.sendGlobalEvent(EventChat, dataTable);
		}

		/* Helpers */

		public JointToken getJointTokenFor(Player aPlayer, int aTokenNum)
		{
			// Returns the first pair containing the token, or EmptyJointToken when none does;
			// callers test isValid rather than null.
			JointToken result = Constants.EmptyJointToken;
			foreach (JointToken jt in aPlayer.JointTokens) {
				if (jt.containsToken(aTokenNum)) {
					result = jt;
					break;
				}
			}
			return result;
		}

		public int getJointTokenIndexFor(Player aPlayer, int aTokenNum)
		{
			// Returns -1 when the token is in no pair; _sendKillEvent calls it only after a valid
			// pair was found.
			int result = -1;
			for (int i = 0; i < aPlayer.JointTokens.Length; i++) {
				if (aPlayer.JointTokens[i].containsToken(aTokenNum)) {
					result = i;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// These lookups scan _players in order and return the first match or null; pre-join seats
		/// hold negative ids, so they never match a real actor id.
		/// </summary>
		public Player getPlayerForActorId(int aActorId)
		{
			Player result = null;
			foreach(var player in _players) {
				if (player.Id == aActorId) {
					result = player;
					break;
				}
			}
			return result;
		}

		public Player getPlayerForUserId(string aUserId)
		{
			Player result = null;
			foreach(var player in _players) {
				if (player.UserId == aUserId) {
					result = player;
					break;
				}
			}
			return result;
		}

		public Player getPlayerForCorner(Corner aCorner)
		{
			Player result = null;
			foreach(var player in _players) {
				if (player.Corner == aCorner) {
					result = player;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Guards event handlers against corners with no player and token numbers outside the
		/// player's Tokens array.
		/// </summary>
		private bool _isValidTokenFor(Player aPlayer, int aToken)
		{
			return (aPlayer != null && aPlayer.Tokens != null && aToken >= 0 && aToken < aPlayer.Tokens.Length);
		}

		/// <summary>
		/// These position tests index Tokens directly, so the token number must lie within the
		/// array.
		/// </summary>
		public bool isTokenAtHome(Player aPlayer, int aToken)
		{
			return (aPlayer.Tokens[aToken] == Constants.LocationHome);
		}

		public bool isTokenOnPath(Player aPlayer, int aToken)
		{
			return (aPlayer.Tokens[aToken] >= Constants.LocationPathBegin && aPlayer.Tokens[aToken] <= Constants.LocationPathEnd);
		}

		public bool isTokenOnHomePath(Player aPlayer, int aToken)
		{
			// The home path runs from LocationHomePathBegin up to, but not including,
			// LocationHome.
			return(aPlayer.Tokens[aToken] >= Constants.LocationHomePathBegin && aPlayer.Tokens[aToken] < Constants.LocationHome);
		}			

		public bool isTokenAtBase(Player aPlayer, int aToken)
		{
			return (aPlayer.Tokens[aToken] == Constants.LocationBase);
		}

		public bool isTokenOnStaticSafe(Player aPlayer, int aToken)
		{
			return ( Constants.LocationSafes.Contains( aPlayer.Tokens[aToken] ) );
		}

		/// <summary>
		/// Tries every roll index against every token and stops at the first legal move; with no
		/// rolls the outer loop does not run and the result is false.
		/// </summary>
		public bool isMoveAvailable(Player aPlayer)
		{
			for (int i = 0; i < aPlayer.DiceRolls.Length; i++) {
				for (int j = 0; j < aPlayer.Tokens.Length; j++) {
					if (getMove(aPlayer, j, i) != -1) {
						return true;
					}
				}	
			}
			return false;
		}

		/* Gameplay Actions */

		public void actionChat(string aMsg)
		{
			// Links are sent whole; other messages are cut to MaxChatMessageSize.
			if (!aMsg.StartsWith ("http://") && !aMsg.StartsWith ("https://")) {
				aMsg = GenericHelpers.getTruncatedString (aMsg, Constants.MaxChatMessageSize);
			}
			_sendChatEvent(aMsg);
		}

		/// <summary>
		/// Only the master judges a kill. Both tokens must be on the main path; a joint victim
		/// needs a joint attacker; a victim on a safe token is protected unless both are joint. A
		/// successful kill adds to the attacker's Kills, sends the victim home to base and grants
		/// XP.
		/// </summary>
		public bool actionTryKill(Player aAttacker, int aAttackToken, Player aVictim, int aVictimToken)
		{
			if (!_playerLocal.IsMaster) {
				return false;
			}

			Log.Info("GAMEPLAY: ACTION: TRYKILL: {0}:{1} going after {2}:{3}", aAttacker.Nickname, aAttackToken, aVictim.Nickname, aVictimToken);

			//Make sure both tokens here are in an attackable place
			if (!isTokenOnPath(aAttacker, aAttackToken) || !isTokenOnPath(aVictim, aVictimToken)) {
				return false;
			}

			//Make sure if the victim token is in joint state, so is the attacker token
			JointToken attackerTwins = getJointTokenFor(aAttacker, aAttackToken);
			JointToken victimTwins = getJointTokenFor(aVictim, aVictimToken);
			if (victimTwins.isValid() && !attackerTwins.isValid()) {
				return false;
			}
			bool areBothJoint = (victimTwins.isValid() && attackerTwins.isValid());

			//Make sure if the victim token is on safe tokens list, only a joint token against a joint token can kill it
			int[] safeTokens = GenericHelpers.getSafeTokens(this, aVictim);
			Log.Debug("GAMEPLAY: ACTION: TRY-KILL: victim={0} safeTokens={1}", aVictim.Nickname, JsonConvert.SerializeObject(safeTokens));
			if (!areBothJoint && safeTokens.Contains(aVictimToken)) {
				return false;
			}

			Log.Info("GAMEPLAY: ACTION: TRYKILL: {0}:{1} attacking {2}:{3}", aAttacker.Nickname, aAttackToken, aVictim.Nickname, aVictimToken);

			// Kills is what isEntryToHomeAllowed checks, so the first kill opens the home path in
			// Quick and Master games.
			aAttacker.Kills = aAttacker.Kills + 1;
			_sendKillEvent(aAttacker, aAttackToken, aVictim, aVictimToken);
			_sendXPGrantedEvent(aAttacker, aAttackToken, Constants.XPOnKill);
			return true;
		}

		/// <summary>
		/// Returns false when the current player may not roll. The value is then biased: with more
		/// than two tokens in base and no repeat roll yet this turn, a draw below 50 forces a 6 and
		/// otherwise the value comes from Range(1, 5). In four-player games, when the value would
		/// allow a kill and a second draw reaches 25, it is redrawn until it differs.
		/// </summary>
		public bool actionRoll()
		{
			var player = CurrentTurnPlayer;

			if (!player.CanRoll) {
				return false;
			}

			int rolledValue = Helpers.Range(_rng, 1, 6);
			if (GenericHelpers.getTokensInBase(player) > 2 && !player.DiceRolls.Contains(Constants.DiceRollRepeat)) {
				rolledValue = Helpers.Range(_rng, 1, 100) < 50 ? 6 : Helpers.Range(_rng, 1, 5);
			}

			if (MaxPlayers == 4 && Helpers.Range(_rng, 1, 100) >= 25 && GenericHelpers.CanKillWithThisRoll(this, player, rolledValue)) {
				// Avoid killing the enemy
				int alternativeRolledValue = rolledValue;
				do {
					alternativeRolledValue = Helpers.Range(_rng, 1, 6);
				} while (alternativeRolledValue == rolledValue);
				rolledValue = alternativeRolledValue;
			}

			Log.Info("GAMEPLAY: ACTION: ROLL: {0}: Rolled {1}", player.Nickname, rolledValue);
			// Any value other than DiceRollRepeat closes rolling and opens one undo; a repeat
			// leaves CanRoll true, so the master's dice handler starts the same corner's turn
			// again.
			if (rolledValue != Constants.DiceRollRepeat) {
				player.CanRoll = false;
				player.CanUndoRoll = true;
			}
			_sendDiceRollEvent(rolledValue);
			return true;
		}

		/// <summary>
		/// Removes only the newest roll, once per roll, because CanUndoRoll is cleared here and set
		/// again only by another non-repeat roll. Example: rolls [6, 4] become [6] and index 1 is
		/// reported; the master then restarts the turn so the player can roll again.
		/// </summary>
		public bool actionUndoRoll()
		{
			var player = CurrentTurnPlayer;
			Log.Info("GAMEPLAY: ACTION: UNDO-ROLL: {0}: Checking if undo is possible...\n{1}", player.Nickname, player);

			if (!player.CanUndoRoll) {
				return false;
			}

			// HasRolls guards an empty list, where RemoveAt(-1) would throw.
			if (!player.HasRolls) {
				return false;
			}

			player.UndoCount++;

			List<int> diceRolls = new List<int>(player.DiceRolls);
			int lastIndex = (diceRolls.Count - 1);
			diceRolls.RemoveAt(lastIndex);
			player.DiceRolls = diceRolls.ToArray();
			player.CanUndoRoll = false;

			Log.Info("GAMEPLAY: ACTION: UNDO-ROLL: {0}: Undoing last roll => index={1}", player.Nickname, lastIndex);
			_sendUndoRollEvent(lastIndex);
			return true;
		}

		/// <summary>
		/// Quick and Master games keep tokens circling the path until the player has at least one
		/// kill; other types always allow home entry.
		/// </summary>
		public bool isEntryToHomeAllowed(Player aPlayer)
		{
			bool result = true;
			if (_type == GameType.Quick || _type == GameType.Master) {
				//Not allowed until at least one kill has been scored
				if (aPlayer.Kills == 0) {
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the destination cell of the token under the given roll, or -1 when the move is
		/// illegal. Token numbers are limited to 0 to 3 whatever the Tokens array length.
		/// </summary>
		public int getMove(Player aPlayer, int aTokenNum, int aRollIndex)
		{
			if (aTokenNum < 0 || aTokenNum > 3) {
				Log.Error("GAMEPLAY: GET-MOVE: Token number is invalid => {0}", aTokenNum);
				return -1;
			}
			if (aRollIndex < 0 || aRollIndex >= aPlayer.DiceRolls.Length) {
				Log.Error("GAMEPLAY: GET-MOVE: Roll index is invalid => {0}", aRollIndex);
				return -1;
			}

			int tokenPosition = aPlayer.Tokens[aTokenNum];
			int diceRoll = aPlayer.DiceRolls[aRollIndex];
			JointToken jt = getJointTokenFor(aPlayer, aTokenNum);

			// Sanity checks:
			// - Roll is not a 6 and token is in base, or
			// - Token is a part of joint token and roll is not even
			if (tokenPosition == Constants.LocationBase && diceRoll != Constants.DiceRollExit) {
				return -1;
			}

			if (jt.isValid()) {
				if ( !Constants.DiceRollsForJointTokens.Contains(diceRoll) ) {
					return -1;
				}
				// A joint pair moves half the roll; the shift turns a 4 into 2, so the pair moves
				// two cells.
				diceRoll = (diceRoll >> 1);
			}

			bool isHomeEntryAllowed = isEntryToHomeAllowed(aPlayer);
			int newPosition = (tokenPosition + diceRoll);

			// Example: a token two cells before LocationPathEnd with roll 5 overshoots by 3; with
			// home entry it gains one more cell, and without it LocationPathEnd is subtracted so
			// it wraps to cell 3.
			if (tokenPosition < Constants.LocationHomePathBegin && (tokenPosition + diceRoll) > Constants.LocationPathEnd) {
				// Token is roaming past the end of the path
				if (isHomeEntryAllowed) {
					newPosition += 1; // This is because the last track in path (i.e. 50) only acts as a marker for home path
				} else {
					newPosition -= Constants.LocationPathEnd; // Token keeps roaming around the path
				}
			}

			// Rule => If roll is 6 and the token is still at base, force the move to path begin
			bool isRollSix = (diceRoll == Constants.DiceRollExit); //Already divided by 2 because joint
			// Leaving base ignores the computed sum and always lands on LocationPathBegin.
			bool isBaseExit = tokenPosition == Constants.LocationBase && isRollSix;
			if (isBaseExit) {
				newPosition = Constants.LocationPathBegin;
			}

			if (!isBaseExit) {
				// Master games also reject a landing the game state reports as blocked by a joint
				// token; base exits skip this test.
				if(_type == GameType.Master && GameState.isBlockedByJointToken(aPlayer, aTokenNum, newPosition)) {
					return -1;
				}
			}

			if (isBaseExit) {
				Log.Info("GAMEPLAY: GET-MOVE: BASE-EXIT: token={0} roll={1} oldPos={2} newPos={3} homeAllowed={4}\n{5}", aTokenNum, diceRoll, tokenPosition, newPosition, isHomeEntryAllowed, aPlayer);
				return newPosition;
			}

			// An exact landing on LocationHome is legal; overshooting home falls through to -1.
			if (newPosition == Constants.LocationHome) {
				Log.Info("GAMEPLAY: GET-MOVE: HOME: token={0} roll={1} oldPos={2} newPos={3} homeAllowed={4}\n{5}", aTokenNum, diceRoll, tokenPosition, newPosition, isHomeEntryAllowed, aPlayer);
				return newPosition;
			}

			// Normal moves need a token above 0 and a destination short of home.
			if (tokenPosition > 0 && newPosition < Constants.LocationHome) {
				Log.Info("GAMEPLAY: GET-MOVE: NORMAL: token={0} roll={1} oldPos={2} newPos={3} homeAllowed={4}\n{5}", aTokenNum, diceRoll, tokenPosition, newPosition, isHomeEntryAllowed, aPlayer);
				return newPosition;
			}

			return -1;
		}

		/// <summary>
		/// Returns the new position after moving the current player's token, or -1 with rolls and
		/// tokens left untouched.
		/// </summary>
		public int actionMoveToken(int aTokenNum, int aRollIndex)
		{
			var player = CurrentTurnPlayer;
			int newPos = getMove(player, aTokenNum, aRollIndex);
			if (newPos != -1) {
				Log.Info("GAMEPLAY: ACTION: MOVE: token={0} rollIndex={1} newPos={2}", aTokenNum, aRollIndex, newPos);
				_sendMoveTokenEvent(aTokenNum, aRollIndex, newPos);
			}
			return newPos;
		}

		/// <summary>
		/// Clears the turn's rolls. A bot's turn ends through the self bot-done event; any other
		/// player's turn ends with a turn end event, which moves play on.
		/// </summary>
		private void _forceTurnComplete() {
			CurrentTurnPlayer.CanRoll = false;
			CurrentTurnPlayer.DiceRolls = Constants.EmptyIntArray;
			if (CurrentTurnPlayer.IsBot) {
				_onBotDone(CurrentTurnPlayer);
			} else {
				_stopAllTimers();
				_sendTurnEndEvent();
			}
		}
			
		/// <summary>
		/// Only a seat on this device may end its turn this way; timers stop before the turn end so
		/// no expiry fires during the handoff.
		/// </summary>
		public void actionTurnComplete()
		{
			var player = CurrentTurnPlayer;
			if (!player.IsLocal) {
				Log.Warning("GAMEPLAY: ACTION: TURN: {0}: Player is not local!", player.Corner);
				return;
			}

			Log.Info("GAMEPLAY: ACTION: TURN: {0}: Requesting completion...", player.Corner);
			_stopAllTimers();
			_sendTurnEndEvent();
		}

		/* Bot handling */

		private bool _checkVictoryFor(Player aPlayer)
		{
			// Quick games are won with one token home; other types need all TokenTotal tokens. The
			// test is equality, so it is true at the moment the last needed token arrives.
			int tokensInHome = GenericHelpers.getTokensInHome(aPlayer);
			int victoryCriteria = Constants.TokenTotal;
			if (_type == GameType.Quick) {
				victoryCriteria = 1;
			}
			if (tokensInHome == victoryCriteria) {
				Log.Info("GAMEPLAY: VICTORY: CHECK: {0}: Done => tokensInHome={1}", aPlayer.Nickname, tokensInHome);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Non-bot callers get only a warning and nothing is sent.
		/// </summary>
		public void _onBotDone(Player aPlayer)
		{
			if (aPlayer.IsBot) {

				Log.Info("GAMEPLAY: BOT: TURN-COMPLETE: Bot logic has run it's course => {0}\n{1}", aPlayer.Id, aPlayer);
				_sendSelfBotDoneEvent(aPlayer);

			} else {

				Log.Warning("GAMEPLAY: BOT: TURN-COMPLETE: Non-bot player should not call this method => {0}\n{1}", aPlayer.Id, aPlayer);

			}
		}

		/* Receive handler */

		public void _onGameEvent(Player aPlayer, EventData aEvent)
		{
			// The whole event is serialised to the debug log on every call, before the connection
			// check.
			Log.Debug("GAMEPLAY: EVENT: {0}: {1}: {2}: Data =>\n{3}", aPlayer.Type, aPlayer.Id, aEvent.Code, JsonConvert.SerializeObject(aEvent));

			// Game events
			if (!_playerLocal.Peer.IsConnected) {
				// Nothing is processed once the local peer drops, including events for bot seats
				// on the same device.
				return;
			}
				
			byte eventCode = aEvent.Code;
			// Each case raises its C# event on every peer, while only the master advances play
			// (turns, timers, joins, ranking), so other peers just mirror.
			switch (eventCode)
			{
				case EventGameReady:
				{
					Log.Info("GAMEPLAY: EVENT: READY =>\n{0}", JsonConvert.SerializeObject(this));
					if (OnReady != null) {
						OnReady();
					}
					// CurrentTurn is None at this point in a fresh game, so the first turn goes to
					// BottomLeft or the next seated corner after it.
					if (_playerLocal.IsMaster) {
						Corner nextTurnCorner = _getNextTurnCorner();
						if (nextTurnCorner != Corner.None) {
							_sendTurnBeginEvent(nextTurnCorner);
						}
					}
					break;
				}
				case EventTurnBegin:
				{
					Hashtable dataTable = (Hashtable) aEvent.Parameters[(byte)ParameterKey.CustomData];
					// Corners travel as bytes and are cast back to Corner.
					Corner newTurnCorner = (Corner)(byte)dataTable[Constants.ParamCorner];

					Player currentPlayer = getPlayerForCorner(newTurnCorner);
					if (currentPlayer == null) {
						Log.Warning("GAMEPLAY: EVENT: TURN: BEGIN: No player for corner => {0}", newTurnCorner);
						break;
					}
					Log.Info("GAMEPLAY: EVENT: TURN: BEGIN: {0}: {1} => {2}", newTurnCorner, currentPlayer.Id, currentPlayer.Nickname);

					if (OnTurnBegin != null) {
						OnTurnBegin(currentPlayer);
					}

					// The roll timer runs only on the master, which restarts it for every turn
					// begin, including extra rolls.
					if (_playerLocal.IsMaster) {
						_startTurnRollTimer();
					}
					break;
				}
				case EventTurnEnd:
				{
					Hashtable dataTable = (Hashtable) aEvent.Parameters[(byte)ParameterKey.CustomData];
					Corner endTurnCorner = (Corner)(byte)dataTable[Constants.ParamCorner];

					Player endPlayer = getPlayerForCorner(endTurnCorner);
					if (endPlayer == null) {
						Log.Warning("GAMEPLAY: EVENT: TURN: END: No player for corner => {0}", endTurnCorner);
						break;
					}
					Log.Info("GAMEPLAY: EVENT: TURN: END: {0}: {1} => {2}", endTurnCorner, endPlayer.Id, endPlayer.Nickname);

					if (OnTurnEnd != null) {
						OnTurnEnd(endPlayer);
					}
					// Leftover rolls are cleared on every peer so this player's next turn starts
					// empty.
					endPlayer.DiceRolls = Constants.EmptyIntArray;

					if (_playerLocal.IsMaster) {
						Corner nextTurnCorner = _getNextTurnCorner();
						if (nextTurnCorner != Corner.None) {
							_sendTurnBeginEvent(nextTurnCorner);
						}
					}
					break;
				}
				case EventDiceRoll:
				{
					Hashtable dataTable = (Hashtable) aEvent.Parameters[(byte)ParameterKey.CustomData];
					Corner rollCorner = (Corner)(byte)dataTable[Constants.ParamCorner];
					int[] diceRolls = (int[])dataTable[Constants.ParamDiceRolls];

					Player rollPlayer = getPlayerForCorner(rollCorner);
					if (rollPlayer == null) {
						Log.Warning("GAMEPLAY: EVENT: TURN: DICEROLL: No player for corner => {0}", rollCorner);
						break;
					}
					Log.Info("GAMEPLAY: EVENT: TURN: DICEROLL: {0}: {1} => {2}\n{3}", rollCorner, rollPlayer.Id, rollPlayer.Nickname, JsonConvert.SerializeObject(rollPlayer.DiceRolls));

					if (OnDiceRolled != null) {
						// The index given is that of the newest roll in the player's list.
						OnDiceRolled(rollPlayer, rollPlayer.DiceRolls.Length - 1);
					}

					if(_playerLocal.IsMaster) {
						// The roll timer is cancelled; then the turn is either cancelled by a
						// triple repeat, restarted for a repeat roll, or, when a move exists,
						// given an action timer.
						_stopAllTimers();

						// Triple repeat dice roll check
						if (rollPlayer.DiceRolls.Length >= 3 && GenericHelpers.IsTripleRoll6Repeat(rollPlayer)) {
							Log.Info("GAMEPLAY: ACTION: ROLL: {0}: Triple Repeat - Cancelling turn!", rollPlayer.Nickname);
							_forceTurnComplete();
						}
							
						else if (rollPlayer.CanRoll) {
							// A repeat roll left CanRoll true, so the same corner's turn begins
							// again and its roll timer restarts.
							Log.Info("GAMEPLAY: EVENT: TURN: DICEROLL: {0}: {1} => {2}\nRolled 6; giving another turn...", rollCorner, rollPlayer.Id, rollPlayer.Nickname);
							_sendTurnBeginEvent(CurrentTurn);
						}
						else if (isMoveAvailable(rollPlayer)) {
							_startTurnActionTimer();
						}
					}
					break;
				}
				case EventUndoRoll:
				{
					Hashtable dataTable = (Hashtable) aEvent.Parameters[(byte)ParameterKey.CustomData];
					Corner undoRollCorner = (Corner)(byte)dataTable[Constants.ParamCorner];
					byte rollUndone = (byte)dataTable[Constants.ParamDataOne];

					Player undoRollPlayer = getPlayerForCorner(undoRollCorner);
					if (undoRollPlayer == null) {
						Log.Warning("GAMEPLAY: EVENT: TURN: UNDOROLL: No player for corner => {0}", undoRollCorner);
						break;
					}
					Log.Info("GAMEPLAY: EVENT: TURN: UNDOROLL: {0}: {1} => {2}: undone={3}\n{4}", undoRollCorner, undoRollPlayer.Id, undoRollPlayer.Nickname, rollUndone, JsonConvert.SerializeObject(undoRollPlayer.DiceRolls));

					if (OnRollUndone != null) {
						OnRollUndone(undoRollPlayer, rollUndone);
					}

					if (_playerLocal.IsMaster) {
						// Restarting the same corner's turn sets CanRoll again, so the undone roll
						// can be rolled afresh.
						_sendTurnBeginEvent(undoRollCorner);
					}
					break;
				}
				case EventMove:
				{
					Hashtable dataTable = (Hashtable) aEvent.Parameters[(byte)ParameterKey.CustomData];
					Corner moveCorner = (Corner)(byte)dataTable[Constants.ParamCorner];
					int tokenNum = (int)dataTable[Constants.ParamToken];

					Player movePlayer = getPlayerForCorner(moveCorner);
					if (!_isValidTokenFor(movePlayer, tokenNum)) {
						Log.Warning("GAMEPLAY: EVENT: ACTION: MOVE: Invalid move data => corner={0} token={1}", moveCorner, tokenNum);
						break;
					}
					// The sender already stored the new position, so it is read from Tokens rather
					// than from the event.
					int tokenNewPos = movePlayer.Tokens[tokenNum];
					bool hasReachedHome = isTokenAtHome(movePlayer, tokenNum);
					// Reaching home grants another roll on the master's copy of the player.
					if (_playerLocal.IsMaster && hasReachedHome) {
						movePlayer.CanRoll = true;
					}

					Log.Info("GAMEPLAY: EVENT: ACTION: MOVE: {0}: {1} => {2}: token={3} pos={4} reachedHome={5}", moveCorner, movePlayer.Id, movePlayer.Nickname, tokenNum, tokenNewPos, hasReachedHome);

					if (OnMoveToken != null) {
						OnMoveToken(movePlayer, tokenNum);
					}

					if (_playerLocal.IsMaster) {
						if (_type == GameType.Master) {
							// In master mode, when a normal token moves, they join twins if available
							// If the move takes the token home, no join happens

							// After movement to a new position, check if there's two tokens on the new position
							// If so, they become twins right away

							bool isStatic = isTokenOnStaticSafe(movePlayer, tokenNum);
							bool isHomePath = isTokenOnHomePath(movePlayer, tokenNum);

							if (!hasReachedHome) {
								if (getJointTokenFor(movePlayer, tokenNum).isValid()) {
									// This token is already in a joint token
									// Break the joint if the current token is moving onto a safe position, or if it's moving to a home path
									if (isStatic || isHomePath) {
										// Remove it!
										List<JointToken> jointTokens = new List<JointToken>(movePlayer.JointTokens);
										// The changed entry is written back into the list and the
										// whole array stored on the player; First and Second of -1
										// mark the slot free.
										for (int i = 0; i < jointTokens.Count; i++) {
											JointToken jt = jointTokens[i];
											if (jointTokens[i].containsToken(tokenNum)) {
												Log.Warning("GAMEPLAY: JOINT-TOKEN: BREAK: Breaking joint token => first={0} second={1}", jt.First, jt.Second);
												JointToken lastJT = jt;
												jt.First = jt.Second = -1;
												jointTokens[i] = jt;
												movePlayer.JointTokens = jointTokens.ToArray();

												_sendTokenBrokenEvent(lastJT);
												break;
											}
										}
									}
								}
								else {
									// This code could become slow when there are more tokens in master mode
									int[] others = GenericHelpers.getTokensOnSameCell(this, movePlayer, tokenNum);
									// Pairs the moved token with the first other token on the
									// cell, others[0], in the first free slot; when no slot is
									// free no join happens.
									if (others.Length > 0 && !isStatic && !isHomePath) {
										// Join them
										List<JointToken> jointTokens = new List<JointToken>(movePlayer.JointTokens);
										for (int i = 0; i < jointTokens.Count; i++) {
											JointToken jt = jointTokens[i];
											if (!jt.isValid()) {
												jt.First = tokenNum;
												jt.Second = others[0];
												Log.Warning("GAMEPLAY: JOINT-TOKEN: CREATE: Creating new joint token => first={0} second={1}", jt.First, jt.Second);
												jointTokens[i] = jt;
												movePlayer.JointTokens = jointTokens.ToArray();

												_sendTokenJoinedEvent(jt);
												break;
											}
										}
									}
								}
							}
						}

						if (hasReachedHome) {
							// If the player reaches a victory state
							// Count the number of home tokens and announce the
							// rankings accordingly, and stop the game if necessary

							List<Player> activePlayers = new List<Player>();
							// Active players are counted before this move's winner is kicked, so
							// the count includes the mover.
							foreach(var player in _players) {
								if (!player.IsKicked) {
									activePlayers.Add(player);
								}
							}

							bool isWinner = _checkVictoryFor(movePlayer);
							if (isWinner) {
								//Suspend player
								movePlayer.IsKicked = true;
							}

							// Home and XP events go out before ranking, so receivers see the token
							// arrive before the rank.
							_sendTokenHomeEvent(tokenNum);
							_sendXPGrantedEvent(movePlayer, tokenNum, Constants.XPOnHome);

							if (isWinner) {
								//Determine reward and ranking
								short[] rankXP = null;
								// The rank XP table follows table size; the constructor allows
								// only 2 or 4, so one of them applies.
								if (MaxPlayers == 2) {
									rankXP = Constants.XPOnRank2P;
								} else if (MaxPlayers == 4) {
									rankXP = Constants.XPOnRank4P;
								}

								int activePlayerCount = activePlayers.Count;
								// Rank is seats minus active players plus one. Example: with four
								// seats all active, the first winner gets rank 1; with two still
								// active, the mover gets rank 3 and the other remaining player
								// rank 4, which ends the game. With two seats, the winner takes
								// rank 1 and the other player rank 2.
								int newRank = (MaxPlayers - activePlayerCount + 1);
								_sendRankingEvent(movePlayer, newRank, _getRewardAmountFor(newRank), rankXP[newRank - 1]);

								if (activePlayerCount == 2) {
									//After this move, the last remaining active player is ranked automatically
									var winner = activePlayers.Find(p => p.Id != movePlayer.Id);
									int winnerRank = newRank + 1;
									_sendRankingEvent(winner, winnerRank, _getRewardAmountFor(winnerRank), rankXP[winnerRank - 1]);
									_sendEndGameEvent();
								}
							}
						}
					}
					break;
				}
				case EventTokenJoined:
				{
					Hashtable dataTable = (Hashtable) aEvent.Parameters[(byte)ParameterKey.CustomData];
					Corner joinCorner = (Corner)(byte)dataTable[Constants.ParamCorner];
					int first = (int)dataTable[Constants.ParamDataOne];
					int second = (int)dataTable[Constants.ParamDataTwo];

					Player player = getPlayerForCorner(joinCorner);
					if (!_isValidTokenFor(player, first) || !_isValidTokenFor(player, second)) {
						Log.Warning("GAMEPLAY: EVENT: TOKEN: JOINED: Invalid data => corner={0} first={1} second={2}", joinCorner, first, second);
						break;
					}
					Log.Info("GAMEPLAY: EVENT: TOKEN: JOINED: {0}: {1} => {2}: first={3} second={4}", joinCorner, player.Id, player.Nickname, first, second);

					if (OnTokenJoined != null) {
						OnTokenJoined(player, first, second);
					}
					break;
				}
				case EventTokenBroken:
				{
					Hashtable dataTable = (Hashtable) aEvent.Parameters[(byte)ParameterKey.CustomData];
					Corner brokeCorner = (Corner)dataTable[Constants.ParamCorner];
					int first = (int)dataTable[Constants.ParamDataOne];
					int second = (int)dataTable[Constants.ParamDataTwo];

					Player player = getPlayerForCorner(brokeCorner);
					if (!_isValidTokenFor(player, first) || !_isValidTokenFor(player, second)) {
						Log.Warning("GAMEPLAY: EVENT: TOKEN: BROKEN: Invalid data => corner={0} first={1} second={2}", brokeCorner, first, second);
						break;
					}
					Log.Info("GAMEPLAY: EVENT: TOKEN: BROKEN: {0}: {1} => {2}: first={3} second={4}", brokeCorner, player.Id, player.Nickname, first, second);

					if (OnTokenBroken != null) {
						OnTokenBroken(player, first, second);
					}
					break;
				}
				case EventTokenHome:
				{
					Hashtable dataTable = (Hashtable) aEvent.Parameters[(byte)ParameterKey.CustomData];
					Corner homeCorner = (Corner)(byte)dataTable[Constants.ParamCorner];
					int tokenNum = (int)dataTable[Constants.ParamToken];

					Player homePlayer = getPlayerForCorner(homeCorner);
					if (!_isValidTokenFor(homePlayer, tokenNum)) {
						Log.Warning("GAMEPLAY: EVENT: ACTION: HOME: Invalid data => corner={0} token={1}", homeCorner, tokenNum);
						break;
					}
					Log.Info("GAMEPLAY: EVENT: ACTION: HOME: {0}: {1} => {2}: token={3}", homeCorner, homePlayer.Id, homePlayer.Nickname, tokenNum);

					if (OnTokenHome != null) {
						OnTokenHome(homePlayer, tokenNum);
					}

					// The extra roll from reaching home is given by restarting this corner's turn,
					// except for a player just ranked and kicked.
					if(_playerLocal.IsMaster && !homePlayer.IsKicked)
						_sendTurnBeginEvent(homeCorner);
					break;
				}
				case EventKill:
				{
					Hashtable dataTable = (Hashtable) aEvent.Parameters[(byte)ParameterKey.CustomData];
					Corner attackerCorner = (Corner)dataTable[Constants.ParamCorner];
					byte attackToken = (byte)dataTable[Constants.ParamToken];
					Corner victimCorner = (Corner)dataTable[Constants.ParamTargetCorner];
					byte victimToken = (byte)dataTable[Constants.ParamTargetToken];

					Player attacker = getPlayerForCorner(attackerCorner);
					Player victim = getPlayerForCorner(victimCorner);
					if (!_isValidTokenFor(attacker, attackToken) || !_isValidTokenFor(victim, victimToken)) {
						Log.Warning("GAMEPLAY: EVENT: ACTION: KILL: Invalid data => {0}:{1} {2}:{3}", attackerCorner, attackToken, victimCorner, victimToken);
						break;
					}
					Log.Info("GAMEPLAY: EVENT: ACTION: KILL: {0}:{1} killed {2}:{3}", attacker.Nickname, attackToken, victim.Nickname, victimToken);

					if (OnKillToken != null) {
						OnKillToken(attacker, attackToken, victim, victimToken);
					}

					if (_playerLocal.IsMaster) {
						_sendTurnBeginEvent(attackerCorner); //Give turn back to the killer
					}
					break;
				}
				case EventXPGranted:
                {
                    Hashtable dataTable = (Hashtable)aEvent.Parameters[(byte)ParameterKey.CustomData];
                    Corner playerCorner = (Corner)dataTable[Constants.ParamCorner];
                    short tokenNum = (short)dataTable[Constants.ParamToken];
                    int xp = (int)dataTable[Constants.ParamDataOne];

					Player player = getPlayerForCorner(playerCorner);
					if (player == null) {
						Log.Warning("GAMEPLAY: EVENT: XP-GRANTED: No player for corner => {0}", playerCorner);
						break;
					}
					Log.Info("GAMEPLAY: EVENT: XP-GRANTED: {0}:{1} got {2} XP", player.Nickname, tokenNum, xp);

					if (OnXPGranted != null) {
						OnXPGranted(player, tokenNum, xp);
					}
					break;
				}
				case EventPlayerRanked:
				{
					Hashtable dataTable = (Hashtable) aEvent.Parameters[(byte)ParameterKey.CustomData];
                    Corner playerCorner = (Corner)dataTable[Constants.ParamCorner];
					byte rank = (byte)dataTable[Constants.ParamDataOne];
					int reward = (int)dataTable[Constants.ParamDataTwo];

					Player player = getPlayerForCorner(playerCorner);
					if (player == null) {
						Log.Warning("GAMEPLAY: EVENT: RANKING: No player for corner => {0}", playerCorner);
						break;
					}
					Log.Info("GAMEPLAY: EVENT: RANKING: {0}: rank={1} reward={2}", player.Nickname, rank, reward);

					if (OnPlayerRanked != null) {
						OnPlayerRanked(player, rank, reward);
					}
					break;
				}
				case EventEndGame:
				{
					Log.Info("GAMEPLAY: EVENT: ENDGAME: Game complete!");
					if (OnEndGame != null) {
						OnEndGame();
					}
					break;
				}
				case EventChat:
				{
					Hashtable dataTable = (Hashtable) aEvent.Parameters[(byte)ParameterKey.CustomData];
					Corner playerCorner = (Corner)dataTable[Constants.ParamCorner];
					string msg = (string)dataTable[Constants.ParamMsg];

					Player player = getPlayerForCorner(playerCorner);
					if (player == null) {
						Log.Warning("GAMEPLAY: EVENT: ACTION: CHAT: No player for corner => {0}", playerCorner);
						break;
					}
					Log.Info("GAMEPLAY: EVENT: ACTION: CHAT: {0} said '{1}'", player.Nickname, msg);

					if (OnChatMessage != null) {
						OnChatMessage(player, msg);
					}
					break;
				}
				case EventSelfBotDone:
				{
					Hashtable dataTable = (Hashtable) aEvent.Parameters[(byte)ParameterKey.CustomData];
					Corner botCorner = (Corner)dataTable[Constants.ParamCorner];
					Player bot = getPlayerForCorner(botCorner);

					// A notice for a corner that no longer holds the turn is ignored.
					if (CurrentTurn != botCorner || bot == null) {
						break;
					}

					Log.Info("GAMEPLAY: EVENT: BOT-DONE: Local bot {0} is done with it's turn!", bot.Nickname);
					if (OnBotDone != null) {
						OnBotDone(bot);
					}
					break;
				}
			}
		}
	}
}
