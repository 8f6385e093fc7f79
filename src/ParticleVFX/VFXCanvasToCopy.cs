/*
 * Singleton that holds references to a scene camera and canvas.
 */
using UnityEngine;

namespace ParticleVFX
{
    public class VFXCanvasToCopy : Singleton<VFXCanvasToCopy>
    {
        public Camera CoreCamera;

        public Canvas CoreCanvas;
    }
}
