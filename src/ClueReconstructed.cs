/*
 * The drop target where fragments are assembled into the reconstructed clue. Initialize
 * instantiates a layout prefab under Container. It takes the prefab's first Image as the clue base
 * and its PolygonCollider2D children as the areas that AreaIndex values refer to, then sets the
 * background sprite. OnDrop hit-tests the dropped fragment against those areas and reports to
 * MGMatch through SelectFragment and SelectSection. ValidateFragment records each newly found
 * fragment, copies its image into its area and updates progress. It switches to the match phase
 * once the found count equals the area count.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public class ClueReconstructed : MonoBehaviour, IDropHandler
{

    /// <summary>
    /// This array is indexed by a fragment's AreaIndex, so its order must match the indices in the
    /// clue config.
    /// </summary>
    [SerializeField]
    private PolygonCollider2D[] _fragmentAreas;

    [SerializeField]
    [Tooltip("Determines position and scale of the copied fragments")]
    private Image _clueBase;

    [SerializeField]
    private Image _backgroundImage;

    [SerializeField]
    private Image _progressImage;

    [SerializeField]
    private Text _progressText;

    public int SelectedIndex { get; set; }

	public Transform Container;

    /// <summary>
    /// This list holds the distinct fragments found so far; it is created in Start and is never
    /// cleared.
    /// </summary>
    private List<ClueFragment> _foundAreas;

    public IEnumerator Initialize(MGMatch.RCGMatchConfig config)
    {
        var ops = new AssetBundleLoadAssetOperation[]
        {
            AssetBundleManager.LoadAssetAsync(config.ReconstructedClueAreaLayoutPrefabPath, typeof(GameObject), true),
            AssetBundleManager.LoadAssetAsync(config.ReconstructedClueBackgroundImagePath, typeof(Texture2D), true)
        };
        while (ops.Any(x => !x.IsDone())) yield return null;
        var reconstructedPrefab = ops[0].GetAsset<GameObject>();
        var reconstructedClueInstance = Instantiate(reconstructedPrefab);
        reconstructedClueInstance.transform.SetParent(Container);
        reconstructedClueInstance.transform.localPosition = Vector3.zero;
        reconstructedClueInstance.transform.localRotation = Quaternion.identity;
        reconstructedClueInstance.transform.localScale = Vector3.one;
        _clueBase = reconstructedClueInstance.GetComponentInChildren<Image>();
        // Colliders are gathered in depth-first hierarchy order, so AreaIndex n means the nth
        // collider in the prefab.
        _fragmentAreas = reconstructedClueInstance.GetComponentsInChildren<PolygonCollider2D>();
        var t2d = ops[1].GetAsset<Texture2D>();
        Sprite backgroundSprite = Sprite.Create(
            t2d,
            new Rect(0.0f, 0.0f, t2d.width, t2d.height),
            new Vector2(0.5f, 0.5f));

        if (backgroundSprite != null && _backgroundImage != null)
        {
            _backgroundImage.sprite = backgroundSprite;
        }
    }

    void Start()
    {
        _foundAreas = new List<ClueFragment>();
        UpdateProgress();
    }

	public void ResetContent()
	{
		TransformHelpers.DestroyChilds (Container);
	}

    public void ValidateFragment(ClueFragment fragment, PointerEventData data)
    {
        // A duplicate fragment is not scored or shown again, but the completion check below still
        // runs.
        if (!_foundAreas.Contains(fragment))
        {
            _foundAreas.Add(fragment);
            //Score
            Singleton<HUDManager>.Instance.OnRightAction(data.position);
            ShowFragment(fragment);
            UpdateProgress();
        }
        else
        {
            //Already found area
        }

        //End
        if (_foundAreas.Count == _fragmentAreas.Length)
        {
            Singleton<MGMatch>.Instance.GoToMatchPhase();
        }
    }

    private void ShowFragment(ClueFragment fragment)
    {
        var img = Instantiate<Image>(fragment.FragmentImage);
        var fragmentContainer = _fragmentAreas[fragment.AreaIndex].gameObject;
        img.transform.SetParent(fragmentContainer.transform);
        img.transform.SetAsLastSibling();
        img.rectTransform.localPosition = Vector3.zero;
        // The area's scale moves onto the copy at a hundredth and the area is reset to one. For
        // example, an area scale of (80,80,1) gives the copy (0.8,0.8,0.01).
        img.transform.localScale = fragmentContainer.transform.localScale / 100f;
        fragmentContainer.transform.localScale = Vector3.one;
    }

    private void UpdateProgress()
    {
        // The cast to float avoids integer division. With 1 of 3 areas found, progress is 0.333:
        // the text shows "33%" after truncation and the fill is 0.333.
        var progress = _foundAreas.Count / (float) _fragmentAreas.Length;
        _progressText.text = string.Format("{0}%", (int)(progress * 100));
        _progressImage.fillAmount = progress;
    }

    void OnDrawGizmosSelected()
    {
    }

    public void OnDrop(PointerEventData eventData)
    {
        if(Singleton<MGController>.Instance.isTimerStopped())
        {
            return;
        }

        // pointerDrag is the object whose drag just ended, which is the fragment image carrying
        // ClueDragHelper.
        var draggedElement = eventData.pointerDrag.GetComponent<ClueDragHelper>();

		if (draggedElement == null || draggedElement.ElementDisabled || !draggedElement.IsValidDrag)
		{
			return;
		}

		var parentFragment = draggedElement.Parent;

		Singleton<MGMatch>.Instance.SelectFragment (parentFragment, eventData);

		Vector2 pos = draggedElement.transform.position;
		Collider2D coll = null;
        // Every collider within one world unit of the dropped image is tested. Only the fragment's
        // own area counts as a hit; any other collider, or none, is a wrong action.
        var cols = Physics2D.OverlapCircleAll(pos, 1);
        var found = false;
	    foreach (var c in cols)
	    {
            coll = c;

		    if (coll != null && parentFragment.AreaIndex != -1 && _fragmentAreas [parentFragment.AreaIndex] == coll)
		    {
                found = true;

                SelectedIndex = parentFragment.AreaIndex;
			    Singleton<MGMatch>.Instance.SelectSection (this, eventData);

			    break;
		    }
	    }

        if (!found)
	    {
		    Singleton<HUDManager>.Instance.OnWrongAction (eventData.position);
	    }
    }
}
