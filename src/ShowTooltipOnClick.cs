/*
 * Shows a localized tooltip when the attached button is clicked, using _msgLocKey as both the
 * lookup key and the fallback text.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ShowTooltipOnClick : MonoBehaviour
{
    [SerializeField, Tooltip("Localization key of the desired Tooltip Message")]
    private string _msgLocKey;
    
    // Use this for initialization
    void Start()
    {
        var button = GetComponent<Button>();
        button.onClick.AddListener(displayMessage);
    }

    private void displayMessage()
    {
        var locMsg = ApplangaSDK.Unity.Applanga.GetString(_msgLocKey, _msgLocKey);
        // TooltipController may drop this tooltip if another was shown within its delay.
        TooltipController.Instance.ShowTooltip(locMsg);
    }
}
