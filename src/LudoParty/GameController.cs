/*
 * Ties one GameplayManager session to the in-game Unity UI. ConnectToGame creates the session,
 * subscribes the private _on* handlers to its events and starts it; the handlers turn those events
 * into seat, dice, pawn and end-screen updates, while player clicks go back to the session as
 * actions. Seat 0 of InGameUI.Players always shows the local player, and the other seats are
 * picked from each player's corner relative to the local corner. Pawn moves, captures, joints, XP,
 * rankings and the end of the match are queued in _EventQue and animated one at a time, and each
 * finished animation starts the next through _currentEventEnded. When the session aborts, timed
 * rejoin attempts to the remembered room run until one succeeds or the retry count runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GaltaRio.Ludo.Gameplay;
using InfinityEngine.Localization;
using GaltaRio.ToolBox.Accounts;
using GaltaRio.ToolBox.Common.Persistence.Model;
using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;
using GaltaRio.ToolBox.Common.Utilities.Timer;
using GaltaRio.LudoParty.UI;
using GaltaRio.ToolBox.Common.Core;
using ExitGames.Client.Photon;
using Player = GaltaRio.Ludo.Gameplay.Player;
using Constants = GaltaRio.Ludo.Gameplay.Constants;

namespace GaltaRio.LudoParty
{
    /// <summary>
    /// The instance passes itself to the constructor of each GameplayManager it creates. The public
    /// methods at the end answer cell, path and capture questions from where the pawns stand on
    /// screen. All handlers reach the session through _gameplay, so they act on the table from the
    /// most recent ConnectToGame call.
    /// </summary>
    public class GameController : MonoBehaviour, IGameState
    {
        private GameplayManager _gameplay;
        /// <summary>
        /// Returns the session made by the last ConnectToGame call; it is null until the first
        /// call, because _gameplay starts unset.
        /// </summary>
        public GameplayManager Gameplay
        {
            get
            {
                return _gameplay;
            }
        }
        /// <summary>
        /// False from ConnectToGame until the first _onReady of that table. The roll, undo and pawn
        /// click handlers ignore input while it is false. _onReady reads it before setting it, to
        /// tell a first ready from a repeated one.
        /// </summary>
        private bool _bGameStarted = false;
        /// <summary>
        /// Counts rejoin attempts as their timers fire, and is reset to 0 whenever initialization
        /// succeeds. _onGameAborted starts a new reconnect only while the count is below
        /// ConnectionErrRetryMaxAttempts. A failed rejoin shows the error only once the count has
        /// reached that limit.
        /// </summary>
        private int _ConnectionErrRetryAttempt = 0;
        /// <summary>
        /// Room name stored on the first successful initialization and passed to rejoin by every
        /// retry timer. While it is empty, _onGameAborted does not try to reconnect and leaves the
        /// table instead.
        /// </summary>
        private string _TableIDToReconnect = string.Empty;
        /// <summary>
        /// Ids of the one-shot rejoin timers scheduled by ReconnectOnConnectionError. A successful
        /// rejoin removes all of them, so the attempts still pending do not rejoin again.
        /// </summary>
        private List<long> _rejoningTimers = new List<long>();
        /// <summary>
        /// True from the abort that starts reconnecting until a rejoin succeeds. While it is set,
        /// _onInitialized treats a success as a rejoin and a failure as one failed attempt, not as
        /// a new table.
        /// </summary>
        private bool _reconnecting = false;
        /// <summary>
        /// Holds one entry per player id for the current match, kept unique by _addToRankEntry. It
        /// is emptied on each _onReady and sorted by rank when the end screen is filled.
        /// </summary>
        private List<RankingData> RankData = new List<RankingData>();

        /// <summary>
        /// Sets the prizes shown in game. With 2 players, first place gets twice the bet and second
        /// place nothing; otherwise first gets three times the bet and second gets the bet.
        /// Example: bet 100 at a 4-player table shows 300 and 100. Every handler is attached before
        /// initialize is called, and an empty table id is passed on as null.
        /// </summary>
        public void ConnectToGame(GameType aGameType, string aTableID, int aBetAmount, byte aPlayers, bool aTeamPlay, bool aPrivate, string aRegion)
        {
            SingletonBehaviour<Game>.Instance.StopLocalWalletUpdateTimer(false);
            SingletonBehaviour<UIController>.Instance.InGameUI.Rank1WinAmount = aBetAmount * (aPlayers == 2 ? 2 : 3);
            SingletonBehaviour<UIController>.Instance.InGameUI.Rank2WinAmount = aBetAmount * (aPlayers == 2 ? 0 : 1);

            // Drops animations left over from an earlier table before the new session can queue
            // any.
            _EventQue.Clear();
            _bGameStarted = false;
            // Runs before _gameplay is replaced, so the refill step inside PreparePlayers sees the
            // previous session, if any, and not the new one.
            PreparePlayers(true);

            _gameplay = new GameplayManager(this, aGameType, aPlayers, aBetAmount, aPrivate, aRegion);
            _gameplay.OnInitialized += _onInitialized;
            _gameplay.OnPlayerJoined += _onPlayerJoined;
            _gameplay.OnPlayerLeft += _onPlayerLeft;
            _gameplay.OnGameAborted += _onGameAborted;
            _gameplay.OnReady += _onReady;
            _gameplay.OnTurnBegin += _onTurnBegin;
            _gameplay.OnTurnEnd += _onTurnEnd;
            _gameplay.OnBotDone += _onBotDone;
            _gameplay.OnDiceRolled += _onDiceRolled;
            _gameplay.OnRollUndone += _onRollUndone;
            _gameplay.OnMoveToken += _onMoveToken;
            _gameplay.OnTokenJoined += _onTokenJoined;
            _gameplay.OnTokenBroken += _onTokenBroken;
            _gameplay.OnKillToken += _onKillToken;
            _gameplay.OnTokenHome += _onTokenHome;
            _gameplay.OnXPGranted += _onXPGranted;
            _gameplay.OnChatMessage += _onChatMessage;
            _gameplay.OnPlayerRanked += _onPlayerRanked;
            _gameplay.OnEndGame += _onEndGame;
            _gameplay.OnShutdown += _onShutdown;
            _gameplay.initialize(string.IsNullOrEmpty(aTableID) ? null : aTableID);
        }

        /// <summary>
        /// Unity calls this when the application quits. A session exists only after ConnectToGame,
        /// so the null check covers quitting before any game was joined.
        /// </summary>
        void OnApplicationQuit()
        {
            if (_gameplay != null)
            {
                _gameplay.shutdown();
            }
        }

        /// <summary>
        /// Brings the seats in line with the session. With bResetPlayer, every seat is unlinked and
        /// its turn animation stopped, and each of its pawns is sent to its start position,
        /// unjoined, hidden and stripped of any open move menu. Then, while connected, each session
        /// player is placed by _getUIPlayerForPlayer and filled, and pawn sorting is redone at the
        /// end.
        /// </summary>
        private void PreparePlayers(bool bResetPlayer)
        {
            Player playerIdentity = null;
            if (_gameplay != null && _gameplay.Players != null)
            {
                _gameplay.Players.Find((p) =>
                {
                    if (p.Id == _gameplay.LocalPlayer.Id)
                    {
                        return true;
                    }
                    return false;
                });
            }

            if (bResetPlayer)
            {
                for (int i = 0; i < SingletonBehaviour<UIController>.Instance.InGameUI.Players.Count; i++)
                {
                    PlayerUI player = SingletonBehaviour<UIController>.Instance.InGameUI.Players[i];
                    if (playerIdentity == null)
                    {
                        player.Hide();
                    }
                    player.LinkedPlayer = null;
                    player.stopTurnAnimation(true);
                    foreach (LudoPawnController pawn in player.Pawns)
                    {
                        pawn.goToStartPosition(false);
                        pawn.ResetPawnJoint();
                        pawn.Hide();
                        if(pawn.IsMoveSelectionUIShown)
                        {
                            pawn.HideMoveSelectionUI();
                        }
                    }
                }
            }

            if (_gameplay != null && _gameplay.Players != null)
            {
                foreach (Player plr in _gameplay.Players)
                {
                    // The check sits inside the loop but does not depend on the player, so a
                    // disconnected session fills no seat at all.
                    if (!_gameplay.IsConnected)
                    {
                        continue;
                    }
                    PlayerUI playerUI = _getUIPlayerForPlayer(plr);
                    _fillUIPlayer(playerUI, plr);
                    // The local player and Native players, whom addNativePlayer adds for
                    // same-device games, get the pawn, roll and undo callbacks. Every other seat
                    // only opens the chat panel when its chat button is clicked.
                    if (plr.Id == _gameplay.LocalPlayer.Id || plr.Type == PlayerType.Native)
                    {
                        playerUI.OnClickPawn = _OnClickLocalPlayerPawn;
                        playerUI.OnClickRollDiceCallback = _OnClickLocalPlayerRollDice;
                        playerUI.OnClickReplayCallback = _OnClickLocalPlayerUndoRollDice;
                    }
                    else
                    {
                        playerUI.OnClickChatCallback = () =>
                        {
                            SingletonBehaviour<UIController>.Instance.InGameChat.Show();
                        };
                    }
                }
            }
            _UpdatePawnSorting();
        }

        /// <summary>
        /// Fills one seat from a session player. A hidden seat is shown; a seat already shown has
        /// its invite and searching overlays turned off instead. The medal comes from the "level"
        /// stat, 0 when missing. Bots get it at once from a locally made fake profile; humans get
        /// it only when fetchPlayerProfile answers OK, and otherwise the medal stays as it was.
        /// HomeLock is the inverse of isEntryToHomeAllowed.
        /// </summary>
        private void _fillUIPlayer(PlayerUI aUIPlayer, Player aPlayer)
        {
            if (!aUIPlayer.IsShown)
            {
                aUIPlayer.Show(false, false);
            }
            else
            {
                aUIPlayer.ShowInvite = false;
                aUIPlayer.ShowSearching = false;
            }
            aUIPlayer.LinkedPlayer = aPlayer;
            aUIPlayer.Name = aPlayer.Nickname;

            if (aPlayer.IsBot)
            {
                GaltaRio.ToolBox.Accounts.Player player = SingletonBehaviour<Game>.Instance.getFakeBotProfile(aPlayer.UserId, aPlayer.Nickname, aPlayer.Avatar);
                int playerLevel = 0;
                if (player.Stats.ContainsKey("level")) playerLevel = player.Stats["level"];

                aUIPlayer.Medal = SingletonBehaviour<Game>.Instance.getMedalForLevel(playerLevel);
            }
            else
            {
                // The fetch answers later, and its callback writes the medal to the seat captured
                // here when it runs.
                AccountManager.fetchPlayerProfile(aPlayer.UserId, (aCode, aProfile) =>
                {
                    if (aCode == ReturnCode.OK)
                    {
                        MutablePlayer player = new MutablePlayer();
                        player.copyFrom(aProfile);

                        int playerLevel = 0;
                        if (player.Stats.ContainsKey("level")) playerLevel = player.Stats["level"];

                        aUIPlayer.Medal = SingletonBehaviour<Game>.Instance.getMedalForLevel(playerLevel);
                    }
                });
            }

            aUIPlayer.AvatarURL = aPlayer.Avatar;
            // HomeLock is recomputed on every fill; _onKillToken also refreshes it for the
            // attacker after a capture.
            aUIPlayer.HomeLock = !_gameplay.isEntryToHomeAllowed(aPlayer);

            // Every pawn of the seat is shown and pointed back at the seat. Only the local
            // player's and Native players' pawns get the dice-choice callback.
            for (int i = 0; i < aUIPlayer.Pawns.Count; i++)
            {
                aUIPlayer.Pawns[i].Show();
                aUIPlayer.Pawns[i].PlayerUI = aUIPlayer;
                if (aPlayer.Id == _gameplay.LocalPlayer.Id || aPlayer.Type == PlayerType.Native)
                {
                    aUIPlayer.Pawns[i].OnSelectDiceForMoveCallback = _OnSelectDiceForMoveCallback;
                }
            }
        }

        /// <summary>
        /// Returns the first session player sitting in aCorner, or null when no one sits there.
        /// </summary>
        private Player _getPlayerFromCorner(Corner aCorner)
        {
            foreach (Player plr in _gameplay.Players)
            {
                if (plr.Corner == aCorner)
                {
                    return plr;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps an absolute corner to a fixed seat index, whatever corner the local player has:
        /// BottomLeft 0, BottomRight 1, TopRight 2, TopLeft 3, and null for None. _onPlayerJoined
        /// uses it for 2-player private tables.
        /// </summary>
        private PlayerUI _getUIPlayerFromCorner(Corner aCorner)
        {
            switch (aCorner)
            {
                case Corner.BottomLeft:
                    return SingletonBehaviour<UIController>.Instance.InGameUI.Players[0];
                case Corner.BottomRight:
                    return SingletonBehaviour<UIController>.Instance.InGameUI.Players[1];
                case Corner.TopRight:
                    return SingletonBehaviour<UIController>.Instance.InGameUI.Players[2];
                case Corner.TopLeft:
                    return SingletonBehaviour<UIController>.Instance.InGameUI.Players[3];
                case Corner.None:
                default:
                    return null;
            }
        }

        /// <summary>
        /// Picks the seat for a player. The local player always gets seat 0. Others are placed by
        /// corner relative to the local corner, which counts as BottomLeft when it is None. The
        /// diagonal corner is seat 2, the corner from getBesideCorner is seat 1, and the remaining
        /// corner is seat 3. Example: a local player at TopRight puts BottomLeft on seat 2, TopLeft
        /// on seat 1 and BottomRight on seat 3.
        /// </summary>
        private PlayerUI _getUIPlayerForPlayer(Player aPlayer)
        {
            if (aPlayer.Id == _gameplay.LocalPlayer.Id)
            {
                return SingletonBehaviour<UIController>.Instance.InGameUI.Players[0];
            }

            Corner realCorner = _gameplay.LocalPlayer.Corner;
            if (realCorner == Corner.None)
            {
                realCorner = Corner.BottomLeft;
            }

            // A player without a corner cannot be placed relative to the local one, so the seat is
            // chosen from the table size and from which seats are occupied.
            if (aPlayer.Corner == Corner.None)
            {
                //there is no corner info for bot. let's find a free block for him 
				if(_gameplay.MaxPlayers == 2)
                {
                    //in challenge mode, opponent shows in top right
                    return SingletonBehaviour<UIController>.Instance.InGameUI.Players[2];
                }
                else //4 player game
                {
                    // In the four-player fallback, a seat already linked to the same id is reused,
                    // so refilling keeps a player in place. Otherwise the first unlinked seat from
                    // 1 up is used, and seat 3 when all are linked.
                    for (int i = 1; i < SingletonBehaviour<UIController>.Instance.InGameUI.Players.Count; i++)
                    {
                        PlayerUI playerStatus = SingletonBehaviour<UIController>.Instance.InGameUI.Players[i];
                        if (playerStatus.LinkedPlayer != null && playerStatus.LinkedPlayer.Id == aPlayer.Id)
                        {
                            return SingletonBehaviour<UIController>.Instance.InGameUI.Players[i];
                        }
                    }
                    for (int i = 1; i < SingletonBehaviour<UIController>.Instance.InGameUI.Players.Count; i++)
                    {
                        PlayerUI playerStatus = SingletonBehaviour<UIController>.Instance.InGameUI.Players[i];
                        if (playerStatus.LinkedPlayer == null)
                        {
                            return SingletonBehaviour<UIController>.Instance.InGameUI.Players[i];
                        }
                    }
                    return SingletonBehaviour<UIController>.Instance.InGameUI.Players[3];
                }
            }

            Corner oppositeCorner = getOppositeCorner(realCorner);
            if (aPlayer.Corner == oppositeCorner)
            {
                return SingletonBehaviour<UIController>.Instance.InGameUI.Players[2];
            }
            Corner besideCorner = getBesideCorner(realCorner);
            if (aPlayer.Corner == besideCorner)
            {
                return SingletonBehaviour<UIController>.Instance.InGameUI.Players[1];
            }
            return SingletonBehaviour<UIController>.Instance.InGameUI.Players[3];
        }

        /// <summary>
        /// Finds the seat currently linked to the player's id, or null. Seats are unlinked when a
        /// player leaves, so later handlers for that player find nothing and skip their UI work.
        /// </summary>
        private PlayerUI _getUIPlayer(Player aPlayer)
        {
            foreach (PlayerUI player in SingletonBehaviour<UIController>.Instance.InGameUI.Players)
            {
                if (player.LinkedPlayer != null && player.LinkedPlayer.Id == aPlayer.Id)
                {
                    return player;
                }
            }
            return null;
        }

        /// <summary>
        /// Typed messages, emoticon presets and text presets all go through this single session
        /// call.
        /// </summary>
        private void actionChat(string a_strMessage)
        {
            _gameplay.actionChat(a_strMessage);
        }

        /// <summary>
        /// Rebuilds the seat's dice list from DiceRolls, in order. The list is always cleared
        /// first, so a disconnected session or a player without rolls leaves it empty.
        /// </summary>
        private void _updateAvailableDiceRolls(Player aPlayer)
        {
            PlayerUI playerUI = _getUIPlayer(aPlayer);
            if (playerUI != null)
            {
                playerUI.ClearAvailableRollDice();
                if (_gameplay.IsConnected)
                {
                    if (aPlayer != null)
                    {
                        if (aPlayer.DiceRolls != null)
                        {
                            for (int i = 0; i < aPlayer.DiceRolls.Length; i++)
                            {
                                playerUI.AddAvailableRollDice(aPlayer.DiceRolls[i]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks which of the current turn player's pawns can be picked. A pawn is selectable when
        /// getMove returns something other than -1 for at least one roll index. When the selection
        /// is not open, every pawn on that seat is made unselectable.
        /// </summary>
        private void _enableLocalPlayerPawnSelection(bool aAutoMove = true)
        {
            if (!_gameplay.IsConnected)
            {
                return;
            }
            // Selection opens only on a turn of the local or a Native player who can no longer
            // roll (CanRoll false) and for whom isMoveAvailable reports a move.
            bool isLocalPlayersTurn = (_gameplay.CurrentTurnPlayer.Id == _gameplay.LocalPlayer.Id || _gameplay.CurrentTurnPlayer.Type == PlayerType.Native) &&
                                                    !_gameplay.CurrentTurnPlayer.CanRoll && _gameplay.isMoveAvailable(_gameplay.CurrentTurnPlayer);
            PlayerUI playerUI = _getUIPlayer(_gameplay.CurrentTurnPlayer);
            if (playerUI != null)
            {
                if (isLocalPlayersTurn)
                {
                    int iOnlySelectableToken = -1;
                    int iNumSelectableTokens = 0;
                    for (int i = 0; i < playerUI.Pawns.Count; i++)
                    {
                        bool isSelectable = false;
                        JointToken joint = _gameplay.getJointTokenFor(playerUI.LinkedPlayer, i);
                        // A joined pair is counted once, through its First token. The partner is
                        // skipped, and its Selectable flag keeps its earlier value.
                        if (joint.isValid() && joint.First != i)
                        {
                            continue;
                        }
                        for (int j = 0; j < playerUI.LinkedPlayer.DiceRolls.Length; j++)
                        {
                            if (_gameplay.getMove(playerUI.LinkedPlayer, i, j) != -1)
                            {
                                isSelectable = true;
                                iOnlySelectableToken = i;
                                iNumSelectableTokens++;
                                break;
                            }
                        }
                        playerUI.Pawns[i].Selectable = isSelectable;
                    }

                    //Traditional auto move if there is only one available option
                    if (aAutoMove && iNumSelectableTokens == 1)
                    {
                        // Counts the roll indices that give the single selectable pawn a legal
                        // move. Example: with rolls [6, 3], where only pawn 2 can move and only
                        // with the 3, iNumMoves is 1 and iOnlySelectableRoll is 1. Pawn 2 then
                        // moves with roll index 1 without a click.
                        int iNumMoves = 0;
                        int iOnlySelectableRoll = -1;
                        for (int j = 0; j < playerUI.LinkedPlayer.DiceRolls.Length; j++)
                        {
                            JointToken joint = _gameplay.getJointTokenFor(playerUI.LinkedPlayer, iOnlySelectableToken);
                            if (_gameplay.getMove(playerUI.LinkedPlayer, joint.isValid() ? joint.First : iOnlySelectableToken, j) != -1)
                            {
                                iNumMoves++;
                                iOnlySelectableRoll = j;
                            }
                        }

                        if (iNumMoves == 1)
                        {
                            JointToken joint = _gameplay.getJointTokenFor(playerUI.LinkedPlayer, iOnlySelectableToken);
                            // The pawn is made unselectable and the turn animation stopped before
                            // the deferred move, so the pawn is no longer offered while the move
                            // waits one fixed update.
                            playerUI.Pawns[iOnlySelectableToken].Selectable = false;
                            playerUI.stopTurnAnimation(true);

                            _callDelayed(() =>
                            {
                                _gameplay.actionMoveToken(joint.isValid() ? joint.First : iOnlySelectableToken, iOnlySelectableRoll);
                            });
                        }
                    }
                    else
                    {
                        // With several choices, or with auto-move off, pawns are resorted so that
                        // a Local or Native turn player's pawns get the extra sorting offset and
                        // are drawn above the others.
                        _UpdatePawnSorting(true);
                    }
                }
                else
                {
                    foreach (LudoPawnController pawn in playerUI.Pawns)
                    {
                        pawn.Selectable = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the diagonal corner: BottomLeft pairs with TopRight, and BottomRight with
        /// TopLeft. None, or any other value, gives None.
        /// </summary>
        private Corner getOppositeCorner(Corner corner)
        {
            if (corner == Corner.BottomLeft)
            {
                return Corner.TopRight;
            }
            else if (corner == Corner.BottomRight)
            {
                return Corner.TopLeft;
            }
            else if (corner == Corner.TopRight)
            {
                return Corner.BottomLeft;
            }
            else if (corner == Corner.TopLeft)
            {
                return Corner.BottomRight;
            }
            else
            {
                return Corner.None;
            }
        }

        /// <summary>
        /// Pairs each corner with its neighbour on the same horizontal side: BottomLeft with
        /// BottomRight, and TopLeft with TopRight. Any other value gives None.
        /// </summary>
        private Corner getBesideCorner(Corner corner)
        {
            if (corner == Corner.BottomLeft)
            {
                return Corner.BottomRight;
            }
            else if (corner == Corner.BottomRight)
            {
                return Corner.BottomLeft;
            }
            else if (corner == Corner.TopRight)
            {
                return Corner.TopLeft;
            }
            else if (corner == Corner.TopLeft)
            {
                return Corner.TopRight;
            }
            else
            {
                return Corner.None;
            }
        }

        /// <summary>
        /// Counts path steps from aCurrentPosition to aNewPosition in the board's location
        /// numbering. Within the home path, or along the main path without passing its end, it is
        /// the plain difference. Landing on LocationPathLength counts up to LocationPathEnd. A new
        /// location lower than the current one means the move wrapped past the path end, so the
        /// count runs to LocationPathEnd and continues from the start. Example: current 50 and new
        /// 3 give LocationPathEnd - 50 + 3.
        /// </summary>
        private int GetStepsTaken(int aNewPosition, int aCurrentPosition)
        {
            int StepsTaken = 0;
            if (aNewPosition >= Constants.LocationHomePathBegin)
            {
                if (aCurrentPosition >= Constants.LocationHomePathBegin)
                {
                    StepsTaken = aNewPosition - aCurrentPosition;
                }
                else
                {
                    //-1 for the entry to home path shortcut check 
                    StepsTaken = aNewPosition - aCurrentPosition - 1;
                }
            }
            else if (aNewPosition == Constants.LocationPathLength)
            {
                StepsTaken = Constants.LocationPathEnd - aCurrentPosition;
            }
            else if (aCurrentPosition > aNewPosition)
            {
                StepsTaken = Constants.LocationPathEnd - aCurrentPosition + aNewPosition;
            }
            else
            {
                StepsTaken = aNewPosition - aCurrentPosition;
            }
            return StepsTaken;
        }

        /// <summary>
        /// Counts steps from where the pawn was last shown to where the session now has the token.
        /// Callers, such as _onMoveToken and _onReady, read this before writing the token's new
        /// location into the pawn's Position.
        /// </summary>
        private int GetStepsTaken(Player aPlayer, int aToken, PlayerUI playerUI)
        {
            return GetStepsTaken(aPlayer.Tokens[aToken], playerUI.Pawns[aToken].Position);
        }

        /// <summary>
        /// Leaves the table on screen. The overlays, the private code panel and the move menu
        /// close, the four dice-roll sounds stop, and every seat's turn animation and searching
        /// state end at once. One second later every seat and its pawns are hidden and
        /// Game.ExitToLobby runs, each from its own delayed coroutine on this object.
        /// </summary>
        private void ExitAndShowIngame()
        {
            if (SingletonBehaviour<UIController>.Instance.ConnectingOverlay.IsShown)
            {
                SingletonBehaviour<UIController>.Instance.ConnectingOverlay.Hide();
            }

            if (SingletonBehaviour<UIController>.Instance.InGameUI.IsPrivateCodePanelOpen)
            {
                SingletonBehaviour<UIController>.Instance.InGameUI.HidePrivateCodePanel();
            }

            SingletonBehaviour<UIController>.Instance.InGameUI.closeMoveSelectionUI();
            SingletonBehaviour<Game>.Instance.StopSound("dice-roll-v2-start");
            SingletonBehaviour<Game>.Instance.StopSound("dice-roll-v2-loop");
            SingletonBehaviour<Game>.Instance.StopSound("dice-roll-v2-end");
            SingletonBehaviour<Game>.Instance.StopSound("dice-roll-v2");
            
            foreach (PlayerUI player in SingletonBehaviour<UIController>.Instance.InGameUI.Players)
            {
                player.stopTurnAnimation(true);
                player.ShowSearching = false;
                // Each foreach iteration has its own loop variable in C#, so each delayed lambda
                // hides its own seat.
                _callDelayed(() =>
                {
                    player.Hide();
                    foreach (LudoPawnController pawn in player.Pawns)
                    {
                        pawn.Hide();
                    }
                }, 1f);
            }

            _callDelayed(() =>
            {
                SingletonBehaviour<Game>.Instance.ExitToLobby();
            }, 1f);
        }

        /// <summary>
        /// aCode is not read; every abort reported here shows the same "err_generic" network error.
        /// </summary>
        private void _showErrorDialog(StatusCode aCode)
        {
            SingletonBehaviour<Game>.Instance.ShowNetworkError("err_generic");
        }

        /// <summary>
        /// Sets the drawing order of the pawns on linked seats by screen height. The comparison
        /// reads b's viewport y against a's, so the list runs from the highest pawn on screen to
        /// the lowest. Lower pawns therefore get larger sortingOrder values and draw on top.
        /// Example: pawns at viewport y 0.8, 0.5 and 0.2 get PAWN_SORTINGORGER_START + 1, + 2 and +
        /// 3.
        /// </summary>
        private void _UpdatePawnSorting(bool a_bTurnPlayerPawnOnTop = false)
        {
            List<LudoPawnController> pawns = new List<LudoPawnController>();
            foreach (PlayerUI player in SingletonBehaviour<UIController>.Instance.InGameUI.Players)
            {
                if (player.LinkedPlayer != null)
                {
                    for (int i = 0; i < player.Pawns.Count; i++)
                    {
                        pawns.Add(player.Pawns[i]);
                    }
                }
            }

            pawns.Sort(delegate (LudoPawnController a, LudoPawnController b)
            {
                Vector3 aScreenPos = Camera.main.WorldToViewportPoint(b.gameObject.transform.position);
                Vector3 bScreenPos = Camera.main.WorldToViewportPoint(a.gameObject.transform.position);
                return aScreenPos.y.CompareTo(bScreenPos.y);
            });

            int sortingPoint = 1;
            foreach (LudoPawnController pawn in pawns)
            {
                int additionalIndex = 0;
                // With a_bTurnPlayerPawnOnTop set, the pawns of a Local or Native current turn
                // player get PAWN_SORTINGORGER_ADDITIONAL_CURRENT_TURN added to their order.
                if (a_bTurnPlayerPawnOnTop && _gameplay.IsConnected && pawn.PlayerUI.LinkedPlayer != null)
                {
                    if (pawn.PlayerUI.LinkedPlayer.Type == PlayerType.Local || pawn.PlayerUI.LinkedPlayer.Type == PlayerType.Native)
                    {
                        if (_gameplay.CurrentTurnPlayer != null)
                        {
                            if (_gameplay.CurrentTurnPlayer.Id == pawn.PlayerUI.LinkedPlayer.Id)
                            {
                                additionalIndex = LudoPawnController.PAWN_SORTINGORGER_ADDITIONAL_CURRENT_TURN;
                            }
                        }
                    }
                }
                // Moving each pawn to the last sibling in sorted order makes its place under its
                // parent follow the same order as sortingOrder. Each pawn must carry a Canvas,
                // whose sortingOrder is set here.
                pawn.transform.SetAsLastSibling();
                pawn.transform.GetComponent<Canvas>().sortingOrder = (LudoPawnController.PAWN_SORTINGORGER_START + sortingPoint) + additionalIndex;
                sortingPoint++;
            }
        }

        /// <summary>
        /// Coroutine for Quick tables. It checks IsReadyToSendInvite at each frame end, then
        /// reports the joined table name and bet through AutoPushNotifier, only for Facebook
        /// accounts.
        /// </summary>
        public IEnumerator SendAutoTableInvite(string a_strTableName)
        {
            while(!SingletonBehaviour<Game>.Instance.NotificationManager.IsReadyToSendInvite)
            {
                yield return new WaitForEndOfFrame();
            }
            
            if (AccountManager.LocalPlayer.AccountType == AccountType.FACEBOOK)
                AutoPushNotifier.OnPlayerJoinedTable(a_strTableName, _gameplay.BetAmount);
        }

        /// <summary>
        /// Coroutine that waits in the same way, then looks the friend up by id among the local
        /// player's friends. It sends a join invite with a localized title, a message naming the
        /// local player, the room name, the bet, and the friend's Data keyed by the friend's id.
        /// </summary>
        public IEnumerator SendTableInvite(string a_strFriendId)
        {
            while (!SingletonBehaviour<Game>.Instance.NotificationManager.IsReadyToSendInvite)
            {
                yield return new WaitForEndOfFrame();
            }

            Dictionary<string, Dictionary<string, string>> playerData
                = new Dictionary<string, Dictionary<string, string>>();

            GaltaRio.ToolBox.Accounts.Player friendData = AccountManager.LocalPlayer.Friends.Find(x => string.Equals(x.Id, a_strFriendId));
            playerData.Add(friendData.Id, friendData.Data);
            SingletonBehaviour<Game>.Instance.NotificationManager.SendJoinTableInvite(
                                                                    ISILocalization.GetValueOf("notif_invite_ttl"),
                                                                    ISILocalization.GetFormatedValueOf("join_table_message", new object[] { _gameplay.LocalPlayer.Nickname }),
                                                                    false,
                                                                    _gameplay.CurrentRoom.Name,
                                                                    _gameplay.BetAmount,
                                                                    playerData);
        }

        /// <summary>
        /// Only shuts the session down. The screens change in _onShutdown, which leaves through
        /// ExitAndShowIngame unless an end screen is shown or an END_GAME entry is queued.
        /// </summary>
        public void ExitToLobby()
        {
            _gameplay.shutdown();
        }

        /// <summary>
        /// Wires the chat, friends, seat and end-screen buttons. Every callback is assigned rather
        /// than added, so calling this again for a new table replaces the earlier handlers instead
        /// of stacking them. Share posts the localized link message with the marketing URL through
        /// NativeShare and leaves the table half a second later; Lobby leaves at once.
        /// </summary>
        private void RegisterUICallbacks()
        {
            SingletonBehaviour<UIController>.Instance.InGameChat.OnClickSendMessageCallback = actionChat;
            SingletonBehaviour<UIController>.Instance.InGameChat.OnEmoticonPresetClickedCallback = actionChat;
            SingletonBehaviour<UIController>.Instance.InGameChat.OnTextPresetClickedCallback = actionChat;

            SingletonBehaviour<UIController>.Instance.InGameFriendsUI.OnFriendAvatarClickedCallback = (a_bIsLocalPlayer, a_strFriendID) =>
            {
                SingletonBehaviour<UIController>.Instance.InGameFriendsUI.Hide();
                SingletonBehaviour<Game>.Instance.setupAndShowPlayerProfileScreen(a_bIsLocalPlayer, a_strFriendID);
            };
            SingletonBehaviour<UIController>.Instance.InGameFriendsUI.OnInviteButtonClickedCallback = (string a_strFriendId) =>
            {
                SingletonBehaviour<UIController>.Instance.InGameFriendsUI.Hide();
                StartCoroutine(SendTableInvite(a_strFriendId));
            };

            for (int i = 0; i < SingletonBehaviour<UIController>.Instance.InGameUI.Players.Count; i++)
            {
                SingletonBehaviour<UIController>.Instance.InGameUI.Players[i].OnClickInviteCallback = _onClickInvite;
                SingletonBehaviour<UIController>.Instance.InGameUI.Players[i].OnClickPlayerInfoCallback = _onPlayerInfo;
            }

            SingletonBehaviour<UIController>.Instance.EndGameUI.OnClickShareCallback = () =>
            {
                SingletonBehaviour<UIController>.Instance.EndGameUI.Hide();
                string linkMessage = ISILocalization.GetValueOf("link_share_message");
                NativeShare.Instance.Share(linkMessage + " - " + GameConfig.Config.Generals.MarketingURL, string.Empty, ISILocalization.GetValueOf("select_share_app"), string.Empty);

                _callDelayed(() =>
                {
                    ExitAndShowIngame();
                }, 0.5f);
            };
            SingletonBehaviour<UIController>.Instance.EndGameUI.OnClickLobbyCallback = () =>
            {
                SingletonBehaviour<UIController>.Instance.EndGameUI.Hide();
                ExitAndShowIngame();
            };
        }

        /// <summary>
        /// The friends panel opens only from a seat that is shown.
        /// </summary>
        private void _onClickInvite(PlayerUI aPlayer)
        {
            if (aPlayer.IsShown == true)
            {
                SingletonBehaviour<UIController>.Instance.InGameFriendsUI.Show();
            }
        }

        /// <summary>
        /// Native players open nothing. Bots open the fake profile screen built from their user id,
        /// nickname and avatar. Everyone else opens the real profile screen, which is told whether
        /// the profile is the local player's own.
        /// </summary>
        private void _onPlayerInfo(PlayerUI aPlayer)
        {
            if (aPlayer.LinkedPlayer != null && aPlayer.LinkedPlayer.Type != PlayerType.Native)
            {
                if (aPlayer.LinkedPlayer.IsBot)
                {
                    SingletonBehaviour<Game>.Instance.setupAndShowFakeBotProfileScreen(aPlayer.LinkedPlayer.UserId, aPlayer.LinkedPlayer.Nickname, aPlayer.LinkedPlayer.Avatar);
                }
                else
                {
                    SingletonBehaviour<Game>.Instance.setupAndShowPlayerProfileScreen(aPlayer.LinkedPlayer.Id == _gameplay.LocalPlayer.Id, aPlayer.LinkedPlayer.UserId);
                }
            }
        }

        /// <summary>
        /// Undo is requested only after the game has started, on a linked seat, on a turn of the
        /// local or a Native player. The request goes out one fixed update later. Gems are charged
        /// when the session reports the undo, in _onRollUndone.
        /// </summary>
        private void _OnClickLocalPlayerUndoRollDice()
        {
            if (!_bGameStarted)
            {
                return;
            }
            PlayerUI playerUI = _getUIPlayer(_gameplay.CurrentTurnPlayer);
            if (playerUI != null)
            {
                if (_gameplay.CurrentTurnPlayer.Id == _gameplay.LocalPlayer.Id || _gameplay.CurrentTurnPlayer.Type == PlayerType.Native)
                {
                    _callDelayed(() =>
                    {
                        _gameplay.actionUndoRoll();
                    });
                }
            }
        }

        /// <summary>
        /// Whether the replay offer may appear after the next roll. _onDiceRolled clears it when it
        /// shows the button, and _onReady and the end of a local or Native turn set it again, so
        /// the offer appears at most once between turn ends.
        /// </summary>
        private bool _bUndoRollEnabled = false;
        /// <summary>
        /// Roll request from the dice button. It goes through only after the start, on a turn of
        /// the local or a Native player while CanRoll is true. The dice list is refreshed and the
        /// dice are made non-interactable before the deferred actionRoll.
        /// </summary>
        private void _OnClickLocalPlayerRollDice()
        {
            if (!_bGameStarted)
            {
                return;
            }
            
            PlayerUI playerUI = _getUIPlayer(_gameplay.CurrentTurnPlayer);
            if (playerUI != null)
            {
                if (_gameplay.CurrentTurnPlayer.Id == _gameplay.LocalPlayer.Id || _gameplay.CurrentTurnPlayer.Type == PlayerType.Native)
                {
                    if (_gameplay.CurrentTurnPlayer.CanRoll)
                    {
                        _updateAvailableDiceRolls(_gameplay.CurrentTurnPlayer);
                        playerUI.DiceInteractable = false;

                        _callDelayed(() =>
                        {
                            _gameplay.actionRoll();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Called with the roll index picked in a pawn's move menu. The pawn whose menu is open
        /// gives the token: index 0 when none is open, and the last one when several are open. All
        /// menus close, all pawns become unselectable and the turn animation stops before
        /// actionMoveToken, which moves a joined pair through its First token.
        /// </summary>
        private void _OnSelectDiceForMoveCallback(int aIndex)
        {
            if (_gameplay.CurrentTurnPlayer.Id == _gameplay.LocalPlayer.Id || _gameplay.CurrentTurnPlayer.Type == PlayerType.Native)
            {
                PlayerUI playerUI = _getUIPlayer(_gameplay.CurrentTurnPlayer);

                int tokenIndex = 0;
                foreach (LudoPawnController pawn in playerUI.Pawns)
                {
                    if (pawn.IsMoveSelectionUIShown)
                    {
                        tokenIndex = pawn.index;
                        pawn.HideMoveSelectionUI();
                    }
                    pawn.Selectable = false;
                }
                playerUI.stopTurnAnimation(true);

                JointToken joint = _gameplay.getJointTokenFor(playerUI.LinkedPlayer, tokenIndex);
                if(joint.isValid())
                {
                    tokenIndex = joint.First;
                }

                _gameplay.actionMoveToken(tokenIndex, aIndex);
            }
        }

        /// <summary>
        /// Handles a click on a local or Native pawn. It does nothing before the start, for a pawn
        /// whose player is not on turn, while disconnected, or unless the turn player has rolls
        /// left and can no longer roll. A second click on a pawn whose move menu is open closes
        /// that menu and stops; otherwise any other open menus close first.
        /// </summary>
        private void _OnClickLocalPlayerPawn(LudoPawnController aPawn)
        {
            if (!_bGameStarted)
            {
                return;
            }
            if (aPawn.PlayerUI != null && aPawn.PlayerUI.LinkedPlayer != null)
            {
                if (aPawn.PlayerUI.LinkedPlayer.Id != _gameplay.CurrentTurnPlayer.Id)
                {
                    return;
                }
            }
            
            if (_gameplay.IsConnected)
            {
                if (_gameplay.CurrentTurnPlayer != null)
                {
                    if (_gameplay.CurrentTurnPlayer.Id == _gameplay.LocalPlayer.Id || _gameplay.CurrentTurnPlayer.Type == PlayerType.Native)
                    {
                        if (_gameplay.CurrentTurnPlayer.HasRolls && !_gameplay.CurrentTurnPlayer.CanRoll)
                        {
                            PlayerUI playerUI = _getUIPlayer(_gameplay.CurrentTurnPlayer);
                            if (!aPawn.IsMoveSelectionUIShown)
                            {
                                foreach (LudoPawnController pawn in playerUI.Pawns)
                                {
                                    if (pawn.IsMoveSelectionUIShown)
                                    {
                                        pawn.HideMoveSelectionUI();
                                    }
                                }
                            }
                            else
                            {
                                aPawn.HideMoveSelectionUI();
                                return;
                            }

                            // Multiple dice rolls available and pawn is not at start (Multiple exits are not possible)
                            if (_gameplay.CurrentTurnPlayer.DiceRolls.Length > 1 && !aPawn.IsAtStart && !aPawn.IsAtEnd)
                            {
                                // With several rolls and the pawn out on the board, the player
                                // must pick a roll, so the pawn's menu is filled with every roll
                                // and shown.
                                aPawn.SetupAvailableMoves(_gameplay.CurrentTurnPlayer.DiceRolls);
                                if (!aPawn.IsMoveSelectionUIShown)
                                {
                                    aPawn.ShowMoveSelectionUI();
                                }
                            }
                            else if(aPawn.IsAtStart)
                            {
                                // A pawn at start leaves only with the exit roll. The first roll
                                // equal to Constants.DiceRollExit is used; with no such roll,
                                // nothing happens.
                                for (int j = 0; j < aPawn.PlayerUI.LinkedPlayer.DiceRolls.Length; j++)
                                {
                                    if (aPawn.PlayerUI.LinkedPlayer.DiceRolls[j] == Constants.DiceRollExit)
                                    {
                                        if (_gameplay.actionMoveToken(aPawn.index, j) != -1)
                                        {
                                            // A move the session accepts (any result other than
                                            // -1) hides the replay button and ends the turn
                                            // animation. A hidden button makes the replay timeout
                                            // set in _onDiceRolled do nothing.
                                            playerUI.ReplayButtonVisible = false;
                                            playerUI.stopTurnAnimation(true);
                                        }
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Any other state, move to potential position.This will execute automatically
                                if (_gameplay.actionMoveToken(aPawn.index, 0) != -1)
                                {
                                    playerUI.ReplayButtonVisible = false;
                                    playerUI.stopTurnAnimation(true);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A zero delay still waits one fixed update instead of running at once, so the action
        /// never runs inside the handler that scheduled it. Non-zero delays use WaitForSeconds,
        /// which follows scaled game time.
        /// </summary>
        private IEnumerator _callDelayedCouroutine(Action aAction, float aSeconds)
        {
            if (aSeconds != 0)
            {
                yield return new WaitForSeconds(aSeconds);
            }
            else
            {
                yield return new WaitForFixedUpdate();
            }
            aAction.Invoke();
        }

        /// <summary>
        /// The coroutine runs on this MonoBehaviour, so Unity drops pending delayed actions if its
        /// GameObject is deactivated or the component is destroyed.
        /// </summary>
        private void _callDelayed(Action aAction, float aSeconds = 0f)
        {
            StartCoroutine(_callDelayedCouroutine(aAction, aSeconds));
        }

        /// <summary>
        /// Handles the result of initialize and of every rejoin. A success while reconnecting only
        /// cancels the remaining retry timers and hides the overlay. A first success remembers the
        /// room, clears the chat, sets the table up for the current game type, wires the UI and
        /// sends invites. A failure while reconnecting shows the error only after the last attempt;
        /// any other failure hides the dialogs and shows it at once.
        /// </summary>
        private void _onInitialized(bool aReady)
        {
            Logger.Log.Info("GameController: OnInitialized Ready: " + aReady);
            if (aReady)
            {
                if (_reconnecting)
                {
                    foreach (long id in _rejoningTimers)
                    {
                        SingletonBehaviour<TimerManager>.Instance.removeTimer(id);
                    }
                    _rejoningTimers.Clear();

                    if (SingletonBehaviour<UIController>.Instance.ConnectingOverlay.IsShown)
                    {
                        SingletonBehaviour<UIController>.Instance.ConnectingOverlay.Hide();
                    }
                    _reconnecting = false;
                    // The table was set up on the first join; the master's ready puts the pawns back.
                    _ConnectionErrRetryAttempt = 0;
                    return;
                }
                _ConnectionErrRetryAttempt = 0;

                if (_gameplay.CurrentRoom != null)
                {
                    _TableIDToReconnect = _gameplay.CurrentRoom.Name;
                }
                else
                {
                    Logger.Log.Error("GameController: OnInitialized Ready: Unexpected _gameplay.CurrentRoom NULL");
                }
                SingletonBehaviour<UIController>.Instance.InGameUI.ChatButton.interactable = false;
                SingletonBehaviour<UIController>.Instance.InGameChat.ChatHistoryDataList.Clear();
                // Reset along with the queue cleared in ConnectToGame, so a flag left set by an
                // unfinished event of the previous table cannot block this table's queue.
                _processingEventQue = false;
                Game.GameType playerGameType = SingletonBehaviour<Game>.Instance.CurrentGameType;

                // On a private table the local seat is filled at once and the free seats become
                // invite seats.
                if (playerGameType == Game.GameType.Private)
                {
                    if (SingletonBehaviour<UIController>.Instance.ConnectingOverlay.IsShown)
                    {
                        SingletonBehaviour<UIController>.Instance.ConnectingOverlay.Hide();
                    }
                    if (SingletonBehaviour<UIController>.Instance.GameOptions.IsShown)
                    {
                        SingletonBehaviour<UIController>.Instance.GameOptions.Hide();
                    }
                    

                    SingletonBehaviour<UIController>.Instance.InGameUI.Show();
                    _fillUIPlayer(SingletonBehaviour<UIController>.Instance.InGameUI.Players[0], _gameplay.LocalPlayer);
                    // The free seats are invite seats until someone sits there (_onReady hides the rest).
                    for (int i = 1; i < SingletonBehaviour<UIController>.Instance.InGameUI.Players.Count; i++)
                    {
                        // Four-player tables offer seats 1 to 3; two-player tables offer only seat
                        // 2, the seat across from seat 0.
                        if (SingletonBehaviour<UIController>.Instance.InGameUI.Players[i].LinkedPlayer == null && (_gameplay.MaxPlayers == 4 || i == 2))
                        {
                            SingletonBehaviour<UIController>.Instance.InGameUI.Players[i].Show(true, false);
                        }
                    }
                    // Stores the table id, bet and pin in the local profile data; _onShutdown sets
                    // TableInfo back to null.
                    Game.ProfileData profileData = Game.ProfileDataHandler.GetLocalPlayerData();
                    if (profileData.TableInfo == null)
                    {                       
                        profileData.TableInfo = new Game.TableInfo(_gameplay.CurrentRoom.Name, _gameplay.BetAmount, _gameplay.PinCode.ToString(), _gameplay.MaxPlayers, _gameplay.Type);
                    }
                    else
                    {
                        profileData.TableInfo.TableID = _gameplay.CurrentRoom.Name;
                        profileData.TableInfo.TableBet = _gameplay.BetAmount;
                        profileData.TableInfo.TablePin = _gameplay.PinCode.ToString();
                    }
                    Game.ProfileDataHandler.SaveLocalPlayerData(profileData);

                    // The player who opened the table, and not one who was challenged or invited,
                    // gets the pin panel and its share buttons, each of which builds the localized
                    // pin message with the marketing URL. Challenged or invited players fill their
                    // seats from the session at once instead.
                    if (!SingletonBehaviour<Game>.Instance.IsChallangeOrInvited)
                    {
                        SingletonBehaviour<UIController>.Instance.InGameUI.ShowPrivateCodePanel(_gameplay.PinCode.ToString());
                        SingletonBehaviour<UIController>.Instance.InGameUI.OnClickPrivateCodeLobbyCallback = () =>
                        {
                            ExitToLobby();
                        };
                        SingletonBehaviour<UIController>.Instance.InGameUI.OnClickPrivateCodeShareGenericCallback = () =>
                        {
                            string linkMessage = ISILocalization.GetFormatedValueOf("privatecode_share_message", _gameplay.PinCode);
                            NativeShare.Instance.Share(linkMessage + " - " + GameConfig.Config.Generals.MarketingURL, ISILocalization.GetValueOf("privatecode_share_subject"), ISILocalization.GetValueOf("select_share_app"), string.Empty);
                        };
                        SingletonBehaviour<UIController>.Instance.InGameUI.OnClickPrivateCodeShareWhatsAppCallback = () =>
                        {
                            string linkMessage = ISILocalization.GetFormatedValueOf("privatecode_share_message", _gameplay.PinCode);
                            Uri shareLink = new Uri("whatsapp://send?text=" + linkMessage + " - " + GameConfig.Config.Generals.MarketingURL);
                            Application.OpenURL(shareLink.AbsoluteUri);
                        };
                        SingletonBehaviour<UIController>.Instance.InGameUI.OnClickPrivateCodeShareFBCallback = () =>
                        {
                            string linkMessage = ISILocalization.GetFormatedValueOf("privatecode_share_message", _gameplay.PinCode);
                            FacebookManager.appRequest(linkMessage + " - " + GameConfig.Config.Generals.MarketingURL, null, null, null, null, string.Empty, "Ludo Party", null);
                        };
                    }
                    else
                    {
                        PreparePlayers(false);
                    }
                }
                else if (playerGameType == Game.GameType.Computer)
                {
                    // Computer games add every bot at once: one for 2 players, three for 4.
                    for (int i = 0; i < _gameplay.MaxPlayers - 1; i++)
                    {
                        _AddBot();
                    }
                }
                else if (playerGameType == Game.GameType.Quick)
                {
                    // Quick games add one bot per timer tick until the table is full, and then the
                    // timer removes itself. Ticks are skipped while disconnected. The timer belongs to
                    // its table: it ends when that table is left (its local player is out), lost (the
                    // screens are back in the lobby) or replaced.
                    GameplayManager tTable = _gameplay;
                    SingletonBehaviour<TimerManager>.Instance.addTimer(TimerType.PERIODIC, TimerClock.REALTIME, GameConfig.Config.GameOptions.BotAddTimerDelayOnline, null, (aID, aObject) =>
                    {
                        if (tTable != _gameplay || !tTable.Players.Contains(tTable.LocalPlayer) || SingletonBehaviour<Game>.Instance.IsInLobby)
                        {
                            SingletonBehaviour<TimerManager>.Instance.removeTimer(aID);
                            return;
                        }
                        if(!_gameplay.IsConnected)
                        {
                            return;
                        }
                        // Example: a 4-player table with two humans gets a bot on each of the next
                        // two ticks, and the tick after that finds the table full and removes the
                        // timer.
                        if (_gameplay.Players.Count < _gameplay.MaxPlayers)
                        {
                            _AddBot();
                        }
                        else
                        {
                            SingletonBehaviour<TimerManager>.Instance.removeTimer(aID);
                        }
                    });
                }
                else if (playerGameType == Game.GameType.Local)
                {
                    // Local games fill the other seats with Native players named on the options
                    // screen: P2 alone for 2 players, P2 to P4 for 4 players.
                    if (_gameplay.MaxPlayers == 2)
                    {

                        _gameplay.addNativePlayer(SingletonBehaviour<UIController>.Instance.GameOptions.PlayerInfoP2Name, null);
                    }
                    else
                    {
                        _gameplay.addNativePlayer(SingletonBehaviour<UIController>.Instance.GameOptions.PlayerInfoP2Name, null);
                        _gameplay.addNativePlayer(SingletonBehaviour<UIController>.Instance.GameOptions.PlayerInfoP3Name, null);
                        _gameplay.addNativePlayer(SingletonBehaviour<UIController>.Instance.GameOptions.PlayerInfoP4Name, null);
                    }
                }

                RegisterUICallbacks();

                // Quick tables announce themselves through SendAutoTableInvite. A challenge with a
                // chosen friend sends that friend a direct invite.
                if (SingletonBehaviour<Game>.Instance.CurrentGameType == Game.GameType.Quick)
                {
                    StartCoroutine(SendAutoTableInvite(_gameplay.CurrentRoom.Name));
                }
                else if (SingletonBehaviour<Game>.Instance.IsChallangeOrInvited && !string.IsNullOrEmpty(SingletonBehaviour<Game>.Instance.FriendToChallenge))
                {
                    StartCoroutine(SendTableInvite(SingletonBehaviour<Game>.Instance.FriendToChallenge));
                }
            }
            else
            {
                if (_reconnecting)
                {
                    // Earlier failed attempts are ignored because later timers are still pending.
                    // The counter rises as each timer fires, so reaching the maximum here means
                    // the last attempt has failed.
                    if (_ConnectionErrRetryAttempt >= GameConfig.Config.Generals.ConnectionErrRetryMaxAttempts)
                    {
                        ExitAndShowIngame();
                        SingletonBehaviour<Game>.Instance.ShowNetworkError("connect_to_game_error");
                    }
                }
                else
                {
                    if (SingletonBehaviour<UIController>.Instance.ConnectingOverlay.IsShown)
                    {
                        SingletonBehaviour<UIController>.Instance.ConnectingOverlay.Hide();
                    }
                    if (SingletonBehaviour<UIController>.Instance.SearchingPlayersDialog.IsShown)
                    {
                        SingletonBehaviour<UIController>.Instance.SearchingPlayersDialog.Hide();
                    }
                    SingletonBehaviour<Game>.Instance.ShowNetworkError("connect_to_game_error");
                }
            }                
        }

        /// <summary>
        /// Schedules all retries at once as one-shot real-time timers, attempt i after
        /// ConnectionErrRetryBaseDelay + ConnectionErrRetryDurationMultiplier * i seconds. Example:
        /// a base of 2, a multiplier of 3 and three attempts fire after 2, 5 and 8 seconds. Each
        /// firing raises the counter, shows "n/max" on the connecting overlay and rejoins the
        /// stored room. The method always returns true.
        /// </summary>
        private bool ReconnectOnConnectionError()
        {
            for (int i = 0; i < GameConfig.Config.Generals.ConnectionErrRetryMaxAttempts; i++)
            {
                float delay = GameConfig.Config.Generals.ConnectionErrRetryBaseDelay + GameConfig.Config.Generals.ConnectionErrRetryDurationMultiplier * i;
                
                _rejoningTimers.Add(SingletonBehaviour<TimerManager>.Instance.addTimer(TimerType.ONESHOT, TimerClock.REALTIME, delay, null,
                (aID, aObject) =>
                {
                    _ConnectionErrRetryAttempt++;
                    SingletonBehaviour<UIController>.Instance.ConnectingOverlay.Message = string.Format("{0} {1}/{2}...", ISILocalization.GetValueOf("Reconnecting"), _ConnectionErrRetryAttempt, GameConfig.Config.Generals.ConnectionErrRetryMaxAttempts);
                    _gameplay.rejoin(_TableIDToReconnect);
                }));
            }

            return true;
        }

        /// <summary>
        /// On abort, a reconnect starts if attempts remain and a room is known, and _reconnecting
        /// keeps later aborts from scheduling a second set of timers. Otherwise the table is left,
        /// and the error dialog is shown only when the aborted player is the local one.
        /// </summary>
        private void _onGameAborted(Player aPlayer, StatusCode aCode)
        {
            Logger.Log.Warning("GameController: OnGameAborted => code={0}\n{1}", aCode, aPlayer);
            if (_ConnectionErrRetryAttempt < GameConfig.Config.Generals.ConnectionErrRetryMaxAttempts && !string.IsNullOrEmpty(_TableIDToReconnect))
            {
                if(!_reconnecting)
                {
                    _reconnecting = true;
                    SingletonBehaviour<UIController>.Instance.ConnectingOverlay.Show(ISILocalization.GetValueOf("Reconnecting") + "...");
                    ReconnectOnConnectionError();
                }
            }
            else
            {
                if (aPlayer.Id == _gameplay.LocalPlayer.Id)
                {
                    _showErrorDialog(aCode);
                }
                ExitAndShowIngame();
            }
        }

        private void _AddBot()
        {
            _gameplay.addBot();
        }

        /// <summary>
        /// Private tables place the newcomer on a seat directly. On 2-player tables this is the
        /// seat found from the local player's diagonal corner through the absolute corner mapping.
        /// On 4-player tables it is a seat already linked to the same id, or else the first free
        /// seat. Other table types only fill the first still-searching slot of the searching
        /// dialog, and stop the dialog's timers once no slot is searching; their seats are filled
        /// in _onReady.
        /// </summary>
        private void _onPlayerJoined(Player aPlayer, bool aReady)
        {
            Logger.Log.Info("GameController: OnPlayerJoined " + aPlayer.Nickname + " Ready: " + aReady);           

            SingletonBehaviour<Game>.Instance.PlaySound("player-join");
            
            if (SingletonBehaviour<Game>.Instance.CurrentGameType == Game.GameType.Private)
            {
                if (_gameplay.MaxPlayers == 2)
                {
                    Corner opponentCorner = getOppositeCorner(_gameplay.LocalPlayer.Corner);
                    PlayerUI player = _getUIPlayerFromCorner(opponentCorner);
                    if (player != null)
                    {
                        _fillUIPlayer(player, aPlayer);
                    }
                }
                else
                {
                    bool bIsUIPlayerFound = false;
                    for (int i = 1; i < SingletonBehaviour<UIController>.Instance.InGameUI.Players.Count; i++)
                    {
                        PlayerUI playerStatus = SingletonBehaviour<UIController>.Instance.InGameUI.Players[i];
                        if (playerStatus.LinkedPlayer != null && playerStatus.LinkedPlayer.Id == aPlayer.Id)
                        {
                            _fillUIPlayer(SingletonBehaviour<UIController>.Instance.InGameUI.Players[i], aPlayer);
                            bIsUIPlayerFound = true;
                            break;
                        }
                    }

                    if (!bIsUIPlayerFound)
                    {
                        for (int i = 1; i < SingletonBehaviour<UIController>.Instance.InGameUI.Players.Count; i++)
                        {
                            PlayerUI playerStatus = SingletonBehaviour<UIController>.Instance.InGameUI.Players[i];
                            if (playerStatus.LinkedPlayer == null)
                            {
                                _fillUIPlayer(SingletonBehaviour<UIController>.Instance.InGameUI.Players[i], aPlayer);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < SingletonBehaviour<UIController>.Instance.SearchingPlayersDialog.CurrentPlayers.Count; i++)
                {
                    if (SingletonBehaviour<UIController>.Instance.SearchingPlayersDialog.CurrentPlayers[i].IsSearching)
                    {
                        SingletonBehaviour<UIController>.Instance.SearchingPlayersDialog.CurrentPlayers[i].ShowSearching = false;
                        SingletonBehaviour<UIController>.Instance.SearchingPlayersDialog.CurrentPlayers[i].PlayerName = aPlayer.Nickname;
                        SingletonBehaviour<UIController>.Instance.SearchingPlayersDialog.CurrentPlayers[i].PlayerAvatar = aPlayer.Avatar;
                        break;
                    }
                }

                bool bDialogComplete = true;
                for (int i = 0; i < SingletonBehaviour<UIController>.Instance.SearchingPlayersDialog.CurrentPlayers.Count; i++)
                {
                    if (SingletonBehaviour<UIController>.Instance.SearchingPlayersDialog.CurrentPlayers[i].IsSearching)
                    {
                        bDialogComplete = false;
                    }
                }

                if (bDialogComplete)
                {
                    SingletonBehaviour<UIController>.Instance.SearchingPlayersDialog.StopAllTimers();
                }
            }
        }

        /// <summary>
        /// Before the start, a player leaving the searching dialog sets the slot with the same
        /// nickname, matched exactly, back to searching. While the game is not over, the player's
        /// seat is unlinked. On a private table that has not started it becomes an invite seat
        /// again; otherwise it is hidden. Its pawns return to start and hide when they arrive.
        /// Because the seat is unlinked first, the resort leaves those pawns out.
        /// </summary>
        private void _onPlayerLeft(Player aPlayer)
        {
            Logger.Log.Info("GameController: OnPlayerLeft " + aPlayer.Nickname);
            
            SingletonBehaviour<Game>.Instance.PlaySound("player-left");
            if (!_bGameStarted && SingletonBehaviour<UIController>.Instance.SearchingPlayersDialog.IsShown)
            {
                for (int i = 0; i < SingletonBehaviour<UIController>.Instance.SearchingPlayersDialog.CurrentPlayers.Count; i++)
                {
                    if (string.Compare(SingletonBehaviour<UIController>.Instance.SearchingPlayersDialog.CurrentPlayers[i].PlayerName, aPlayer.Nickname) == 0)
                    {
                        SingletonBehaviour<UIController>.Instance.SearchingPlayersDialog.CurrentPlayers[i].ShowSearching = true;
                        break;
                    }
                }
            }

            PlayerUI player = _getUIPlayer(aPlayer);
            if (player != null && !_gameplay.GameOver)
            {
                player.stopTurnAnimation(false);
                player.LinkedPlayer = null;
                if (SingletonBehaviour<Game>.Instance.CurrentGameType == Game.GameType.Private && !_bGameStarted)
                {
                    player.ShowInvite = true;
                }
                else
                {
                    player.Hide();
                }
                foreach (LudoPawnController pawn in player.Pawns)
                {
                    pawn.goToStartPosition(false, () =>
                    {
                        pawn.Hide();
                    });
                }
                _UpdatePawnSorting();
            }
        }

        /// <summary>
        /// Only logs; the end screen comes from the END_GAME entry queued in _onPlayerRanked.
        /// </summary>
        private void _onEndGame()
        {
            Logger.Log.Info("GameController: _onEndGame");
        }

        /// <summary>
        /// Clears the stored table info. The screens return to the lobby only when no end screen is
        /// shown and no END_GAME entry waits in the queue, so a finished match stays on its results
        /// until the player picks share or lobby there.
        /// </summary>
        private void _onShutdown()
        {
            Logger.Log.Info("GameController: OnShutdown");
            
            Game.ProfileData profileData = Game.ProfileDataHandler.GetLocalPlayerData();
            profileData.TableInfo = null;
            Game.ProfileDataHandler.SaveLocalPlayerData(profileData);

            bool bEndGameFound = false;
            foreach(TokenEventData eventData in _EventQue)
            {
                if (eventData.Type == TokenEventType.END_GAME)
                {
                    bEndGameFound = true;
                    break;
                }
            }
            if (!SingletonBehaviour<UIController>.Instance.EndGameUI.IsShown && !bEndGameFound)
            {
                ExitAndShowIngame();
            }
        }

        /// <summary>
        /// One line of the final standings: the player, the rank counted from 1, and the reward.
        /// </summary>
        private struct RankingData
        {
            public Player Player;
            public int Rank;
            public int Reward;

            public RankingData(Player aPlayer, int aRank, int aReward)
            {
                Player = aPlayer;
                Rank = aRank;
                Reward = aReward;
            }
        }

        /// <summary>
        /// Records a ranking and decides whether the match is over on this device. While fewer than
        /// MaxPlayers - 1 players are ranked it is not over, unless the game is not a Local one and
        /// the ranked player is the local player. Once MaxPlayers - 1 are ranked, the first session
        /// player still missing is added with rank MaxPlayers and reward 0, and the match ends.
        /// Example: in a 2-player game the first ranking adds the opponent as rank 2 and ends the
        /// match at once.
        /// </summary>
        private void _onPlayerRanked(Player aPlayer, int aRank, int aReward)
        {
            Logger.Log.Info("GameController: _onPlayerRanked {0}: rank={1} reward={2}", aPlayer.Nickname, aRank, aReward);

            _addToRankEntry(new RankingData(aPlayer, aRank, aReward));
            if (aPlayer.Id == _gameplay.LocalPlayer.Id)
            {
                // The local player's reward goes into the coin balance as soon as the ranking
                // arrives, before the end screen opens.
                SingletonBehaviour<Game>.Instance.setLocalWallet(SingletonBehaviour<Game>.Instance.PlayerCoins + aReward, SingletonBehaviour<Game>.Instance.PlayerGems, true, false);
            }

            bool bEndGame = true;
            
            PlayerUI playerUI = _getUIPlayer(aPlayer);
            // RANK_DONE is queued before END_GAME, so the ranked player's turn and seat are dealt
            // with before the end screen opens.
            _EventQue.Add(new TokenEventData(TokenEventType.RANK_DONE,
                                                aPlayer,
                                                playerUI,
                                                0,
                                                0,
                                                false));

            if (RankData.Count < _gameplay.MaxPlayers - 1)
            {
                bEndGame = false;
                if (SingletonBehaviour<Game>.Instance.CurrentGameType != Game.GameType.Local && aPlayer.Id == _gameplay.LocalPlayer.Id)
                {
                    bEndGame = true;
                }
            }
            else if (RankData.Count != _gameplay.MaxPlayers)
            {
                foreach (Player plr in _gameplay.Players)
                {
                    bool bFound = false;
                    foreach (RankingData data in RankData)
                    {
                        if (data.Player.Id == plr.Id)
                        {
                            bFound = true;
                            break;
                        }                        
                    }
                    if (!bFound)
                    {
                        _addToRankEntry(new RankingData(plr, _gameplay.MaxPlayers, 0));
                        break;
                    }
                }
            }

            if (bEndGame)
            {
                _EventQue.Add(new TokenEventData(TokenEventType.END_GAME,
                                                null,
                                                null,
                                                0,
                                                0,
                                                false));
                // Shutting down here reaches _onShutdown, which keeps the screens because END_GAME
                // is already queued.
                _gameplay.shutdown();
            }
            _processEventQue();
        }

        /// <summary>
        /// Keeps only the first entry per player id; a later ranking for the same player is
        /// dropped, including the rank MaxPlayers entry added for the last player.
        /// </summary>
        private void _addToRankEntry(RankingData aRankData)
        {
            bool bFound = false;
            foreach (RankingData data in RankData)
            {
                if (data.Player.Id == aRankData.Player.Id)
                {
                    bFound = true;
                    break;
                }
            }
            if (!bFound)
            {
                RankData.Add(aRankData);
            }
        }
        
        /// <summary>
        /// Runs each time the table becomes ready to play, both the first time and after a rejoin.
        /// It closes the waiting dialogs, shows the game screen, records the medal, refills the
        /// seats from the session and clears the rankings; on the player's own private table,
        /// leftover invite seats are hidden. Each linked pawn then moves from its displayed
        /// Position to its token's location, and Position is updated, so the pawns match the
        /// session.
        /// </summary>
        private void _onReady()
        {
            Logger.Log.Info("GameController: OnReady");
            if (SingletonBehaviour<UIController>.Instance.SearchingPlayersDialog.IsShown)
            {
                SingletonBehaviour<UIController>.Instance.SearchingPlayersDialog.Hide();
            }
            if (SingletonBehaviour<UIController>.Instance.GameOptions.IsShown)
            {
                SingletonBehaviour<UIController>.Instance.GameOptions.Hide();
            }

            if (!SingletonBehaviour<UIController>.Instance.InGameUI.IsShown)
            {
                SingletonBehaviour<UIController>.Instance.InGameUI.Show();
            }

            if (SingletonBehaviour<UIController>.Instance.InGameUI.IsPrivateCodePanelOpen)
            {
                SingletonBehaviour<UIController>.Instance.InGameUI.HidePrivateCodePanel();
            }

            if (SingletonBehaviour<UIController>.Instance.InGameFriendsUI.IsShown)
            {
                SingletonBehaviour<UIController>.Instance.InGameFriendsUI.Hide();
            }

			SingletonBehaviour<Game>.Instance.recordMedalBeforeGame();
			
            PreparePlayers(false);
            RankData.Clear();
            if(SingletonBehaviour<Game>.Instance.CurrentGameType == Game.GameType.Private && !SingletonBehaviour<Game>.Instance.IsChallangeOrInvited)
            {
                for (int i = 0; i < SingletonBehaviour<UIController>.Instance.InGameUI.Players.Count; i++)
                {
                    if (SingletonBehaviour<UIController>.Instance.InGameUI.Players[i].InviteShown)
                    {
                        SingletonBehaviour<UIController>.Instance.InGameUI.Players[i].Hide();
                    }
                }
            }
            for (int i = 0; i < SingletonBehaviour<UIController>.Instance.InGameUI.Players.Count; i++)
            {
                if (SingletonBehaviour<UIController>.Instance.InGameUI.Players[i].LinkedPlayer != null)
                {
                    for (int j = 0; j < SingletonBehaviour<UIController>.Instance.InGameUI.Players[i].Pawns.Count; j++)
                    {
                        // Seats whose player has no tokens, and pawns past the end of the token
                        // array, are left where they are.
                        if (SingletonBehaviour<UIController>.Instance.InGameUI.Players[i].LinkedPlayer.Tokens != null && j < SingletonBehaviour<UIController>.Instance.InGameUI.Players[i].LinkedPlayer.Tokens.Length)
                        {
                            Player aPlayer = SingletonBehaviour<UIController>.Instance.InGameUI.Players[i].LinkedPlayer;
                            int iSteps = GetStepsTaken(aPlayer, j, SingletonBehaviour<UIController>.Instance.InGameUI.Players[i]);
                            // HomeLock goes to moveBySteps as its third argument, as the Circular
                            // flag does for queued moves.
                            SingletonBehaviour<UIController>.Instance.InGameUI.Players[i].Pawns[j].moveBySteps(iSteps,
                                                                                                                false,
                                                                                                                SingletonBehaviour<UIController>.Instance.InGameUI.Players[i].HomeLock);
                            SingletonBehaviour<UIController>.Instance.InGameUI.Players[i].Pawns[j].Position = SingletonBehaviour<UIController>.Instance.InGameUI.Players[i].LinkedPlayer.Tokens[j];
                        }
                    }
                }
            }
            // bFirstReady is read before the flag is set, so only the first ready of a table takes
            // the bet from the wallet.
            bool bFirstReady = !_bGameStarted;
            _bGameStarted = true;
            _bUndoRollEnabled = true;
            SingletonBehaviour<UIController>.Instance.InGameUI.ChatButton.interactable = true;
            _UpdatePawnSorting();

            // The bet is taken from the local wallet once a match, when the game is first ready (not on a rejoin).
            if (bFirstReady) SingletonBehaviour<Game>.Instance.setLocalWallet(SingletonBehaviour<Game>.Instance.PlayerCoins - _gameplay.BetAmount, SingletonBehaviour<Game>.Instance.PlayerGems, false, false);
        }

        /// <summary>
        /// Does nothing while disconnected. For the local or a Native player, the turn cue waits
        /// for the remaining time of the roll-six sound after a repeat roll, plus that of the dice
        /// sound if it is still playing. Then, unless the turn arrow is already running, it plays
        /// the turn sound, vibrates, and starts a TurnRollDuration turn animation if the seat is
        /// still on turn and can roll. The dice become interactable in any case. Other players get
        /// a non-interactive turn animation if they are still on turn.
        /// </summary>
        private void _onTurnBegin(Player aPlayer)
        {
            if (!_gameplay.IsConnected)
            {
                return;
            }
            Logger.Log.Info("GameController: OnTurnBegin " + aPlayer.Nickname);           
            PlayerUI player = _getUIPlayer(aPlayer);
            if (player != null)
            {
                if (aPlayer.Id == _gameplay.LocalPlayer.Id || aPlayer.Type == PlayerType.Native)
                {
                    float delay = 0;
                    if (aPlayer.LastRoll == Constants.DiceRollRepeat)
                    {
                        delay += SingletonBehaviour<Game>.Instance.GetSoundDurationRemaning("roll-six");
                    }
                    if (SingletonBehaviour<Game>.Instance.IsSoundBeingPlayed("dice-roll-v2"))
                    {
                        delay += SingletonBehaviour<Game>.Instance.GetSoundDurationRemaning("dice-roll-v2");
                    }
                    
                    _callDelayed(() =>
                    {
                        if (!player.IsTurnArrowActive)
                        {
                            SingletonBehaviour<Game>.Instance.PlaySound("player-turn");
                            SingletonBehaviour<Game>.Instance.Vibrate();
                            if (_gameplay.IsConnected)
                            {
                                if (player.LinkedPlayer != null)
                                {
                                    // A seat that has already rolled keeps its roll's countdown and undo offer.
                                    if (player.LinkedPlayer.Id == _gameplay.CurrentTurnPlayer.Id && player.LinkedPlayer.CanRoll)
                                    {
                                        player.startTurnAnimation(Constants.TurnRollDuration, player.LinkedPlayer.CanRoll, true, true);
                                    }
                                }
                            }
                        }
                        _UpdatePawnSorting();
                        player.DiceInteractable = true;
                    }, delay);
                }
                else
                {
					if(_gameplay.IsConnected)
					{
                   		if (player.LinkedPlayer != null)
	                    {
    	                    if (aPlayer.Id == _gameplay.CurrentTurnPlayer.Id)
        	                {
            	                player.startTurnAnimation(Constants.TurnRollDuration, false, false, true);
                	        }
                    	}
					}
                }
            }
        }

        /// <summary>
        /// When a turn ends, the seat's dice list is refreshed and its animation stopped; a dice
        /// still rolling is stopped one dice-sound length later if it has not stopped by then. For
        /// the local or a Native player, pawn selection opens with auto-move, the dice are disabled
        /// and the replay offer is allowed again. Any open move menu closes.
        /// </summary>
        private void _onTurnEnd(Player aPlayer)
        {
            if (!_gameplay.IsConnected)
            {
                return;
            }
            Logger.Log.Info("GameController: OnTurnEnd " + aPlayer.Nickname);
            _updateAvailableDiceRolls(aPlayer);

            PlayerUI player = _getUIPlayer(aPlayer);
            if (player != null)
            {
                player.stopTurnAnimation(true);
                if (player.IsDiceRolling)
                {
                    _callDelayed(() =>
                    {
                        if (player.IsDiceRolling)
                        {
                            player.StopRolling();
                        }
                    }, SingletonBehaviour<Game>.Instance.GetSoundDuration("dice-roll-v2"));
                }
            }

            if (aPlayer.Id == _gameplay.LocalPlayer.Id || aPlayer.Type == PlayerType.Native)
            {
                _enableLocalPlayerPawnSelection(true);
                if (player != null)
                {
                    player.DiceInteractable = false;
                }
                _bUndoRollEnabled = true;
            }
            SingletonBehaviour<UIController>.Instance.InGameUI.closeMoveSelectionUI();
        }

        /// <summary>
        /// Coroutine that ends a bot's turn only after all queued animations. It waits until the
        /// queue is empty and idle, then one more fixed update, and completes the turn if the bot
        /// is still on turn and has no rolls or no move left.
        /// </summary>
        private IEnumerator _waitForMoveQueAndTurnComplete(Player aBot)
        {
            while (_EventQue.Count > 0 || _processingEventQue)
            {
                yield return new WaitForFixedUpdate();
            }
            yield return new WaitForFixedUpdate();

            if(_gameplay.IsConnected)
            {
                if (_gameplay.CurrentTurnPlayer != null && aBot.Id == _gameplay.CurrentTurnPlayer.Id)
                {
                    Logger.Log.Info("GameController: _waitForMoveQueAndTurnComplete " + _gameplay.CurrentTurnPlayer.Nickname);
                    if (!aBot.HasRolls || !_gameplay.isMoveAvailable(aBot))
                    {
                        _gameplay.actionTurnComplete();
                    }
                }
            }
        }

        /// <summary>
        /// This client closes a bot's turn only for the bot currently on turn, and only once its
        /// animations have finished.
        /// </summary>
        private void _onBotDone(Player aBot)
        {
            if (!_gameplay.IsConnected)
            {
                return;
            }
            Logger.Log.Info("GameController: OnBotDone " + aBot.Nickname);
            if (_gameplay.IsConnected && _gameplay.CurrentTurnPlayer != null && aBot.Id == _gameplay.CurrentTurnPlayer.Id)
            {
                StartCoroutine(_waitForMoveQueAndTurnComplete(aBot));
            }
        }

        /// <summary>
        /// Ignores roll indices past the end of DiceRolls. The dice starts rolling at once; its
        /// value, the dice list and the follow-up are applied 0.3 s before the dice sound ends, for
        /// example at 0.9 s for a 1.2 s sound. A triple repeat roll, checked by IsTripleRoll6Repeat
        /// once there are three rolls, skips the replay and end-of-turn logic. Any other repeat
        /// roll plays the roll-six sound for the local or a Native player.
        /// </summary>
        private void _onDiceRolled(Player aPlayer, int aRollIndex)
        {
            if (!_gameplay.IsConnected)
            {
                return;
            }
            if (aPlayer.DiceRolls.Length <= aRollIndex)
            {
                return;
            }
            int rollValue = aPlayer.DiceRolls[aRollIndex];
            Logger.Log.Info("GameController: OnDiceRolled " + aPlayer.Nickname + " aRollIndex: " + rollValue + " DiceRolls: " + aPlayer.DiceRolls.Length);
            
            PlayerUI player = _getUIPlayer(aPlayer);
            if (player != null)
            {
                player.rollDice(false);
                bool bPlayRollSixSound = false;
                bool bTurnComplete3RollSix = false;
                if (aPlayer.DiceRolls.Length >= 3 && GenericHelpers.IsTripleRoll6Repeat(aPlayer))
                {
                    bTurnComplete3RollSix = true;
                }
                else if (aPlayer.DiceRolls[aRollIndex] == Constants.DiceRollRepeat)
                {
                    bPlayRollSixSound = true;
                }
                _callDelayed(() =>
                {
                    player.Dice = rollValue;
                    _updateAvailableDiceRolls(aPlayer);
                    if (aPlayer.Id == _gameplay.LocalPlayer.Id || aPlayer.Type == PlayerType.Native)
                    {

                        // A single roll of the repeat value with no move available completes the
                        // turn at once for the local or a Native player and skips the rest.
                        if (aPlayer.DiceRolls.Length == 1 && aPlayer.DiceRolls[0] == Constants.DiceRollRepeat && !_gameplay.isMoveAvailable(aPlayer))
                        {
                            player.DiceInteractable = aPlayer.CanRoll;
                            if (_gameplay.CurrentTurnPlayer.Id == _gameplay.LocalPlayer.Id || _gameplay.CurrentTurnPlayer.Type == PlayerType.Native)
                            {
                                _gameplay.actionTurnComplete();
                            }
                            return;
                        }
                    }

                    // A player who may roll again gets a TurnRollDuration animation. One who
                    // cannot gets a TurnActionDuration animation, but only if a move exists.
                    if (aPlayer.CanRoll)
                    {
                        if (_gameplay.IsConnected)
                        {
                            if (_gameplay.CurrentTurnPlayer.Id == aPlayer.Id)
                            {
                                player.startTurnAnimation(Constants.TurnRollDuration, (aPlayer.Id == _gameplay.LocalPlayer.Id || aPlayer.Type == PlayerType.Native), (aPlayer.Id == _gameplay.LocalPlayer.Id || aPlayer.Type == PlayerType.Native), true);
                            }
                        }
                    }
                    else
                    {
                        player.stopTurnAnimation(true);
                        if (_gameplay.isMoveAvailable(aPlayer))
                        {
                            if (_gameplay.IsConnected)
                            {
                                if (_gameplay.CurrentTurnPlayer.Id == aPlayer.Id)
                                {
                                    player.startTurnAnimation(Constants.TurnActionDuration, false, (aPlayer.Id == _gameplay.LocalPlayer.Id || aPlayer.Type == PlayerType.Native), true);
                                }
                            }
                        }
                    }
                    if (aPlayer.Id == _gameplay.LocalPlayer.Id || aPlayer.Type == PlayerType.Native)
                    {
                        player.DiceInteractable = aPlayer.CanRoll;

                        if (bPlayRollSixSound)
                        {
                            SingletonBehaviour<Game>.Instance.PlaySound("roll-six");
                        }

                        if (!bTurnComplete3RollSix)
                        {
                            // The replay offer needs a non-Local game, enough gems for the price
                            // at the current UndoCount, a roll other than the repeat value,
                            // CanUndoRoll, and an offer not yet used since the last turn end.
                            // While the offer shows, pawns are selectable without auto-move.
                            long iNeededGems = getGemsNeededToRollUndone(aPlayer.UndoCount);
                            // Means that we should show the undo roll button
                            if (SingletonBehaviour<Game>.Instance.CurrentGameType != Game.GameType.Local && iNeededGems <= SingletonBehaviour<Game>.Instance.PlayerGems)
                            {                              
                                if (rollValue != Constants.DiceRollRepeat && aPlayer.CanUndoRoll && _bUndoRollEnabled)
                                {
                                    _enableLocalPlayerPawnSelection(false);
                                    _bUndoRollEnabled = false;
                                    player.ReplayButtonVisible = true;
                                    player.ReplayButtonAmount = iNeededGems.ToString();
                                    
                                    // After DieUnrollDuration, a button that is still visible
                                    // means the offer went unused. Selection then reopens with
                                    // auto-move, the turn ends if nothing is left to do, and the
                                    // button is hidden. A pawn move accepted before then hides the
                                    // button, and the timeout then does nothing.
                                    _callDelayed(() =>
                                    {
                                        if (player.ReplayButtonVisible)
                                        {
                                            _enableLocalPlayerPawnSelection();
                                            if (_gameplay.IsConnected)
                                            {
                                                if (_gameplay.CurrentTurnPlayer.Id == _gameplay.LocalPlayer.Id || _gameplay.CurrentTurnPlayer.Type == PlayerType.Native)
                                                {
                                                    _endLocalOrNativePlayerTurn(_gameplay.CurrentTurnPlayer);
                                                }
                                            }
                                            player.ReplayButtonVisible = false;
                                        }
                                    }, GameConfig.Config.GameOptions.DieUnrollDuration);
                                }
                                else
                                {
                                    _enableLocalPlayerPawnSelection();
                                    if (_gameplay.CurrentTurnPlayer.Id == _gameplay.LocalPlayer.Id || _gameplay.CurrentTurnPlayer.Type == PlayerType.Native)
                                    {
                                        _endLocalOrNativePlayerTurn(_gameplay.CurrentTurnPlayer);
                                    }
                                }
                            }
                            else
                            {
                                _enableLocalPlayerPawnSelection();
                                if (_gameplay.CurrentTurnPlayer.Id == _gameplay.LocalPlayer.Id || _gameplay.CurrentTurnPlayer.Type == PlayerType.Native)
                                {
                                    _endLocalOrNativePlayerTurn(_gameplay.CurrentTurnPlayer);
                                }
                            }
                        }
                    }                    
                }, SingletonBehaviour<Game>.Instance.GetSoundDuration("dice-roll-v2") - 0.3f); // margin of error
            }
        }

        /// <summary>
        /// Completes the turn only when the player can neither roll nor move.
        /// </summary>
        private void _endLocalOrNativePlayerTurn(Player aPlayer)
        {
            if (!aPlayer.CanRoll && !_gameplay.isMoveAvailable(aPlayer))
            {
                _gameplay.actionTurnComplete();
            }
        }

        /// <summary>
        /// After an undo, the dice list is rebuilt, pawn selection reopens, and the dice follow
        /// CanRoll. Outside Local games the gems are charged at index UndoCount - 1. That is the
        /// price the replay button showed, provided UndoCount has grown by one with the undo.
        /// </summary>
        private void _onRollUndone(Player aPlayer, int aRollIndex)
        {
            if (!_gameplay.IsConnected)
            {
                return;
            }
            PlayerUI player = _getUIPlayer(aPlayer);
            if (player != null)
            {
                _updateAvailableDiceRolls(aPlayer);
                if (aPlayer.Id == _gameplay.LocalPlayer.Id || aPlayer.Type == PlayerType.Native)
                {
                    _enableLocalPlayerPawnSelection();
                    player.DiceInteractable = aPlayer.CanRoll;

                    if (SingletonBehaviour<Game>.Instance.CurrentGameType != Game.GameType.Local)
                    {
                        SingletonBehaviour<Game>.Instance.setLocalWallet(SingletonBehaviour<Game>.Instance.PlayerCoins, SingletonBehaviour<Game>.Instance.PlayerGems - getGemsNeededToRollUndone(aPlayer.UndoCount - 1), false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the price table, clamped to its last entry. Example: with prices of 5, 10 and
        /// 20 gems, count 0 costs 5 and count 7 costs 20. The table needs at least one entry.
        /// </summary>
        public long getGemsNeededToRollUndone(int aPlayerUndoCount)
        {
            if (aPlayerUndoCount < GameConfig.Config.GameOptions.DieUnrollGems.Length)
            {
                return GameConfig.Config.GameOptions.DieUnrollGems[aPlayerUndoCount];
            }
            return GameConfig.Config.GameOptions.DieUnrollGems[GameConfig.Config.GameOptions.DieUnrollGems.Length - 1];
        }

        /// <summary>
        /// True while an event's animation runs. Only _processEventQue and _currentEventEnded set
        /// and clear it, and _onInitialized resets it for each new table.
        /// </summary>
        private bool _processingEventQue = false;
        /// <summary>
        /// Starts the next queued event unless one is already running. A KILL waiting anywhere in
        /// the queue goes first; otherwise the oldest event runs. Every branch ends by calling
        /// _currentEventEnded, some after a fixed update or a delay, which frees the flag and
        /// starts the following event. Events added while one runs only wait in the list.
        /// </summary>
        private void _processEventQue()
        {
            if (_processingEventQue)
            {
                return;
            }
            if (_EventQue.Count <= 0)
            {
                //NOTHING LEFT
                return;
            }
            _processingEventQue = true;

            TokenEventData currentEvent = null;
            foreach (TokenEventData eventData in _EventQue)
            {
                if (eventData.Type == TokenEventType.KILL)
                {
                    currentEvent = eventData;
                    // Breaking right after the removal keeps the foreach from going on over the
                    // changed list.
                    _EventQue.Remove(currentEvent);
                    break;
                }
            }
            
            if (currentEvent == null)
            {
                currentEvent = _EventQue[0];
                _EventQue.RemoveAt(0);
            }

            Logger.Log.Info("------------------------GameController: processing EventQue " + currentEvent.Type);
            if (currentEvent.Type == TokenEventType.MOVE)
            {
                _movePawn(currentEvent.Player, currentEvent.EventDataOne, currentEvent.EventDataTwo, currentEvent.Circular, () =>
                {
                    _currentEventEnded();
                });
            }
            else if (currentEvent.Type == TokenEventType.KILL)
            {
                PlayerUI victimPlayer = _getUIPlayer(currentEvent.Player);
                if (victimPlayer != null)
                {
                    victimPlayer.Pawns[currentEvent.EventDataOne].goToStartPosition(true, () =>
                    {
                        _UpdatePawnSorting();
                        _currentEventEnded();
                    });
                }
                else
                {
                    _currentEventEnded();
                }
            }
            else if (currentEvent.Type == TokenEventType.XP)
            {
                // A negative token index plays the XP animation on the seat, and a valid index
                // plays it on that pawn. Any other index plays nothing, but the event still waits
                // one second.
                if (currentEvent.EventDataOne < 0)
                {
                    currentEvent.PlayerUI.PlayXPAnimation(true);
                }
                else if (currentEvent.EventDataOne < currentEvent.PlayerUI.Pawns.Count)
                {
                    currentEvent.PlayerUI.Pawns[currentEvent.EventDataOne].PlayXPAnimation(true);
                }

                _callDelayed(_currentEventEnded, 1f);
            }
            else if (currentEvent.Type == TokenEventType.END_GAME)
            {
                // The last seat's own ranking queues the end again: a second Show would restart the
                // screen's tween, which runs the previous match's hide.
                if (!SingletonBehaviour<UIController>.Instance.EndGameUI.IsShown)
                {
                    SingletonBehaviour<UIController>.Instance.EndGameUI.Show();
                }
                // Sorts the ranks in ascending order, so first place is at index 0.
                RankData.Sort(delegate (RankingData a, RankingData b)
                {
                    return a.Rank.CompareTo(b.Rank);
                });
                // Entry i is shown only when the sorted list holds rank i + 1 at that place.
                // Example: ranks 1, 2 and 4 show entries 0 and 1, hide entry 2 because it holds
                // rank 4, and hide entry 3 because the list is shorter.
                for (int i = 0; i < SingletonBehaviour<UIController>.Instance.EndGameUI.RankEntries.Count; i++)
                {
                    if (i < RankData.Count)
                    {
                        if (i + 1 == RankData[i].Rank)
                        {
                            SingletonBehaviour<UIController>.Instance.EndGameUI.RankEntries[i].Show();
                            SingletonBehaviour<UIController>.Instance.EndGameUI.RankEntries[i].setData(RankData[i].Player.Avatar, RankData[i].Player.Nickname, string.Empty, RankData[i].Reward);
                            
                            if (RankData[i].Player.Id == _gameplay.LocalPlayer.Id && i == 0)
                            {
                                SingletonBehaviour<Game>.Instance.PlaySound("game-win");

                                // The added one counts the win being shown. When ShowRatingOnWin
                                // is set, the rating prompt comes on the first win, the fifth, and
                                // every win from the tenth on.
                                int iTotalWinSoFar = SingletonBehaviour<Game>.Instance.getTotalWin(AccountManager.LocalPlayer.Stats) + 1;
                                if (GameConfig.Config.Generals.ShowRatingOnWin)
                                {
                                    if (iTotalWinSoFar == 1 || iTotalWinSoFar == 5 || iTotalWinSoFar >= 10)
                                    {
                                        SingletonBehaviour<Game>.Instance.ShowRatingOnExitToLobby();
                                    }
                                }
                            }   
                        }
                        else
                        {
                            SingletonBehaviour<UIController>.Instance.EndGameUI.RankEntries[i].Hide();
                        }
                    }
                    else
                    {
                        SingletonBehaviour<UIController>.Instance.EndGameUI.RankEntries[i].Hide();
                    }
                }
                PlayerUI playerUI = _getUIPlayer(_gameplay.LocalPlayer);
                if (playerUI != null)
                {
                    playerUI.stopTurnAnimation(true);
                }
                _callDelayed(_currentEventEnded);
            }
            else if (currentEvent.Type == TokenEventType.JOIN_TOKEN)
            {
                PlayerUI playerUI = _getUIPlayer(currentEvent.Player);
                if (playerUI != null)
                {
                    playerUI.Pawns[currentEvent.EventDataOne].CreatePawnJoint(playerUI.Pawns[currentEvent.EventDataTwo]);
                    if (_gameplay.IsConnected)
                    {
                        if (playerUI.LinkedPlayer != null)
                        {
                            if (_gameplay.LocalPlayer.Id == playerUI.LinkedPlayer.Id || playerUI.LinkedPlayer.Type == PlayerType.Native)
                            {
                                SingletonBehaviour<Game>.Instance.PlaySound("pawn-safe");
                            }
                        }
                    }
                    _UpdatePawnSorting();
                }
                _callDelayed(_currentEventEnded);
            }
            else if (currentEvent.Type == TokenEventType.BREAKE_JOINT)
            {
                PlayerUI playerUI = _getUIPlayer(currentEvent.Player);
                if (playerUI != null)
                {
                    playerUI.Pawns[currentEvent.EventDataOne].BreakPawnJoint(playerUI.Pawns[currentEvent.EventDataTwo]);
                    _UpdatePawnSorting();
                }
                _callDelayed(_currentEventEnded);
            }
            else if (currentEvent.Type == TokenEventType.RANK_DONE)
            {
                if (_gameplay.IsConnected)
                {
                    // Dont know why but the sever says this dude (in most of the cases the un-ranked one) has turn and doesnt reply with turn end
                    if (currentEvent.Player.Id == _gameplay.CurrentTurnPlayer.Id)
                    {
                        _gameplay.actionTurnComplete();
                    }
                }
                // Half a second later, if still connected: in Local games the local player's
                // ranked seat and pawns are put away. Any other ranked player, whether a bot, a
                // remote player or a Native player, is disconnected. In other game types the local
                // player keeps the seat.
                _callDelayed(() =>
                {
                    if (_gameplay.IsConnected)
                    {
                        if (currentEvent.Player.Id == _gameplay.LocalPlayer.Id)
                        {
                            if (SingletonBehaviour<Game>.Instance.CurrentGameType == Game.GameType.Local)
                            {
                                if (currentEvent.PlayerUI.IsShown)
                                {
                                    currentEvent.PlayerUI.Hide();
                                }
                                foreach (LudoPawnController pawn in currentEvent.PlayerUI.Pawns)
                                {
                                    pawn.goToStartPosition(false, () =>
                                    {
                                        pawn.Hide();
                                    });
                                }
                                _UpdatePawnSorting();
                            }
                        }
                        else if (currentEvent.Player != null)
                        {
                            currentEvent.Player.disconnect();
                        }
                    }
                    _callDelayed(_currentEventEnded);
                }, 0.5f);
            }
        }

        /// <summary>
        /// Frees the queue and starts the next event, so events chain one after another through
        /// their completion callbacks.
        /// </summary>
        private void _currentEventEnded()
        {
            _processingEventQue = false;
            if (_EventQue.Count > 0)
            {
                _processEventQue();
            }
        }

        /// <summary>
        /// Animates one move and then handles the landing. When disconnected, or when the player
        /// has no seat, it completes at once so the queue never stalls. A joined pair moves through
        /// its First token. Whether the token is home is read from the session before the animation
        /// starts.
        /// </summary>
        private void _movePawn(Player aPlayer, int aToken, int aStepsTaken, bool bCircular, System.Action aOnComplete = null)
        {
            if (!_gameplay.IsConnected)
            {
                if (aOnComplete != null) aOnComplete();
                return;
            }
            PlayerUI playerUI = _getUIPlayer(aPlayer);
            if (playerUI == null)
            {
                if (aOnComplete != null)
                {
                    aOnComplete();
                }
                return;
            }
            if (aPlayer.Id != _gameplay.LocalPlayer.Id && aPlayer.Type != PlayerType.Native)
            {
                playerUI.stopTurnAnimation(true);
            }
            
            JointToken joint = _gameplay.getJointTokenFor(aPlayer, aToken);
            if(joint.isValid())
            {
                aToken = joint.First;
            }
            if (aPlayer.Id == _gameplay.LocalPlayer.Id || aPlayer.Type == PlayerType.Native)
            {
                for(int i = 0; i < playerUI.Pawns.Count; i++)
                {
                    if(i != aToken)
                    {
                        playerUI.Pawns[i].stopHighlightAnimation();
                    }
                }
            }

            bool bTokenReachedHome = _gameplay.isTokenAtHome(aPlayer, aToken);
            // After the animation the pawns are resorted. Then each pawn of another player in the
            // landing cell is offered to actionTryKill, with joined pawns given by their First
            // token. Each success queues a KILL; because this MOVE still holds the processing
            // flag, the KILL waits and then runs next, ahead of any other event.
            playerUI.Pawns[aToken].moveBySteps(aStepsTaken, true, bCircular, () =>
            {
                _UpdatePawnSorting();

                bool bKilled = false;
                LudoPathObjectController currentCell = playerUI.Pawns[aToken].getCurrentLudoPathObjectController();
                if (currentCell != null)
                {
                    foreach (LudoPawnController victimPawn in currentCell.pawns)
                    {
                        if (victimPawn.PlayerUI.LinkedPlayer.Id != aPlayer.Id)
                        {
                            JointToken joint2 = _gameplay.getJointTokenFor(victimPawn.PlayerUI.LinkedPlayer, victimPawn.index);
                            JointToken joint1 = _gameplay.getJointTokenFor(aPlayer, aToken);
                            Logger.Log.Info("GameController: _movePawn TRYKILL: {0}:{1} Joint:{2} attacking {3}:{4} Joint:{5} ", aPlayer.Nickname, (joint1.isValid() ? joint1.First : aToken), joint1.isValid(), victimPawn.PlayerUI.LinkedPlayer.Nickname, (joint2.isValid() ? joint2.First : victimPawn.index), joint2.isValid());
                            if (_gameplay.actionTryKill(aPlayer, joint1.isValid() ? joint1.First : aToken, victimPawn.PlayerUI.LinkedPlayer, joint2.isValid() ? joint2.First : victimPawn.index))
                            {
                                bKilled = true;
                                _EventQue.Add(new TokenEventData(TokenEventType.KILL,
                                                                victimPawn.PlayerUI.LinkedPlayer,
                                                                victimPawn.PlayerUI,
                                                                joint2.isValid() ? joint2.First : victimPawn.index,
                                                                0,
                                                                false));
                                _processEventQue();
                            }
                        }
                    }
                }

                // For a local or Native mover, selection reopens. The turn completes only when no
                // roll, no move and no capture from this move remain; otherwise the
                // TurnActionDuration animation restarts if the arrow is off.
                if (aPlayer.Id == _gameplay.LocalPlayer.Id || aPlayer.Type == PlayerType.Native)
                {
                    if (_gameplay.isTokenOnStaticSafe(aPlayer, aToken))
                    {
                        SingletonBehaviour<Game>.Instance.PlaySound("pawn-safe");
                    }
                    if (bTokenReachedHome)
                    {
                        SingletonBehaviour<Game>.Instance.PlaySound("home");
                        SingletonBehaviour<UIController>.Instance.InGameUI.PawnToHomeParticleEffect.SetActive(true);
                        // A one-shot timer turns the home particle effect off after 2 s of real
                        // time.
                        SingletonBehaviour<TimerManager>.Instance.addTimer(TimerType.ONESHOT, TimerClock.REALTIME, 2f, null, (aID, aObject) =>
                        {
                            SingletonBehaviour<UIController>.Instance.InGameUI.PawnToHomeParticleEffect.SetActive(false);
                        });
                    }
                    _enableLocalPlayerPawnSelection();
                    if (!aPlayer.CanRoll && !_gameplay.isMoveAvailable(aPlayer) && !bKilled)
                    {
                        if (_gameplay.IsConnected)
                        {
                            if (_gameplay.CurrentTurnPlayer.Id == _gameplay.LocalPlayer.Id || _gameplay.CurrentTurnPlayer.Type == PlayerType.Native)
                            {
                                _gameplay.actionTurnComplete();
                            }
                        }
                    }
                    else if (aPlayer.HasRolls )
                    {
                        if (_gameplay.IsConnected && !playerUI.IsTurnArrowActive)
                        {
                            if (_gameplay.CurrentTurnPlayer.Id == aPlayer.Id)
                            {
                                playerUI.startTurnAnimation(Constants.TurnActionDuration, false, (aPlayer.Id == _gameplay.LocalPlayer.Id || aPlayer.Type == PlayerType.Native), true);
                            }
                        }
                    }
                }
                else
                {
                    if (aPlayer.HasRolls)
					{
						if(_gameplay.IsConnected)
						{
        	                if (_gameplay.CurrentTurnPlayer.Id == aPlayer.Id)
            	            {
                	            playerUI.startTurnAnimation(Constants.TurnActionDuration, false, false, true);
                    	    }
						}
                    }
                }
                
                // A pawn that reached home finishes the event after 2 s for the local or a Native
                // player and after 1 s for others. It is hidden one get-xp sound length after
                // that.
                if (bTokenReachedHome)
                {
                    _callDelayed(() =>
                    {
                        _callDelayed(() =>
                        {
                            playerUI.Pawns[aToken].Hide();
                        }, SingletonBehaviour<Game>.Instance.GetSoundDuration("get-xp"));
                        if (aOnComplete != null)
                        {
                            aOnComplete();
                        }
                    }, (aPlayer.Id == _gameplay.LocalPlayer.Id || aPlayer.Type == PlayerType.Native) ? 2f : 1f);
                }
                else if (aOnComplete != null)
                {
                    aOnComplete();
                }
            });
        }

        /// <summary>
        /// Queues the animation for a session move. The step count is fixed now from the displayed
        /// Position, and Position is set to the new location right afterwards, before the animation
        /// runs, so a later move of the same token is measured from its new place. HomeLock travels
        /// with the event as its Circular flag.
        /// </summary>
        private void _onMoveToken(Player aPlayer, int aToken)
        {
            if (!_gameplay.IsConnected)
            {
                return;
            }
            Logger.Log.Info("GameController: OnMoveToken " + aPlayer.Nickname + " aToken: " + aToken);           
            
            PlayerUI playerUI = _getUIPlayer(aPlayer);
            if (playerUI != null)
            {
                JointToken joint = _gameplay.getJointTokenFor(aPlayer, aToken);
                if (joint.isValid())
                {
                    aToken = joint.First;
                }

                int iSteps = GetStepsTaken(aPlayer, aToken, playerUI);
                _EventQue.Add(new TokenEventData(TokenEventType.MOVE,
                                        aPlayer,
                                        playerUI,
                                        aToken,
                                        iSteps,
                                        playerUI.HomeLock));
                _processEventQue();
                
              playerUI.Pawns[aToken].Position = aPlayer.Tokens[aToken];
                _updateAvailableDiceRolls(aPlayer);
            }
        }

        /// <summary>
        /// Joint creation is queued, so it plays after any pending move animation.
        /// </summary>
        private void _onTokenJoined(Player aPlayer, int aFirstToken, int aSecondToken)
        {
            Logger.Log.Info("GameController: _onTokenJoined " + aPlayer.Nickname + " aFirstToken: " + aFirstToken + " aSecondToken: " + aSecondToken);
            PlayerUI playerUI = _getUIPlayer(aPlayer);
            if (playerUI != null)
            {
                _EventQue.Add(new TokenEventData(TokenEventType.JOIN_TOKEN,
                                                    aPlayer,
                                                    playerUI,
                                                    aFirstToken,
                                                    aSecondToken,
                                                    false));
                _processEventQue();
            }
        }

        private void _onTokenBroken(Player aPlayer, int aFirstToken, int aSecondToken)
        {
            Logger.Log.Info("GameController: _onTokenBroken " + aPlayer.Nickname + " aFirstToken: " + aFirstToken + " aSecondToken: " + aSecondToken);
            PlayerUI playerUI = _getUIPlayer(aPlayer);
            if (playerUI != null)
            {
                _EventQue.Add(new TokenEventData(TokenEventType.BREAKE_JOINT,
                                                    aPlayer,
                                                    playerUI,
                                                    aFirstToken,
                                                    aSecondToken,
                                                    false));
                _processEventQue();
            }
        }

        /// <summary>
        /// Refreshes the attacker's home lock, since a capture can change what isEntryToHomeAllowed
        /// returns.
        /// </summary>
        private void _onKillToken(Player aAttacker, int aAttackerToken, Player aVictim, int aVictimToken)
        {
            if (!_gameplay.IsConnected)
            {
                return;
            }
            Logger.Log.Info("GameController: _onKillToken aAttacker: " + aAttacker.Nickname + " aAttackerToken: " + aAttackerToken + " aVictim: " + aVictim.Nickname + " aVictimToken: " + aVictimToken);
            PlayerUI attackerUI = _getUIPlayer(aAttacker);
            if (attackerUI != null)
            {
                attackerUI.HomeLock = !_gameplay.isEntryToHomeAllowed(aAttacker);
            }
            PlayerUI victimUI = _getUIPlayer(aVictim);
            if (!_gameplay.LocalPlayer.IsMaster && victimUI != null)
            {
                // Only the master tries captures, so the other clients send the victim home here.
                _EventQue.Add(new TokenEventData(TokenEventType.KILL, aVictim, victimUI, aVictimToken, 0, false));
                _processEventQue();
            }
        }

        /// <summary>
        /// Shows XP only for the local, non-Native player; any other player returns early. The XP
        /// amount travels in EventDataTwo, but the animation does not use it.
        /// </summary>
        private void _onXPGranted(Player aPlayer, int aToken, int xpGranted)
        {
            if (!_gameplay.IsConnected)
            {
                return;
            }
            Logger.Log.Info("GameController: _onXPGranted " + aPlayer.Nickname + " aToken: " + aToken + " xpGranted: " + xpGranted);
            if (aPlayer.Id != _gameplay.LocalPlayer.Id || aPlayer.Type == PlayerType.Native)
            {
                return;
            }
            
            PlayerUI playerUI = _getUIPlayer(aPlayer);
            if (playerUI != null)
            {
                JointToken joint = _gameplay.getJointTokenFor(aPlayer, aToken);
                if (joint.isValid())
                {
                    aToken = joint.First;
                }
                _EventQue.Add(new TokenEventData(TokenEventType.XP,
                                                    aPlayer,
                                                    playerUI,
                                                    aToken,
                                                    xpGranted,
                                                    false));
                _processEventQue();
            }
        }

        /// <summary>
        /// The home sound, the particle effect and the hiding of the pawn already happen in
        /// _movePawn, based on isTokenAtHome read before the move animation.
        /// </summary>
        private void _onTokenHome(Player aPlayer, int aToken)
        {
        }

        /// <summary>
        /// Adds the message to the chat history with the UTC time as text, and shows it over the
        /// sender's seat. It appears as an animated emoji when getAnimatedEmoji knows it, as
        /// localized text when it equals a configured text preset key, and otherwise as sent.
        /// </summary>
        private void _onChatMessage(Player aPlayer, string a_strMessage)
        {
            if (!_gameplay.IsConnected)
            {
                return;
            }
            Logger.Log.Info("GameController: OnChatMessage: Player => {0} sent chat message => {1}", aPlayer.Nickname, a_strMessage);
            SingletonBehaviour<Game>.Instance.PlaySound("chat-received");

            ChatHistoryItemData chatMessageItemData = new ChatHistoryItemData();
            chatMessageItemData.PlayerAvatar = aPlayer.Avatar;
            chatMessageItemData.PlayerName = aPlayer.Nickname;
            chatMessageItemData.Timestamp = DateTime.UtcNow.ToString();
            chatMessageItemData.ChatMessage = a_strMessage;

            SingletonBehaviour<UIController>.Instance.InGameChat.ChatHistoryDataList.Add(chatMessageItemData);

            PlayerUI pChatSenderPlayerUI = _getUIPlayer(aPlayer);
            Spine.Unity.SkeletonDataAsset chatEmojiAnimation = SingletonBehaviour<UIController>.Instance.InGameChat.getAnimatedEmoji(a_strMessage);
            if (chatEmojiAnimation != null)
            {
                pChatSenderPlayerUI.ShowAnimatedEmoji(chatEmojiAnimation);
            }
            else
            {
                string strTextPreset = GameConfig.Config.ChatPresets.TextLocalKeys.Find(x => string.Equals(x, a_strMessage));
                if (!string.IsNullOrEmpty(strTextPreset))
                {
                    pChatSenderPlayerUI.ShowChatText(ISILocalization.GetValueOf(a_strMessage));
                }
                else
                {
                    pChatSenderPlayerUI.ShowChatText(a_strMessage);
                }
            }
        }

        /// <summary>
        /// Compares the path cells under two pawns by reference, after mapping joined tokens to
        /// their First token. A disconnected session, a missing seat, or a pawn off the path gives
        /// false.
        /// </summary>
        public bool isOnSameCell(Player aPlayerOne, int aTokenOne, Player aPlayerTwo, int aTokenTwo)
        {
            if (!_gameplay.IsConnected)
            {
                return false;
            }
            PlayerUI playerOneUI = _getUIPlayer(aPlayerOne);
            PlayerUI playerTwoUI = _getUIPlayer(aPlayerTwo);
            if (playerOneUI != null && playerTwoUI != null)
            {
                JointToken joint1 = _gameplay.getJointTokenFor(aPlayerOne, aTokenOne);
                if (joint1.isValid())
                {
                    aTokenOne = joint1.First;
                }
                JointToken joint2 = _gameplay.getJointTokenFor(aPlayerTwo, aTokenTwo);
                if (joint2.isValid())
                {
                    aTokenTwo = joint2.First;
                }

                LudoPathObjectController playerOneCell = playerOneUI.Pawns[aTokenOne].getCurrentLudoPathObjectController();
                LudoPathObjectController playerTwoCell = playerTwoUI.Pawns[aTokenTwo].getCurrentLudoPathObjectController();

                if (playerOneCell == null || playerTwoCell == null)
                {
                    return false;
                }

                if (playerOneCell == playerTwoCell)
                {
                    return true;
                }
                else
                { 
                    return false;
                }
            }
            return false;
        }


        /// <summary>
        /// Returns true when a joined pawn blocks the path, which the pawn's own isBlockedByJointToken
        /// tells by returning no cell.
        /// </summary>
        public bool isBlockedByJointToken(Player aPlayer, int aToken, int aNewPosition)
        {
            if (!_gameplay.IsConnected)
            {
                return false;
            }
            PlayerUI playerUI = _getUIPlayer(aPlayer);
            if (playerUI != null)
            {
                JointToken joint = _gameplay.getJointTokenFor(aPlayer, aToken);
                if (joint.isValid())
                {
                    aToken = joint.First;
                }

                // Steps are measured from the pawn's displayed Position to aNewPosition.
                int iSteps = GetStepsTaken(aNewPosition, playerUI.Pawns[aToken].Position);
                // bIdleTokenForMultiDie is true on Master and Quick tables while the player has no
                // kills yet, and is passed to the pawn's check unchanged.
                bool bIdleTokenForMultiDie = (_gameplay.Type == GameType.Master || _gameplay.Type == GameType.Quick) && aPlayer.Kills < 1;
                LudoPathObjectController blockingPathObjectController = playerUI.Pawns[aToken].isBlockedByJointToken(iSteps, bIdleTokenForMultiDie, joint.isValid());

                return blockingPathObjectController == null;
            }
            
            return false;
        }

        /// <summary>
        /// Decides a capture from the screen. It gives no capture when disconnected, when a seat is
        /// missing, when the target stands on a static safe spot, or when the attacker's path check
        /// returns no cell. Otherwise the returned cell must be the target's current cell; a single
        /// target can then be captured, and a joined target only by a joined attacker. Example: a
        /// single attacker reaching a joined pair gives false.
        /// </summary>
        public bool canKillToken(Player aPlayerAttaker, int aTokenAttaker, Player aPlayerTarget, int aTokenTarget, int aNewPosition)
        {
            if (!_gameplay.IsConnected)
            {
                return false;
            }
            PlayerUI playerAttakerUI = _getUIPlayer(aPlayerAttaker);
            PlayerUI playerTargetUI = _getUIPlayer(aPlayerTarget);
            if (playerAttakerUI != null && playerTargetUI != null)
            {
                JointToken jointAttacker = _gameplay.getJointTokenFor(aPlayerAttaker, aTokenAttaker);
                if (jointAttacker.isValid())
                {
                    aTokenAttaker = jointAttacker.First;
                }
                JointToken jointTarget = _gameplay.getJointTokenFor(aPlayerTarget, aTokenTarget);
                if (jointTarget.isValid())
                {
                    aTokenTarget = jointTarget.First;
                }

                if (_gameplay.isTokenOnStaticSafe(aPlayerTarget, aTokenTarget))
                {
                    return false;
                }
                int iSteps = GetStepsTaken(aNewPosition, playerAttakerUI.Pawns[aTokenAttaker].Position);
                bool bIdleTokenForMultiDie = (_gameplay.Type == GameType.Master || _gameplay.Type == GameType.Quick) && aPlayerAttaker.Kills < 1;
                LudoPathObjectController blockingPathObjectController = playerAttakerUI.Pawns[aTokenAttaker].isBlockedByJointToken(iSteps, bIdleTokenForMultiDie, jointAttacker.isValid());

                if (blockingPathObjectController == null)
                {
                    return false;
                }

                LudoPathObjectController currentCell = playerTargetUI.Pawns[aTokenTarget].getCurrentLudoPathObjectController();
                if (currentCell != null)
                {
                    if (blockingPathObjectController == currentCell)
                    {
                        if (jointTarget.isValid())
                        {
                            if (jointAttacker.isValid())
                            {
                                // When both players have double tokens
                                return true;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// One queued animation step. EventDataOne is a token index, negative for XP shown on the
        /// seat. EventDataTwo holds the steps for MOVE, the second token for JOIN_TOKEN and
        /// BREAKE_JOINT, and the XP amount for XP. Circular carries HomeLock for MOVE and is passed
        /// to moveBySteps.
        /// </summary>
        public class TokenEventData
        {
            public TokenEventType Type;
            public Player Player;
            public PlayerUI PlayerUI;
            public int EventDataOne;
            public int EventDataTwo;
            public bool Circular;

            public TokenEventData(TokenEventType aType, Player aPlayer, PlayerUI aPlayerUI, int aEventDataOne, int aEventDataTwo, bool aCircular)
            {
                Type = aType;
                Player = aPlayer;
                PlayerUI = aPlayerUI;
                EventDataOne = aEventDataOne;
                EventDataTwo = aEventDataTwo;
                Circular = aCircular;
            }
        }
        /// <summary>
        /// Used as a queue: events are appended at the end and taken from the front, except that a
        /// KILL is taken first from wherever it sits.
        /// </summary>
        private List<TokenEventData> _EventQue = new List<TokenEventData>();

        /// <summary>
        /// Each value selects one branch in _processEventQue.
        /// </summary>
        public enum TokenEventType
        {
            MOVE,
            KILL,
            XP,
            JOIN_TOKEN,
            BREAKE_JOINT,
            END_GAME,
            RANK_DONE
        }
    }
}
