/*
 * Keeps reusable instances of one VFX prefab under a holder transform. The constructor pre-creates
 * InitialPoolSize hidden copies. GetVFX hands out an instance, creating one when none is idle, and
 * schedules its return, while ReturnVFX and StopAll hide instances and reset their transforms.
 * Instances are never destroyed, so the pool only grows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ParticleVFX
{
	[Serializable]
	public class VFXPool
	{
		VFXManager.VFXAsset _poolInfo;
		Transform _parent;

		Stack<VFX> _innactiveVFXs 						= new Stack<VFX>();
		List<VFX> _activeVFXs 							= new List<VFX>();

		public VFXPool(VFXManager.VFXAsset poolInfo, Transform parent)
		{
			_poolInfo = poolInfo;
			_parent = parent;

			for (int i = 0; i < _poolInfo.InitialPoolSize; i++)
			{
				VFX vfxCreated = InstanceVFX(poolInfo, _parent);
				vfxCreated.gameObject.SetActive(false);

				_innactiveVFXs.Push(vfxCreated);
			}
		}

		public VFX GetVFX()
		{
			// The stack hands back the most recently returned instance first.
			VFX vfx = (_innactiveVFXs.Count > 0)? _innactiveVFXs.Pop() : InstanceVFX(_poolInfo, _parent);
			vfx.gameObject.SetActive(true);
			_activeVFXs.Add(vfx);

			// The timeout runs on the manager because VFXPool is not a MonoBehaviour. It still
			// runs if StopAll returns the instance earlier.
			VFXManager.Instance.StartCoroutine(ReturnVFXOnTimeout(vfx.DeactivationTime, vfx));

			return vfx;
		}

		IEnumerator ReturnVFXOnTimeout(float time, VFX instance)
		{
			yield return new WaitForSeconds(time);

			instance.Deactivate();

			// After Deactivate, the object stays visible until the instance reports IsAlive false.
			while(instance.IsAlive)
			{
				yield return null;
			}

			ReturnVFX(instance);
		}

		public void ReturnVFX(VFX instance)
		{
			instance.gameObject.SetActive(false);
			// The reset puts the next user's instance at the holder origin.
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localScale = Vector3.one;
			instance.transform.localRotation = Quaternion.identity;

			// An instance StopAll already returned is not stacked a second time.
			if(!_activeVFXs.Remove(instance))
			{
				return;
			}

			_innactiveVFXs.Push(instance);
		}

		VFX InstanceVFX(VFXManager.VFXAsset assetInfo, Transform parent)
		{
			VFX vfxInstance				= GameObject.Instantiate(assetInfo.VfxPrefab, parent);
			vfxInstance.transform.localPosition = Vector3.zero;
			vfxInstance.transform.localScale = Vector3.one;
			vfxInstance.transform.localRotation = Quaternion.identity;

			vfxInstance.Init(assetInfo.Type, this);

			return vfxInstance;
		}

		public void StopAll()
		{
			if(HasActiveVfxs())
			{
				// A copy is iterated because ReturnVFX removes entries from _activeVFXs.
				VFX[] activeVfxsArray	= _activeVFXs.ToArray();

				foreach(VFX currentVFX in activeVfxsArray)
				{
					ReturnVFX(currentVFX);
				}
			}
		}

		public bool HasActiveVfxs()
		{
			return _activeVFXs.Count > 0;
		}
	}
}
