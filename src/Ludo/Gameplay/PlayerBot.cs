/*
 * Runs a computer-controlled seat that plays its own turns. It signs in with its own bot id,
 * connects a separate peer under a random profile, and flags itself as a bot in the room. Once
 * connected, it reacts to the manager's turn, dice, undo and move events. Each reaction mostly
 * waits a short random delay and then rolls, moves, undoes a roll or hands the turn back through
 * _onBotDone. At most one delayed action is tracked in _userDelayTimer, and it is cancelled before
 * a new roll-related step is scheduled and on disconnect.
 */
using System;
using ExitGames.Client.Photon;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Utilities;
using GaltaRio.ToolBox.Common.Utilities.Timer;
using GaltaRio.ToolBox.Common.Utilities.Logger;

namespace GaltaRio.Ludo.Gameplay
{
    public class PlayerBot : PlayerLocal
    {
        // Config
        static readonly float minUserDelayDuration = 0.5f;
        static readonly float maxUserDelayDuration = 1.0f;

        // Statics
        private static int _botCounter = 1;
        /// <summary>
        /// Read once by each new bot when _botUID is initialised; nothing in this class changes it,
        /// so distinct bot ids depend on callers setting it between constructions.
        /// </summary>
        public static int BotCounter { get => _botCounter; set => _botCounter = value; }

        // Members
        private string _userId = string.Empty;
        private string _sessionTicket = string.Empty;
        /// <summary>
        /// -1 means no pending action; handlers that schedule a delayed step store the timer id
        /// here so _stopAllTimers can cancel it.
        /// </summary>
        private long _userDelayTimer = -1L; // used to delay bot so it feels more human
        /// <summary>
        /// Field initialisers run before the constructor body, so this captures whatever BotCounter
        /// holds when this bot is built.
        /// </summary>
        private readonly string _botUID = GenericHelpers.getBotId(_botCounter); // a rejoin signs in as the same bot

        // Constructor
        public PlayerBot(GameplayManager aManager) : base(aManager)
        {
            // The base constructor has already run and marked this seat as not a bot; both the
            // type and the IsBot property are overwritten here.
            _type = PlayerType.Bot;

            // The manager raises these events for every seat, so each handler first compares
            // CurrentTurn with this bot's Corner and ignores turns that are not its own.
            _manager.OnReady += _managerOnReady;
            _manager.OnTurnBegin += _managerOnTurnBegin;
            _manager.OnTurnEnd += _managerOnTurnEnd;
            _manager.OnDiceRolled += _managerOnDiceRolled;
            _manager.OnRollUndone += _onRollUndone;
            _manager.OnMoveToken += _managerOnMoveToken;
            _manager.OnPlayerRanked += _managerOnPlayerRanked;

            // Set IsBot flag
            Hashtable tData = new Hashtable();
            tData.Add(Constants.PropPlayerIsBot, true);
            _peer.LocalPlayer.SetCustomProperties(tData); // we want PropPlayerIsBot set as early as possible
        }

        // Helpers
        private float _getUserDelay()
        {
            // Draws one pause length from the shared RNG between the two config bounds; a draw of
            // 0.73 fires the action 0.73 later on game time.
            return Helpers.Range(Helpers.getRNG(), minUserDelayDuration, maxUserDelayDuration);
        }
        private void _stopAllTimers()
        {
            // Cancels the pending delayed step and clears the id, so a step scheduled for an
            // earlier state cannot run after a newer one is queued.
            SingletonBehaviour<TimerManager>.Instance.removeTimer(_userDelayTimer);
            _userDelayTimer = -1L;
        }

        // Manager callbacks
        private void _managerOnReady()
        {
        }
        private void _managerOnTurnBegin(Player aPlayer)
        {
            if (_manager.CurrentTurn != Corner)
            {
                return;
            }
            Log.Debug("PLAYER: BOT: {0}: {1}: TURN: BEGIN: turn => {2}\n{3}", Id, Nickname, aPlayer.Nickname, aPlayer);

            // The opening action of a turn is a roll after a human-like pause.
            _stopAllTimers();
            _userDelayTimer = SingletonBehaviour<TimerManager>.Instance.addTimer(TimerType.ONESHOT, TimerClock.GAMETIME, _getUserDelay(),
                null,
                (id, context) =>
                {
                    // A refused roll leaves the bot nothing to do, so it ends its turn with the
                    // manager instead of stalling.
                    if (!_manager.actionRoll())
                    {
                        _manager._onBotDone(this);
                    }
                });
        }
        private void _managerOnTurnEnd(Player aPlayer)
        {
            if (_manager.CurrentTurn != Corner)
            {
                return;
            }
            Log.Debug("PLAYER: BOT: {0}: {1}: TURN: END: turn={2}\n{3}", Id, Nickname, aPlayer.Nickname, aPlayer);
        }
        private void _managerOnDiceRolled(Player aPlayer, int aLastRollIndex)
        {
            if (_manager.CurrentTurn != Corner)
            {
                return;
            }
            Log.Debug("PLAYER: BOT: {0}: {1}: DICEROLL: rollIndex={2} rollValue={3}\n{4}", Id, Nickname, aLastRollIndex, aPlayer.DiceRolls[aLastRollIndex], aPlayer);

            _stopAllTimers();
            _userDelayTimer = SingletonBehaviour<TimerManager>.Instance.addTimer(TimerType.ONESHOT, TimerClock.GAMETIME, _getUserDelay(),
                null,
                (id, context) =>
                {
                    // Decides the follow-up to a roll once the pause ends: keep rolling while
                    // allowed, else move, else possibly undo, else end the turn.
                    if (!CanRoll) // Bot can't reroll when all rolls are used up
                    {
                        if (_manager.isMoveAvailable(aPlayer))
                        {
                            GenericHelpers.performBestMove(_manager, this);
                        }
                        else
                        {
                            bool tTryUndoRoll;

                            // Only the values 1 to 9 pass, roughly a one-in-ten chance: a draw of
                            // 7 tries an undo, a draw of 10 or above ends the turn.
                            tTryUndoRoll = (Helpers.Range(Helpers.getRNG(), 1, 100) < 10);

                            // An undo is attempted only when the roll may be undone and the random
                            // check passed; a refused undo ends the turn.
                            if (CanUndoRoll && tTryUndoRoll)
                            {
                                if (!_manager.actionUndoRoll())
                                {
                                    _manager._onBotDone(this);
                                }
                            }
                            else
                            {
                                _manager._onBotDone(this);
                            }
                        }
                    }
                    else
                    {
                        // Rolls are still available, so the bot rolls again; a refused roll ends
                        // the turn.
                        if (!_manager.actionRoll())
                        {
                            _manager._onBotDone(this);
                        } 
                    }
                });
        }
        private void _onRollUndone(Player aPlayer, int aRollIndex)
        {
            if (_manager.CurrentTurn != Corner)
            {
                return;
            }
            Log.Debug("PLAYER: BOT: {0}: {1}: UNDOROLL: rollIndex={2}\n{3}", Id, Nickname, aRollIndex, aPlayer);

            // No pause here: after an undo the bot rolls again at once and only the resulting roll
            // is delayed.
            _stopAllTimers();
            if (!_manager.actionRoll())
            {
                _manager._onBotDone(this);
            }
        }
        private void _managerOnMoveToken(Player aPlayer, int aTokenNum)
        {
            if (_manager.CurrentTurn != Corner)
            {
                return;
            }
            Log.Debug("PLAYER: BOT: {0}: {1}: MOVETOKEN: token={2}\n{3}", Id, Nickname, aTokenNum, aPlayer);

            // After each move, the bot ends its turn if no dice values remain or none can be
            // played, and otherwise schedules the next move.
            if (!aPlayer.HasRolls)
            {
                _manager._onBotDone(this);
            }
            else if (_manager.isMoveAvailable(aPlayer))
            {
                _userDelayTimer = SingletonBehaviour<TimerManager>.Instance.addTimer(TimerType.ONESHOT, TimerClock.GAMETIME, _getUserDelay(),
                    null,
                    (id, context) => 
                    {
                        // The turn is checked again because it may have passed to another seat
                        // during the pause.
                        if (_manager.CurrentTurn == Corner)
                        {
                            GenericHelpers.performBestMove(_manager, aPlayer);
                        }
                    });
            }
            else
            {
                _manager._onBotDone(this);
            }
        }
        private void _managerOnPlayerRanked(Player aPlayer, int aRank, int aReward)
        {
        }

        // Overrides
        public override void connect()
        {
            // Handlers are removed before being added so a second connect, such as a rejoin, does
            // not subscribe them twice.
            _removePeerHandlers();
            // Game events from the bot's own peer go to its empty handler, so they are not routed
            // to the manager.
            _peer.OnGameEvent -= _onGameEvent; // a bot's own, which does nothing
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

            // Login first yields a session ticket, then a Photon token for the same bot id; only
            // with both does the peer connect, and either failure reports the seat as not ready.
            string tBotUID = _botUID;

            PlayfabHelpers.login(tBotUID,
                (tUser, tTicket) => 
                {
                    Log.Info("PLAYER: {0}: connect: hasSessionTicket={1}", _type, !string.IsNullOrEmpty(tTicket));

                    if (!string.IsNullOrEmpty(tTicket))
                    {
                        _userId = tUser;
                        _sessionTicket = tTicket;

                        PlayfabHelpers.getPhotonToken(tBotUID, ToolBox.Photon.Constants.AppId,
                            (tUID, tToken) =>
                            {
                                Log.Info("PLAYER: {0}: connect: userId={1} hasPhotonToken={2}", _type, _userId, !string.IsNullOrEmpty(tToken));

                                if (!string.IsNullOrEmpty(tToken))
                                {
                                    // The manager's region replaces the peer's only when one is
                                    // set.
                                    if (!string.IsNullOrEmpty(_manager.Region))
                                    {
                                        _peer.Region = _manager.Region;
                                    }

                                    // The bot connects under a random profile name and avatar, in
                                    // place of an account profile.
                                    var tProfile = GenericHelpers.getRandomProfile();
                                    _peer.connect(_userId, tToken, tProfile.Name, tProfile.Avatar);
                                }
                                else // branch Photon Auth Fail
                                {
                                    Log.Error("PLAYER: {0}: connect: userId={1} => Could not get token!", _type, _userId);
                                    _manager._onPlayerReady(this, false);
                                }
                            });
                    }
                    else
                    {
                        Log.Error("PLAYER: {0}: connect: Failed => Could not get ticket!", _type);
                        _manager._onPlayerReady(this, false);
                    }
                });
        }
        private void _onGameEvent(EventData aEvent)
        {
        }
        public override void disconnect()
        {
            // Pending actions are cancelled even when the peer is already disconnected, so no
            // delayed step runs after the bot leaves.
            _stopAllTimers();

            if (!_peer.IsConnected)
            {
                return;
            }
            base.disconnect();
        }
        public override void update()
        {
            base.update();
        }
    }
}
