/*
 * Registers its button with TimeOfferManager while enabled and clears that registration on
 * disable, except during application shutdown.
 */
using UnityEngine;

public class StarterPackButtonActivator : MonoBehaviour 
{
    public GameObject button;
    bool isApplicationQuitting = false;

    void OnEnable()
    {
        Singleton<TimeOfferManager>.Instance.SetStarterPackButton(button);
    }

	void OnDisable ()
    {
        // During quit, disable callbacks can run after the singleton is gone, so the flag set in
        // OnApplicationQuit skips the call.
        if (!isApplicationQuitting && Singleton<TimeOfferManager>.Instance != null)
        {
            Singleton<TimeOfferManager>.Instance.SetStarterPackButton(null);
        }
    }

    void OnApplicationQuit()
    {
        isApplicationQuitting = true;
    }
}
