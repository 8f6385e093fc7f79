/*
 * One HUD slot showing the name of a hidden object to find. Its container and text are visible
 * only while it holds data, and SetHiddenObjectUI assigns or clears the object and refreshes both
 * together.
 */
using UnityEngine;
using UnityEngine.UI;

public class HiddenObjectPresenter : MonoBehaviour
{
    [SerializeField]
    private GameObject _container;

    [SerializeField]
    private Text _hiddenObjectText;

    [SerializeField]
    private Image _hiddenObjectImage;

    private HOClickableSprite _data;
    public HOClickableSprite Data
    {
        get
        {
            return _data;
        }
    }

    public void Initialize()
    {
        RefreshAppareance();
    }
    

    public void SetHiddenObjectUI(HOClickableSprite Data)
    {
        _data = Data;
        RefreshAppareance();
    }

    public void RefreshAppareance()
    {
        if (_data == null)
        {
            HideContainer();
        }
        else
        {
            DisplayContainer();
        }
        RefreshUIInfo();
    }

    private void RefreshUIInfo()
    {
        if (_data == null)
        {
            _hiddenObjectText.gameObject.SetActive(false);
            _hiddenObjectImage.gameObject.SetActive(false);
        }
        else
        {
            _hiddenObjectText.gameObject.SetActive(true);
            // The image stays hidden even with data, so only the name is shown.
            _hiddenObjectImage.gameObject.SetActive(false);
            // The object's Name is passed to Applanga both as the key and as the default text.
            _hiddenObjectText.text = ApplangaSDK.Unity.Applanga.GetString(_data.Name, _data.Name);
        }
    }

    public void HideContainer()
    {
        _container.SetActive(false);
    }

    public void DisplayContainer()
    {
        _container.SetActive(true);
    }
}
