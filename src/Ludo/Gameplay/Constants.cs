/*
 * Holds the shared read-only values for the Ludo game: empty defaults for token data, Photon lobby
 * descriptors, short keys for room and player custom properties, byte codes for event parameters,
 * board location indices, dice rules, experience rewards and turn timers. Every field is static
 * readonly and is set once when the class initializes, so each use of an array or list field sees
 * the same instance.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon.LoadBalancing;

namespace GaltaRio.Ludo.Gameplay
{
    public static class Constants
    {
        public static readonly int[] EmptyIntArray = new int[0];

        /// <summary>
        /// Built with -1 for both constructor arguments, the same value as InvalidToken.
        /// </summary>
        public static readonly JointToken EmptyJointToken = new JointToken(-1, -1);

        /// <summary>
        /// Four zeros, one slot per token to match TokenTotal, and zero equals LocationBase.
        /// </summary>
        public static readonly int[] EmptyTokens = new int[4];

        /// <summary>
        /// This must stay declared after EmptyJointToken, because static initializers run in
        /// textual order and an earlier position would read that field before it is assigned.
        /// </summary>
        public static readonly JointToken[] EmptyJointTokens = new JointToken[2]
        {
            EmptyJointToken, EmptyJointToken
        };

        public static readonly int MaxChatMessageSize = 32;

        public static readonly byte PhotonCustomTypeJointToken = 1;

        public static readonly int InvalidToken = -1;

        /// <summary>
        /// 1 / 20 gives 0.05 seconds, which is twenty updates per second.
        /// </summary>
        public static readonly float UpdateInterval = 1f / 20f;

        //lobby constants

        public static readonly TypedLobby LobbyMain = new TypedLobby("main", LobbyType.Default);

        public static readonly TypedLobby LobbyClassic = new TypedLobby("classic", LobbyType.Default);

        public static readonly TypedLobby LobbyMaster = new TypedLobby("master", LobbyType.Default);

        public static readonly TypedLobby LobbyQuick = new TypedLobby("quick", LobbyType.Default);

        public static readonly TypedLobby LobbyPrivate = new TypedLobby("private", LobbyType.Default);

        public static readonly TypedLobby LobbyPractice = new TypedLobby("practice", LobbyType.Default);

        public static readonly WebFlags EventWebFlags = new WebFlags(1);

        //room constants:
        //game

        public static readonly string PropGameType = "t";

        public static readonly string PropGameCurrentTurn = "ct";

        public static readonly string PropGameBetAmount = "ba";

        public static readonly string PropGamePinCode = "pn";

        public static readonly string PropGameComplete = "go";

        public static readonly int PinCodeMin = 10000;

        /// <summary>
        /// 0x7FFF is 32767, so the range runs from 10000 to 32767.
        /// </summary>
        public static readonly int PinCodeMax = 0x7FFF;

        //players

        public static readonly string PropPlayerTeam = "t";

        /// <summary>
        /// PropPlayerTeam above is "t", the same string as PropGameType, so room and player keys
        /// must be kept in separate property tables.
        /// </summary>
        public static readonly string PropPlayerCorner = "c";

        public static readonly string PropPlayerTokens = "tk";

        public static readonly string PropPlayerJointTokens = "jt";

        public static readonly string PropPlayerRolls = "dr";

        public static readonly string PropPlayerCanRoll = "cr";

        public static readonly string PropPlayerCanUndoRoll = "cu";

        public static readonly string PropPlayerKills = "kl";

        public static readonly string PropPlayerIsBot = "bt";

        public static readonly string PropPlayerKicked = "kk";

        //events

        public static readonly byte ParamCorner = 1;

        public static readonly byte ParamDiceRolls = 2;

        public static readonly byte ParamToken = 3;

        public static readonly byte ParamMsg = 4;

        public static readonly byte ParamTargetCorner = 5;

        public static readonly byte ParamTargetToken = 6;

        public static readonly byte ParamRankings = 7;

        public static readonly byte ParamUserId = 8;

        /// <summary>
        /// These sit at 51 to 55, well apart from the named codes 1 to 8, so the two groups cannot
        /// collide.
        /// </summary>
        public static readonly byte ParamDataOne = 51;

        public static readonly byte ParamDataTwo = 52;

        public static readonly byte ParamDataThree = 53;

        public static readonly byte ParamDataFour = 54;

        public static readonly byte ParamDataFive = 55;

        public static readonly int TokenTotal = 4;

        public static readonly int LocationBase = 0;

        public static readonly int LocationPathBegin = 1;

        public static readonly int LocationPathEnd = 52;

        /// <summary>
        /// The shared path runs from 1 to 52 inclusive, so its length equals LocationPathEnd.
        /// </summary>
        public static readonly int LocationPathLength = 52;

        /// <summary>
        /// The home path starts at 53, which leaves squares 53 to 57 before home at 58.
        /// </summary>
        public static readonly int LocationHome = 58;

        /// <summary>
        /// 52 - 1 gives 51, and 52 + 1 gives 53.
        /// </summary>
        public static readonly int LocationHomePathEntry = LocationPathEnd - 1;

        public static readonly int LocationHomePathBegin = LocationPathEnd + 1;

        /// <summary>
        /// The gaps alternate 8 and 5, for example 1 to 9 to 14, so the pattern repeats every 13
        /// squares, a quarter of the 52-square path.
        /// </summary>
        public static readonly List<int> LocationSafes = new List<int>() { 1, 9, 14, 22, 27, 35, 40, 48 };

        public static readonly int DiceRollRepeat = 6;

        public static readonly int DiceRollExit = 6;

        public static readonly int[] DiceRollsForJointTokens = new int[] { 2, 4, 6 };

        public static readonly short XPOnKill = 5;

        public static readonly short XPOnHome = 10;

        /// <summary>
        /// One reward per finishing position, falling from 50, with the four-player table below
        /// using the same order.
        /// </summary>
        public static readonly short[] XPOnRank2P = new short[] { 50, 10 };

        public static readonly short[] XPOnRank4P = new short[] { 50, 30, 20, 10 };

        public static readonly float TurnRollDuration = 15f;

        public static readonly float TurnActionDuration = 15f;

        //resources:
        public static readonly string DefaultAvatar =
            "https://content.example/content/ludo/avatars/default.png";
    }
}
