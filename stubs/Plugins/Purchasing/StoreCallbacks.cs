// Stand-in for Unity IAP (UnityEngine.Purchasing): queues store answers so they reach the listener on the next frame, as the store's do.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    internal static class StoreCallbacks
    {
        static readonly Queue<Action> s_pending = new Queue<Action>();
        static bool s_hooked;

        public static void NextFrame(Action action)
        {
            if (!s_hooked)
            {
                s_hooked = true;
                EngineLoop.PluginUpdate += Deliver;
                EngineLoop.AfterReset += Clear;
            }
            s_pending.Enqueue(action);
        }

        /// <summary>After the engine's Reset, answers still pending are dropped.</summary>
        static void Clear()
        {
            s_pending.Clear();
            BillingStandIn.PayNextPurchaseForTest = false;
        }

        static void Deliver()
        {
            int count = s_pending.Count;
            for (int i = 0; i < count; i++)
            {
                Action action = s_pending.Dequeue();
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
