/*
 * Draws a black mesh that covers the screen except for a circular hole whose radius can be
 * animated, for iris transitions. CreateMesh builds the mesh once in Start and caches the ray
 * directions, the edge distances and the vertex array. UpdateIris then moves only the inner ring
 * of vertices and uploads them again. The coroutines and SetExplicitPercentage set Percentage from
 * a curve and call UpdateIris, so they must not run before Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraIrisEffect : MonoBehaviour
{
    float _autoTime;
    /// <summary>
    /// Distance along the matching entry of _rays to the edge of ScreenBounds, as IntersectRay
    /// returned it.
    /// </summary>
    float[] _distances;
    Mesh _mesh;
    Ray[] _rays;
    Vector3[] _verts;
    public MeshFilter Filter;

    public AnimationCurve IrisIn;
    public AnimationCurve IrisOut;
    public int NumSlices;
    [Range(0, 1)]
    public float Percentage;
    public bool RecreateMesh;
    public MeshRenderer Renderer;
    public Bounds ScreenBounds;

    private void Start()
    {
        this.CreateMesh();
    }

    /// <summary>
    /// Each slice is a quad with two outer points on the screen bounds and two inner points that
    /// start at the origin, so at first the whole screen is covered.
    /// </summary>
    private void CreateMesh()
    {
        if (this._mesh == null)
        {
            this._mesh = new Mesh();
            this._mesh.MarkDynamic();
        }
        else
        {
            // When the mesh already exists, the mesh on the filter is cleared and reused so the
            // new arrays can replace its old ones.
            this._mesh = this.Filter.mesh;
            this._mesh.Clear();
        }

        float sliceAngle = 360f / this.NumSlices;
        // One more slice than NumSlices is built, so the last one overlaps the first past 360
        // degrees. With NumSlices 4 the slices are 90 degrees wide, there are 5 of them and 20
        // vertices: outer 0-9 and inner 10-19.
        int sliceCount = this.NumSlices + 1;
        this._verts = new Vector3[sliceCount * 4];
        Color[] colors = new Color[sliceCount * 4];
        Vector3[] normals = new Vector3[sliceCount * 4];
        Vector2[] uvs = new Vector2[sliceCount * 4];
        int[] triangles = new int[sliceCount * 6];
        int vertIndex = 0;
        int triIndex = 0;
        this._rays = new Ray[sliceCount + 1];
        this._distances = new float[sliceCount + 1];
        for (int i = 0; i < sliceCount; i++)
        {
            float angle = i * sliceAngle;
            Vector3 direction = new Vector3(Mathf.Cos(angle * Mathf.PI / 180f), Mathf.Sin(angle * Mathf.PI / 180f));
            Ray ray = new Ray(Vector3.zero, direction);

            float t = 0;
            ScreenBounds.IntersectRay(ray, out t);

            this._rays[i] = ray;
            this._distances[i] = t;

            this._verts[vertIndex + 0] = ray.GetPoint(t);
            this._verts[vertIndex + sliceCount * 2] = Vector3.zero;
            direction = new Vector3(Mathf.Cos((angle + sliceAngle) * Mathf.PI / 180f), Mathf.Sin((angle + sliceAngle) * Mathf.PI / 180f));
            ray = new Ray(Vector3.zero, direction);
            t = 0;

            ScreenBounds.IntersectRay(ray, out t);

            this._rays[i + 1] = ray;
            this._distances[i + 1] = t;

            this._verts[vertIndex + 1] = ray.GetPoint(t);
            this._verts[vertIndex + sliceCount * 2 + 1] = Vector3.zero;
            // The first triangle is inner 1, outer 1, outer 0 and the second is inner 0, inner 1,
            // outer 0, which closes the quad between the outer and inner edges.
            triangles[triIndex + 2] = vertIndex + 0;
            triangles[triIndex + 1] = vertIndex + 1;
            triangles[triIndex] = vertIndex + sliceCount * 2 + 1;
            triangles[triIndex + 5] = vertIndex + 0;
            triangles[triIndex + 4] = vertIndex + sliceCount * 2 + 1;
            triangles[triIndex + 3] = vertIndex + sliceCount * 2 + 0;
            vertIndex += 2;
            triIndex += 6;
        }

        for (int j = 0; j < colors.Length; j++)
        {
            colors[j] = Color.black;
            normals[j] = new Vector3(0, 0, -1);
            uvs[j] = Vector2.zero;
        }

        this._mesh.vertices = this._verts;
        this._mesh.colors = colors;
        this._mesh.normals = normals;
        this._mesh.uv = uvs;
        this._mesh.triangles = triangles;
        this.Filter.mesh = this._mesh;
    }

    /// <summary>
    /// Pushes each inner vertex out along its ray to the radius, but never past the screen edge, so
    /// the hole grows with Percentage while the outer edge stays fixed.
    /// </summary>
    private void UpdateIris()
    {
        int sliceCount = this.NumSlices + 1;
        int vertIndex = sliceCount * 2;
        // With extents.x 10 and Percentage 0.5 the hole radius is 5; at 0 all inner points stay at
        // the origin.
        float radius = ScreenBounds.extents.x * this.Percentage;
        for (int i = 0; i < sliceCount; i++)
        {
            float t = this._distances[i];
            float distance = Mathf.Min(Mathf.Abs(t), radius);
            // Keeps the sign of the stored distance, so the inner point lies on the same side as
            // its edge point.
            t = distance * Mathf.Sign(t);
            this._verts[vertIndex + 0] = this._rays[i + 0].GetPoint(t);
            t = this._distances[i + 1];
            distance = Mathf.Min(Mathf.Abs(t), radius);
            t = distance * Mathf.Sign(t);
            this._verts[vertIndex + 1] = this._rays[i + 1].GetPoint(t);
            vertIndex += 2;
        }

        this._mesh.vertices = this._verts;
    }

    public void TransitionOut()
    {
        StartCoroutine(DoTransitionOut());
    }

    public void SetExplicitPercentage(float perc, bool inTransition)
    {
        // perc is the time fed into the curve, not the resulting percentage.
        AnimationCurve crv = (inTransition) ? IrisIn : IrisOut;
        Percentage = crv.Evaluate(perc);
        UpdateIris();
    }

    public IEnumerator DoTransitionOut()
    {
        // The run ends at the time of the last key, so the curve needs at least one key.
        float duration = IrisOut.keys[IrisOut.keys.Length - 1].time;
        float time = 0;
        while (time < duration)
        {
            Percentage = IrisOut.Evaluate(time);
            this.UpdateIris();
            time += Time.deltaTime;
            yield return null;
        }

        // The loop stops before it reaches the end time, so this sets the curve's final value.
        Percentage = IrisOut.Evaluate(duration);
        UpdateIris();
    }

    public void TransitionIn()
    {
        StartCoroutine(DoTransitionIn());
    }

    public IEnumerator DoTransitionIn()
    {
        float duration = IrisIn.keys[IrisIn.keys.Length - 1].time;
        float time = 0;
        while (time < duration)
        {
            Percentage = IrisIn.Evaluate(time);
            this.UpdateIris();
            time += Time.deltaTime;
            yield return null;
        }

        Percentage = IrisIn.Evaluate(duration);
        UpdateIris();
    }
}
