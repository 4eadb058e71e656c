/*
 * Snaps the camera each late update onto a grid of Step units plus SubPixelOffset. For example, x
 * 1.70 with Step 1/16 floors to 27 steps, giving 1.6875 + 0.03125 = 1.71875.
 */
using UnityEngine;

public class CameraSnap : MonoBehaviour
{
    public float Step = 1.0f / 16;
    public float SubPixelOffset = 1.0f / 32;
    private void LateUpdate() {
        Vector3 pos = transform.position;
        float val = Mathf.Floor(pos.x / Step);
        pos.x = val * Step + SubPixelOffset;
        val = Mathf.Floor(pos.y / Step);
        pos.y = val * Step + SubPixelOffset;
        transform.position = pos;
    }
}
