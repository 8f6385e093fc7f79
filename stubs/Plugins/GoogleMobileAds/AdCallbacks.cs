// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): queues ad events so they reach the game on the next frame, as the SDK's do.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    internal static class AdCallbacks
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
            RewardBasedVideoAd.Instance.Clear();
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

        public static bool Offline
        {
            get { return Application.internetReachability == NetworkReachability.NotReachable; }
        }
    }
}
