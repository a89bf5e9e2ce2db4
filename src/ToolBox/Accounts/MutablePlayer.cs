/*
 * Writable implementation of the abstract Player. Each Player property is backed by a private
 * field; public setter methods change those fields, while code that holds the object as Player can
 * only read them. reset returns every field to its empty default, and copyFrom overwrites the
 * whole state from another Player. toJSON and fromJSON round-trip through Json.NET, with fromJSON
 * handing the result to copyFrom. The data and stat methods validate keys and log rejected input
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using GaltaRio.ToolBox.Common.Utilities;
using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;

namespace GaltaRio.ToolBox.Accounts
{
    /// <summary>
    /// Declared without an access modifier, so it is internal; other assemblies only see the Player
    /// base.
    /// </summary>
    class MutablePlayer : Player
    {
        #region PRIV MEMBERS

        private AccountType _accountType = AccountType.UNKNOWN;
        private long _coins = 0;
        private long _gems = 0;        
        private string _id = string.Empty;
        private DateTime _lastLoginTime = DateTime.MinValue;
        private string _nickname = string.Empty;
        private string _avatarOriginalURL = string.Empty;
        private string _avatarURL = string.Empty;
        /// <summary>
        /// Collections start empty and reset clears them in place, but copyFrom swaps in new
        /// containers, so a reference taken from Data, Inventory, Stats or Friends before copyFrom
        /// no longer tracks this player.
        /// </summary>
        private Dictionary<string, string> _data = new Dictionary<string, string>();
        private List<Item> _inventory = new List<Item>();
        private Dictionary<string, int> _stats = new Dictionary<string, int>();
        private List<Player> _friends = new List<Player>();

        private string _city = string.Empty;
        private string _country = string.Empty;
        private string _continent = string.Empty;
        #endregion // PRIV MEMBERS

        #region PUBLIC PROPERTIES
        
        public override AccountType AccountType { get { return _accountType; } protected set { _accountType = value; } }
        public override string Id { get { return _id; } protected set { _id = value; } }
        public override DateTime LastLoginTime { get { return _lastLoginTime; } protected set { _lastLoginTime = value; } }
        public override string Nickname { get { return _nickname; } protected set { _nickname = value; } }
        public override string AvatarOriginal { get { return _avatarOriginalURL; } protected set { _avatarOriginalURL = value; } }
        public override string Avatar { get { return _avatarURL; } protected set { _avatarURL = value; } }
        public override Dictionary<string, string> Data { get { return _data; } protected set { _data = value; } }
        public override long Coins { get { return _coins; } protected set { _coins = value; } }
        public override long Gems { get { return _gems; } protected set { _gems = value; } }
        public override List<Item> Inventory { get { return _inventory; } protected set { _inventory = value; } }
        public override Dictionary<string, int> Stats { get { return _stats; } protected set { _stats = value; } }
        public override List<Player> Friends { get { return _friends; } protected set { _friends = value; } }

        public override string City { get { return _city; } protected set { _city = value; } }
        public override string Country { get { return _country; } protected set { _country = value; } }
        public override string Continent { get { return _continent; } protected set { _continent = value; } }
        #endregion // PUBLIC PROPERTIES

        #region PUBLIC METHODS

        /// <summary>
        /// Reset class to default values
        /// </summary>
        public void reset()
        {
            // Collections are cleared in place rather than replaced, so references already handed
            // out see them empty.
            _accountType = AccountType.UNKNOWN;
            _id = string.Empty;
            _nickname = string.Empty;
            _avatarOriginalURL = string.Empty;
            _avatarURL = string.Empty;
            _lastLoginTime = DateTime.MinValue;
            _data.Clear();
            _stats.Clear();   
            _friends.Clear();
            _city = string.Empty;
            _country = string.Empty;
            _continent = string.Empty;

            _coins = 0;
            _gems = 0;
            _inventory.Clear();
        }
        
        //--------------------------------------------------
        // SETTERS
        //--------------------------------------------------
        public bool setAccountType(AccountType aType)
        {
            // The plain setters accept any value, null included, and always return true; only the
            // keyed methods below can return false.
            _accountType = aType;
            return true;
        }
        
        public bool setId(string aId)
        {
            _id = aId;
            return true;
        }

        public bool setLastLoginTime(DateTime aLastLoginTime)
        {
            _lastLoginTime = aLastLoginTime;
            return true;
        }
        
        public bool setNickname(string aName)
        {
            _nickname = aName;
            return true;
        }
        
        public bool setAvatar(string aAvatar)
        {
            _avatarURL = aAvatar;
            return true;
        }
        
        public bool setAvatarOriginal(string aAvatarOriginal)
        {
            _avatarOriginalURL = aAvatarOriginal;
            return true;
        }
        
        public bool setCoins(long aAmount)
        {
            _coins = aAmount;
            return true;
        }
        
        public bool setGems(long aAmount)
        {
            _gems = aAmount;
            return true;
        }

        /// <summary>
        /// Keeps the same list instance and replaces its contents with the given items in order;
        /// the Item objects are shared, not copied.
        /// </summary>
        public void setInventory(List<Item> aInventory)
        {
            _inventory.Clear();
            _inventory.AddRange(aInventory);
        }

        /// <summary>
        /// A null or empty key or value returns false and logs an error. An existing key is
        /// overwritten: adding level=2 after level=1 leaves level=2.
        /// </summary>
        public bool addData(string aKey, string aValue)
        {
            if (string.IsNullOrEmpty(aKey) || string.IsNullOrEmpty(aValue))
            {
                Logger.Log.Error("ACCOUNTS: PLAYER: SetData: {0}: Invalid arguments => key={1}, value={2}", Id, aKey, aValue);
                return false;
            }
            _data[aKey] = aValue;
            return true;
        }

        /// <summary>
        /// Removing a key that is absent still returns true, so callers can remove without checking
        /// first; only a null or empty key fails.
        /// </summary>
        public bool removeData(string aKey)
        {
            if (string.IsNullOrEmpty(aKey))
            {
                Logger.Log.Error("ACCOUNTS: PLAYER: UnsetData: {0}: Invalid argument => key={1}", Id, aKey);
                return false;
            }
            
            if (!_data.ContainsKey(aKey)) return true;
                
            _data.Remove(aKey);

            return true;
        }        

        /// <summary>
        /// Any int is stored, including 0 and negatives; only the key is validated, and an existing
        /// value is replaced rather than added to.
        /// </summary>
        public bool setStat(string aKey, int aValue)
        {
            if (string.IsNullOrEmpty(aKey))
            {
                Logger.Log.Error("ACCOUNTS: PLAYER: setStat: {0}: Invalid argument => key={1}", Id, aKey);
                return false;
            }
            _stats[aKey] = aValue;
            return true;
        }
        
        /// <summary>
        /// Same rule as removeData: an absent key succeeds, and a null or empty key returns false.
        /// </summary>
        public bool unsetStat(string aKey)
        {
            if (string.IsNullOrEmpty(aKey))
            {
                Logger.Log.Error("ACCOUNTS: PLAYER: unsetStat: {0}: Invalid argument => key={1}", Id, aKey);
                return false;
            }
            if(!_stats.ContainsKey(aKey)) return true;
            _stats.Remove(aKey);
            
            return true;
        }
        
        public void clearFriendList()
        {
            _friends.Clear();
        }            

        /// <summary>
        /// Appends without a duplicate check, so adding the same Player twice lists it twice.
        /// </summary>
        public void addFriend(Player aFriend)
        {
            _friends.Add(aFriend);
        }

        /// <summary>
        /// Clears first, so the result holds exactly the entries of aFriendList, in order.
        /// </summary>
        public void setFriendList(List<Player> aFriendList)
        {
            clearFriendList();
            _friends.AddRange(aFriendList);
        }

        public bool setCity(string aCity)
        {
            _city = aCity;
            return true;
        }

        public bool setCountry(string aCountry)
        {
            _country = aCountry;
            return true;
        }

        public bool setContinent(string aContinent)
        {
            _continent = aContinent;
            return true;
        }
        
        /// <summary>
        /// Json.NET writes the public properties of the runtime object, which here are the ones
        /// inherited from Player.
        /// </summary>
        public string toJSON()
        {
            return JsonConvert.SerializeObject(this);
        }
        
        public override string ToString()
        {
            return toJSON();
        }
        
        /// <summary>
        /// Deserializes into a temporary MutablePlayer and copies it over this one, so this
        /// instance keeps its identity while its state changes.
        /// </summary>
        public void fromJSON(string aJSON)
        {
            MutablePlayer playerData = JsonConvert.DeserializeObject<MutablePlayer>(aJSON);
            copyFrom(playerData);
        }

        /// <summary>
        /// A null argument leaves everything unchanged. Scalars are copied, and each collection is
        /// copied into a new container, so later adds or removes on either player do not affect the
        /// other; the Item and Player entries themselves are shared.
        /// </summary>
        public void copyFrom(Player aOther)
        {
            if(aOther != null)
            {
                _accountType = aOther.AccountType;
                _id = aOther.Id;
                _nickname = aOther.Nickname;
                _avatarURL = aOther.Avatar;
                _lastLoginTime = aOther.LastLoginTime;   
                _data = new Dictionary<string, string>(aOther.Data);    
                _coins = aOther.Coins;
                _gems = aOther.Gems;     
                _inventory = new List<Item>(aOther.Inventory); 
                _stats = new Dictionary<string, int>(aOther.Stats);
                _friends = new List<Player>(aOther.Friends);

                _city = aOther.City;
                _country = aOther.Country;
                _continent = aOther.Continent;                
            }
        }        
        #endregion // PUBLIC METHODS
    }
}
