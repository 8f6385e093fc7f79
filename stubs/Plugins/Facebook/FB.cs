// Stand-in for the Facebook SDK (Facebook.Unity): FB.Init calls back at once and the SDK reports itself initialized.
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public static class FB
    {
        /// <summary>EngineLoop.Reset starts a new run of the app, with the SDK not initialized.</summary>
        static FB() { EngineLoop.AfterReset += () => IsInitialized = false; }

        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete)
        {
            IsInitialized = true;
            Debug.Log("[Facebook stand-in] Init");
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            Debug.Log("[Facebook stand-in] ActivateApp");
        }
    }
}
