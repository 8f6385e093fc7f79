using UnityEngine;

namespace ParticleVFX
{
	public class VFXUITarget : MonoBehaviour 
	{
		public VFX.VFXId VfxType = VFX.VFXId.Unassigned;

		/// <summary>
		/// Registration depends on the manager existing when the target is enabled; targets enabled
		/// earlier stay unregistered until re-enabled.
		/// </summary>
		private void OnEnable()
		{
			// Le digo al manager que está prendido
			if(Singleton<VFXManager>.Instance != null)
			{
				Singleton<VFXManager>.Instance.RegisterUITarget(this);
			}
		}

		private void OnDisable()
		{
			// Si ya existe el VFXManager le digo que no vaya a estar ahi para la proxima
			if(Singleton<VFXManager>.Instance != null)
			{
				Singleton<VFXManager>.Instance.UnregisterUITarget(this);
			}
		}
	}
}
