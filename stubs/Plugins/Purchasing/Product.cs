// Stand-in for Unity IAP (UnityEngine.Purchasing): Product, its metadata, the product collection and the purchase event args.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ProductMetadata
    {
        internal ProductMetadata(string localizedPriceString)
        {
            this.localizedPriceString = localizedPriceString;
        }

        public string localizedPriceString { get; private set; }
    }

    public class Product
    {
        internal Product(string id, string storeSpecificId, ProductMetadata metadata)
        {
            Id = id;
            StoreSpecificId = storeSpecificId;
            this.metadata = metadata;
            // Always true in this stub; in Unity IAP the store decides availability when it
            // initializes.
            availableToPurchase = true;
        }

        internal string Id { get; private set; }
        internal string StoreSpecificId { get; private set; }

        public ProductMetadata metadata { get; private set; }

        public bool availableToPurchase { get; private set; }

        /// <summary>Null until the product has been paid for.</summary>
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        readonly List<Product> _products;

        internal ProductCollection(List<Product> products)
        {
            _products = products;
        }

        /// <summary>The product with this id, or null.</summary>
        public Product WithID(string id)
        {
            return _products.Find(p => p.Id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }
}
