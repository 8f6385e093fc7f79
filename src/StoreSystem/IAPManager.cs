/*
 * Holds one shared Purchaser and delays its Init until GameSparksManager reports that virtual
 * goods have been received.
 */
using UnityEngine;
using UnityEngine.Purchasing;

namespace StoreSystem
{
    public class IAPManager : Singleton<IAPManager>
    {
        public Purchaser Purchaser
        {
            get;
            private set;
        }

        public void Awake()
        {
            if (Purchaser == null)
            {
                Purchaser = new Purchaser();

                // Subscribed only when Awake first creates the Purchaser, so a second Awake adds
                // no duplicate handler.
                GameSparksManager.OnVirtualGoodsReceived += FinishPurchaserInit;
            }
        }

        /// <summary>
        /// Recreates the Purchaser if it is null, so Init always has an instance to run on.
        /// </summary>
        public void FinishPurchaserInit()
        {
            if (Purchaser == null)
            {
                Purchaser = new Purchaser();
            }

            if (Purchaser != null)
            {
                Purchaser.Init();
            }
        }
    }
}
