/*
 * While enabled, draws the camera image through EffectMaterial with the visibility texture bound.
 * Pressing V toggles it; when it is off, the image passes through unchanged.
 */
using UnityEngine;
using Alsatix.Monocles;

// This script calculates and renders the gradient.
public class VisibilityImageEffect : MonoBehaviour 
{
	public Material EffectMaterial;
	public bool Enabled;
	public RenderTexture VisibilityTexture;

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.V))
		{
			Enabled = !Enabled;
		}
	}

	void OnRenderImage(RenderTexture src, RenderTexture dst) 
	{
		if (!Enabled)
		{
			Graphics.Blit(src, dst);
			return;
		}

		if (EffectMaterial.GetTexture("_visTex") == null)
		{
			EffectMaterial.SetTexture("_visTex", VisibilityTexture);
		}

		Graphics.Blit(src, dst, EffectMaterial);
	}
}
