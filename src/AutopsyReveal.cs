/*
 * Tracks the cleaning of colour-coded spots on a mesh with the cleaner tool. Init copies the
 * target texture's pixels, and CalculateTargetAreas turns each distinct non-white colour into a
 * target with a pixel bounding box, a starting pixel count and a world position. Each brush
 * stroke, painted by the base class, also whitens an area of that pixel copy and arms a timer;
 * when it runs out InternalUpdate calls checkTargetsCompletition, which recounts each target and
 * marks it done once enough of its colour is gone. When no targets remain the part ends, and
 * EndRoutine hands the mask and target positions to the controller.
 */
using System.Collections.Generic;
using UnityEngine;

public class AutopsyReveal : AutopsyPaintBase, IAutopsyInfo
{
	[Header("Meshes Properties")]
	public MeshFilter myMeshFilter;

	[Header("Target Properties")]
	public Texture2D targetTexture;

	/// <summary>
	/// Area size passed with each brush position when whitening the target pixels.
	/// </summary>
	public int targetAreaSizeWidth = 16;

	/// <summary>
	/// Seconds between the stroke that arms the timer and the completion check.
	/// </summary>
	public float checkTargetsTime = 0.5f;
	/// <summary>
	/// Fraction of a target's starting pixels that must be gone for it to count as cleaned.
	/// </summary>
	public float targetPaintThreshold = 0.8f;

	/// <summary>
	/// Row-by-row copy from GetPixels; painting changes this copy while the texture asset stays as
	/// it is.
	/// </summary>
	private Color[] _targetPixels;
	private int _targetWidth;
	/// <summary>
	/// Keyed by exact colour, so each distinct non-white colour is one target even if it appears in
	/// separate areas.
	/// </summary>
	private Dictionary<Color, TargetInfo> targets = new Dictionary<Color, TargetInfo> ();

	private class TargetInfo
	{
		public Color color;
		public int xMin;
		public int xMax;
		public int yMin;
		public int yMax;
		public int currentColorPixels;
		public int startColorPixels;
		public int totalPixels;
		public float currentcompletition;
		public Vector3 worldPosition; 
	}

	/// <summary>
	/// Init sets it to 0; a positive value means a check is pending.
	/// </summary>
	private float _checkTargetsTimer = 0.5f;
	private int totalTargets;

	public override void AwakeActions ()
	{
		base.AwakeActions ();

		_toolsToUse = new List <AutopsyTools> (){ AutopsyTools.Cleaner };
	}

	public override void Init( AutopsyController controller )
	{
		base.Init( controller );
		_checkTargetsTimer = 0f;
		_type = AutopsyActionType.Reveal;

		_controller.setCorrectTool (AutopsyTools.Cleaner);

		_targetPixels = targetTexture.GetPixels ();
		_targetWidth = targetTexture.width;

		CalculateTargetAreas ();
	}

	/// <summary>
	/// Three passes: grow a bounding box per colour, count pixels inside each box, then map each
	/// box centre to a world position.
	/// </summary>
	void CalculateTargetAreas()
	{
		totalTargets = 0;

		for( int i = 0; i < _targetPixels.Length; i++ )
		{
			Color pixel = _targetPixels [i];

			// Dismiss white
			if (pixel != Color.white)
			{
				// Calculate the actual x and y
				int currentHeight = i / _targetWidth;
				// With width 256, index 1000 is row 3, column 232.
				int currentWidth = i % _targetWidth;

				if (targets.ContainsKey (pixel))
				{
					TargetInfo targetInfo = targets [pixel];

					if (currentWidth < targetInfo.xMin)
					{
						targetInfo.xMin = currentWidth;
					}else if( currentWidth > targetInfo.xMax)
					{
						targetInfo.xMax = currentWidth;
					}
					if (currentHeight < targetInfo.yMin)
					{
						targetInfo.yMin = currentHeight;
					}else if( currentHeight > targetInfo.yMax)
					{
						targetInfo.yMax = currentHeight;
					}
				}else
				{
					totalTargets++;
					TargetInfo targetInfo = new TargetInfo ();
					targetInfo.color = pixel;
					targetInfo.xMin = currentWidth;
					targetInfo.xMax = currentWidth;
					targetInfo.yMin = currentHeight;
					targetInfo.yMax = currentHeight;
					targets.Add (pixel, targetInfo);
				}
			}

		}

		foreach (KeyValuePair<Color,TargetInfo> entry in targets)
		{
			TargetInfo targetInfo = entry.Value;

			int totalColorPixels = 0;
			int totalPixels = 0;

			// The box can hold other colours, so totalPixels is the box area and startColorPixels
			// only the matching pixels; e.g. a 10 by 5 box gives totalPixels 50.
			for (int y = targetInfo.yMin; y <= targetInfo.yMax; y++)
			{
				for (int x = targetInfo.xMin; x <= targetInfo.xMax; x++)
				{
					if (_targetPixels [(y * _targetWidth) + x] == targetInfo.color)
					{
						totalColorPixels++;
					}

					totalPixels++;
				}
			}

			targetInfo.currentColorPixels = totalColorPixels;
			targetInfo.startColorPixels = totalColorPixels;
			targetInfo.totalPixels = totalPixels;	
			targetInfo.currentcompletition = 0;
		}

		foreach (KeyValuePair<Color,TargetInfo> entry in targets)
		{
			TargetInfo targetInfo = entry.Value;

			// The box centre in pixels is divided by the texture size to get a texture coordinate;
			// the first point GetMappedPoints returns becomes the world position, and a target
			// with none keeps the zero vector.
			int centeredWidth = (int)((targetInfo.xMin + targetInfo.xMax) * 0.5f);
			int centeredHeight = (int)((targetInfo.yMin + targetInfo.yMax) * 0.5f);

			Vector2 mappedPoint = new Vector2 (centeredWidth, centeredHeight);

			mappedPoint.x = mappedPoint.x / targetTexture.width;
			mappedPoint.y = mappedPoint.y / targetTexture.height;

			Vector3[] vertices = myMeshFilter.mesh.GetMappedPoints (mappedPoint);

			if (vertices.Length > 0)
			{
				targetInfo.worldPosition = myMeshFilter.transform.TransformPoint (vertices [0]);
			}
		}
	}

	public override void InternalUpdate (float dt)
	{
		// Counts down only while a check is pending and runs it on the update the timer reaches
		// zero.
		if (_checkTargetsTimer > 0)
		{
			_checkTargetsTimer -= Time.deltaTime;

			if (_checkTargetsTimer <= 0)
			{
				checkTargetsCompletition ();
			}
		}
	}

	public override void checkHit (Vector2 fingerPos, MeshFilter filter, RaycastHit hit)
	{
		if (myMeshFilter == filter)
		{
			Vector3 relativePoint = filter.transform.InverseTransformPoint( hit.point );
			pressInMesh (relativePoint, hit);
		}
	}

	public override void onPress (Vector2 fingerPos)
	{
		base.onPress (fingerPos);
	}

	public override void onPressing (Vector2 fingerPos)
	{
		// The sound is requested on every pressing callback and stopped on release and in
		// EndRoutine.
		SfxHelper.PlaySfx(SfxHelper.SfxType.Cleaner, 1);
		base.onPressing( fingerPos );
	}

    public override void onRelease()
    {
        SfxHelper.StopSfx(SfxHelper.SfxType.Cleaner);
        base.onRelease();
    }

	/// <summary>
	/// Only the hit's texture coordinate is used; relativePoint is not read.
	/// </summary>
	public void pressInMesh(Vector3 relativePoint, RaycastHit hit)
	{
		Vector2 texturePos = hit.textureCoord;

		paintInPos (texturePos);
	}

	protected override void PaintColorWithBrush( Vector2 texturePosScreen, Color colorToPaint, Color[] texPixels, Color[] brushPixels, int brushWidth, int texWidth, float[] _maskAlphas )
	{
		base.PaintColorWithBrush (texturePosScreen, colorToPaint, texPixels, brushPixels, brushWidth, texWidth, _maskAlphas);

		// Writes white into the target pixel copy over a targetAreaSizeWidth area at the brush's
		// texture position; whitened pixels no longer match a target colour, so the next check
		// counts fewer.
		TextureDraw.drawColorAreaInPosColors (null, ((int)texturePosScreen.x), ((int)texturePosScreen.y), targetAreaSizeWidth, _targetPixels, Color.white, _targetWidth);

		// Arms the timer only when no check is pending, so during continuous painting a check runs
		// every checkTargetsTime seconds instead of being pushed back by each stroke.
		if (_checkTargetsTimer <= 0)
		{
			_checkTargetsTimer = checkTargetsTime;
		}
	}
		
	/// <summary>
	/// Recounts matching pixels inside each unfinished target's box; completion is 1 - current /
	/// start, so 30 left of 200 gives 0.85, past the default 0.8. A target crossing the threshold
	/// refreshes the helpers, reports a right action and is counted off once, since finished
	/// targets are skipped afterwards.
	/// </summary>
	public void checkTargetsCompletition()
	{
		foreach (KeyValuePair<Color,TargetInfo> entry in targets)
		{
			TargetInfo targetInfo = entry.Value;

			if( targetInfo.currentcompletition >= targetPaintThreshold )
				continue;
			
			int totalColorPixels = 0;

			for (int y = targetInfo.yMin; y <= targetInfo.yMax; y++)
			{
				for (int x = targetInfo.xMin; x <= targetInfo.xMax; x++)
				{
					if (_targetPixels [(y * _targetWidth) + x] == targetInfo.color)
					{
						totalColorPixels++;
					}
				}
			}

			targetInfo.currentColorPixels = totalColorPixels;
			targetInfo.currentcompletition = 1f - ((float)targetInfo.currentColorPixels / (float)targetInfo.startColorPixels); 

			if (targetInfo.currentcompletition >= targetPaintThreshold)
			{
				Singleton<WoundsHelperLogic>.Instance.DeactivateAllHelpers();
				Singleton<WoundsHelperLogic>.Instance.ShowHelper();

				totalTargets--;

				Singleton<HUDManager>.Instance.OnRightAction( _lastFingerPos ); 

				if (totalTargets <= 0)
				{
                    _controller.EndAutopsyPart();
                }
			}
		}
	}

	/// <summary>
	/// Passes the painted mask and every target's world position to the controller.
	/// </summary>
	public override void EndRoutine ()
	{
		_controller.PartMaskTexture = _maskTexture;

		foreach (KeyValuePair<Color,TargetInfo> entry in targets)
		{
			_controller.PartPhotoPositions.Add (entry.Value.worldPosition);
		}

        SfxHelper.StopSfx(SfxHelper.SfxType.Cleaner);
    }

	/// <summary>
	/// Same centred viewport mapping as the pick action, for unfinished targets only.
	/// </summary>
	public List<Vector2> GetHelperPixels()
	{
		List<Vector2> pixelsPositions = new List<Vector2> ();

		RectTransform helperRectTransform = Singleton<WoundsHelperLogic>.Instance.GetComponent<RectTransform> ();

		foreach (KeyValuePair<Color,TargetInfo> entry in targets)
		{
			TargetInfo targetInfo = entry.Value;

			if( targetInfo.currentcompletition >= targetPaintThreshold )
				continue;

			Vector3 v3Pos = targetInfo.worldPosition;
			Vector2 viewportPos = _controller.mainCamera.WorldToViewportPoint (v3Pos);
			viewportPos = new Vector2 (viewportPos.x * helperRectTransform.sizeDelta.x, viewportPos.y * helperRectTransform.sizeDelta.y);
			viewportPos -= helperRectTransform.sizeDelta * 0.5f;

			pixelsPositions.Add (viewportPos);
		}		

		return pixelsPositions;
	}

	#region IAutopsyInfo
	public bool ShowFtueHand()
	{
		return true;
	}
	#endregion
}
