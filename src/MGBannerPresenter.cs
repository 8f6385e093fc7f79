/*
 * Shows a localized banner for three seconds and then hides it. Initialize sets the text through
 * Applanga, using the key itself as the fallback, and starts hidden. ExecuteBanner restarts the
 * timer; StopExecution hides the banner without calling onComplete.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MGBannerPresenter : MonoBehaviour
{
    [SerializeField]
    private Text _bannerCustomText;

    private const float _bannerDuration = 3.0f;

    public void Initialize(string customTextKey)
    {
        _bannerCustomText.text = ApplangaSDK.Unity.Applanga.GetString(customTextKey, customTextKey);
        gameObject.SetActive(false);
    }

    public void ExecuteBanner(System.Action onComplete = null)
    {
        gameObject.SetActive(true);
        // Stopping earlier coroutines restarts the 3-second timer and drops any earlier pending
        // onComplete.
        StopAllCoroutines();

        // Starts the coroutine by its name, so the string must match the BannerTimer method.
        StartCoroutine("BannerTimer", onComplete);
    }

    public void StopExecution()
    {
        gameObject.SetActive(false);
        StopAllCoroutines();
    }

    private IEnumerator BannerTimer(System.Action onComplete)
    {
        yield return new WaitForSeconds(_bannerDuration);
        gameObject.SetActive(false);

        if (onComplete != null)
        {
            onComplete();
        }
    }

    public float GetBannerDuration()
    {
        return _bannerDuration;
    }
}
