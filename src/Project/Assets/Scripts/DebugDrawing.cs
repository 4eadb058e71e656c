/*
 * A camera component that flushes DDraw's queued shapes after this camera renders. The static
 * Enabled and Mask values gate both enqueuing and drawing.
 */
using UnityEngine;


public class DebugDrawing : MonoBehaviour
{
    public static bool Enabled = false;
    public static uint Mask = uint.MaxValue;
    
    private void OnPostRender() {
        if (Enabled)
            DDraw.DrawDebugShapes(Time.deltaTime, Mask);
    }
}
