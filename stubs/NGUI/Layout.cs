// Stand-in for the NGUI Unity add-on: panels, grids, scroll views, text lists, tweeners and NGUITools. They hold their state and lay out or draw nothing.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public Vector2 clipOffset;
}

public class UIGrid : MonoBehaviour
{
    public bool repositionNow;
}

public class UIScrollView : MonoBehaviour
{
    public void ResetPosition()
    {
    }
}

public class UICenterOnChild : MonoBehaviour
{
    public void CenterOn(Transform target)
    {
    }
}

public class UITextList : MonoBehaviour
{
    public List<string> paragraphs = new List<string>();

    public void Clear()
    {
        paragraphs.Clear();
    }

    public void Add(string text)
    {
        paragraphs.Add(text);
    }
}

public class UITweener : MonoBehaviour
{
    public float duration = 1f;
    public float tweenFactor;

    public void ResetToBeginning()
    {
        tweenFactor = 0f;
    }

    public void PlayForward()
    {
        enabled = true;
    }

    void Update()
    {
        tweenFactor = duration > 0f ? Mathf.Min(1f, tweenFactor + Time.deltaTime / duration) : 1f;
        if (tweenFactor >= 1f)
            enabled = false;
    }
}

public static class NGUITools
{
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        var go = Object.Instantiate(prefab);
        var t = go.transform;
        t.SetParent(parent.transform, false);
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
        return go;
    }

    public static Vector3[] GetWorldCorners(Camera cam, float depth)
    {
        return new[]
        {
            cam.ViewportToWorldPoint(new Vector3(0f, 0f, depth)),
            cam.ViewportToWorldPoint(new Vector3(0f, 1f, depth)),
            cam.ViewportToWorldPoint(new Vector3(1f, 1f, depth)),
            cam.ViewportToWorldPoint(new Vector3(1f, 0f, depth)),
        };
    }
}
