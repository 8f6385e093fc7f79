/*
 * A selectable clue in the match phase. Initialize loads the clue and background textures from
 * asset bundles at the same time. It wraps each in a centered, full-texture sprite and stores
 * whether this is the correct clue. Clicking the correct clue scores and finishes the game;
 * clicking a wrong one reports a wrong action.
 */
using System.Collections;
using AssetBundles;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ClueEntry : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private Image _clueImage;

    [SerializeField]
    private Image _clueBackgroundImage;

    [SerializeField]
    private bool _rightClue;

    public IEnumerator Initialize(MGMatch.RCGMatchConfig.DatabaseClue config)
    {
        var assetName = config.DatabaseClueImagePath;
        var assetName2 = config.DatabaseClueBackgroundImagePath;
        var op = AssetBundleManager.LoadAssetAsync(assetName, typeof(Texture2D), true);
        var op2 = AssetBundleManager.LoadAssetAsync(assetName2, typeof(Texture2D), true);
        while (!op.IsDone() || !op2.IsDone()) yield return null;
        // The coroutine yields once per frame until both loads are done, so both textures are
        // available here.
        var t2d = op.GetAsset<Texture2D>();
        _clueImage.sprite = Sprite.Create(
            t2d,
            new Rect(0.0f, 0.0f, t2d.width, t2d.height),
            new Vector2(0.5f, 0.5f));

        t2d = op2.GetAsset<Texture2D>();
        _clueBackgroundImage.sprite = Sprite.Create(
            t2d,
            new Rect(0.0f, 0.0f, t2d.width, t2d.height),
            new Vector2(0.5f, 0.5f));

        _rightClue = config.IsCorrectClue;
    }

    public bool IsRightClue()
    {
        return _rightClue;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A click is ignored if it ends a drag, comes while the timer is stopped, or comes while
        // the match disallows clue selection.
        if (eventData.dragging
            || Singleton<MGController>.Instance.isTimerStopped()
            || !Singleton<MGMatch>.Instance.CanSelectEntryClue())
        {
            return;
        }

        if (_rightClue)
        {
            // A disabled behaviour no longer receives pointer events, so the right clue can score
            // only once.
            enabled = false;
            //Score
            Singleton<HUDManager>.Instance.OnRightAction(eventData.pressPosition);
            //Miniminigame end condition
            Singleton<MGMatch>.Instance.FinishGame();
        }
        else
        {
            Singleton<HUDManager>.Instance.OnWrongAction(eventData.pressPosition);
        }
    }
}
