/*
 * Copies the renderer's sorting layer name and order into public fields at Start, so they show in
 * the inspector.
 */
using UnityEngine;

public class SortLayerDebugger : MonoBehaviour
{
    public string SortLayer;

    public int SortOrder;

    // Use this for initialization
    private void Start()
    {
        SortLayer = GetComponent<Renderer>().sortingLayerName;
        SortOrder = GetComponent<Renderer>().sortingOrder;
    }
}
