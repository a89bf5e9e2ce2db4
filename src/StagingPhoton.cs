/*
 * A Unity staging scene that logs in, opens a GameplayManager session and plays the local player's
 * turns automatically. When the local player's turn begins, a die is rolled or a token is moved, a
 * one-shot game-time timer is scheduled after a short random delay. Depending on the player's
 * state, that timer rolls, makes the best move through GenericHelpers or completes the turn.
 * _userDelayTimer holds the id of the single pending timer, and _stopAllTimers cancels it before
 * each new schedule and before every shutdown. _gameplay is non-null while a session exists:
 * onConnect creates or shuts it down, and shutdown or an abort of the local player clears it. The
 * class also answers two IGameState queries with false after logging them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using ExitGames.Client.Photon;
using Newtonsoft.Json;

using BestHTTP;

using PlayFab;
using PlayFab.ClientModels;

using GaltaRio.ToolBox.Common.Utilities;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Utilities.Logger;
using GaltaRio.ToolBox.Accounts;

using GaltaRio.Ludo.Gameplay;
using Player = GaltaRio.Ludo.Gameplay.Player;
using Constants = GaltaRio.Ludo.Gameplay.Constants;

using Rei;
using GaltaRio.ToolBox.Common.Utilities.Timer;

public partial class StagingPhoton : MonoBehaviour, IGameState
{
    public Button ButtonLogin;
    public Button ButtonPhoton;
    public Text Status;
    public Text MainPlayer;
    public List<Text> MainPlayerTokenList;

    /// <summary>
    /// -1 marks that no automatic action is scheduled.
    /// </summary>
    long _userDelayTimer = -1;
    /// <summary>
    /// Null whenever no session exists; onConnect uses this to choose between connecting and
    /// disconnecting.
    /// </summary>
    private GameplayManager _gameplay;

    /// <summary>
    /// Draws a delay between one tenth and one fifth of TurnActionDuration; for example, a duration
    /// of 10 gives a delay between 1 and 2.
    /// </summary>
    float _getUserDelay()
    {
        return Helpers.Range(Helpers.getRNG(), minUserDelayDuration, maxUserDelayDuration);
    }

    void Awake()
    {
        Log.setLogLevel(LogLevel.VERBOSE);
        Log.enableImmediateMode(true);

        // The global gameplay setup runs in Awake, before onConnect can create any
        // GameplayManager.
        GameplayManager.initializeGlobal();
    }

    void Start()
    {
        ButtonLogin.GetComponentInChildren<Text>().text = "Google Play";

        StartCoroutine(_waitForReady());
    }

    System.Collections.IEnumerator _waitForReady()
    {
        Status.text = "Initializing...";

        ButtonLogin.enabled = false;
        ButtonPhoton.enabled = false;

        yield return new WaitUntil(() => { return AccountManager.IsReady; });

        Status.text = "Ready!";

        // Only the login button is switched back on here; the connect button stays off until a
        // login succeeds in _login.
        ButtonLogin.enabled = true;
    }

    private static readonly float minUserDelayDuration = Constants.TurnActionDuration / 10.0f;
    private static readonly float maxUserDelayDuration = Constants.TurnActionDuration / 5.0f;

    /// <summary>
    /// Request body for PlayFab's LoginWithCustomID, serialized by Json.NET using these field names
    /// as written.
    /// </summary>
    public class CreateReq
    {
        public string TitleId;
        public string CustomId;
        public bool CreateAccount;
    }

    /// <summary>
    /// Posts a custom-id login for aUID directly to the title's PlayFab endpoint over BestHTTP and
    /// logs the outcome.
    /// </summary>
    private void _createBot(string aUID, Action<bool> aCallback)
    {
        Uri uri = new Uri(string.Format("https://{0}.playfabapi.com/Client/LoginWithCustomID", PlayFabSettings.TitleId));

        CreateReq createReq = new CreateReq();

        createReq.TitleId = PlayFabSettings.TitleId;
        createReq.CustomId = aUID;
        // With CreateAccount true a custom id that has no account yet gets one.
        createReq.CreateAccount = true;

        string body = JsonConvert.SerializeObject(createReq);

        HTTPRequest request = new HTTPRequest(uri);

        request.MethodType = HTTPMethods.Post;
        request.SetHeader("Content-Type", "application/json");

        request.RawData = System.Text.Encoding.UTF8.GetBytes(body);

        request.Callback = (req, resp) =>
        {
            // A null response means no HTTP response arrived, so the exception stored on the
            // request is logged. Any response that did arrive, whatever its status code, goes to
            // the else branch.
            if (resp == null)
            {
                Log.Error("CREATEBOT: {0}: FAILED =>\n{1}", aUID, req.Exception);
            }
            else
            {
                Log.Info("CREATEBOT: {0}: RESPONSE => {1}\n{2}", aUID, resp.StatusCode, resp.DataAsText);
            }
        };

        request.Send();
    }

    void _login(AccountType aType)
    {
        // The connect button is switched off at the start of every attempt and switched on again
        // only after an OK login. A failure, or a call made before AccountManager is ready, leaves
        // it off.
        ButtonPhoton.enabled = false;

        if (AccountManager.IsReady)
        {
            Status.text = string.Format("Logging in => {0}...", aType.ToString());

            AccountManager.login(aType, (aRetCode) =>
            {
                if (aRetCode == ReturnCode.OK)
                {
                    // Only friends whose report code is OK are logged; other reports are ignored.
                    AccountManager.refreshFriendList((aFriendCode, aCurrent, aTotal, aFriendId) =>
                    {
                        if (aFriendCode == ReturnCode.OK)
                        {
                            Log.Debug("FRIEND ADDED => {0} of {1} => {2}", aCurrent, aTotal, aFriendId);
                        }
                    });

                    Status.text = AccountManager.LocalPlayer.Nickname;

                    ButtonPhoton.enabled = true;
                }
                else
                {
                    Status.text = aRetCode.ToString();
                }
            });
        }
        else
        {
            Status.text = "Not Ready!";
        }
    }

    public void onLogin()
    {
        _login(AccountType.GOOGLEPLAY);
    }

    private void OnApplicationQuit()
    {
        // The pending timer is cancelled before shutdown so that no automatic action fires against
        // the closing session.
        if (_gameplay != null)
        {
            _stopAllTimers();

            _gameplay.shutdown();
        }
    }

    public void onAddBot()
    {
        // Bots are added only while a session exists and reports that it is connected.
        if (_gameplay != null && _gameplay.IsConnected)
        {
            _gameplay.addBot();
        }
    }

    public void onConnect()
    {
        if (_gameplay == null)
        {
            Status.text = "Connecting...";

            _gameplay = new GameplayManager(this, GameType.Master, 2, 500, true, "in");

            // Every handler is subscribed before initialize runs, so events raised during
            // initialization already reach this class.
            _gameplay.OnInitialized += _gameplay_OnInitialized;

            _gameplay.OnPlayerJoined += _gameplay_OnPlayerJoined;
            _gameplay.OnPlayerLeft += _gameplay_OnPlayerLeft;
            _gameplay.OnGameAborted += _gameplay_OnGameAborted;

            _gameplay.OnReady += _gameplay_OnReady;
            _gameplay.OnShutdown += _gameplay_OnShutdown;

            _gameplay.OnTurnBegin += _gameplay_OnTurnBegin;
            _gameplay.OnTurnEnd += _gameplay_OnTurnEnd;
            _gameplay.OnDiceRolled += _gameplay_OnDiceRolled;
            _gameplay.OnMoveToken += _gameplay_OnMoveToken;
            _gameplay.OnKillToken += _gameplay_OnKillToken;
            _gameplay.OnXPGranted += _gameplay_OnXPGranted;
            _gameplay.OnTokenHome += _gameplay_OnTokenHome;
            _gameplay.OnChatMessage += _gameplay_OnChatMessage;
            _gameplay.OnBotDone += _gameplay_OnBotDone;
            _gameplay.OnPlayerRanked += _gameplay_OnPlayerRanked;
            _gameplay.OnEndGame += _gameplay_OnEndGame;

            _gameplay.initialize(null);
        }
        else
        {
            Status.text = "Disconnecting...";

            // _gameplay stays set here; _gameplay_OnShutdown clears it when the manager reports
            // that shutdown has finished.
            _stopAllTimers();

            _gameplay.shutdown();
        }
    }

    /// <summary>
    /// Rebuilds the local player's summary line and one text line per token. MainPlayerTokenList
    /// needs at least as many entries as the player has tokens.
    /// </summary>
    void _updateMainPlayerInfo()
    {
        if (_gameplay != null)
        {
            MainPlayer.text = string.Format("{0} dice={1} kills={2}", _gameplay.LocalPlayer.Nickname, JsonConvert.SerializeObject(_gameplay.LocalPlayer.DiceRolls), _gameplay.LocalPlayer.Kills);

            for (int i = 0, size = _gameplay.LocalPlayer.Tokens.Length; i < size; i++)
            {
                int position = _gameplay.LocalPlayer.Tokens[i];
                string info = "Base";

                // The checks run in order Home, Path, HomePath, Safe, and the first match wins. A
                // token that matches none of them is labelled "Base".
                if (_gameplay.isTokenAtHome(_gameplay.LocalPlayer, i))
                {
                    info = "Home";
                }
                else if (_gameplay.isTokenOnPath(_gameplay.LocalPlayer, i))
                {
                    info = "Path";
                }
                else if (_gameplay.isTokenOnHomePath(_gameplay.LocalPlayer, i))
                {
                    info = "HomePath";
                }
                else if (_gameplay.isTokenOnStaticSafe(_gameplay.LocalPlayer, i))
                {
                    info = "Safe";
                }

                MainPlayerTokenList[i].text = string.Format("Token {0} => {1} ({2})", i, position, info);
            }
        }
    }

    void _stopAllTimers()
    {
        SingletonBehaviour<TimerManager>.Instance.removeTimer(_userDelayTimer);
        _userDelayTimer = -1;
    }

    #region GameplayManager callbacks

    /// <summary>
    /// Updates the display for any aborted player, but drops the session only when the aborted
    /// player is the local one.
    /// </summary>
    private void _gameplay_OnGameAborted(Player aPlayer, StatusCode aCode)
    {
        Log.Error("STAGING: Aborted => code={0}\n{1}", aCode, aPlayer);

        _updateMainPlayerInfo();

        // Events for other players, or after the session is dropped, only refresh the display; the
        // session is dropped only when the local player is aborted.
        if (_gameplay == null || aPlayer.Id != _gameplay.LocalPlayer.Id)
        {
            return;
        }

        // The button is relabelled so that the next press of onConnect starts a new session.
        ButtonPhoton.GetComponentInChildren<Text>().text = "Connect";

        // No pending automatic action may run against the dropped session.
        _stopAllTimers();

        _gameplay = null;

        Status.text = AccountManager.LocalPlayer.Nickname;
    }

    private void _gameplay_OnChatMessage(Player aPlayer, string aMsg)
    {
        Log.Debug("STAGING: PLAYER: CHAT: {0}: {1}", aPlayer.Nickname, aMsg);

        Status.text = string.Format("{0}", aMsg);
    }

    private void _gameplay_OnBotDone(Player aPlayer)
    {
        Log.Debug("STAGING: BOT: DONE: {0}: Bot moves are complete!\n{1}", aPlayer.Nickname, aPlayer);

        // Once a bot has finished its moves, the turn is closed on its behalf.
        _gameplay.actionTurnComplete();
    }

    private void _gameplay_OnTokenHome(Player aPlayer, int aToken)
    {
        Log.Info("STAGING: TOKEN: HOME: {0}: token={1}", aPlayer.Nickname, aToken);

        _updateMainPlayerInfo();
    }

    private void _gameplay_OnXPGranted(Player aPlayer, int aTokenNum, int aXP)
    {
        Log.Info("STAGING: PLAYER: XP-GRANTED: {0}: token={1} xp={2}\n{3}", aPlayer.Nickname, aTokenNum, aXP, aPlayer);
    }

    private void _gameplay_OnKillToken(Player aAttacker, int aAttackerToken, Player aVictim, int aVictimToken)
    {
        Log.Info("STAGING: ACTION: KILL: {0}:{1} killed {2}:{3}", aAttacker.Nickname, aAttackerToken, aVictim.Nickname, aVictimToken);
    }

    private void _gameplay_OnMoveToken(Player aPlayer, int aToken)
    {
        Log.Info("STAGING: ACTION: MOVE: {0}: token={1}\n{2}", aPlayer.Nickname, aToken, aPlayer);

        _updateMainPlayerInfo();

        // Every move, including another player's, is announced in chat with the token's new cell.
        // Only the local player's moves lead to a follow-up action.
        _gameplay.actionChat(string.Format("{0}: Token {1} to cell {2}", aPlayer.Nickname, aToken, aPlayer.Tokens[aToken]));

        if (aPlayer.Id != _gameplay.LocalPlayer.Id)
        {
            return;
        }

        _stopAllTimers();

        // After the delay, a player with no rolls left ends the turn. A player with rolls left
        // makes the best move if one is available and otherwise ends the turn. For example, with
        // one unused roll and a legal move, performBestMove runs.
        _userDelayTimer = SingletonBehaviour<TimerManager>.Instance.addTimer(TimerType.ONESHOT, TimerClock.GAMETIME, _getUserDelay(), null, (id, context) =>
        {
            if (!aPlayer.HasRolls)
            {
                _gameplay.actionTurnComplete();
            }
            else if (_gameplay.isMoveAvailable(aPlayer))
            {
                GenericHelpers.performBestMove(_gameplay, aPlayer);
            }
            else
            {
                _gameplay.actionTurnComplete();
            }
        });
    }

    private void _gameplay_OnDiceRolled(Player aPlayer, int aRollIndex)
    {
        // aRollIndex points into DiceRolls, so the logged value is the roll that was just made.
        int roll = aPlayer.DiceRolls[aRollIndex];

        Log.Info("STAGING: DICEROLL: {0}: rollIndex={1} rollValue={2}\n{3}", aPlayer.Nickname, aRollIndex, roll, aPlayer);
        Log.Debug("STAGING: DICEROLL: playerId={0} localPlayerId={1}", aPlayer.Id, _gameplay.LocalPlayer.Id);

        _updateMainPlayerInfo();

        if (aPlayer.Id != _gameplay.LocalPlayer.Id)
        {
            return;
        }

        _stopAllTimers();

        // If the player may not roll again, the timer moves when a move is available and otherwise
        // ends the turn. If the player may roll, it rolls again, and a refused roll (actionRoll
        // returning false) ends the turn.
        _userDelayTimer = SingletonBehaviour<TimerManager>.Instance.addTimer(TimerType.ONESHOT, TimerClock.GAMETIME, _getUserDelay(), null, (id, context) =>
        {
            if (!aPlayer.CanRoll)
            {
                if (_gameplay.isMoveAvailable(aPlayer))
                {
                    GenericHelpers.performBestMove(_gameplay, aPlayer);
                }
                else
                {
                    _gameplay.actionTurnComplete();
                }
            }
            else if (!_gameplay.actionRoll())
            {
                _gameplay.actionTurnComplete();
            }
        });
    }

    private void _gameplay_OnTurnBegin(Player aPlayer)
    {
        Log.Info("STAGING: TURN: BEGIN: {0}: {1}\n{2}", aPlayer.Corner, aPlayer.Nickname, aPlayer);
        Log.Debug("STAGING: TURN: BEGIN: playerId={0} localPlayerId={1}", aPlayer.Id, _gameplay.LocalPlayer.Id);

        _updateMainPlayerInfo();

        // Only the local player's turns are automated here.
        if (aPlayer.Id != _gameplay.LocalPlayer.Id)
        {
            return;
        }

        _stopAllTimers();

        // The first action of the turn is a roll; if the roll is refused, the turn is completed at
        // once.
        _userDelayTimer = SingletonBehaviour<TimerManager>.Instance.addTimer(TimerType.ONESHOT, TimerClock.GAMETIME, _getUserDelay(), null, (id, context) =>
        {
            if (!_gameplay.actionRoll())
            {
                _gameplay.actionTurnComplete();
            }
        });
    }

    private void _gameplay_OnTurnEnd(Player aPlayer)
    {
        Log.Info("STAGING: TURN: END: {0}: {1}\n{2}", aPlayer.Corner, aPlayer.Nickname, aPlayer);
        Log.Debug("STAGING: TURN: END: playerId={0} localPlayerId={1}", aPlayer.Id, _gameplay.LocalPlayer.Id);

        _updateMainPlayerInfo();

        if (aPlayer.Id != _gameplay.LocalPlayer.Id)
        {
            return;
        }
    }

    private void _gameplay_OnEndGame()
    {
        Log.Info("STAGING: Game needs to end!");

        // The timer is cancelled before shutdown, and _gameplay is reset later in
        // _gameplay_OnShutdown.
        _stopAllTimers();

        _gameplay.shutdown();
    }

    private void _gameplay_OnPlayerRanked(Player aPlayer, int aRank, int aReward)
    {
        Log.Info("STAGING: RANKED: {0}: rank={1} reward={2}", aPlayer.Nickname, aRank, aReward);
    }

    private void _gameplay_OnReady()
    {
        Log.Info("STAGING: Ready to play!");

        _updateMainPlayerInfo();
    }

    private void _gameplay_OnShutdown()
    {
        Log.Info("STAGING: Game shutdown!");

        // Clearing the reference lets the next onConnect build a new GameplayManager.
        _gameplay = null;

        Status.text = AccountManager.LocalPlayer.Nickname;
        ButtonPhoton.GetComponentInChildren<Text>().text = "Connect";
    }

    private void _gameplay_OnPlayerLeft(Player aPlayer)
    {
        Log.Info("STAGING: LEFT =>\n{0}", aPlayer);
        Log.Debug("STAGING: LEFT: playerId={0} localPlayerId={1}", aPlayer.Id, _gameplay.LocalPlayer.Id);

        _updateMainPlayerInfo();

        if (aPlayer.Id != _gameplay.LocalPlayer.Id)
        {
            return;
        }
    }

    private void _gameplay_OnPlayerJoined(Player aPlayer, bool aReady)
    {
        Log.Info("STAGING: Joined => {0}\n{1}", aReady, aPlayer);

        _updateMainPlayerInfo();

        if (aPlayer.Id != _gameplay.LocalPlayer.Id)
        {
            return;
        }
    }

    private void _gameplay_OnInitialized(bool aReady)
    {
        Log.Info("STAGING: Initialized => {0}\n{1}", aReady, JsonConvert.SerializeObject(_gameplay.LocalPlayer));

        // From here on the button disconnects, and the status line shows the joined room's name.
        ButtonPhoton.GetComponentInChildren<Text>().text = "Disconnect";
        Status.text = _gameplay.CurrentRoom.Name;

        _updateMainPlayerInfo();
    }

    #endregion // GameplayManager callbacks

    #region IGameState

    /// <summary>
    /// Logs the query and returns false for any pair of tokens.
    /// </summary>
    public bool isOnSameCell(Player aPlayerOne, int aTokenOne, Player aPlayerTwo, int aTokenTwo)
    {
        Log.Debug("STAGING: GAMESTATE: isOnSameCell: {0}:{1} and {2}:{3}", aPlayerOne.Nickname, aTokenOne, aPlayerTwo.Nickname, aTokenTwo);

        return false;
    }

    /// <summary>
    /// Logs the intended move from the token's current cell and returns false for any move.
    /// </summary>
    public bool isBlockedByJointToken(Player aPlayer, int aToken, int aNewPosition)
    {
        Log.Debug("STAGING: GAMESTATE: isBlockedByJointToken: {0}:{1} moving from {2} to {3}", aPlayer.Nickname, aToken, aPlayer.Tokens[aToken], aNewPosition);

        return false;
    }

    #endregion // IGameState
}
