/*
 * Singleton that holds a reference to a scene camera.
 */
using UnityEngine;

namespace ParticleVFX
{
    public class VFXCameraToCopy : Singleton<VFXCameraToCopy>
    {
        public Camera CoreCamera;
    }
}
