// Stand-in for Unity IAP (UnityEngine.Purchasing): product types and the reasons and results the store reports.
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public enum PurchaseFailureReason
    {
        ProductUnavailable,
        PaymentDeclined
    }
}
