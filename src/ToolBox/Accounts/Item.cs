/*
 * Plain data record for one owned item: an instance id, an item id, a name, and purchase and
 * expiry times, all freely settable.
 */
using System;
using Newtonsoft.Json;

namespace GaltaRio.ToolBox.Accounts
{
    public class Item
    {
        #region PRIV MEMBERS

        private string _instanceId = string.Empty;
        private string _id = string.Empty;
        private string _name = string.Empty;
        /// <summary>
        /// Both dates stay DateTime.MinValue until assigned, so comparing against that value tells
        /// whether a date was ever set.
        /// </summary>
        private DateTime _purchaseDate = DateTime.MinValue;
        private DateTime _expiryDate = DateTime.MinValue;
        #endregion // PRIV MEMBERS
        
        #region PUBLIC PROPERTIES

        public string InstanceId { get { return _instanceId; } set { _instanceId = value; } }

        public string Id { get { return _id; } set { _id = value; } }

        public string Name { get { return _name; } set { _name = value; } }

        public DateTime PurchaseDate { get { return _purchaseDate; } set { _purchaseDate = value; } }

        /// <summary>
        /// The expiry date of the item instance, if it is applicable.
        /// </summary>
        public DateTime ExpiryDate { get { return _expiryDate; } set { _expiryDate = value; } }
        #endregion // PUBLIC PROPERTIES
    }
}
