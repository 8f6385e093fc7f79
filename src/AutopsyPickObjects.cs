/*
 * Lets the player drag loose mesh pieces off a body with the pincer and drop them on a tray. Init
 * wraps each collider in a PickObject, gives it its own layer numbered after the tray's, and adds
 * a child camera of the main camera that draws only that layer over the tray. checkHit, onPressing
 * and dragPress move a piece's target position with the finger. InternalUpdate first stretches the
 * mesh around the grab point until the pull passes dragBreakDistance, then lets the piece follow
 * freely and, after release, checks whether it landed on the tray. Once every piece lies on the
 * tray, a coroutine hides the tray with them and ends the part.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AutopsyPickObjects : AutopsyActionBase, IAutopsyInfo
{
	[Header("Meshes Properties")]
	public MeshFilter myMeshFilter;
	public MeshCollider myMeshCollider;

	[Header("Pick Objects Properties")]
	public MeshCollider[] pickObjectsColliders;

	/// <summary>
	/// World distance between a piece's target and current position at which a held piece tears
	/// free from the body; with the default 0.1, pulling the finger's world point 0.1 units from
	/// the grab point breaks it loose.
	/// </summary>
	public float dragBreakDistance = 0.1f;
	/// <summary>
	/// How far, in world units of drag depth, a piece jumps toward the camera when it breaks free.
	/// </summary>
	public float dragBreakHeightDelta = 0.1f;
	/// <summary>
	/// Easing divisor: each update moves a value by (remaining / dragElasticity) * 60 * dt, so at
	/// 60 frames per second and the default 10 it closes a tenth of the gap per frame.
	/// </summary>
	public float dragElasticity = 10f;
	/// <summary>
	/// Radius, in the piece mesh's local space, around the grab point inside which vertices are
	/// displaced.
	/// </summary>
	public float dragRadious = 0.1f;

	private List<PickObject> _pickObjects = new List <PickObject> ();

	private Camera _mainCamera;
	private TrayController _trayController;
	private int _objectsInTray;
	/// <summary>
	/// Piece held by the current touch; set when a press first hits a piece and cleared on release.
	/// </summary>
	private PickObject	_currentPick;

	public bool useDeformation;
	/// <summary>
	/// When set, the next update snaps a freed piece straight to its target instead of easing; a
	/// wrong drop sets it.
	/// </summary>
	public bool temporaryBlockDeformation;

	/// <summary>
	/// The piece colliders stay off until Init enables them.
	/// </summary>
	public override void AwakeActions ()
	{
		_toolsToUse = new List <AutopsyTools> (){ AutopsyTools.Pincer };

		for (int i = 0; i < pickObjectsColliders.Length; i++)
		{
			pickObjectsColliders [i].enabled = false;
		}
	}

	public override void Init( AutopsyController controller )
	{
		base.Init( controller );

		// The body's own collider is disabled for this action; EndRoutine turns it back on.
		myMeshCollider.enabled = false;
		_type = AutopsyActionType.Remove;

		_controller.setCorrectTool (AutopsyTools.Pincer);

		_mainCamera = _controller.mainCamera;
		_trayController = _controller.trayController;

		for (int i = 0; i < pickObjectsColliders.Length; i++)
		{
			PickObject pickObject = new PickObject ();

			pickObjectsColliders [i].enabled = true;

			pickObject.meshCollider = pickObjectsColliders [i];
			pickObject.meshFilter = pickObjectsColliders [i].GetComponent<MeshFilter> ();
			// Reading meshFilter.mesh gives the piece its own mesh instance, and Mesh.vertices
			// returns a new array on each read, so meshVertices (written by deformation) and
			// baseMeshVertices (rest shape) are separate arrays.
			pickObject.mesh = pickObject.meshFilter.mesh;
			pickObject.meshVertices = pickObject.mesh.vertices;
			pickObject.baseMeshVertices = pickObject.mesh.vertices;
			pickObject.startingPos = pickObjectsColliders [i].transform.position;

			// Piece i gets layer tray layer + i + 1 and camera depth tray camera depth + i + 1;
			// e.g. with the tray on layer 8, the first piece uses layer 9 and is drawn right after
			// the tray camera.
			int layerCorrection = i + 1;

			pickObject.meshFilter.gameObject.layer = _trayController.trayObject.layer + layerCorrection;

			GameObject cameraGObject = new GameObject ("cameraObject" + layerCorrection);
			cameraGObject.transform.parent = _mainCamera.transform;
			cameraGObject.transform.localPosition = Vector3.zero;
			cameraGObject.transform.localRotation = new Quaternion ();
			cameraGObject.transform.localScale = Vector3.zero;

			Camera cameraCamera = cameraGObject.AddComponent<Camera> ();
			cameraCamera.CopyFrom (_mainCamera);
			cameraCamera.depth = _trayController.trayCamera.depth + layerCorrection;
			// Clearing only depth keeps what earlier cameras drew and puts this piece on top,
			// limited by the culling mask to the piece's layer.
			cameraCamera.clearFlags = CameraClearFlags.Depth;
			cameraCamera.cullingMask = 1 << pickObject.meshFilter.gameObject.layer;

			pickObject.myCamera = cameraGObject;
			// The piece camera stays off until the piece breaks free from the body.
			pickObject.myCamera.SetActive (false);

			_pickObjects.Add (pickObject);
		}

		_objectsInTray = 0;
	}

	public override void InternalUpdate (float dt)
	{
		for (int i = 0; i < _pickObjects.Count; i++)
		{
			PickObject pickObject = _pickObjects [i];

			// Measured from the previous positions, before this update changes them; while a piece
			// is still attached only dragDesiredPos moves, so this is how far the finger has
			// pulled since the grab.
			Vector3 dragDifference = pickObject.dragDesiredPos - pickObject.dragCurrentPos;
			float dragDistance = dragDifference.magnitude;

			if( pickObject.isBeingDrag)
			{
				// Keeps the target on screen: if its projection falls outside, x and y are clamped
				// to the screen edges and converted back at the same depth.
				Vector3 fingerInScreen = _mainCamera.WorldToScreenPoint ( pickObject.dragDesiredPos );

				if (fingerInScreen.x > Screen.width || fingerInScreen.x < 0 ||
				    fingerInScreen.y > Screen.height || fingerInScreen.y < 0)
				{
					fingerInScreen.x = Mathf.Clamp (fingerInScreen.x, 0, Screen.width);
					fingerInScreen.y = Mathf.Clamp (fingerInScreen.y, 0, Screen.height);
					pickObject.dragDesiredPos = _mainCamera.ScreenToWorldPoint ( fingerInScreen );
				}
			}

			if( !pickObject.dragBreakFromBody )
			{
				if( pickObject.isBeingDrag )
				{
					// The finger point in the piece's local space, minus the original local grab
					// point, gives the stretch that updateDeformation applies.
					Vector3 relativePoint = pickObject.meshFilter.transform.InverseTransformPoint( pickObject.lastDragPoint );
					pickObject.lastDragRelativeDir = relativePoint - pickObject.dragRelativePoint;	

					// With deformation off the piece breaks free on the first update it is held.
					if( dragDistance >= dragBreakDistance || !useDeformation)
					{
						pickObject.dragBreakFromBody = true;
						_trayController.gameObject.SetActive (true);
						_trayController.ShowTray ();

						// The drag depth shrinks by dragBreakHeightDelta and target and current
						// positions shift by the same world offset, so the piece jumps toward the
						// camera at once without easing.
						pickObject.currentDragDistance -= dragBreakHeightDelta;
						Vector3 mousePosition = _mainCamera.ScreenToWorldPoint ( new Vector3( _lastFingerPos.x, _lastFingerPos.y, pickObject.currentDragDistance ) );

						Vector3 posDif = mousePosition - pickObject.lastDragPoint;

						pickObject.lastDragPoint = mousePosition;

						pickObject.dragDesiredPos += posDif;
						pickObject.dragCurrentPos += posDif;

						// From here the piece's own camera draws it above the tray.
						pickObject.myCamera.SetActive (true);
					}
				}else
				{
					// Not held: the stretch relaxes by the same easing factor each update.
					pickObject.lastDragRelativeDir = pickObject.lastDragRelativeDir - (pickObject.lastDragRelativeDir / dragElasticity)*60f * dt;
				}

				updateDeformation( pickObject );
			} else
			{
				// A freed piece eases toward its target while deformation is on and the gap
				// exceeds 0.001; otherwise it snaps.
				if (useDeformation && !temporaryBlockDeformation && dragDistance > 0.001f)
				{
					// Use interpolation for movement
					Vector3 dragFullDif = pickObject.dragDesiredPos - pickObject.dragCurrentPos;
					Vector3 dragCurrentDif = dragFullDif / dragElasticity * 60f * dt;
					pickObject.dragCurrentPos += dragCurrentDif;
					pickObject.meshFilter.transform.position = pickObject.dragCurrentPos;

					// Stretch is recomputed against the moved piece, so the mesh leans toward the
					// finger while the piece lags behind.
					Vector3 relativePoint = pickObject.meshFilter.transform.InverseTransformPoint( pickObject.lastDragPoint );
					pickObject.lastDragRelativeDir = relativePoint - pickObject.dragRelativePoint;	

					updateDeformation( pickObject );
				}else
				{
					// Directly move
					pickObject.dragCurrentPos = pickObject.dragDesiredPos;
					pickObject.meshFilter.transform.position = pickObject.dragCurrentPos;
					pickObject.lastDragRelativeDir = pickObject.lastDragRelativeDir - ( pickObject.lastDragRelativeDir / dragElasticity) *60f * dt;
					updateDeformation( pickObject );

					// Leaves the block cleared once the snap has happened.
					temporaryBlockDeformation = pickObject.dragCurrentPos != pickObject.dragDesiredPos;

					if( pickObject.wasJustDragged )
					{
						// The drop is judged once, on the first update after release in which no
						// press was registered since isBeingPress was last reset and the piece is
						// not yet on the tray.
						if (!pickObject.isBeingPress && !pickObject.onTray)
						{
							pickObject.wasJustDragged = false;

							Vector2 mobilePos = _mainCamera.WorldToScreenPoint (pickObject.dragCurrentPos);

							// The piece's screen position, not the finger's, decides whether it
							// landed on the tray.
							if (_trayController.CheckOverTray (mobilePos))
							{
								Singleton<HUDManager>.Instance.OnRightAction( _lastFingerPos ); 
								pickObject.onTray = true;
								pickObject.meshCollider.enabled = false;
								_objectsInTray++;

								_controller.ToggleHelpers (false);

								// All pieces placed: the tray-hiding coroutine ends the part.
								if (_objectsInTray == _pickObjects.Count)
								{
									StartCoroutine (HideTrayAndFollow ());
								}			
							}else
							{
								Singleton<HUDManager>.Instance.OnWrongAction( _lastFingerPos ); 
								// A wrong drop sends the target back to the start and sets the
								// block, so the next update snaps the piece there.
								pickObject.dragDesiredPos = pickObject.startingPos;
								temporaryBlockDeformation = true;
							}
						}
					}
				}
			}

			// Cleared every update; dragPress sets it again while the finger stays down.
			pickObject.isBeingPress = false;

			if( useDeformation )
			{
				// The deformed vertices are uploaded each update, with normals and bounds
				// recalculated to match.
				pickObject.mesh.vertices = pickObject.meshVertices;
				pickObject.mesh.RecalculateNormals();
				pickObject.mesh.RecalculateBounds();
			}
		}
	}

	/// <summary>
	/// Offsets vertices within dragRadious of the local grab point along the stretch, weighted by
	/// 0.5 * (1 + sin((0.5 + d / r) * PI)), which is 1 at the grab point, 0.5 at half the radius
	/// and 0 at the radius; e.g. a 0.02 stretch moves a half-radius vertex by 0.01. Vertices
	/// outside are reset to the rest shape. Only meshVertices changes; InternalUpdate uploads it.
	/// </summary>
	void updateDeformation( PickObject pickObject )
	{
		if( !useDeformation )
			return;
		
		Vector3 relativePoint = pickObject.dragRelativePoint;
		Vector3 dragDir = pickObject.lastDragRelativeDir;
		float dragMagnitude = dragDir.magnitude;
		// A zero stretch normalizes to the zero vector with zero magnitude, so vertices return to
		// rest.
		dragDir.Normalize ();

		for (int i = 0; i < pickObject.baseMeshVertices.Length; i++)
		{
			// Get distance to point
			Vector3 difference = pickObject.baseMeshVertices[i] - relativePoint;
			float distance = difference.magnitude;

			if (distance > dragRadious)
			{
				pickObject.meshVertices[i] = pickObject.baseMeshVertices[i];
			}else
			{
				float scaleFact = distance / dragRadious;
				float finalScale = 0.5f * ( 1f + Mathf.Sin( (0.5f + scaleFact)*Mathf.PI ) );
				Vector3 finalDrag = finalScale* dragMagnitude * dragDir;

				pickObject.meshVertices [i] = pickObject.baseMeshVertices [i] + finalDrag;
			}
		}
	}

	/// <summary>
	/// While a piece is held, any hit keeps dragging that piece whatever mesh it hit; otherwise the
	/// hit mesh is matched against the pieces and the match becomes the held piece, with the pincer
	/// sound.
	/// </summary>
	public override void checkHit (Vector2 fingerPos, MeshFilter filter, RaycastHit hit)
	{
		if (_currentPick != null)
		{
			dragPress (fingerPos, _currentPick, hit);
		} else
		{
			for (int i = 0; i < _pickObjects.Count; i++)
			{
				if (_pickObjects [i].meshFilter == filter) 
				{
					_currentPick = _pickObjects [i];
					dragPress (fingerPos, _pickObjects [i], hit);
                    SfxHelper.PlaySfx(SfxHelper.SfxType.Pincer, 1);
				}
			}
		}
	}

	/// <summary>
	/// Keeps dragging the held piece when no hit is reported; the piece is already in drag mode, so
	/// dragPress takes its follow path and does not read the hit point built here.
	/// </summary>
	public override void onPressing (Vector2 fingerPos)
	{
		if (_currentPick != null)
		{
			RaycastHit notHit = new RaycastHit ();
			notHit.point = fingerPos;
			dragPress (fingerPos, _currentPick, notHit);
		}
	}

	/// <summary>
	/// Marks the held piece for the drop check in a following update and ends its drag.
	/// </summary>
	public override void onRelease ()
	{
		if (_currentPick != null)
		{
			_currentPick.wasJustDragged = true;
			_currentPick.isBeingDrag = false;
		}

		_currentPick = null;
	}

	/// <summary>
	/// For trayHideTime seconds, each frame's tray screen movement is added to every piece's screen
	/// position at its drag depth, so the pieces ride along with the tray; afterwards the pieces
	/// are hidden, their cameras destroyed and the part ended.
	/// </summary>
	IEnumerator HideTrayAndFollow()
	{
		_trayController.HideTray ();

		float timer = 0f;

		while (timer < _trayController.trayHideTime)
		{
			timer += Time.deltaTime;
			Vector2 deltaScreen = _trayController.deltaScreenPos ();

			if (deltaScreen != Vector2.zero)
			{
				for( int i = 0; i < _pickObjects.Count; i++ )
				{
					PickObject pickObject = _pickObjects [i];
					Vector2 fingerPosInScreen = _mainCamera.WorldToScreenPoint (pickObject.lastDragPoint);

					Vector2 towardsFinger = fingerPosInScreen + deltaScreen;

					Vector3 mousePosition = _mainCamera.ScreenToWorldPoint ( new Vector3( towardsFinger.x, towardsFinger.y, pickObject.currentDragDistance ) );

					Vector3 posDif = mousePosition - pickObject.lastDragPoint;

					pickObject.lastDragPoint = mousePosition;

					pickObject.dragCurrentPos += posDif;
					pickObject.dragDesiredPos += posDif;

					pickObject.meshFilter.transform.position = pickObject.dragCurrentPos;	
				}
			}
				
			yield return null;
		}

		for (int i = 0; i < _pickObjects.Count; i++)
		{
			_pickObjects [i].meshFilter.gameObject.SetActive (false);
			_pickObjects [i].myCamera.SetActive( false );
			Destroy (_pickObjects [i].myCamera);
		}

		_controller.EndAutopsyPart ();
	}

	/// <summary>
	/// On the first press of a drag it stores the camera-to-hit distance as drag depth, the
	/// finger's world point at that depth and its local equivalent as the deformation centre, and
	/// starts target and current at the piece's position. Later presses add the finger's world
	/// movement at that depth to the target only, leaving InternalUpdate to move the piece.
	/// </summary>
	void dragPress( Vector2 fingerPos, PickObject pickObject, RaycastHit hit )
	{
		pickObject.isBeingPress = true;

		if (!pickObject.isBeingDrag)
		{
			Vector3 originalPos = pickObject.meshFilter.transform.position;
			pickObject.currentDragDistance = Vector3.Distance (_mainCamera.transform.position, hit.point);

			pickObject.lastDragPoint = _mainCamera.ScreenToWorldPoint ( new Vector3( fingerPos.x, fingerPos.y, pickObject.currentDragDistance ) );
			pickObject.isBeingDrag = true;

			pickObject.dragRelativePoint = pickObject.meshFilter.transform.InverseTransformPoint( pickObject.lastDragPoint );

			pickObject.dragDesiredPos = originalPos;
			pickObject.dragCurrentPos = pickObject.dragDesiredPos;
		}else
		{
			Vector3 mousePosition = _mainCamera.ScreenToWorldPoint ( new Vector3( fingerPos.x, fingerPos.y, pickObject.currentDragDistance ) );

			Vector3 posDif = mousePosition - pickObject.lastDragPoint;

			pickObject.lastDragPoint = mousePosition;

			pickObject.dragDesiredPos = pickObject.dragDesiredPos + posDif;
		}
	}

	/// <summary>
	/// Re-enables the body collider that Init disabled.
	/// </summary>
	public override void EndRoutine ()
	{
		myMeshCollider.enabled = true;
	}

	/// <summary>
	/// Viewport position of each piece not on the tray, scaled to the helper rect and shifted so
	/// its centre is zero; e.g. an 800 by 600 rect and viewport (0.75, 0.5) give (200, 0).
	/// </summary>
	public List<Vector2> GetHelperPixels()
	{
		List<Vector2> pixelsPositions = new List<Vector2> ();

		RectTransform helperRectTransform = Singleton<WoundsHelperLogic>.Instance.GetComponent<RectTransform> ();

		for (int i = 0; i < _pickObjects.Count; i++)
		{
			if (!_pickObjects [i].onTray)
			{
				Vector3 v3Pos = _pickObjects [i].meshFilter.transform.position;
				Vector2 viewportPos = _controller.mainCamera.WorldToViewportPoint (v3Pos);
				viewportPos = new Vector2 (viewportPos.x * helperRectTransform.sizeDelta.x, viewportPos.y * helperRectTransform.sizeDelta.y);
				viewportPos -= helperRectTransform.sizeDelta * 0.5f;

				pixelsPositions.Add (viewportPos);
			}
		}

		return pixelsPositions;
	}

	/// <summary>
	/// Per-piece drag state: dragDesiredPos is where the finger wants the piece, dragCurrentPos
	/// where it is drawn, and lastDragPoint the finger's last world point at depth
	/// currentDragDistance.
	/// </summary>
	private class PickObject
	{
		public MeshFilter meshFilter;
		public MeshCollider meshCollider;
		public Mesh mesh;
		public Vector3[] meshVertices;
		public Vector3[] baseMeshVertices;
		public bool isBeingPress;
		public bool isBeingDrag;
		public Vector3 lastDragPoint;
		public Vector3 dragDesiredPos;
		public Vector3 dragRelativePoint;
		public Vector3 lastDragRelativeDir;
		public Vector3 dragCurrentPos;
		public Vector3 startingPos;
		public bool dragBreakFromBody;
		public float currentDragDistance;
		public bool onTray;
		public bool wasJustDragged;
		public GameObject myCamera;
	}

	public bool ShowFtueHand()
	{
		return true;
	}
}
