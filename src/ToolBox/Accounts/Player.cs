/*
 * Abstract read-only view of a player account: every property has a public getter and a protected
 * setter, so only subclasses can assign values.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GaltaRio.ToolBox.Accounts
{
    public abstract class Player
    {
        #region PUBLIC PROPERTIES
        
        public abstract AccountType AccountType { get; protected set; }
        public abstract string Id { get; protected set; }
        public abstract DateTime LastLoginTime { get; protected set; }
        public abstract string Nickname { get; protected set; }
        public abstract string AvatarOriginal { get; protected set; }
        public abstract string Avatar { get; protected set; }
        public abstract Dictionary<string, string> Data { get; protected set; }
        public abstract long Coins { get; protected set; }
        public abstract long Gems { get; protected set; }
        public abstract List<Item> Inventory { get; protected set; }
        public abstract Dictionary<string, int> Stats { get; protected set; }
        /// <summary>
        /// Friends are full Player objects, so serializing a player nests the properties of each
        /// friend.
        /// </summary>
        public abstract List<Player> Friends { get; protected set; }
        public abstract string City { get; protected set; }
        public abstract string Country { get; protected set; }
        public abstract string Continent { get; protected set; }
        #endregion // PUBLIC PROPERTIES

        #region PUBLIC METHODS

        /// <summary>
        /// Serializes the runtime object's public properties with Json.NET, so the output follows
        /// the concrete subclass and not only this base type.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
        #endregion // PUBLIC METHODS
    }
}
