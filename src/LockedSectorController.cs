/*
 * Shows a sector's locked or unlocking visuals and, when the locked visual is tapped without a
 * camera drag, opens the next-sector teaser pop-up. Init has to run first so the pop-up carries
 * the sector ID and teaser configuration; until then the ID stays -1.
 */
using SceneManagement;
using UnityEngine;

public class LockedSectorController : MonoBehaviour
{
    public GameObject lockedObject;
    public GameObject unlockingObject;

    private DistrictInfo.SectorTeaserConfiguration _lockedSectorTeaserConfig;

    public float unlockAnimWait = 1f;
    public float unlockAnimLength = 2f;
    private int _sectorID = -1;

    public void Init(int SectorID, DistrictInfo.SectorTeaserConfiguration lockedSectorTeaserConfig)
    {
        _sectorID = SectorID;
        _lockedSectorTeaserConfig = lockedSectorTeaserConfig;
    }

    public void ShowLock(bool value)
    {
        lockedObject.SetActive(value);
        unlockingObject.SetActive(false);
    }

    public void UnlockAnimation(out float animWait, out float animExtra)
    {
        unlockingObject.SetActive(true);
        lockedObject.SetActive(false);
        animWait = unlockAnimWait;
        // The extra time is whatever part of the animation remains after the wait, floored at
        // zero: with the defaults, wait 1 and length 2 give 1 extra second, and a length shorter
        // than the wait gives 0.
        animExtra = Mathf.Max(0, unlockAnimLength - unlockAnimWait);
    }

    public void OnLockedSectorSelected()
    {
        // Taps on a hidden lock do nothing, so a sector whose lock is not shown never opens the
        // teaser.
        if (!lockedObject.activeInHierarchy)
        {
            return;
        }

        // A touch that ended a camera drag is not treated as a selection.
        if (InputMapCamera.Instance.ExecutedMinDrag)
        {
            return;
        }
        SceneIndexEnum scene = SceneIndexEnum.NextSectorTeaserPopUp;
        SectorLockedInfoPopUpModel model = new SectorLockedInfoPopUpModel()
        {
            sceneIndex = scene,
            SectorID = _sectorID,
            SectorTeaserConfig = _lockedSectorTeaserConfig
        };
        SceneTransitionManager.Instance.AddScene(scene, model, false, false, true);
    }
}
