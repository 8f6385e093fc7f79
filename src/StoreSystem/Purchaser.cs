/*
 * Wraps Unity IAP for real-money store items and sends receipts to GameSparks for validation. The
 * store controller and extension provider are static, so once any instance receives OnInitialized,
 * every instance reports itself initialized. The flow runs from construction, through Init, which
 * registers the products and starts the store, to BuyProductByID. ProcessPurchase then sends the
 * receipt to the server. The server's success callback credits the wallet, and its error callback
 * offers a retry from a queue of pending purchases.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using GameSparks.Api.Responses;
using ApplangaSDK.Unity;

namespace StoreSystem
{
    public class Purchaser : IStoreListener
    {
        #region Singleton Variables
        /// <summary>
        /// Static and filled only by OnInitialized; OnInitializeFailed clears both.
        /// </summary>
        private static IStoreController StoreController = null;
        private static IExtensionProvider StoreExtensionProvider = null;
        #endregion

        #region Member Variables
        private IAppleExtensions _appleExtensions;
        private ConfigurationBuilder _builder;
        private bool _productsRegistered = false;

        /// <summary>
        /// Purchases waiting on receipt validation, oldest first; the retry in ReceiptErrorCallback
        /// takes from the front.
        /// </summary>
        private System.Collections.Generic.Queue<PurchaseIntent> _purchaseIntents = new System.Collections.Generic.Queue<PurchaseIntent>();
        #endregion

        #region Public Methods

        /// <summary>
        /// Nothing is configured when the store is already up. Otherwise it builds the
        /// configuration and registers OnPromotionalPurchase as the interceptor for App Store
        /// promotional purchases.
        /// </summary>
        public Purchaser()
        {
            if (IsInitialized())
            {
                return;
            }

            _builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            _builder.Configure<IAppleConfiguration>().SetApplePromotionalPurchaseInterceptorCallback(OnPromotionalPurchase);
        }
        /// <summary>
        /// Registers each StoreIAPItemsTable entry as a consumable, keyed by its shortcode and
        /// mapped to its App Store and Google Play ids, then starts initialization. The outcome
        /// arrives later in OnInitialized or OnInitializeFailed.
        /// </summary>
        public void Init()
        {
            foreach (var item in Singleton<GameSparksManager>.Instance.StoreIAPItemsTable)
            {
                _builder.AddProduct(item.Value.ShortCode, ProductType.Consumable, new IDs                                                                                         
                {   
                    {item.Value.IosAppStoreProductId,AppleAppStore.Name},
                    {item.Value.GooglePlayProductId,GooglePlay.Name},
                });
            }
            UnityPurchasing.Initialize(this, _builder);
        }
        /// <summary>
        /// Looks a product up by shortcode; returns null before initialization.
        /// </summary>
        public Product GetProductInfo(string gId)
        {
            if (IsInitialized())
            {
                Product product = StoreController.products.WithID(gId);
                return product;
            }
            else
            {
                return null;
            }
        }
        public bool IsInitialized()
        {
            return StoreController != null && StoreExtensionProvider != null;
        }
        /// <summary>
        /// Does nothing when the store is not up or the product is unknown or unavailable.
        /// Otherwise it shows the waiting screen, and the result comes back in ProcessPurchase or
        /// OnPurchaseFailed.
        /// </summary>
        public void BuyProductByID(string id)
        {
            // If Purchasing has been initialized ...
            if (IsInitialized())
            {
                Product product = StoreController.products.WithID(id);

                if (product != null && product.availableToPurchase)
                {
                    Singleton<ScreenFadeController>.Instance.ShowWaitingScreen();
                    StoreController.InitiatePurchase(product);
                }
            }
        }
        /// <summary>
        /// The interceptor holds promotional purchases until ContinuePromotionalPurchases is
        /// called. Before initialization they stay held, and OnInitialized releases them.
        /// </summary>
        public void OnPromotionalPurchase(Product item)
        {
            if (IsInitialized())
            {
                _appleExtensions.ContinuePromotionalPurchases();
            }
        }
        #endregion

        #region IStoreListener
        /// <summary>
        /// Filling the static fields makes IsInitialized true. Any promotional purchases held so
        /// far are then released.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            StoreController = controller;
            StoreExtensionProvider = extensions;
            _appleExtensions = StoreExtensionProvider.GetExtension<IAppleExtensions>();
            _appleExtensions.ContinuePromotionalPurchases();
        }

        /// <summary>
        /// Clearing both fields keeps IsInitialized false. The error key joins the prefix and the
        /// reason name, so reason NoProductsAvailable gives the prefix followed by
        /// .NoProductsAvailable.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            StoreController = null;
            StoreExtensionProvider = null;
            string desc = string.Format("{0}.{1}", Constants.KEY_E_Store_InitializationFailurePrefix, error.ToString());
            Singleton<ScreenFadeController>.Instance.ShowErrorPopup(Applanga.GetString(desc, desc));
            Singleton<ScreenFadeController>.Instance.HideWaitingScreen();
        }

        /// <summary>
        /// Same key scheme as the initialization failure, using the purchase failure reason.
        /// </summary>
        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            string desc = string.Format("{0}.{1}", Constants.KEY_E_Store_PurchaseFailurePrefix, p.ToString());
            Singleton<ScreenFadeController>.Instance.ShowErrorPopup(Applanga.GetString(desc, desc));
            Singleton<ScreenFadeController>.Instance.HideWaitingScreen();
        }

        /// <summary>
        /// Queues the purchase, sends its receipt to the server and reports Complete at once, so
        /// Unity IAP treats the transaction as finished without waiting for validation. Credit
        /// comes only from ReceiptSuccessCallback.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            _purchaseIntents.Enqueue(new PurchaseIntent { purchaseArgs = args });

            Singleton<GameSparksManager>.Instance.GooglePurchaseVirtualGood(args.purchasedProduct.receipt, ReceiptSuccessCallback, ReceiptErrorCallback);

            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Credits what the server says the receipt granted.
        /// </summary>
        private void ReceiptSuccessCallback(BuyVirtualGoodResponse response)
        {
            Singleton<ScreenFadeController>.Instance.HideWaitingScreen();

            bool starterPackBought = false;

            foreach (var boughtItem in response.BoughtItems)
            {
                Singleton<AnalyticsSystem.AnalyticsManager>.Instance.IAPPurchasedEvent(boughtItem.ShortCode);

                // The starter gacha sets its count to 1 rather than adding to it, and flags the
                // follow-up steps below.
                if (boughtItem.ShortCode == GameSparksManager.s_starterGacha)
                {
                    Singleton<PlayerProfile>.Instance.Wallet.GachasAvailable[GameSparksManager.s_starterGacha] = 1;
                    Singleton<PlayerProfile>.Instance.TriggerWalletModified();
                    starterPackBought = true;
                    continue;
                }
            }

            // Each granted currency goes through ModifyCurrency, tagged as a store purchase in the
            // matching analytics source. Amounts are read as double and cast to float.
            if (response.CurrenciesAdded != null)
            {
                foreach (KeyValuePair<string, object> currencyReward in response.CurrenciesAdded.BaseData)
                {
                    switch (GameSparksManager.GetCurrencyType(currencyReward.Key))
                    {
                        case ECurrencyTypes.eSoftCurrency:
                            Singleton<PlayerProfile>.Instance.ModifyCurrency(ECurrencyTypes.eSoftCurrency, (float)Convert.ToDouble(currencyReward.Value), true, AnalyticsSystem.EGoldSources.eNone, AnalyticsSystem.ECashSources.eStorePurchase, AnalyticsSystem.ECashProductPurchasable.eNone, AnalyticsSystem.EGoldProductPurchasable.eNone);
                            break;
                        case ECurrencyTypes.eHardCurrency:
                            Singleton<PlayerProfile>.Instance.ModifyCurrency(ECurrencyTypes.eHardCurrency, (float)Convert.ToDouble(currencyReward.Value), true, AnalyticsSystem.EGoldSources.eStorePurchase, AnalyticsSystem.ECashSources.eNone, AnalyticsSystem.ECashProductPurchasable.eNone, AnalyticsSystem.EGoldProductPurchasable.eNone);
                            break;
                        default:
                            break;
                    }
                }
            }

            // After the currencies are credited, a bought starter pack is reported to
            // TimeOfferManager, removed from the open store window if one exists, and its gacha
            // screen is opened.
            if (starterPackBought)
            {
                Singleton<TimeOfferManager>.Instance.OnBuyStarterPack();
                if (Singleton<StoreWindowHandler>.Instance != null)
                {
                    Singleton<StoreWindowHandler>.Instance.RemoveStarterPack();
                }

                GachaWindowSceneModel gachaModel = new GachaWindowSceneModel { sceneIndex = SceneManagement.SceneIndexEnum.GachaScreen, OpenGachaId = GameSparksManager.s_starterGacha };
                Singleton<SceneManagement.SceneTransitionManager>.Instance.AddScene(SceneManagement.SceneIndexEnum.GachaScreen, gachaModel, false, true, true);
            }
        }

        /// <summary>
        /// Shows one retry popup per error entry and hides the waiting screen. Retry takes the
        /// oldest queued purchase and runs ProcessPurchase again, which queues it anew and resends
        /// the receipt.
        /// </summary>
        private void ReceiptErrorCallback(BuyVirtualGoodResponse error)
        {
            foreach (KeyValuePair<string, object> errorResponse in error.Errors.BaseData)
            {
                string desc = Constants.KEY_E_Store_ReceiptValidationTimeOut;
                Singleton<ScreenFadeController>.Instance.ShowErrorPopup(Applanga.GetString(desc, desc), 
                () => {
                    PurchaseIntent pi = _purchaseIntents.Dequeue();
                    ProcessPurchase(pi.purchaseArgs);
                    Singleton<ScreenFadeController>.Instance.ShowWaitingScreen();
                }, null,
                Applanga.GetString(Constants.KEY_C_Retry, Constants.KEY_C_Retry));

                Singleton<ScreenFadeController>.Instance.HideWaitingScreen();
            }
        }
        #endregion
    }
}
