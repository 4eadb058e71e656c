/*
 * Shows LightCapture's render texture on Renderer, re-read every frame because LightCapture
 * replaces it when the screen size changes.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
    public class LightCaptureDebug : MonoBehaviour
    {
        public LightCapture LightCapture;
        public MeshRenderer Renderer;

        // Update is called once per frame
        private void Update()
        {
            var lightTex = LightCapture.RenderTexture;
            Renderer.material.mainTexture = lightTex;
        }
    }
}
