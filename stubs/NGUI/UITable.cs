// Stand-in for the NGUI UI library: lays out its children in a column, in the order of their
// names.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
    /// <summary>
    /// Space between two children, in pixels.
    /// </summary>
    private const float Padding = 10f;

    /// <summary>
    /// The object's direct children, sorted by name (a copy: destroying children while going
    /// through it is safe).
    /// </summary>
    public List<Transform> children
    {
        get
        {
            List<Transform> list = new List<Transform>();
            Transform t = transform;
            for (int i = 0; i < t.childCount; i++)
            {
                list.Add(t.GetChild(i));
            }
            list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
            return list;
        }
    }

    /// <summary>
    /// Places the active children one under the other, in name order, from the table's origin
    /// down: each child's top touches the previous child's bottom plus the padding. A child's
    /// height is that of the widgets under it (NGUIMath's bounds, in the table's space).
    /// </summary>
    public void Reposition()
    {
        float y = 0f;
        foreach (Transform child in children)
        {
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            child.localPosition = new Vector3(0f, y, child.localPosition.z);
            Bounds bounds = NGUIMath.CalculateRelativeBounds(transform, child);
            float top = bounds.max.y - y;
            float height = bounds.size.y;
            // Moves the child so that its top sits at y.
            child.localPosition = new Vector3(0f, y - top, child.localPosition.z);
            y -= height + Padding;
        }
    }
}
