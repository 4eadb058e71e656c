/*
 * Queues debug lines and wire boxes in a static list and draws them with immediate-mode GL. The
 * DrawLine and DrawBox overloads enqueue an item only while DebugDrawing is enabled and the item's
 * mask shares a bit with the global mask. DrawDebugShapes, called after a camera renders, draws
 * each queued item, subtracts the frame time from its life and removes it once its life is
 * negative. It also removes items whose mask misses the mask passed in.
 */
using System.Collections.Generic;

using UnityEngine;

public class DDraw
{
    /// <summary>
    /// The list is shared by every caller across frames. 1024 is only the starting capacity, and
    /// the list grows past it.
    /// </summary>
    private static readonly List<DebugDrawItem> _items = new List<DebugDrawItem>(1024);
    private static Material _mat;

    private static Material GetMaterial()
    {
        // The material is fetched from the catalog on first use and cached after that.
        if (_mat == null)
        {
            _mat = MaterialCatalog.GetMaterial("debug-draw-material");
        }

        return _mat;
    }

    public static void DrawLine(Vector3 start, Vector3 end)
    {
        DrawLine(start, end, Color.white, 0.0f, true, 0xFFFFFFFF);
    }

    public static void DrawLine(Vector3 start, Vector3 end, Color color)
    {
        DrawLine(start, end, color, 0.0f, true, 0xFFFFFFFF);
    }

    public static void DrawLine(Vector3 start, Vector3 end, Color color, uint mask)
    {
        DrawLine(start, end, color, 0.0f, true, mask);
    }

    public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest, uint mask)
    {
        // Filtering happens when an item is enqueued, so nothing is stored while drawing is
        // disabled.
        if (!DebugDrawing.Enabled || (DebugDrawing.Mask & mask) == 0)
            return;

        var item = new DebugDrawItem();
        item.Shape = DebugDrawShape.Line;
        item.Color = color;

        item.LineStart = start;
        item.LineEnd = end;

        // A duration of 0 means the item is drawn on one pass and removed in the same pass, as
        // long as the frame time is positive.
        item.Life = duration;
        item.Mask = mask;

        _items.Add(item);
    }

    public static void DrawBox(Vector3 center)
    {
        DrawBox(center, Color.white);
    }

    public static void DrawBox(Vector3 center, Color color)
    {
        DrawBox(center, Vector3.one, color, 0.0f, true, 0xFFFFFFFF);
    }

    public static void DrawBox(Vector3 center, Color color, uint mask)
    {
        DrawBox(center, Vector3.one, color, 0.0f, true, mask);
    }

    /// <summary>
    /// Despite its name, extents is the full box size, which is halved below. The defaults draw a
    /// unit cube.
    /// </summary>
    public static void DrawBox(Vector3 center, Vector3 extents, Color color, float duration = 0.0f, bool depthTest = true, uint mask = 0xFFFFFFFF)
    {
        if (!DebugDrawing.Enabled || (DebugDrawing.Mask & mask) == 0)
            return;

        var item = new DebugDrawItem();
        item.Shape = DebugDrawShape.Box;
        item.Color = color;

        item.Life = duration;
        item.Mask = mask;

        item.BoxCenter = center;
        item.BoxDimensions = extents;

        // Example: center at the origin with extents (2,2,2) puts every corner at ±1 on each axis.
        Vector3 ext = extents / 2;

        // Corners are computed once at enqueue time. The top face is at +z and the bottom at -z,
        // each ordered around its face so consecutive corners form edges.
        item._boxTop = new Vector3[4];
        item._boxTop[0] = new Vector3(center.x - ext.x, center.y + ext.y, center.z + ext.z);
        item._boxTop[1] = new Vector3(center.x + ext.x, center.y + ext.y, center.z + ext.z);
        item._boxTop[2] = new Vector3(center.x + ext.x, center.y - ext.y, center.z + ext.z);
        item._boxTop[3] = new Vector3(center.x - ext.x, center.y - ext.y, center.z + ext.z);

        item._boxBottom = new Vector3[4];
        item._boxBottom[0] = new Vector3(center.x - ext.x, center.y + ext.y, center.z - ext.z);
        item._boxBottom[1] = new Vector3(center.x + ext.x, center.y + ext.y, center.z - ext.z);
        item._boxBottom[2] = new Vector3(center.x + ext.x, center.y - ext.y, center.z - ext.z);
        item._boxBottom[3] = new Vector3(center.x - ext.x, center.y - ext.y, center.z - ext.z);

        _items.Add(item);
    }

    public static void DrawDebugShapes(float delta, uint mask)
    {
        // Iterating backwards lets RemoveAt run without skipping the next item.
        for (int i = _items.Count - 1; i >= 0; i--)
        {
            DebugDrawItem item = _items[i];
            // Items masked out by the current mask are discarded rather than kept for later.
            if ((item.Mask & mask) == 0)
            {
                _items.RemoveAt(i);
                continue;
            }

            switch (item.Shape)
            {
                case DebugDrawShape.Line:
                    DrawLine(item);
                    break;
                case DebugDrawShape.Box:
                    DrawBox(item);
                    break;
            }

            // Update the lifetime
            item.Life -= delta;
            // DebugDrawItem is a class, so the decrement changes the stored item and carries into
            // the next frame.
            if (item.Life < 0)
            {
                _items.RemoveAt(i);
            }
        }
    }

    private static void DrawLine(DebugDrawItem item)
    {
        // The material pass must be set before GL.Begin so the lines use it.
        GetMaterial().SetPass(0);

        GL.PushMatrix();
        GL.Begin(GL.LINES);
        {
            GL.Color(item.Color);

            GL.Vertex(item.LineStart);
            GL.Vertex(item.LineEnd);
        }
        GL.End();
        GL.PopMatrix();
    }

    private static void DrawBox(DebugDrawItem item)
    {
        GetMaterial().SetPass(0);

        GL.PushMatrix();
        GL.Begin(GL.LINES);
        {
            // GL.LINES takes vertices in pairs, so the 24 vertices below draw the box's 12 edges.
            GL.Color(item.Color);

            // Top
            GL.Vertex(item._boxTop[0]);
            GL.Vertex(item._boxTop[1]);

            GL.Vertex(item._boxTop[1]);
            GL.Vertex(item._boxTop[2]);

            GL.Vertex(item._boxTop[2]);
            GL.Vertex(item._boxTop[3]);

            GL.Vertex(item._boxTop[3]);
            GL.Vertex(item._boxTop[0]);

            // Bottom
            GL.Vertex(item._boxBottom[0]);
            GL.Vertex(item._boxBottom[1]);

            GL.Vertex(item._boxBottom[1]);
            GL.Vertex(item._boxBottom[2]);

            GL.Vertex(item._boxBottom[2]);
            GL.Vertex(item._boxBottom[3]);

            GL.Vertex(item._boxBottom[3]);
            GL.Vertex(item._boxBottom[0]);

            // Sides
            GL.Vertex(item._boxTop[0]);
            GL.Vertex(item._boxBottom[0]);
            GL.Vertex(item._boxTop[1]);
            GL.Vertex(item._boxBottom[1]);
            GL.Vertex(item._boxTop[2]);
            GL.Vertex(item._boxBottom[2]);
            GL.Vertex(item._boxTop[3]);
            GL.Vertex(item._boxBottom[3]);
        }
        GL.End();
        GL.PopMatrix();
    }

    /// <summary>
    /// Line items use only LineStart and LineEnd, and box items use only the corner arrays. Both
    /// use Color, Life and Mask.
    /// </summary>
    public class DebugDrawItem
    {
        public Vector3[] _boxBottom;
        public Vector3[] _boxTop;
        public Vector3 BoxCenter;
        public Vector3 BoxDimensions;

        public Color Color;

        public float Life;

        public Vector3 LineEnd;
        public Vector3 LineStart;
        public uint Mask;

        public DebugDrawShape Shape;
    }

    /// <summary>
    /// These are bit flags meant to be OR-ed into the mask arguments.
    /// </summary>
    public class DebugFlags
    {
        public const uint Player = 1u << 0;
        public const uint Enemy = 1u << 1;
    }

    public enum DebugDrawShape
    {
        Line = 0,
        Box = 1
    }
}
