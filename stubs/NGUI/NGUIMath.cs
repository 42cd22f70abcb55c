// Stand-in for the NGUI UI library: the bounds of the widgets under a transform. A widget's
// rectangle is relativeSize units placed by its pivot, scaled and placed by the transforms from
// the widget up.
using UnityEngine;

public static class NGUIMath
{
    /// <summary>
    /// The world-space box around every active, enabled widget on trans and under it. With no
    /// widget it is an empty box at trans's world position.
    /// </summary>
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        return CalculateRelativeBounds(null, trans);
    }

    /// <summary>
    /// The box around the widgets under content, in root's space (world space when root is null
    /// or not one of content's parents).
    /// </summary>
    internal static Bounds CalculateRelativeBounds(Transform root, Transform content)
    {
        bool any = false;
        Bounds bounds = new Bounds(ToSpace(root, content, Vector3.zero), Vector3.zero);
        UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>();
        foreach (UIWidget widget in widgets)
        {
            if (!widget.enabled)
            {
                continue;
            }
            Vector2 size = widget.relativeSize;
            Vector2 offset = widget.PivotOffset(size);
            Vector3[] corners =
            {
                new Vector3(offset.x, offset.y, 0f),
                new Vector3(offset.x + size.x, offset.y, 0f),
                new Vector3(offset.x, offset.y + size.y, 0f),
                new Vector3(offset.x + size.x, offset.y + size.y, 0f),
            };
            foreach (Vector3 corner in corners)
            {
                Vector3 p = ToSpace(root, widget.transform, corner);
                if (!any)
                {
                    bounds = new Bounds(p, Vector3.zero);
                    any = true;
                }
                else
                {
                    bounds.Encapsulate(p);
                }
            }
        }
        return bounds;
    }

    /// <summary>
    /// Carries a point from t's local space up through t and its parents, stopping below root.
    /// </summary>
    private static Vector3 ToSpace(Transform root, Transform t, Vector3 point)
    {
        while (t != null && t != root)
        {
            point = t.localRotation * Vector3.Scale(point, t.localScale) + t.localPosition;
            t = t.parent;
        }
        return point;
    }
}
