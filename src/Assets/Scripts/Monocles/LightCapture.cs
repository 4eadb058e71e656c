/*
 * Gives LightCamera a render texture 1/DivisionFactor of the screen size, published to shaders as
 * the global _mmLightTex, and rebuilds it whenever the screen size no longer matches. Each Update
 * also copies the main camera's field of view and a culling mask derived from its layers, moving
 * LightPlane and this object onto the matching layer. OnPreRender and OnPostRender, which run
 * around the render of the camera this component sits on, switch the global ambient light on and
 * back off.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
    public class LightCapture : MonoBehaviour
    {
        public Color AmbientLightColor;

        public float AmbientLightStrength;
        public int DivisionFactor = 8;
        public Camera LightCamera;

        public GameObject LightPlane;
        public Camera MainCamera;
        public RenderTexture RenderTexture;

        // Use this for initialization
        private void Start()
        {
            RecreateTextureIfNeeded();
        }

        private void RecreateTextureIfNeeded()
        {
            var shouldRecreate = false;
            // Integer division: a 1920×1080 screen with DivisionFactor 8 expects 240×135.
            // DivisionFactor must not be zero.
            if (RenderTexture == null || !RenderTexture.IsCreated())
            {
                shouldRecreate = true;
            } else if (RenderTexture.width != Screen.width/DivisionFactor || RenderTexture.height != Screen.height/DivisionFactor)
            {
                shouldRecreate = true;
            }

            var needsDestruction = shouldRecreate && RenderTexture != null;
            if (needsDestruction)
            {
                Destroy(RenderTexture);
            }
            if (shouldRecreate)
            {
                RenderTexture = new RenderTexture(Screen.width/DivisionFactor, Screen.height/DivisionFactor, 32, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
                RenderTexture.name = "Light Texture";
                RenderTexture.anisoLevel = 0;
                RenderTexture.filterMode = FilterMode.Point;
                // This is a global quality setting and affects every texture, not just this one.
                Texture.anisotropicFiltering = AnisotropicFiltering.Disable;
                LightCamera.targetTexture = RenderTexture;
                Shader.SetGlobalTexture("_mmLightTex", RenderTexture);
            }
        }

        // Update is called once per frame
        private void Update()
        {
            RecreateTextureIfNeeded();

            // Update Light culling mask to be the shifted up version of the main camera.
            var playCullingMask = 15872;
            LightCamera.fieldOfView = MainCamera.fieldOfView;
            long cullingMask = MainCamera.cullingMask;
            // Keeps only the main camera's layers that are in the fixed mask, then moves each up
            // five layers; the early return skips relayering when nothing changed.
            cullingMask &= playCullingMask;
            cullingMask <<= 5;
            var targetCullingMask = LightCamera.cullingMask;
            if (cullingMask == targetCullingMask)
            {
                return;
            }
            LightCamera.cullingMask = (int) cullingMask;

            var layerId = 0;
            // Finds the highest set bit: a mask of 1 << 14 leaves layerId 14, and an empty mask
            // gives 0.
            while (cullingMask > 1)
            {
                layerId++;
                cullingMask >>= 1;
            }

            // Also make the light plane layer match the light camera
            GameObjectExtensions.SetLayer(LightPlane, layerId, true);
            GameObjectExtensions.SetLayer(gameObject, layerId, true);
        }

        private void OnPreRender()
        {
            RenderSettings.ambientLight = AmbientLightColor;
            RenderSettings.ambientIntensity = AmbientLightStrength;
        }

        private void OnPostRender()
        {
            // RenderSettings are global, so ambient is zeroed again for cameras rendering
            // afterwards.
            RenderSettings.ambientIntensity = 0.0f;
        }
    }
}
