/*
 * Loads the PlayFab catalog named by kPlayFabCatalogToFetch and turns each item allowed on Android
 * into a Unity IAP product definition. It then starts Unity Purchasing with those definitions;
 * onCatalogFetched fires when the catalog arrives, and onReadyToPurchase fires once the store
 * answers. The store listener callbacks keep the store controller, and the price lookups, extra
 * product fetches and purchases all depend on it, so InitIAPPoducts has to finish first. A bought
 * product's receipt goes through _getProductRecieptDetails into _validateReciept, which asks
 * PlayFab to check the Google Play receipt, confirms the pending transaction on success and raises
 * onPurchaseComplete. Every static member forwards to the singleton Instance.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using PlayFab;
using PlayFab.ClientModels;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Utilities;
using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;
using UnityEngine.Purchasing;

namespace GaltaRio.LudoParty
{
    public class IAPManager : SingletonBehaviour<IAPManager>, IStoreListener
    {
        /// <summary>
        /// Catalog version sent in the PlayFab GetCatalogItems request; it decides which item list
        /// becomes the store's products.
        /// </summary>
        private static readonly string kPlayFabCatalogToFetch = "Main";
        public delegate void CallbackOnReadyToPurchase(bool aSuccess, List<CatalogItem> aCatalogItems);
        public delegate void CallbackPurchaseComplete(bool aSuccess, Product aProduct, PurchaseFailureReason aReason);
        public delegate void CallbackOnCatalogReady(bool aSuccess, List<CatalogItem> aCatalogItems);
        /// <summary>
        /// On success the payload is the unified receipt's Payload, and the receipt and signature
        /// are the json and signature fields read from it; on any failure all three are empty
        /// strings.
        /// </summary>
        public delegate void CallbackGetProductRecieptDetails(bool aSuccess, Product aProduct, string aPlayload, string aReceipt, string aSignature);
        public delegate void CallbackAddProducts(bool aSuccess);

        /// <summary>
        /// Raised with true and the full item list as soon as PlayFab returns the catalog, before
        /// the store starts; raised with false and null if the request fails.
        /// </summary>
        public static CallbackOnCatalogReady onCatalogFetched;
        /// <summary>
        /// Raised after the store answers initialization: true with the full PlayFab catalog on
        /// success, false with null on failure.
        /// </summary>
        public static CallbackOnReadyToPurchase onReadyToPurchase;
        /// <summary>
        /// Raised once each time the store reports a purchase: on a store failure, when the
        /// receipt cannot be read, or after PlayFab validation. A true result means PlayFab
        /// accepted the receipt.
        /// </summary>
        public static CallbackPurchaseComplete onPurchaseComplete;

        #region private_variables
        // Unity IAP objects 
        private IStoreController _IStoreController;
        private IExtensionProvider _IExtensionProvider;
       
        /// <summary>
        /// Holds the continuation between _Initialize and the store's answer; each listener
        /// callback clears it after one call, so a second report does not invoke it again.
        /// </summary>
        private Action<bool> _InitCallback;

        /// <summary>
        /// Set only after the store reports success; nothing here sets it back to false.
        /// </summary>
        private bool _isInited = false;
        #endregion
        //public members
        public static bool IsReady
        {
            get { return Instance._isInited; }
        }

        /// <summary>
        /// Null until the first catalog fetch succeeds; it holds every catalog item, including
        /// those filtered out for other platforms.
        /// </summary>
        private List<CatalogItem> _catalog;
        public static List<CatalogItem> Catalog
        {
            get { return Instance._catalog; }
        }

        #region _initializeFunction
        /// <summary>
        /// Initializes IAPManager with all product ids of the game which are received from the PlayFab catalog
        /// </summary>
        public static void InitIAPPoducts()
        {
            Instance._initIAPPoducts();
        }

        private void _initIAPPoducts()
        {
            PlayFab.ClientModels.GetCatalogItemsRequest catalogRequest = new PlayFab.ClientModels.GetCatalogItemsRequest();
            catalogRequest.CatalogVersion = kPlayFabCatalogToFetch;
            // Everything after this runs in PlayFab's success callback, so product setup waits for
            // the catalog response.
            PlayFabClientAPI.GetCatalogItems(catalogRequest, (result) =>
            {
                Logger.Log.Debug("IAPManager : Products fetched count : " + result.Catalog.Count);
                // Stored before filtering, which is why Catalog and onCatalogFetched see items
                // that the store never receives.
                _catalog = result.Catalog;
                if (onCatalogFetched != null)
                {
                    onCatalogFetched(true, result.Catalog);
                }

                List<ProductDefinition> productlist = new List<ProductDefinition>();
                foreach (PlayFab.ClientModels.CatalogItem item in result.Catalog)
                {
                    // Items with no CustomData, or with CustomData that has no Platform, are kept.
                    // A Platform value keeps the item only if it is exactly "android";
                    // string.Equals is case-sensitive, so "Android" drops it.
                    bool validProduct = true;
                    //check whether the IAP Item is for Android platform
                    if (!string.IsNullOrEmpty(item.CustomData))
                    {
                        // CustomData is expected to be a JSON object matching IAPItemCustomData;
                        // JObject.Parse throws on text that is not valid JSON.
                        JObject jsonOb = JObject.Parse(item.CustomData);
                        IAPItemCustomData itemCustomData = jsonOb.ToObject<IAPItemCustomData>();

                        if (!string.IsNullOrEmpty(itemCustomData.Platform))
                        {
                            validProduct = false;
                            if (string.Equals(itemCustomData.Platform, "android"))
                            {
                                validProduct = true;
                            }
                        }
                    }

                    if (validProduct)
                    {
                        // The PlayFab item id becomes the store product id. The item is Consumable
                        // if UsageCount or UsagePeriod is set, and NonConsumable otherwise; for
                        // example, an item with UsageCount 1 is Consumable.
                        productlist.Add(new ProductDefinition(item.ItemId, (item.Consumable.UsageCount.HasValue || item.Consumable.UsagePeriod.HasValue) ? ProductType.Consumable : ProductType.NonConsumable));
                    }
                }
                // The lambda below runs later from OnInitialized or OnInitializeFailed through
                // _InitCallback, not during this call.
                _Initialize(productlist,
                    (a_bSuccess) =>
                    {
                        if (a_bSuccess)
                        {
                            _isInited = true;
                            if (onReadyToPurchase != null)
                            {
                                // Passes result.Catalog, the unfiltered list, not the product
                                // definitions built above.
                                onReadyToPurchase(true, result.Catalog);
                            }
                        }
                        else
                        {                            
                            if (onReadyToPurchase != null)
                            {
                                onReadyToPurchase(false, null);
                            }
                        }
                    });
            },
            (err) =>
            {
                Logger.Log.Error("IAPManager : Catalog retrieve failed err: " + err.ToString());
                if (onCatalogFetched != null)
                {
                    onCatalogFetched(false, null);
                }
            });
        }

        void _Initialize(IEnumerable<ProductDefinition> products, Action<bool> aInitCallback)
        {
            // The callback is stored before UnityPurchasing.Initialize because the store reports
            // back only through the IStoreListener methods, which read this field.
            _InitCallback = aInitCallback;
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            builder.AddProducts(products);

            // Returns at once; the outcome arrives later in OnInitialized or OnInitializeFailed,
            // with this object as the listener.
            UnityPurchasing.Initialize(this, builder);
        }
        #endregion _initializeFunction

        #region _AddAdditionalProducts
        public static void AddAdditionalProducts(IEnumerable<ProductDefinition> aProducts, CallbackAddProducts aCallback = null)
        {
            Instance._addAdditionalProducts(aProducts, aCallback);            
        }

        private void _addAdditionalProducts(IEnumerable<ProductDefinition> aProducts, CallbackAddProducts aCallback = null)
        {
            if(null != _IStoreController)
            {
                // The HashSet removes duplicate definitions before they are passed to the already
                // running store controller.
                _IStoreController.FetchAdditionalProducts(new HashSet<ProductDefinition>(aProducts),
                    ()=> 
                    {
                        Logger.Log.Debug("IAPManager : AddAdditionalProducts Success");
                        if(null != aCallback)
                        {
                            aCallback(true);
                        }
                    },
                    (error) =>
                    {
                        Logger.Log.Error("IAPManager : AddAdditionalProducts Failed error: " + error);
                        if (null != aCallback)
                        {
                            aCallback(false);
                        }
                    });
            }
            else
            {
                // Before initialization the callback gets false synchronously, with no store call.
                Logger.Log.Error("IAPManager : AddAdditionalProducts IAPManager not initialized");
                if (null != aCallback)
                {
                    aCallback(false);
                }
            }
        }
        #endregion _AddAdditionalProducts


        #region _initiatePurchase
        public static void InitiatePurchase(string a_strProductID)
        {
            Instance._initiatePurchase(a_strProductID);    
        }

        private void _initiatePurchase(string a_strProductID)
        {
            // Uses the controller kept by OnInitialized; the outcome arrives later through
            // ProcessPurchase or OnPurchaseFailed.
            _IStoreController.InitiatePurchase(a_strProductID);
        }
        #endregion _initiatePurchase

        #region GetLocalizedPriceString
        /// <summary>
        /// Gets the price string in user's local currency.
        /// </summary>
        public static string GetLocalizedPriceString(string a_strProductID)
        {
            return Instance._getLocalizedPriceString(a_strProductID);
        }

        private string _getLocalizedPriceString(string a_strProductID)
        {
            if(null != _IStoreController)
            {
                // WithID returns null for an id the store does not know; in that case, and before
                // initialization, the method returns an empty string, but it logs an error only
                // for the second case.
                Product product = _IStoreController.products.WithID(a_strProductID);
                if(null != product)
                {
                    return product.metadata.localizedPriceString;
                }
            }
            else
            {
                Logger.Log.Error("IAPManager : GetLocalizedPriceString IAPManager not initialized");                
            }
            return string.Empty;
        }
        #endregion GetLocalizedPriceString

        /// <summary>
        /// Gets the price in user's local currency.
        /// </summary>
        public static decimal GetLocalizedPrice(string a_strProductID)
        {
            return Instance._getLocalizedPrice(a_strProductID);
        }

        private decimal _getLocalizedPrice(string a_strProductID)
        {
            if (null != _IStoreController)
            {
                Product product = _IStoreController.products.WithID(a_strProductID);
                if (null != product)
                {
                    // A returned 0 means either an unknown id or a store that has not initialized;
                    // only the second case is logged.
                    return product.metadata.localizedPrice;
                }
            }
            else
            {
                Logger.Log.Error("IAPManager : GetLocalizedPrice IAPManager not initialized");
            }
            return 0;
        }

        #region _GetProductRecieptDetails
        public static void GetProductRecieptDetails(Product aProduct, CallbackGetProductRecieptDetails a_CallBack)
        {
            Instance._getProductRecieptDetails(aProduct, a_CallBack);
        }

        /// <summary>
        /// Apart from a null callback, which only logs, each path invokes the callback exactly
        /// once. The checks run in order: store ready, product present, receipt non-empty, payload
        /// present.
        /// </summary>
        private void _getProductRecieptDetails(Product a_Product, CallbackGetProductRecieptDetails a_CallBack)
        {
            if (null == a_CallBack)
            {
                Logger.Log.Error("IAPManager : GetProductRecieptDetails invalid callback.");
                return;
            }

            if (null == _IStoreController)
            {
                Logger.Log.Error("IAPManager : GetProductRecieptDetails manager not initialized.");
                a_CallBack(false, a_Product, string.Empty, string.Empty, string.Empty);    
                return;
            }

            if (null == a_Product )
            {
                Logger.Log.Error("IAPManager : GetProductRecieptDetails invalid product.");
                a_CallBack(false, a_Product, string.Empty, string.Empty, string.Empty);
                return;
            }

            string receipt = a_Product.receipt;
            if (string.IsNullOrEmpty(receipt))
            {
                Logger.Log.Error("IAPManager : GetProductRecieptDetails invalid receipt in product.");
                a_CallBack(false, a_Product, string.Empty, string.Empty, string.Empty);
                return;
            }

            // The product receipt is Unity's unified receipt JSON, and its Payload holds the
            // store-specific receipt; that Payload is parsed again to read the json and signature
            // fields that PlayFab needs.
            UnifiedReceipt unifiedReceipt = UnityEngine.JsonUtility.FromJson<UnifiedReceipt>(receipt);
            if (null != unifiedReceipt && !string.IsNullOrEmpty(unifiedReceipt.Payload))
            {
                //unifiedReceipt.Payload is receipt data that we need to use for validation
                UnityChannelPurchaseReceipt unityPurchaseRecipt = UnityEngine.JsonUtility.FromJson<UnityChannelPurchaseReceipt>(unifiedReceipt.Payload);
                a_CallBack(true, a_Product, unifiedReceipt.Payload, unityPurchaseRecipt.json, unityPurchaseRecipt.signature);
            }
            else
            {
                Logger.Log.Error("IAPManager : GetProductRecieptDetails invalid receipt data in product.");
                a_CallBack(false, a_Product, string.Empty, string.Empty, string.Empty);
            }                       
        }
        #endregion _GetProductRecieptDetails
        
        /// <summary>
        /// Its signature matches CallbackGetProductRecieptDetails so that ProcessPurchase can pass
        /// it straight to _getProductRecieptDetails. An unreadable receipt is reported as
        /// SignatureInvalid, with no PlayFab call.
        /// </summary>
        private void _validateReciept(bool a_bSuccess, Product a_Product, string a_Payload, string a_Receipt, string a_signature)
        {
            if (!a_bSuccess)
            {
                if (onPurchaseComplete != null)
                {
                    onPurchaseComplete(false, a_Product, PurchaseFailureReason.SignatureInvalid);
                }
                return;
            }

            // Only Google Play validation is requested, which matches the catalog filter that
            // keeps only "android" items.
            ValidateGooglePlayPurchaseRequest requestGoogle = new ValidateGooglePlayPurchaseRequest();
            requestGoogle.ReceiptJson = a_Receipt;
            requestGoogle.Signature = a_signature;

            PlayFabClientAPI.ValidateGooglePlayPurchase(requestGoogle,
                (result) =>
                {
                    Logger.Log.Debug("IAPManager : Receipt Validated.");
                    // Confirming finishes the transaction that ProcessPurchase left Pending; it
                    // happens only after PlayFab accepts the receipt.
                    _IStoreController.ConfirmPendingPurchase(a_Product);
                    if (onPurchaseComplete != null)
                    {
                        // A successful purchase is reported with PurchaseFailureReason.Unknown, so
                        // listeners should check aSuccess and not the reason.
                        onPurchaseComplete(true, a_Product, PurchaseFailureReason.Unknown);
                    }
                },
                (error) =>
                {
                    Logger.Log.Error("IAPManager : Receipt validation fail error " + error.ErrorMessage);
                    
                    if (onPurchaseComplete != null)
                    {
                        // The purchase is not confirmed here, so the store keeps it pending.
                        onPurchaseComplete(false, a_Product, PurchaseFailureReason.SignatureInvalid);
                    }
                });  
        }
        
        #region iap_storeListeners
        void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
        {
            Logger.Log.Error("IAPManager : IStoreListener : Initialize Failed error: " + error);
            if (null != _InitCallback)
            {
                _InitCallback(false);
                // Cleared after use, as in OnInitialized, so one initialization answers one
                // continuation.
                _InitCallback = null;
            }
        }

        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Logger.Log.Debug("IAPManager : IStoreListener : Initialized");
            // Other methods check this controller for null to decide whether the store is ready.
            _IStoreController = controller;
            _IExtensionProvider = extensions;
            
            if (null != _InitCallback)
            {
                _InitCallback(true);
                _InitCallback = null;
            }
        }

        void IStoreListener.OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            // The store's own failure reason goes to listeners unchanged, without any receipt
            // handling.
            Logger.Log.Error("IAPManager : IStoreListener : PurchaseFailed Product: " + i + " PurchaseFailureReason: " + p);    
            if (onPurchaseComplete != null)
            {
                onPurchaseComplete(false, i, p);
            }
        }

        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e)
        {
            Logger.Log.Debug("IAPManager : IStoreListener : ProcessPurchase id: " + e.purchasedProduct.definition.id);
            _getProductRecieptDetails(e.purchasedProduct, _validateReciept);
            // The transaction stays pending until PlayFab accepts the receipt, which confirms it;
            // one that fails stays with the store, which hands it to ProcessPurchase again.
            return PurchaseProcessingResult.Pending;
        }
        #endregion iap_storeListeners
    }
}
