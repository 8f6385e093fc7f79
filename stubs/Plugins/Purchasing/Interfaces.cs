// Stand-in for Unity IAP (UnityEngine.Purchasing): the listener, controller and extension interfaces, and the Apple extension the game asks for.
using System;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    /// <summary>
    /// This stub has fewer members than Unity IAP's IStoreController, which also offers
    /// ConfirmPendingPurchase and an InitiatePurchase that takes a product id string; only the
    /// Product overload exists here.
    /// </summary>
    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleConfiguration : IStoreConfiguration
    {
        void SetApplePromotionalPurchaseInterceptorCallback(Action<Product> callback);
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void ContinuePromotionalPurchases();
    }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }
}
