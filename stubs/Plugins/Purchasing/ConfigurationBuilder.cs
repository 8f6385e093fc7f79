// Stand-in for Unity IAP (UnityEngine.Purchasing): the purchasing module, the product configuration and the store ids per store.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();

        StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return s_instance;
        }
    }

    /// <summary>A product's id in each store, keyed by store name.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> _idsByStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
            {
                _idsByStore[store] = id;
            }
        }

        internal string ForStore(string store)
        {
            string id;
            return _idsByStore.TryGetValue(store, out id) ? id : null;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _idsByStore.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ConfigurationBuilder
    {
        readonly List<Product> _products = new List<Product>();
        readonly AppleConfiguration _appleConfiguration = new AppleConfiguration();

        ConfigurationBuilder()
        {
        }

        internal List<Product> Products
        {
            get { return _products; }
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // The modules are ignored in this stub; in Unity IAP they supply the stores and their
            // configurations.
            return new ConfigurationBuilder();
        }

        /// <summary>Adds (or replaces) a product; the Google Play id is the one the stand-in store sells.</summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeId = (storeIDs != null ? storeIDs.ForStore(GooglePlay.Name) : null) ?? id;
            _products.RemoveAll(p => p.Id == id);
            // The product type is dropped, and every product gets the fixed BillingStandIn price
            // at once; in Unity IAP the store fills the metadata when it initializes.
            _products.Add(new Product(id, storeId, new ProductMetadata(BillingStandIn.LocalizedPrice)));
            return this;
        }

        public T Configure<T>() where T : IStoreConfiguration
        {
            if (_appleConfiguration is T)
            {
                return (T)(object)_appleConfiguration;
            }
            throw new ArgumentException("The IAP stand-in has no store configuration " + typeof(T).Name);
        }

        sealed class AppleConfiguration : IAppleConfiguration
        {
            public void SetApplePromotionalPurchaseInterceptorCallback(Action<Product> callback)
            {
                // No App Store promotion ever arrives, so the interceptor is never called.
            }
        }
    }
}
