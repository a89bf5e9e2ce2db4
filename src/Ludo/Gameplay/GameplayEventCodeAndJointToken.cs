/*
 * Defines the byte codes that tag gameplay events and the JointToken pair of token numbers, with
 * the serializer pair Photon uses to send a JointToken. photonRegister must run before any
 * JointToken is sent or received. It hands serializeMethod and deserializeMethod to PhotonPeer
 * under the Constants.PhotonCustomTypeJointToken code.
 */
using UnityEngine;

using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

using GaltaRio.ToolBox.Common.Utilities;
using GaltaRio.ToolBox.Photon;

namespace GaltaRio.Ludo.Gameplay
{
    /// <summary>
    /// Each code must stay unique, since a received event is told apart only by this byte.
    /// </summary>
    public class GameplayEventCode
    {
        public const byte Ready = 1;
        public const byte TurnBegin = 2;
        public const byte TurnEnd = 3;
        public const byte DiceRoll = 4;
        public const byte MoveToken = 5;
        public const byte KillToken = 6;
        public const byte TokenHome = 7;
        public const byte Ranking = 8;
        public const byte EndGame = 9;
        public const byte XPGranted = 10;
        public const byte Chat = 11;
        public const byte TokenJoined = 12;
        public const byte TokenBroken = 13;
        public const byte UndoRoll = 14;

        public const byte BotDone = 51;

        public const byte PlayerInGame = 101;
    }

    /// <summary>
    /// Two token numbers, with -1 marking an empty slot; new JointToken() holds 0 and 0 and so
    /// counts as valid.
    /// </summary>
    public struct JointToken
    {
        public int First;
        public int Second;

        public JointToken(int aFirst, int aSecond)
        {
            First = aFirst;
            Second = aSecond;
        }

        public bool isValid()
        {
            return (First != -1 && Second != -1);
        }

        /// <summary>
        /// containsToken(-1) returns true for a pair with an empty slot, so check isValid first
        /// when that matters.
        /// </summary>
        public bool containsToken(int aTokenNum)
        {
            return (First == aTokenNum || Second == aTokenNum);
        }

        public static byte[] serializeMethod(object customObject)
        {
            JointToken aJointToken = (JointToken)customObject;
            byte[] bytes = new byte[4];
            int off = 0;
            // Each number is written as a 16-bit short, two bytes each, filling the 4-byte buffer;
            // values outside the short range wrap, so 70000 arrives as 4464.
            Protocol.Serialize((short)aJointToken.First, bytes, ref off);
            Protocol.Serialize((short)aJointToken.Second, bytes, ref off);
            return bytes;
        }

        public static object deserializeMethod(byte[] serializedCustomObject)
        {
            JointToken aJointToken = new JointToken();
            short aFirst = -1;
            short aSecond = -1;
            int off = 0;
            // Reads the two shorts back in the order they were written; the -1 starting values are
            // overwritten by the reads.
            Protocol.Deserialize(out aFirst, serializedCustomObject, ref off);
            Protocol.Deserialize(out aSecond, serializedCustomObject, ref off);
            aJointToken.First = aFirst;
            aJointToken.Second = aSecond;
            return aJointToken;
        }

        public static bool photonRegister()
        {
            // Returns Photon's registration result; false means the type or code could not be
            // registered.
            return PhotonPeer.RegisterType(typeof(JointToken), Constants.PhotonCustomTypeJointToken, serializeMethod, deserializeMethod);
        }
    }
}
