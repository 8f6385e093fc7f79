/*
 * SceneModel carries the scene index passed along with a load request. SceneLightsBundle groups a
 * scene's lighting settings with a list of lights that SetActive switches together, skipping null
 * entries such as destroyed lights.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SceneManagement
{
    public class SceneModel
    {
        public SceneIndexEnum sceneIndex;
    }

    [System.Serializable]
    public class SceneLightsBundle
    {
        public bool SkipConfiguration;
        public Cubemap ReflectionCubemap;
        public Material SkyboxMaterial;
        public AmbientMode EnvironmentMode;
        public DefaultReflectionMode ReflectionMode;
        public List<Light> RegisteredLights = new List<Light>();

        public void SetActive(bool active)
        {
            foreach (Light light in RegisteredLights)
            {
                if (light != null)
                {
                    light.enabled = active;
                }
            }
        }

        /// <summary>
        /// Null entries count too, so this can be true when no light is left.
        /// </summary>
        public bool Any()
        {
            return RegisteredLights.Count > 0;
        }
    }
}
