/*
 * Carries the Unity IAP PurchaseEventArgs of one purchase in a public field.
 */
using UnityEngine;
using UnityEngine.Purchasing;

namespace StoreSystem
{
    public class PurchaseIntent
    {
        public PurchaseEventArgs purchaseArgs;
    }
}
