/*
 * Represents another player in the current Photon room and holds almost no state of its own. Each
 * getter looks the player up by _id in the manager's current room and reads a custom property. It
 * falls back to a default when the room, the player or the key is missing. Each setter sends the
 * value to the room with OpSetCustomPropertiesOfActor, and Team and Corner also keep their last
 * set value locally as the fallback. connect copies the player's id, nickname and avatar once and
 * reports the seat ready and joined; the other lifecycle calls do nothing.
 */
using UnityEngine;

using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

using GaltaRio.ToolBox.Common.Utilities;
using GaltaRio.ToolBox.Photon;

namespace GaltaRio.Ludo.Gameplay
{
    public class PlayerRemote : Player
    {
        /// <summary>
        /// Hold the last value set through Team and Corner; the getters use them only when the room
        /// cannot supply the property.
        /// </summary>
        private Team _cachedTeam;
        private Corner _cachedCorner;

        private string _avatar = string.Empty;
        public override string Avatar
        {
            get { return _avatar; }
        }

        private string _nickname = string.Empty;
        public override string Nickname
        {
            get { return _nickname; }
        }

        private string _userId = string.Empty;
        public override string UserId
        {
            get { return _userId; }
        }

        public PlayerRemote(GameplayManager aManager) : base(aManager)
        {
            _type = PlayerType.Remote;
        }

        /// <summary>
        /// The room's property wins over the cache; the cache is returned only while the room, the
        /// player or the key is absent.
        /// </summary>
        public override Team Team
        {
            get 
            {
                if (_manager.CurrentRoom == null)
                    return _cachedTeam;
                
                ExitGames.Client.Photon.LoadBalancing.Player aPlayer = _manager.CurrentRoom.GetPlayer(_id);
                if (aPlayer != null)
                {
                    if (aPlayer.CustomProperties.ContainsKey(Constants.PropPlayerTeam))
                    {
                        return (Team)aPlayer.CustomProperties[Constants.PropPlayerTeam];
                    }
                    else
                    {
                        return _cachedTeam;
                    }
                }
                else
                {
                    return _cachedTeam;
                }
            }
            set
            {
                _cachedTeam = value;
                Hashtable aProps = new Hashtable();
                // Stored in the room's properties as a byte.
                aProps.Add(Constants.PropPlayerTeam, (byte)value);
                // Throws when there is no current room, but the cache is set first, so it holds
                // the new value even then.
                _manager.CurrentRoom.LoadBalancingClient.OpSetCustomPropertiesOfActor(_id, aProps);
            }
        }
        
        /// <summary>
        /// Same lookup and fallback order as Team, with its own property key and cache.
        /// </summary>
        public override Corner Corner
        {
            get
            {
                if (_manager.CurrentRoom == null)
                    return _cachedCorner;
                
                ExitGames.Client.Photon.LoadBalancing.Player aPlayer = _manager.CurrentRoom.GetPlayer(_id);
                if (aPlayer != null)
                {
                    if (aPlayer.CustomProperties.ContainsKey(Constants.PropPlayerCorner))
                    {
                        return (Corner)aPlayer.CustomProperties[Constants.PropPlayerCorner];
                    }
                    else
                    {
                        return _cachedCorner;
                    }
                }
                else
                {
                    return _cachedCorner;
                }
            }
            set
            {
                _cachedCorner = value;
                Hashtable aProps = new Hashtable();
                aProps.Add(Constants.PropPlayerCorner, (byte)value);
                // Same order as the Team setter: cache first, then the send, which needs a current
                // room.
                _manager.CurrentRoom.LoadBalancingClient.OpSetCustomPropertiesOfActor(_id, aProps);
            }
        }

        /// <summary>
        /// No cache here: with no room, no player or no key the getter returns
        /// Constants.EmptyIntArray.
        /// </summary>
        public override int[] Tokens
        {
            get 
            {
                if (_manager.CurrentRoom == null)
                    return Constants.EmptyIntArray;
                
                ExitGames.Client.Photon.LoadBalancing.Player aPlayer = _manager.CurrentRoom.GetPlayer(_id);
                if (aPlayer != null)
                {
                    if (aPlayer.CustomProperties.ContainsKey(Constants.PropPlayerTokens))
                    {
                        return (int[])aPlayer.CustomProperties[Constants.PropPlayerTokens];
                    }
                    else
                    {
                        return Constants.EmptyIntArray;
                    }
                }
                else
                {
                    return Constants.EmptyIntArray;
                }
            }
            set
            {
                Hashtable aProps = new Hashtable();
                // The array itself is placed in the hashtable and sent; the getter hands back
                // whatever array the room holds under the key.
                aProps.Add(Constants.PropPlayerTokens, value);
                _manager.CurrentRoom.LoadBalancingClient.OpSetCustomPropertiesOfActor(_id, aProps);
            }
        }

        /// <summary>
        /// Sending JointToken values depends on JointToken.photonRegister having registered the
        /// type with Photon.
        /// </summary>
        public override JointToken[] JointTokens
        {
            get
            {
                if (_manager.CurrentRoom == null)
                    return Constants.EmptyJointTokens;
                
                ExitGames.Client.Photon.LoadBalancing.Player aPlayer = _manager.CurrentRoom.GetPlayer(_id);
                if (aPlayer != null)
                {
                    if (aPlayer.CustomProperties.ContainsKey(Constants.PropPlayerJointTokens))
                    {
                        // Each pair travels as two 16-bit numbers, so the values read here are
                        // within the short range.
                        return (JointToken[])aPlayer.CustomProperties[Constants.PropPlayerJointTokens];
                    }
                    else
                    {
                        return Constants.EmptyJointTokens;
                    }
                }
                else
                {
                    return Constants.EmptyJointTokens;
                }
            }
            set
            {
                Hashtable aProps = new Hashtable();
                aProps.Add(Constants.PropPlayerJointTokens, value);
                _manager.CurrentRoom.LoadBalancingClient.OpSetCustomPropertiesOfActor(_id, aProps);
            }
        }

        /// <summary>
        /// Dice rolls follow the Tokens pattern: the room property, or Constants.EmptyIntArray when
        /// it cannot be found.
        /// </summary>
        public override int[] DiceRolls
        {
            get 
            {
                if (_manager.CurrentRoom == null)
                    return Constants.EmptyIntArray;
                
                ExitGames.Client.Photon.LoadBalancing.Player aPlayer = _manager.CurrentRoom.GetPlayer(_id);
                if (aPlayer != null)
                {
                    if (aPlayer.CustomProperties.ContainsKey(Constants.PropPlayerRolls))
                    {
                        return (int[])aPlayer.CustomProperties[Constants.PropPlayerRolls];
                    }
                    else
                    {
                        return Constants.EmptyIntArray;
                    }
                }
                else
                {
                    return Constants.EmptyIntArray;
                }
            }
            set
            {
                Hashtable aProps = new Hashtable();
                aProps.Add(Constants.PropPlayerRolls, value);
                _manager.CurrentRoom.LoadBalancingClient.OpSetCustomPropertiesOfActor(_id, aProps);
            }
        }

        /// <summary>
        /// Every missing case reads as false: a player not in the room, or one whose flag was never
        /// set, reports CanRoll false.
        /// </summary>
        public override bool CanRoll
        {
            get 
            {
                if (_manager.CurrentRoom == null)
                    return false;

                ExitGames.Client.Photon.LoadBalancing.Player aPlayer = _manager.CurrentRoom.GetPlayer(_id);
                if (aPlayer != null)
                {
                    if (aPlayer.CustomProperties.ContainsKey(Constants.PropPlayerCanRoll))
                    {
                        return (bool)aPlayer.CustomProperties[Constants.PropPlayerCanRoll];
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            set
            {
                Hashtable aProps = new Hashtable();
                aProps.Add(Constants.PropPlayerCanRoll, value);
                _manager.CurrentRoom.LoadBalancingClient.OpSetCustomPropertiesOfActor(_id, aProps);
            }
        }

        /// <summary>
        /// Same false fallback as CanRoll, under its own property key.
        /// </summary>
        public override bool CanUndoRoll
        {
            get
            {
                if (_manager.CurrentRoom == null)
                    return false;

                ExitGames.Client.Photon.LoadBalancing.Player aPlayer = _manager.CurrentRoom.GetPlayer(_id);
                if (aPlayer != null)
                {
                    if (aPlayer.CustomProperties.ContainsKey(Constants.PropPlayerCanUndoRoll))
                    {
                        return (bool)aPlayer.CustomProperties[Constants.PropPlayerCanUndoRoll];
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            set
            {
                Hashtable aProps = new Hashtable();
                aProps.Add(Constants.PropPlayerCanUndoRoll, value);
                _manager.CurrentRoom.LoadBalancingClient.OpSetCustomPropertiesOfActor(_id, aProps);
            }
        }

        public override bool IsKicked
        {
            get 
            {
                if (_manager.CurrentRoom == null)
                    return false;

                ExitGames.Client.Photon.LoadBalancing.Player aPlayer = _manager.CurrentRoom.GetPlayer(_id);
                if (aPlayer != null)
                {
                    if (aPlayer.CustomProperties.ContainsKey(Constants.PropPlayerKicked))
                    {
                        return (bool)aPlayer.CustomProperties[Constants.PropPlayerKicked];
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            set
            {
                Hashtable aProps = new Hashtable();
                aProps.Add(Constants.PropPlayerKicked, value);
                // The only setter here that passes more than the actor and properties: null as the
                // third argument and Constants.EventWebFlags as the fourth.
                _manager.CurrentRoom.LoadBalancingClient.OpSetCustomPropertiesOfActor(_id, aProps, null, Constants.EventWebFlags);
            }
        }
        
        /// <summary>
        /// Reads 0 when the count cannot be found; the setter stores an int, which the getter
        /// unboxes.
        /// </summary>
        public override int Kills
        {
            get 
            {
                if (_manager.CurrentRoom == null)
                    return 0;

                ExitGames.Client.Photon.LoadBalancing.Player aPlayer = _manager.CurrentRoom.GetPlayer(_id);
                if (aPlayer != null)
                {
                    if (aPlayer.CustomProperties.ContainsKey(Constants.PropPlayerKills))
                    {
                        return (int)aPlayer.CustomProperties[Constants.PropPlayerKills];
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                Hashtable aProps = new Hashtable();
                aProps.Add(Constants.PropPlayerKills, value);
                _manager.CurrentRoom.LoadBalancingClient.OpSetCustomPropertiesOfActor(_id, aProps);
            }
        }

        /// <summary>
        /// Master and local status come from Photon's own player flags rather than custom
        /// properties, and read false when the player cannot be found.
        /// </summary>
        public override bool IsMaster
        {
            get 
            {
                if (_manager.CurrentRoom == null)
                    return false;

                ExitGames.Client.Photon.LoadBalancing.Player aPlayer = _manager.CurrentRoom.GetPlayer(_id);
                if (aPlayer != null)
                {
                    return aPlayer.IsMasterClient;
                }
                else
                {
                    return false;
                }
            }
        }

        public override bool IsLocal
        {
            get
            {
                if (_manager.CurrentRoom == null)
                    return false;

                ExitGames.Client.Photon.LoadBalancing.Player aPlayer = _manager.CurrentRoom.GetPlayer(_id);
                if (aPlayer != null)
                {
                    return aPlayer.IsLocal;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// A player Photon still lists but marks inactive reads as not active, the same as one
        /// missing from the room.
        /// </summary>
        public override bool IsActive
        {
            get
            {
                if (_manager.CurrentRoom == null)
                    return false;

                ExitGames.Client.Photon.LoadBalancing.Player aPlayer = _manager.CurrentRoom.GetPlayer(_id);
                if (aPlayer != null)
                {
                    return !aPlayer.IsInactive;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// No setter; a missing key means not a bot.
        /// </summary>
        public override bool IsBot
        {
            get 
            {
                if (_manager.CurrentRoom == null)
                    return false;
                
                ExitGames.Client.Photon.LoadBalancing.Player aPlayer = _manager.CurrentRoom.GetPlayer(_id);
                if (aPlayer != null)
                {
                    if (aPlayer.CustomProperties.ContainsKey(Constants.PropPlayerIsBot))
                    {
                        return (bool)aPlayer.CustomProperties[Constants.PropPlayerIsBot];
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Looks the player up through the local player's peer room rather than
        /// _manager.CurrentRoom.
        /// </summary>
        public override void connect()
        {
            ExitGames.Client.Photon.LoadBalancing.Player aPlayer = _manager.LocalPlayer.Peer.CurrentRoom.GetPlayer(_id);
            // If the player is not found, the id, nickname and avatar stay empty, yet the seat is
            // still reported ready and joined.
            if (aPlayer != null)
            {
                // Copied once; later changes to the Photon player's name or avatar are not seen by
                // these getters.
                _userId = aPlayer.UserId;
                _nickname = aPlayer.NickName;
                _avatar = aPlayer.CustomProperties.ContainsKey(GaltaRio.ToolBox.Photon.Constants.PropertyAvatar) ?
                    (string)aPlayer.CustomProperties[GaltaRio.ToolBox.Photon.Constants.PropertyAvatar] : string.Empty;
            }
            // Ready is reported before game joined, both with true.
            _manager._onPlayerReady(this, true);
            _manager._onGameJoined(this, true);
        }

        /// <summary>
        /// Nothing to do for a remote seat; this call and the ones below accept their arguments and
        /// return at once.
        /// </summary>
        public override void disconnect()
        {

        }

        public override void update()
        {

        }

        public override void createGame(GameType aType, byte aMaxPlayers, int aBetAmount, short aPinCode)
        {

        }

        public override void joinGame(string aRoomId)
        {

        }

        public override void findGame(GameType aType, byte aMaxPlayers, int aBetAmount)
        {

        }

        public override void rejoinGame(string aRoomId)
        {

        }
    }
}
