/*
 * Connects a SectorLockedInfoPopUpModel to the SectorLockedInformationPopUp. ShowWindow takes the
 * model from args[0], keeps its callbacks, builds a localized description from the sector ID,
 * loads the teaser background from Resources and the character sprite from the narrative image
 * database, then shows the popup. The popup's confirm and close go through local callbacks that
 * run the model's action if set and then close the current additive scene.
 */
using ApplangaSDK.Unity;
using DG.Tweening;
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class SectorLockedInformationPopUpWindowHandler : MonoBehaviour, IWindowHandler
{
    [SerializeField]
    private SectorLockedInformationPopUp _popup;

    SectorLockedInfoPopUpModel _model;

    System.Action _modelOnConfirm;
    System.Action _modelOnClose;

    const string c_descriptionKeyBaseText = "UI.NextSectorTeaser.Desc.S{0}";

    /// <summary>
    /// Keeps the popup object inactive from startup.
    /// </summary>
    void Awake()
    {
        _popup.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs only the close action; unlike OnCloseCallback, it does not close the scene.
    /// </summary>
    public void HideWindow()
    {
        if (_modelOnClose != null)
        {
            _modelOnClose();
        }
    }

    public void ShowWindow(params object[] args)
    {
        _model = (SectorLockedInfoPopUpModel)args[0];

        _modelOnConfirm = _model.onConfirm;
        _modelOnClose = _model.onClose;

        string msgKey = _model.msgKey;
        string title = Applanga.GetString(msgKey);
        
        // Sector IDs start at zero, but keys are one-based and two digits: SectorID 0 -> 1 -> "01"
        // -> UI.NextSectorTeaser.Desc.S01.
        string descriptionKey = string.Format(c_descriptionKeyBaseText,
            (_model.SectorID + 1).ToString("D2"));
        string description = Applanga.GetString(descriptionKey);

        Sprite background;
        background = background = Resources.Load <Sprite>(_model.SectorTeaserConfig.PathToBackgroundImage);

        var characterDef = new NarrativesSystem.CharacterDef(_model.SectorTeaserConfig.CharacterToShow,
            _model.SectorTeaserConfig.CharacterEmotionToShow);
        Sprite characterImg = NarrativesSystem.NarrativesManager.Instance.MainDatabase.ImagesDatabase[characterDef];

        _popup.Show(description, background, characterImg, OnConfirmCallback, OnCloseCallback);
    }

    private void OnConfirmCallback()
    {
        if (_modelOnConfirm != null)
        {
            _modelOnConfirm();
        }

        SceneTransitionManager.Instance.CloseCurrentAdditiveScene();
    }

    private void OnCloseCallback()
    {
        if (_modelOnClose != null)
        {
            _modelOnClose();
        }

        SceneTransitionManager.Instance.CloseCurrentAdditiveScene();
    }
}
