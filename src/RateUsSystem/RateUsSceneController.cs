/*
 * Drives the rate-us popup scene. InitSequence sets the localized title with the player's name as
 * its format argument and gives each star handler its array index. StarClicked lights the stars up
 * to the clicked one, and OnRateUs opens a fixed market URL before leaving the scene.
 */
using System.Collections;
using ApplangaSDK.Unity;
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;

namespace RateUsSystem
{
  public class RateUsSceneController : SceneController
  {
    [SerializeField]
    private Text _rateUsTitle;

    [SerializeField]
    private string _rateUsTitleLocKey= "RateUs.Title";

    [SerializeField]
    private RateUsStarHandler[] _stars;

    /// <summary>
    /// The _isInitialized guard makes the title and star wiring happen once per controller.
    /// </summary>
    public override IEnumerator InitSequence(SceneModel model)
    {
      if (!_isInitialized)
      {
        _sceneModel = model;

        _rateUsTitle.text = Applanga.GetString(_rateUsTitleLocKey, _rateUsTitleLocKey,PlayerProfile.Instance.PlayerName);
        for (int i = 0; i < _stars.Length; i++)
        {
          var star = _stars[i];
          star.Init(this, i);
        }

        _isInitialized = true;
      }

      yield break;
    }

    public void StarClicked(int index)
    {
      for (int i = 0; i < _stars.Length; i++)
      {
        var star = _stars[i];
        // With index 2 of five stars, stars 0 to 2 become active and 3 and 4 inactive.
        star.SetActive(i <= index);
      }
    }

    public void OnRateUs()
    {
      Application.OpenURL("market://details?id=com.dorsadex.RedCrimesHM");
      OnBackTransition();
    }
  }
}
