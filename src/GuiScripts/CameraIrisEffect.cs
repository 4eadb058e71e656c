using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraIrisEffect : MonoBehaviour
{
    float _autoTime;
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

    private void CreateMesh()
    {
        if (this._mesh == null)
        {
            this._mesh = new Mesh();
            this._mesh.MarkDynamic();
        }
        else
        {
            this._mesh = this.Filter.mesh;
            this._mesh.Clear();
        }

        float num = 360f / (float)this.NumSlices;
        int num2 = this.NumSlices + 1;
        this._verts = new Vector3[num2 * 4];
        Color[] colors = new Color[num2 * 4];
        Vector3[] normals = new Vector3[num2 * 4];
        Vector2[] array = new Vector2[num2 * 4];
        int[] triangles = new int[num2 * 6];
        int num3 = 0;
        int num4 = 0;
        this._rays = new Ray[num2 + 1];
        this._distances = new float[num2 + 1];
        for (int i = 0; i < num2; i++)
        {
            float d = (float)i * num;
            Vector3 vector = new Vector3(Mathf.Cos(d * 3.14159274f / 180f), Mathf.Sin(d * 3.14159274f / 180f));
            Ray ray = new Ray(Vector3.zero, vector);

            float t = 0;
            ScreenBounds.IntersectRay(ray, out t);

            this._rays[i] = ray;
            this._distances[i] = t;

            this._verts[num3 + 0] = ray.GetPoint(t);
            this._verts[num3 + num2 * 2] = Vector3.zero;
            vector = new Vector3(Mathf.Cos((d + num) * 3.14159274f / 180f), Mathf.Sin((d + num) * 3.14159274f / 180f));
            ray = new Ray(Vector3.zero, vector);
            t = 0;

            ScreenBounds.IntersectRay(ray, out t);

            this._rays[i + 1] = ray;
            this._distances[i + 1] = t;

            this._verts[num3 + 1] = ray.GetPoint(t);
            this._verts[num3 + num2 * 2 + 1] = Vector3.zero;
            triangles[num4 + 2] = num3 + 0;
            triangles[num4 + 1] = num3 + 1;
            triangles[num4] = num3 + num2 * 2 + 1;
            triangles[num4 + 5] = num3 + 0;
            triangles[num4 + 4] = num3 + num2 * 2 + 1;
            triangles[num4 + 3] = num3 + num2 * 2 + 0;
            num3 += 2;
            num4 += 6;
        }

        for (int j = 0; j < colors.Length; j++)
        {
            colors[j] = Color.black;
            normals[j] = new Vector3(0, 0, -1);
            array[j] = Vector2.zero;
        }

        this._mesh.vertices = this._verts;
        this._mesh.colors = colors;
        this._mesh.normals = normals;
        this._mesh.uv = array;
        this._mesh.triangles = triangles;
        this.Filter.mesh = this._mesh;
    }

    private void UpdateIris()
    {
        int num = this.NumSlices + 1;
        int num2 = num * 2;
        float num3 = ScreenBounds.extents.x * (float)this.Percentage;
        for (int i = 0; i < num; i++)
        {
            float t = this._distances[i];
            float num5 = Mathf.Min(Mathf.Abs(t), num3);
            t = num5 * Mathf.Sign(t);
            this._verts[num2 + 0] = this._rays[i + 0].GetPoint(t);
            t = this._distances[i + 1];
            num5 = Mathf.Min(Mathf.Abs(t), num3);
            t = num5 * Mathf.Sign(t);
            this._verts[num2 + 1] = this._rays[i + 1].GetPoint(t);
            num2 += 2;
        }

        this._mesh.vertices = this._verts;
    }

    public void TransitionOut()
    {
        StartCoroutine(DoTransitionOut());
    }

    public void SetExplicitPercentage(float perc, bool inTransition)
    {
        AnimationCurve crv = (inTransition) ? IrisIn : IrisOut;
        Percentage = crv.Evaluate(perc);
        UpdateIris();
    }

    public IEnumerator DoTransitionOut()
    {
        float duration = IrisOut.keys[IrisOut.keys.Length - 1].time;
        float time = 0;
        while (time < duration)
        {
            Percentage = IrisOut.Evaluate(time);
            this.UpdateIris();
            time += Time.deltaTime;
            yield return null;
        }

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
