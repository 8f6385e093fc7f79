/*
 * Wraps one particle system as a pooled visual effect that remembers its preset id and the pool
 * that owns it. Init must run before any other member, because it caches the child particle system
 * that the loop and alive queries and the play and stop calls all read. Activate starts playback,
 * and Deactivate wipes live particles before stopping so the effect vanishes at once. The
 * inspector fields hold path deviation, timing and repeat settings for the effect.
 */
using UnityEngine;

namespace ParticleVFX
{
    public class VFX : MonoBehaviour
    {
        // Preset Ids
        public enum VFXId
        {
            Unassigned = 0,

            // Currencies
            SoftCurrency = 1,
            HardCurrency = 2,

            // Generic score
            GenericScoreTransfer = 10,
            GenericScoreReward = 11,

            // Other
            GlobalEnergySource = 20,
            GlobalEnergyTarget = 21
        }

        // Runtime data
        private VFXId _vfxType;

        private VFXPool _parentPool;

        private ParticleSystem _particleSystem;

        [Header("Misc Animation")]
        [Tooltip("Deviation from the A->B trayectory")]
        public float Eccentricity;

        [Header("Animation Parameters")]
        public float AnimationLenght = 1;
        public float DeactivationTime = 1;

        [Header("Repetition")]
        public int RepeatTimes = 1;
        public float RepeatWaitTime = 0.1f;

        public VFXId VfxId
        {
            get
            {
                return _vfxType;
            }
        }

        public bool IsLoopVFX
        {
            get
            {
                return _particleSystem.main.loop;
            }
        }

        public bool IsAlive
        {
            get
            {
                return _particleSystem.IsAlive();
            }
        }

        public void Init(VFXId type, VFXPool parentPool)
        {
            _vfxType = type;
            _parentPool = parentPool;
            // Passing true also finds a particle system on an inactive child, so an effect can be
            // set up while its object is disabled.
            _particleSystem = GetComponentInChildren<ParticleSystem>(true);
        }

        public void Activate()
        {
            _particleSystem.Play();
        }

        public void Deactivate()
        {
            // Works like a "force stop".
            _particleSystem.Clear();
            // Stop comes after Clear; Stop alone would let particles already emitted live out
            // their lifetime.
            _particleSystem.Stop();
        }
    }
}
