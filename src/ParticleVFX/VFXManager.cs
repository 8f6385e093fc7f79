/*
 * Plays pooled particle effects that travel from an origin to a destination, drawn by a camera
 * found among the manager's children. Awake builds one VFXPool per configured asset, keyed by
 * VFX.VFXId. Each Execute method starts a coroutine that takes a fresh VFX from that pool on every
 * repetition, places it, and tweens it in a straight line or along a curve. Starting an effect
 * re-enables the component. Update then keeps the camera on, and optionally synced to the main
 * camera, only while some pool still has active instances, and switches the camera and itself off
 * otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace ParticleVFX
{
	public class VFXManager : Singleton<VFXManager>
	{
		// Serializables
		[SerializeField] List<VFXAsset> _possibleVFXs			= new List<VFXAsset>();

		// Properties
		public Camera Camera { get { return _vfxCamera; } }
	
		// Other Variables
		Camera _vfxCamera;
		/// <summary>
		/// Filled once in Awake. The coroutines index it directly, so every id that gets played
		/// needs an asset in _possibleVFXs.
		/// </summary>
		Dictionary<VFX.VFXId, VFXPool> _vfxPoolsDict 			= new Dictionary<VFX.VFXId, VFXPool>();
		/// <summary>
		/// Holds at most one target per id. ExecuteWorldUIParticleSystem does nothing for an id
		/// that has no target here.
		/// </summary>
		Dictionary<VFX.VFXId, VFXUITarget> _uiTargetsDict		= new Dictionary<VFX.VFXId, VFXUITarget>();

		[Serializable]
		public struct VFXAsset
		{
			public VFX VfxPrefab;
			public int InitialPoolSize;
			public VFX.VFXId Type;
		}

		protected void Awake()
		{
			_vfxCamera								= GetComponentInChildren<Camera>();

			foreach(VFXAsset asset in _possibleVFXs)
			{
				// Each pool's holder sits at the camera's local origin, so pooled instances reset
				// to local zero start at the camera. A Type listed twice in _possibleVFXs makes
				// Dictionary.Add throw.
				GameObject poolHolderGO = new GameObject("VFX Pool: " + asset.Type);

				Transform poolHolder				= poolHolderGO.transform;
				poolHolder.parent					= _vfxCamera.transform;
				poolHolder.localPosition			= Vector3.zero;
				poolHolder.localRotation			= Quaternion.identity;

				VFXPool vfxPool						= new VFXPool(asset, poolHolder);
				_vfxPoolsDict.Add(asset.Type, vfxPool);
			}
		}

		public void RegisterUITarget(VFXUITarget target)
		{
			// The first target registered for an id keeps the slot, and later ones with the same
			// id are ignored until that slot is cleared.
			if(_uiTargetsDict.ContainsKey(target.VfxType))
			{
				return;
			}

			_uiTargetsDict.Add(target.VfxType, target);
		}

		public void UnregisterUITarget(VFXUITarget target)
		{
			if(!_uiTargetsDict.ContainsKey(target.VfxType))
			{
				return;
			}

			// Removal is keyed by VfxType alone.
			_uiTargetsDict.Remove(target.VfxType);
		}

		public Vector3 WorldProjectionThroughCamera(Vector3 screenPos)
		{
			return _vfxCamera.ScreenToWorldPoint(screenPos);
		}

		protected void Update()
		{
			// Execute methods set enabled again. Each coroutine takes its VFX from a pool before
			// its first yield, so by the next Update that pool already reports an active instance.
			if(!IsThereAVfxActive())
			{
				_vfxCamera.gameObject.SetActive(false);
				enabled = false;
				return;
			}

			_vfxCamera.gameObject.SetActive(true);

			// This flag is shared, so the most recent Execute call decides whether camera syncing
			// runs for all effects in flight.
			if(_updateCameraPosition)
			{
				UpdateVfxCamera();
			}
		}

		protected void UpdateVfxCamera()
		{
			if(VFXCameraToCopy.Instance != null)
			{
				Camera mainCamera = VFXCameraToCopy.Instance.CoreCamera;

				// Copying pose and projection makes world points project the same through both
				// cameras. The canvas camera gets only position and rotation.
				_vfxCamera.transform.position = mainCamera.transform.position;
				_vfxCamera.transform.rotation = mainCamera.transform.rotation;
				_vfxCamera.fieldOfView = mainCamera.fieldOfView;
				_vfxCamera.orthographic = mainCamera.orthographic;

				if(VFXCanvasToCopy.Instance != null)
				{
					Camera uiCamera = VFXCanvasToCopy.Instance.CoreCamera;

					uiCamera.transform.position = mainCamera.transform.position;
					uiCamera.transform.rotation = mainCamera.transform.rotation;
				}
			}
		}

		// This is how we executeVFX the VFX
		public void ExecuteWorldUIParticleSystem(VFX.VFXId type, Vector3 worldOrigin)
		{
			// If has no type return
			if(type == VFX.VFXId.Unassigned) return;
			// If you try to execute a not available VFX, this won't let it do it
			if(!_uiTargetsDict.ContainsKey(type)) return;

			_updateCameraPosition = true;
			enabled = true;

			StartCoroutine(ExecuteRepeteableWorldVFX(type, worldOrigin));
		}

		IEnumerator ExecuteRepeteableWorldVFX(VFX.VFXId type, Vector3 worldOrigin)
		{
			VFXUITarget uiTarget 					= _uiTargetsDict[type];
			RectTransform rectUiTarget 				= (RectTransform) uiTarget.transform;
			// Every repetition takes a new instance. Earlier ones keep their tween and go back to
			// the pool through their own timeout.
			VFX vfx 								= _vfxPoolsDict[type].GetVFX();
			// Deactivate is called before the instance is positioned, and Activate only after its
			// start position is set.
			vfx.Deactivate();
			int repeatCounter						= 0;

			while(repeatCounter < vfx.RepeatTimes)
			{
				UpdateVfxCamera();
				yield return null;

				// Calculations to get the correct positions independtly of the resolution
				Vector3 screenOriginPos 		= _vfxCamera.WorldToScreenPoint(worldOrigin);
				Vector3 worldOriginPos;
				// The world origin is projected to screen space by the VFX camera, then onto the
				// canvas plane through the canvas camera. This makes the effect start where the
				// world point appears over the UI.
				RectTransformUtility.ScreenPointToWorldPointInRectangle(
					(RectTransform) VFXCanvasToCopy.Instance.CoreCanvas.transform, screenOriginPos, 
					VFXCanvasToCopy.Instance.CoreCamera, out worldOriginPos);
				// Calculations to get the correct positions independtly of the resolution

				vfx.transform.position 			= worldOriginPos;
				Vector3 screenWorldTargetPos	= rectUiTarget.position;
				// The target is converted into the effect's parent space because the tween below
				// is a local move.
				Vector3 finalLocalPos 			= vfx.transform.parent.InverseTransformPoint(screenWorldTargetPos);
				vfx.Activate();

				vfx.transform.DOLocalMove(finalLocalPos, vfx.AnimationLenght);

				repeatCounter++;

				// If the VFX needs to be repeated
				if(repeatCounter < vfx.RepeatTimes)
				{
					// With RepeatTimes 3 and RepeatWaitTime 0.5, three instances launch, each
					// about half a second plus one frame after the previous one. No wait follows
					// the last.
					yield return new WaitForSeconds(vfx.RepeatWaitTime);
					vfx 						= _vfxPoolsDict[type].GetVFX();
					vfx.Deactivate();
				}
			}
		}

		private bool _updateCameraPosition = true;

		// This is how we executeVFX the VFX given specific UI targets
		public void ExecuteUIParticleSystem(VFX.VFXId type, RectTransform origin, RectTransform destination, float directionModifier = 1)
		{
			// If has no type return
			if(type == VFX.VFXId.Unassigned) return;

			_updateCameraPosition = true;
			enabled = true;
			
			StartCoroutine(ExecuteRepeteableUIVFX(type, origin, destination, directionModifier));
		}

		// This is how we executeVFX the VFX given a world specific position as origin and an UI target
		public void ExecuteUIParticleSystem(VFX.VFXId type, Vector3 origin, Vector3 destination, float directionModifier = 1)
		{
			// If has no type return
			if(type == VFX.VFXId.Unassigned) return;

			// This overload turns syncing off, and its coroutine never calls UpdateVfxCamera, so
			// the camera stays in whatever pose it already has.
			_updateCameraPosition = false;
			enabled = true;
			
			StartCoroutine(ExecuteRepeteableUIVFX(type, origin, destination, directionModifier));
		}

		IEnumerator ExecuteRepeteableUIVFX(VFX.VFXId type, Vector3 origin, Vector3 destination, float directionModifier)
		{
			VFX vfx 						= _vfxPoolsDict[type].GetVFX();
			vfx.Deactivate();
			int repeatCounter 				= 0;

			// If RepeatTimes is 0 or less the loop never runs, and the instance taken above goes
			// back only through its timeout.
			while(repeatCounter < vfx.RepeatTimes)
			{
				yield return null;
				
				Vector3 originPos 			= origin;
				vfx.transform.position 		= originPos;
				Vector3 finalPos 			= destination;
				vfx.Activate();

				float eccentricity			= vfx.Eccentricity;

				// If the eccentricity is not 0
				if(eccentricity != 0)
				{
					Vector3 middlePos = (origin + finalPos) / 2;
					// Despite its name this holds the normalized direction. The next line rotates
					// it 90 degrees to (-y, x) and scales it.
					Vector2 perpendicularVector = (finalPos - origin).normalized;
					Vector2 modifiedPerpendicularVector = new Vector2(-perpendicularVector.y * eccentricity * directionModifier, perpendicularVector.x * eccentricity * directionModifier);
					// From origin (0,0,0) to (4,0,0) with eccentricity 2 and modifier 1: middle
					// (2,0,0), direction (1,0), offset (0,2), extraPoint (2,2,0). A modifier of -1
					// gives (2,-2,0). The z of extraPoint is always 0.
					Vector3 extraPoint = new Vector3(middlePos.x + modifiedPerpendicularVector.x, middlePos.y + modifiedPerpendicularVector.y, 0);
	
					Vector3[] pathPositions = {originPos, extraPoint, finalPos};
		
					// A Catmull-Rom path through the three points with linear easing bends the
					// flight through extraPoint.
					vfx.transform.DOPath(pathPositions, vfx.AnimationLenght, PathType.CatmullRom).SetEase(Ease.Linear);
				}
				// Else
				else
				{
					vfx.transform.DOMove(finalPos, vfx.AnimationLenght);
				}

				repeatCounter++;

				// If the VFX needs to be repeated
				if(repeatCounter < vfx.RepeatTimes)
				{
					yield return new WaitForSeconds(vfx.RepeatWaitTime);
					vfx 						= _vfxPoolsDict[type].GetVFX();
					vfx.Deactivate();
				}
			}
		}

		// This is how we executeVFX the VFX
		IEnumerator ExecuteRepeteableUIVFX(VFX.VFXId type, RectTransform origin, RectTransform destination, float directionModifier)
		{
			VFX vfx 						= _vfxPoolsDict[type].GetVFX();
			vfx.Deactivate();
			int repeatCounter 				= 0;

			while(repeatCounter < vfx.RepeatTimes)
			{
				UpdateVfxCamera();
				yield return null;
				
				// Positions are read anew on each repetition, so moving RectTransforms are
				// followed at each launch. The destination of a tween is fixed once it starts.
				Vector3 originPos 			= origin.transform.position;
				vfx.transform.position 		= originPos;
				Vector3 finalPos 			= destination.transform.position;
				vfx.Activate();
				
				float eccentricity			= vfx.Eccentricity;

				// If the eccentricity is not 0
				if(eccentricity != 0)
				{
					Vector3 middlePos = (origin.transform.position + destination.transform.position) / 2;
					Vector2 perpendicularVector = (finalPos - originPos).normalized;
					Vector2 modifiedPerpendicularVector = new Vector2(-perpendicularVector.y * eccentricity * directionModifier, perpendicularVector.x * eccentricity * directionModifier);
					Vector3 extraPoint = new Vector3(middlePos.x + modifiedPerpendicularVector.x, middlePos.y + modifiedPerpendicularVector.y, 0);
	
					Vector3[] pathPositions = {originPos, extraPoint, finalPos};

					vfx.transform.DOPath(pathPositions, vfx.AnimationLenght, PathType.CatmullRom).SetEase(Ease.Linear);
				}
				// Else
				else
				{
					vfx.transform.DOMove(finalPos, vfx.AnimationLenght);
				}
				repeatCounter++;

				// If the VFX needs to be repeated
				if(repeatCounter < vfx.RepeatTimes)
				{
					yield return new WaitForSeconds(vfx.RepeatWaitTime);
					vfx 						= _vfxPoolsDict[type].GetVFX();
					vfx.Deactivate();
				}
			}
		}

		/// <summary>
		/// Every pool returns its active instances at once. Their pending timeouts later find them
		/// already returned.
		/// </summary>
		public void StopAllParticleSystems()
		{
			foreach(KeyValuePair<VFX.VFXId, VFXPool> kvp in _vfxPoolsDict)
			{
				kvp.Value.StopAll();
			}
		}

		public bool IsThereAVfxActive()
		{
			// Update uses this to decide when to shut the camera off.
			return _vfxPoolsDict.Any(x => x.Value.HasActiveVfxs());
		}
	}
}
