/*
 * Initializes the Facebook SDK on Awake when needed, and logs an app activation either at once or
 * after initialization succeeds.
 */
using UnityEngine;

public class FacebookManager : Singleton<FacebookManager>
{
    private void Awake()
    {
        if (!Facebook.Unity.FB.IsInitialized)
        {
            Facebook.Unity.FB.Init(InitCallback);
        }
        else
        {
            Facebook.Unity.FB.ActivateApp();
        }
    }

    private void InitCallback()
    {
        if (Facebook.Unity.FB.IsInitialized)
        {
            Facebook.Unity.FB.ActivateApp();
        }
    }
}
