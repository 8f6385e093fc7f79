// Stand-in for Unity IAP (UnityEngine.Purchasing): the billing stand-in. Products are offered, but every purchase fails as declined.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Test-only switch of the billing stand-in. Nothing in the game or the start sets it; only a
    /// test's own call may make one purchase pay.
    /// </summary>
    public static class BillingStandIn
    {
        static BillingStandIn() { EngineLoop.AfterReset += () => PayNextPurchaseForTest = false; }

        /// <summary>When true, the next purchase pays (with a fake receipt) instead of failing; it then turns false again.</summary>
        public static bool PayNextPurchaseForTest;

        /// <summary>The price every product shows.</summary>
        internal const string LocalizedPrice = "$0.99";
    }

    public static class UnityPurchasing
    {
        /// <summary>Answers on the next frame: OnInitialized with the configured products (or NoProductsAvailable when there are none).</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> products = new List<Product>(builder.Products);
            Debug.Log("[IAP stand-in] Initialize with " + products.Count + " products");
            EngineLoop.QueueSdkAnswer(() =>
            {
                if (products.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                StoreController controller = new StoreController(listener, new ProductCollection(products));
                listener.OnInitialized(controller, controller);
            });
        }

        sealed class StoreController : IStoreController, IExtensionProvider
        {
            readonly IStoreListener _listener;
            readonly AppleExtensions _appleExtensions = new AppleExtensions();

            public StoreController(IStoreListener listener, ProductCollection products)
            {
                _listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            /// <summary>Fails as declined on the next frame, unless a test set <see cref="BillingStandIn.PayNextPurchaseForTest"/>.</summary>
            public void InitiatePurchase(Product product)
            {
                if (product == null || !product.availableToPurchase)
                {
                    Debug.Log("[IAP stand-in] InitiatePurchase: product unavailable");
                    EngineLoop.QueueSdkAnswer(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
                    return;
                }

                if (!BillingStandIn.PayNextPurchaseForTest)
                {
                    Debug.Log("[IAP stand-in] InitiatePurchase " + product.Id + ": declined");
                    EngineLoop.QueueSdkAnswer(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                    return;
                }

                BillingStandIn.PayNextPurchaseForTest = false;
                product.receipt = FakeReceipt(product);
                Debug.Log("[IAP stand-in] InitiatePurchase " + product.Id + ": paid for a test, fake receipt");
                EngineLoop.QueueSdkAnswer(() => _listener.ProcessPurchase(new PurchaseEventArgs(product)));
            }

            public T GetExtension<T>() where T : Extension.IStoreExtension
            {
                if (_appleExtensions is T)
                {
                    return (T)(object)_appleExtensions;
                }
                return default(T);
            }

            /// <summary>A receipt shaped like the store's (Store, TransactionID, Payload with json and signature), signed by nobody.</summary>
            static string FakeReceipt(Product product)
            {
                string transactionId = "stand-in-" + Guid.NewGuid().ToString("N");
                string purchaseJson = JsonConvert.SerializeObject(new Dictionary<string, object>
                {
                    { "orderId", transactionId },
                    { "productId", product.StoreSpecificId },
                    { "purchaseToken", "stand-in-token" }
                });
                string payload = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "json", purchaseJson },
                    { "signature", "stand-in-signature" }
                });
                return JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "Store", GooglePlay.Name },
                    { "TransactionID", transactionId },
                    { "Payload", payload }
                });
            }
        }

        /// <summary>Outside the App Store the Apple extension does nothing.</summary>
        sealed class AppleExtensions : IAppleExtensions
        {
            public void ContinuePromotionalPurchases()
            {
            }
        }
    }
}
