/*
 * Represents a seat on this device that owns its own Photon peer. Its game state (team, corner,
 * tokens, rolls, kills and flags) is kept as custom properties of the peer's actor. Connecting
 * fetches a token, connects the peer and wires its callbacks, which forward connection, room and
 * event news to the GameplayManager. Entering a room assigns the actor id, picks a display name
 * and avatar by seat type and game type, and then resets all gameplay properties before reporting
 * the join. Room creation, matchmaking, rejoin and event sending are thin wrappers over the peer's
 * operations. PlayerBot builds on this class and replaces its connect.
 */
using System;
using Newtonsoft.Json;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using GaltaRio.LudoParty;
using GaltaRio.ToolBox.Accounts;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Utilities.Logger;
using GaltaRio.ToolBox.Common.Utilities.Timer;
using GaltaRio.ToolBox.Photon;

namespace GaltaRio.Ludo.Gameplay
{
    public class PlayerLocal : Player
    {
        #region Members

        /// <summary>
        /// Name and avatar stay empty until _onGameEntered assigns them.
        /// </summary>
        string _avatar = string.Empty;
        string _nickname = string.Empty;

        /// <summary>
        /// Each seat owns its own peer, so every bot connects to the room as a separate actor.
        /// </summary>
        protected ToolBox.Photon.Player _peer = new ToolBox.Photon.Player();

        #endregion

        #region Ctor

        public PlayerLocal(GameplayManager aManager) : base(aManager)
        {
            _type = PlayerType.Local;

            // IsBot is set to false before any connect so the property exists from the start;
            // PlayerBot overwrites it with true.
            Hashtable tData = new Hashtable();
            tData.Add(Constants.PropPlayerIsBot, false);
            _peer.LocalPlayer.SetCustomProperties(tData);
        }

        #endregion

        #region Public properties

        // Inherited properties
        public override string Avatar => _avatar;
        public override string Nickname => _nickname;
        public override string UserId => _peer.UserId;

        // Local only properties
        [JsonIgnore]
        public ToolBox.Photon.Player Peer => _peer;
        [JsonIgnore]
        public Room CurrentRoom => _peer.CurrentRoom;

        // Inherited properties
        public override Team Team
        {
            // The gameplay properties in this region share one pattern: reads come from the local
            // actor's cached custom properties, with a neutral default before the first write, and
            // writes send the new value for actor _id.
            get
            {
                if (_peer.LocalPlayer.CustomProperties.ContainsKey(Constants.PropPlayerTeam))
                    return (Team)_peer.LocalPlayer.CustomProperties[Constants.PropPlayerTeam];
                return Team.None;
            }
            set
            {
                Hashtable tData = new Hashtable();
                // Stored as a byte and cast back to Team when read.
                tData.Add(Constants.PropPlayerTeam, (byte)value);
                _peer.OpSetCustomPropertiesOfActor(_id, tData);
            }
        }
        public override Corner Corner
        {
            get
            {
                if (_peer.LocalPlayer.CustomProperties.ContainsKey(Constants.PropPlayerCorner))
                    return (Corner)_peer.LocalPlayer.CustomProperties[Constants.PropPlayerCorner];
                return Corner.None;
            }
            set
            {
                Hashtable tData = new Hashtable();
                tData.Add(Constants.PropPlayerCorner, (byte)value);
                _peer.OpSetCustomPropertiesOfActor(_id, tData);
            }
        }
        public override int[] Tokens
        {
            get
            {
                if (_peer.LocalPlayer.CustomProperties.ContainsKey(Constants.PropPlayerTokens))
                    return (int[])_peer.LocalPlayer.CustomProperties[Constants.PropPlayerTokens];
                // Before the first write the getter falls back to Constants.EmptyIntArray.
                return Constants.EmptyIntArray;
            }
            set
            {
                Hashtable tData = new Hashtable();
                tData.Add(Constants.PropPlayerTokens, value);
                _peer.OpSetCustomPropertiesOfActor(_id, tData);
            }
        }
        public override JointToken[] JointTokens
        {
            get
            {
                if (_peer.LocalPlayer.CustomProperties.ContainsKey(Constants.PropPlayerJointTokens))
                    return (JointToken[])_peer.LocalPlayer.CustomProperties[Constants.PropPlayerJointTokens];
                return Constants.EmptyJointTokens;
            }
            set
            {
                Hashtable tData = new Hashtable();
                tData.Add(Constants.PropPlayerJointTokens, value);
                _peer.OpSetCustomPropertiesOfActor(_id, tData);
            }
        }
        public override int Kills
        {
            get
            {
                if (_peer.LocalPlayer.CustomProperties.ContainsKey(Constants.PropPlayerKills))
                    return (int)_peer.LocalPlayer.CustomProperties[Constants.PropPlayerKills];
                // Missing kills read as 0, as they do before _onGameEntered resets them.
                return 0;
            }
            set
            {
                Hashtable tData = new Hashtable();
                tData.Add(Constants.PropPlayerKills, value);
                _peer.OpSetCustomPropertiesOfActor(_id, tData);
            }
        }
        public override int[] DiceRolls
        {
            get
            {
                if (_peer.LocalPlayer.CustomProperties.ContainsKey(Constants.PropPlayerRolls))
                    return (int[])_peer.LocalPlayer.CustomProperties[Constants.PropPlayerRolls];
                return Constants.EmptyIntArray;
            }
            set
            {
                Hashtable tData = new Hashtable();
                tData.Add(Constants.PropPlayerRolls, value);
                _peer.OpSetCustomPropertiesOfActor(_id, tData);
            }
        }
        public override bool CanRoll
        {
            get
            {
                if (_peer.LocalPlayer.CustomProperties.ContainsKey(Constants.PropPlayerCanRoll))
                    return (bool)_peer.LocalPlayer.CustomProperties[Constants.PropPlayerCanRoll];
                return false;
            }
            set
            {
                Hashtable tData = new Hashtable();
                tData.Add(Constants.PropPlayerCanRoll, value);
                _peer.OpSetCustomPropertiesOfActor(_id, tData);
            }
        }
        public override bool CanUndoRoll
        {
            get
            {
                if (_peer.LocalPlayer.CustomProperties.ContainsKey(Constants.PropPlayerCanUndoRoll))
                    return (bool)_peer.LocalPlayer.CustomProperties[Constants.PropPlayerCanUndoRoll];
                return false;
            }
            set
            {
                Hashtable tData = new Hashtable();
                tData.Add(Constants.PropPlayerCanUndoRoll, value);
                _peer.OpSetCustomPropertiesOfActor(_id, tData);
            }
        }
        public override bool IsMaster => _peer.LocalPlayer.IsMasterClient;
        public override bool IsLocal => _peer.LocalPlayer.IsLocal;
        public override bool IsActive => !_peer.LocalPlayer.IsInactive;
        public override bool IsKicked
        {
            get
            {
                if (_peer.LocalPlayer.CustomProperties.ContainsKey(Constants.PropPlayerKicked))
                    return (bool)_peer.LocalPlayer.CustomProperties[Constants.PropPlayerKicked];
                return false;
            }
            set
            {
                Hashtable tData = new Hashtable();
                tData.Add(Constants.PropPlayerKicked, value);
                // Unlike the other setters, this write also carries Constants.EventWebFlags.
                _peer.OpSetCustomPropertiesOfActor(_id, tData, null, Constants.EventWebFlags);
            }
        }
        /// <summary>
        /// Read-only here; the value is written directly in the constructors before connecting.
        /// </summary>
        public override bool IsBot
        {
            get
            {
                if (_peer.LocalPlayer.CustomProperties.ContainsKey(Constants.PropPlayerIsBot))
                    return (bool)_peer.LocalPlayer.CustomProperties[Constants.PropPlayerIsBot];
                return false;
            }
        }

        #endregion

        #region Photon network events/callbacks

        protected virtual void _onConnect()
        {
            // A successful connect is what marks the seat ready with the manager; a connect error
            // marks it not ready.
            _manager._onPlayerReady(this, true);
        }
        protected virtual void _onConnectError(string aErrMsg)
        {
            _manager._onPlayerReady(this, false);
        }
        protected virtual void _onDisconnectError(StatusCode aCode)
        {
            // A disconnect error aborts the game with its status code, while a clean disconnect is
            // reported as leaving.
            _manager._onGameAborted(this, aCode);
        }
        protected virtual void _onDisconnect()
        {
            _manager._onGameLeft(this);
        }
        protected virtual void _onFindGame(bool aFound)
        {
            _manager._onFindGame(this, aFound);
        }
        protected virtual void _onGameEntered(int aActorId)
        {
            // The same actor again is a rejoin: its name, pawns, rolls and kills stay as they were,
            // and a bot or same-device seat is on the board already.
            if (_id == aActorId)
            {
                // On a rejoin, only a Local seat reports the join again; other seat types return
                // without notifying the manager.
                if (_type == PlayerType.Local)
                {
                    _manager._onGameJoined(this, true);
                }
                return;
            }
            _id = aActorId;

            // The actor is looked up in the room seen by the manager's LocalPlayer peer, not in
            // this seat's own peer.
            var tPhotonPlayer = _manager.LocalPlayer.Peer.CurrentRoom.GetPlayer(_id);
            if (tPhotonPlayer != null)
            {
                if (_type == PlayerType.Bot)
                {
                    // Bot names depend on game type: online bots draw a full random profile,
                    // computer games name them from "Bot", and other games from "Player".
                    if (Game.Instance.CurrentGameType == Game.GameType.Online)
                    {
                        var tProfile = GenericHelpers.getRandomProfile();
                        _nickname = tProfile.Name;
                        _avatar = tProfile.Avatar;
                    }
                    else if (Game.Instance.CurrentGameType == Game.GameType.Computer)
                    {
                        _nickname = GenericHelpers.getRandomNickname("Bot");
                        _avatar = GenericHelpers.getRandomAvatar();
                    }
                    else
                    {
                        _nickname = GenericHelpers.getRandomNickname("Player");
                        _avatar = GenericHelpers.getRandomAvatar();
                    }
                }
                else
                {
                    // Native and other seat types take the same route: the room nickname, and the
                    // avatar property if the actor has one, otherwise a random avatar.
                    if (_type == PlayerType.Native)
                    {
                        _nickname = tPhotonPlayer.NickName;
                        _avatar = tPhotonPlayer.CustomProperties.ContainsKey(ToolBox.Photon.Constants.PropertyAvatar) ? (string)tPhotonPlayer.CustomProperties[ToolBox.Photon.Constants.PropertyAvatar] : GenericHelpers.getRandomAvatar();
                    }
                    else
                    {
                        _nickname = tPhotonPlayer.NickName;
                        _avatar = tPhotonPlayer.CustomProperties.ContainsKey(ToolBox.Photon.Constants.PropertyAvatar) ? (string)tPhotonPlayer.CustomProperties[ToolBox.Photon.Constants.PropertyAvatar] : GenericHelpers.getRandomAvatar();
                    }
                }
            }
            else
            {
                // An actor not found in the room still gets a random "Player" name and avatar.
                _nickname = GenericHelpers.getRandomNickname("Player");
                _avatar = GenericHelpers.getRandomAvatar();
            }

            Log.Info("PLAYER: ENTERED: {0}: {1}: {2}\n{3}", _type, _id, this.Nickname, this);
            // A fresh entry clears every gameplay property before the manager is told of the join.
            Tokens = Constants.EmptyTokens;
            JointTokens = Constants.EmptyJointTokens;
            CanRoll = false;
            CanUndoRoll = false;
            Kills = 0;
            DiceRolls = Constants.EmptyIntArray;
            IsKicked = false;
            _manager._onGameJoined(this, true);
        }
        protected virtual void _onGameLeft(int aActorId)
        {
            // Leaving is reported for this seat, whatever actor id the peer passes.
            _manager._onGameLeft(this);
        }
        protected virtual void _onPlayerJoined(int aActorId)
        {
            Log.Info("PLAYER: JOIN: {0}: {1}: id={2}", _type, _id, aActorId);
            // Only the Local seat adds remote players, so a device running bots adds each joining
            // actor once rather than once per seat.
            if (_type == PlayerType.Local)
            {
                var tPhotonPlayer = _manager.LocalPlayer.Peer.CurrentRoom.GetPlayer(aActorId);
                if (tPhotonPlayer != null)
                {
                    // An actor whose user id already has a seat, such as a rejoining player or a
                    // bot on this device, is not added again.
                    var tExistingPlayer = _manager.getPlayerForUserId(tPhotonPlayer.UserId);
                    if (tExistingPlayer == null)
                    {
                        _manager._addPlayer(PlayerType.Remote, aActorId);
                    }
                }
            }
        }
        protected virtual void _onPlayerLeft(int aActorId)
        {
            var tPlayer = _manager.getPlayerForActorId(aActorId);
            Log.Info("PLAYER: LEFT: {0}: actor={1}", aActorId, tPlayer);
            // Actors unknown to the manager are only logged.
            if (tPlayer != null)
            {
                _manager._onGameLeft(tPlayer);
            }
        }
        private void _onGameEvent(EventData aEvent)
        {
            // Move and input events are attributed to this seat; any other event is attributed to
            // the seat at the corner in its custom data, falling back to this seat when there is
            // no data, no corner or no player at that corner.
            if (aEvent.Code == (byte)OpCodes.PlayerMove || aEvent.Code == (byte)OpCodes.PlayerInput) // if user move/input
            {
                _manager._onGameEvent(this, aEvent);
            }
            else
            {
                if (aEvent.Parameters.ContainsKey((byte)ParameterKey.CustomData))
                {
                    Hashtable tData = (Hashtable)aEvent.Parameters[(byte)ParameterKey.CustomData];
                    if (tData.ContainsKey(Constants.ParamCorner))
                    {
                        Corner tCorner = (Corner)tData[Constants.ParamCorner];
                        Player tSender = _manager.getPlayerForCorner(tCorner);
                        if (tSender != null)
                        {
                            _manager._onGameEvent(tSender, aEvent);
                        }
                        else
                        {
                            _manager._onGameEvent(this, aEvent);
                        }
                    }
                    else
                    {
                        _manager._onGameEvent(this, aEvent);
                    }
                }
                else
                {
                    _manager._onGameEvent(this, aEvent);
                }
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// A rejoin connects this peer again: its handlers are taken off first, so each is added once.
        /// </summary>
        protected void _removePeerHandlers()
        {
            // PlayerBot calls this before subscribing its own handlers as well.
            _peer.OnConnect -= _onConnect;
            _peer.OnConnectError -= _onConnectError;
            _peer.OnDisconnect -= _onDisconnect;
            _peer.OnDisconnectError -= _onDisconnectError;
            _peer.OnFindGame -= _onFindGame;
            _peer.OnGameEntered -= _onGameEntered;
            _peer.OnGameLeft -= _onGameLeft;
            _peer.OnPlayerJoined -= _onPlayerJoined;
            _peer.OnPlayerLeft -= _onPlayerLeft;
            _peer.OnGameEvent -= _onGameEvent;
        }

        public override void connect()
        {
            _removePeerHandlers();
            _peer.OnConnect += _onConnect;
            _peer.OnConnectError += _onConnectError;
            _peer.OnDisconnect += _onDisconnect;
            _peer.OnDisconnectError += _onDisconnectError;
            _peer.OnFindGame += _onFindGame;
            _peer.OnGameEntered += _onGameEntered;
            _peer.OnGameLeft += _onGameLeft;
            _peer.OnPlayerJoined += _onPlayerJoined;
            _peer.OnPlayerLeft += _onPlayerLeft;
            _peer.OnGameEvent += _onGameEvent;

            // The token comes from the signed-in account, and the peer connects with that
            // account's id, nickname and avatar; a token error reports the seat as not ready.
            AccountManager.getPhotonToken(ToolBox.Photon.Constants.AppId, (tErr, tToken) =>
            {
                if (tErr == ReturnCode.NoError)
                {
                    if (!string.IsNullOrEmpty(_manager.Region))
                    {
                        _peer.Region = _manager.Region;
                    }
                    _peer.connect(AccountManager.LocalPlayer.Id, tToken, AccountManager.LocalPlayer.Nickname, AccountManager.LocalPlayer.Avatar);
                }
                else
                {
                    Log.Error("PLAYER: {0}: connect: Failed => {1}", _type, tErr);
                    _manager._onPlayerReady(this, false);
                }
            });
        }
        public override void disconnect()
        {
            // Disconnecting an unconnected peer is a no-op.
            if (!_peer.IsConnected)
            {
                return;
            }
            _peer.Disconnect();
        }
        public override void update()
        {
            // The peer is serviced here once per update call; PlayerBot adds nothing to this.
            _peer.Service();
        }
        public override void createGame(GameType aType, byte aMaxPlayers, int aBetAmount, short aPinCode)
        {
            Log.Info("PLAYER: {0}: createGame: Attempting to create using type={1} maxPlayers={2} betAmount={3} pinCode={4}", _type, aType, aMaxPlayers, aBetAmount, aPinCode);
            // Room options and lobby both derive from the game type, so findGame searches the same
            // lobby that createGame uses.
            var tRoomOptions = _getRoomOptionsForGameType(aType, aMaxPlayers, aBetAmount, aPinCode);
            var tLobby = _getLobbyForGameType(aType);
            // The room name is built from the signed-in account's id and the pin code.
            _peer.OpCreateRoom(GenericHelpers.getGameName(AccountManager.LocalPlayer.Id, aPinCode), tRoomOptions, tLobby);
        }
        public override void joinGame(string aRoomId)
        {
            Log.Info("PLAYER: {0}: joinGame: Attempting to join using roomId={1}", _type, aRoomId);
            _peer.OpJoinRoom(aRoomId);
        }
        public override void findGame(GameType aType, byte aMaxPlayers, int aBetAmount)
        {
            Log.Info("PLAYER: {0}: findGame: Attempting to find game => type={1} maxPlayers={2} betAmount={3}", _type, aType, aMaxPlayers, aBetAmount);
            var tRoomProperties = _getExpectedRoomProperties(aType, aBetAmount);
            var tLobby = _getLobbyForGameType(aType);
            // Joins a random room whose properties match the type and bet, in fill-room mode, up
            // to aMaxPlayers.
            _peer.OpJoinRandomRoom(tRoomProperties, aMaxPlayers, MatchmakingMode.FillRoom, tLobby, null, null);
        }
        public override void rejoinGame(string aRoomId)
        {
            Log.Info("PLAYER: {0}: rejoinGame: Attempting to rejoin using roomId={1}", _type, aRoomId);
            // Rejoins a room the actor was in, by its room id.
            _peer.OpReJoinRoom(aRoomId);
        }
        public void sendGlobalEvent(byte aCode, Hashtable aData = null)
        {
            // Sent reliably to every actor, including the sender, with web flags set.
            _peer.OpRaiseEvent(aCode, aData, true, new RaiseEventOptions()
            {
                Receivers = ReceiverGroup.All,
                Flags = new WebFlags(1),
            });
        }
        public void sendTargetedEvent(int[] aActorIds, byte aCode, Hashtable aData = null)
        {
            // Sent reliably only to the listed actors, with no web flags.
            _peer.OpRaiseEvent(aCode, aData, true, new RaiseEventOptions()
            {
                TargetActors = aActorIds,
            });
        }
        public void sendWebhookEvent(byte aCode, Hashtable aData = null)
        {
            // Sent reliably only to the master client, with the same web flags as the global
            // event.
            _peer.OpRaiseEvent(aCode, aData, true, new RaiseEventOptions()
            {
                Receivers = ReceiverGroup.MasterClient,
                Flags = new WebFlags(1),
            });
        }
        #endregion
    }
}
