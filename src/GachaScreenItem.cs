/*
 * A selectable gacha pack in the gacha window. It shows its remaining count, exposes its box
 * animator for the opening animation, and forwards a tap to GachaWindowHandler.OpenGacha with
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class GachaScreenItem : MonoBehaviour
{
    [Tooltip("ID in GameSparks")]
    public string GachaID;

    [SerializeField] private Text _amount;
    [SerializeField] private GameObject _uiInfo;
    [SerializeField] private Animator _boxAnimator;

    public Animator BoxAnimator { get { return _boxAnimator; } }

    public void Init(int amount)
    {
        // An amount of 3 reads "x3".
        _amount.text = "x" + amount;
    }

    public void OpenGacha()
    {
        Singleton<GachaWindowHandler>.Instance.OpenGacha(this);
    }

    public void ToggleUIInfo(bool active)
    {
        _uiInfo.SetActive(active);
    }
}
