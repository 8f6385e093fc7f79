/*
 * Shows one mission row: FillInfo writes the localized description, progress, icon and prize slots
 * from a MissionDataCopy, plays a new or idle animation, and enables claiming once the mission is
 * complete. ClaimPrize hands the mission to the police station manager and rebuilds the missions
 * window after the claim animation ends.
 */
using ApplangaSDK.Unity;
using UnityEngine;
using UnityEngine.UI;

public class MissionEntry : MonoBehaviour
{
    [SerializeField]
    Text _desc;

    [SerializeField]
    Text _completionNumber;

    [SerializeField]
    Image _icon;

    [SerializeField]
    Animator _missionAnimator;

    [SerializeField]
    MissionPrize[] _prizes;

    [System.Serializable]
    class MissionPrize
    {
        public RectTransform Root;
        public Image Icon;
        public Text Value;
    }

    [Header("Claim Elements")]

    [SerializeField]
    RectTransform _checkmark;

    [SerializeField]
    Button _claimButton;

    private PoliceStationData.MissionDataCopy _missionData;

    private void Awake()
    {
        _claimButton.onClick.AddListener(ClaimPrize);
    }

    public void FillInfo(PoliceStationData.MissionDataCopy m)
    {
        _missionData = m;

        // The key also serves as the default text, and TargetAmount is passed to it as a format
        // argument.
        _desc.text = Applanga.GetString(m.DescriptionKey, m.DescriptionKey, m.TargetAmount);
        _icon.sprite = Resources.Load<Sprite>(m.IconPath);

        // Progress reads as current/target with no decimals, for example "3/5".
        _completionNumber.text = string.Format("{0:0}/{1:0}", _missionData.CurrentAmount, _missionData.TargetAmount);

        int i = 0;
        // Prize slots are filled in order and the rest are hidden, so the prize count must not
        // exceed the length of _prizes.
        for (; i < _missionData.Prizes.Length; i++)
        {
            var slot = _prizes[i];
            var prize = _missionData.Prizes[i];

            slot.Root.gameObject.SetActive(true);
            slot.Icon.sprite = Resources.Load<Sprite>(prize.IconPath);
            slot.Value.text = prize.Amount.ToString();
        }

        for (; i < _prizes.Length; i++)
        {
            _prizes[i].Root.gameObject.SetActive(false);
        }

        if (m.IsNew)
        {
            _missionAnimator.SetTrigger("MissionNew");
        }
        else
        {
            _missionAnimator.SetTrigger("MissionIdle");
        }

        // The new flag is cleared and the police station data saved right after its animation is
        // triggered, so that animation plays only the first time the mission is shown.
        if (m.IsNew)
        {
            m.IsNew = false;
            Singleton<SaveSystem.SaveDataManager>.Instance.PartialSave(Singleton<PoliceStationManager>.Instance);
        }

        //set claim button stuff
        _checkmark.gameObject.SetActive(_missionData.IsComplete);
        _claimButton.interactable = _missionData.IsComplete;
        if (_missionData.IsComplete)
        {
            _missionAnimator.SetTrigger("CanClaim");
        }
    }

    public void ClaimPrize()
    {
        // A claim is ignored while the claim animation plays or while this mission is already
        // being claimed.
        if (_missionAnimator.GetCurrentAnimatorStateInfo(0).IsName("MissionInfoClaim"))
        {
            return;
        }
        if (_missionData.IsClaiming)
        {
            return;
        }
        _missionData.IsClaiming = true;

        Singleton<PoliceStationManager>.Instance.ClaimMissionInCurrentDistrict(_missionData);
        Singleton<DistrictsHandler>.Instance.GetCurrentPoliceStation().UpdateMissions();

        _missionAnimator.SetTrigger("MissionOut");
        // The window is rebuilt only after the claim animation has ended.
        StartCoroutine(_missionAnimator.WaitForAnimationEnd("MissionInfoClaim", RefreshWindow, 0.3f));
    }

    void RefreshWindow()
    {
        MissionsWindowHandler.Instance.RefreshWindow();
    }
}
