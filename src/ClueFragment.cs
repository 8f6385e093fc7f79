/*
 * A draggable partial clue. Initialize stores its area index, loads the fragment and background
 * textures, names the sprites after the textures, and gives the fragment image its native size.
 * Start caches the canvas used as the drag parent. DisableClue hides the image, blocks dragging
 * and shows the correct feedback; HasBeenFound reports whether that feedback is active.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using AssetBundles;

public class ClueFragment : MonoBehaviour
{
	/// <summary>
	/// A value of -1 marks a fragment with no area, and the drop target rejects it.
	/// </summary>
	public int AreaIndex = -1;
	public Image FragmentImage;
	public Image FragmentBackgroundImage;
	public Image ClueFeedbackCorrect;

	private Vector3 _startingPosition;
	private Vector3 _offset;
	[NonSerialized]
	public Canvas ParentCanvas;
	private RectTransform _fragmentTransform;

	public IEnumerator Initialize(MGMatch.RCGMatchConfig.PartialClue config)
	{
		AreaIndex = config.AreaIndex;

		var op = AssetBundleManager.LoadAssetAsync(config.PartialClueImagePath, typeof(Texture2D), true);
		var op2 = AssetBundleManager.LoadAssetAsync(config.PartialClueBackgroundImagePath, typeof(Texture2D), true);
		while (!op.IsDone() || !op2.IsDone())
			yield return null;

		var t2d = op.GetAsset<Texture2D>();
		FragmentImage.sprite = Sprite.Create(
			t2d,
			new Rect(0.0f, 0.0f, t2d.width, t2d.height),
			new Vector2(0.5f, 0.5f));
		FragmentImage.sprite.name = t2d.name;
		FragmentImage.SetNativeSize();

		t2d = op2.GetAsset<Texture2D>();
		FragmentBackgroundImage.sprite = Sprite.Create(
			t2d,
			new Rect(0.0f, 0.0f, t2d.width, t2d.height),
			new Vector2(0.5f, 0.5f));
		FragmentBackgroundImage.sprite.name = t2d.name;
	}

	void Start()
	{
		ParentCanvas = GetComponentInParent<Canvas>();
		_fragmentTransform = FragmentImage.transform as RectTransform;
	}

	public void DisableClue()
	{
		// This relies on Start having already cached the image's RectTransform and its
		// ClueDragHelper sibling.
		_fragmentTransform.GetComponent<ClueDragHelper>().ElementDisabled = true;
		FragmentImage.enabled = false;
		ClueFeedbackCorrect.gameObject.SetActive(true);
	}

	public bool HasBeenFound()
	{
		// The found state lives only in the feedback object's active flag.
		return ClueFeedbackCorrect.gameObject.activeSelf;
	}
}
