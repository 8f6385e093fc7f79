/*
 * Spawns tooltip prefabs under a container, at most one per _tooltipDelay seconds, and on each
 * scene change force-destroys the DestroyAfterTime components found under this object.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipController : Singleton<TooltipController>
{
    [SerializeField]
    private GameObject _tooltipPrefab;
    [SerializeField]
    private Transform _tooltipsContainer;

    private float _tooltipTimestamp;
    [SerializeField, Tooltip("Minimum delay between tooltips")]
    private float _tooltipDelay = 0.5f;

    protected override void onAwake()
    {
        // Plain assignment replaces any callback SceneTransitionManager already had in
        // OnSceneChange.
        SceneManagement.SceneTransitionManager.Instance.OnSceneChange = cleanTooltipsOnScreen;
    }

    public void ShowTooltip(string msg)
    {
        instantiateAndPlace(msg);
    }

    private void instantiateAndPlace(string msg)
    {
        // Example: with a delay of 0.5 and the last tooltip at 3.2s, a call at 3.5s is dropped and
        // one at 3.7s is shown. Since the timestamp starts at 0, calls in the first 0.5s of play
        // are dropped too.
        if (Time.time - _tooltipTimestamp < _tooltipDelay)
        {
            return;
        }

        _tooltipTimestamp = Time.time;
        GameObject tooltip = Instantiate(_tooltipPrefab);
        Text tT = tooltip.GetComponentInChildren<Text>();
        tT.text = msg;
        // Scale is set back to one after parenting, so the tooltip shows at its normal size inside
        // the container.
        tooltip.transform.SetParent(_tooltipsContainer);
        tooltip.transform.localScale = Vector3.one;
    }

    private void cleanTooltipsOnScreen()
    {
        // The search covers this object's children only, so it reaches tooltips only when the
        // container is under this object.
        DestroyAfterTime[] tooltipDestroyers = gameObject.GetComponentsInChildren<DestroyAfterTime>();
        foreach (DestroyAfterTime tooltipDestroyer in tooltipDestroyers)
        {
            tooltipDestroyer.ForceDestroy();
        }
    }
}
