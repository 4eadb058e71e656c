/*
 * On start, copies one sorting layer and sort order onto every listed renderer and onto each
 * listed particle system's renderer, so they draw together.
 */
using UnityEngine;

public class SetRenderPriority : MonoBehaviour {

	public ParticleSystem[] Particles;
	public Renderer[] Renderers;
	public string SortingLayer;
	public int SortOrder;

	// Use this for initialization
	void Start () {

		foreach (Renderer r in Renderers) {
			r.sortingLayerName = SortingLayer;
			r.sortingOrder = SortOrder;
		}

		foreach (ParticleSystem p in Particles) {
			p.GetComponent<Renderer> ().sortingLayerName = SortingLayer;
			p.GetComponent<Renderer> ().sortingOrder = SortOrder;
		}
	}
}
