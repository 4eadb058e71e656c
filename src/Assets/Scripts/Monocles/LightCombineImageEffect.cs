/*
 * Runs this camera's finished image through CombineMaterial's shader into the destination each
 * frame.
 */
using UnityEngine;

public class LightCombineImageEffect : MonoBehaviour
{
    public Material CombineMaterial;

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, CombineMaterial);
    }
}
