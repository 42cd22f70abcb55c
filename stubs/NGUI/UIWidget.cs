// Stand-in for the NGUI UI library: the base of every widget (label, sprite, texture). It holds
// the colour, alpha, depth, pivot and panel that the game sets and reads back.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    /// <summary>
    /// The point of the widget that its transform's position stands for.
    /// </summary>
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    private Color _color = Color.white;
    private int _depth;
    private Pivot _pivot = Pivot.Center;
    private UIPanel _panel;

    /// <summary>
    /// The tint of the widget; white by default.
    /// </summary>
    public Color color
    {
        get
        {
            return _color;
        }
        set
        {
            _color = value;
        }
    }

    /// <summary>
    /// The alpha part of the colour.
    /// </summary>
    public float alpha
    {
        get
        {
            return _color.a;
        }
        set
        {
            Color c = _color;
            c.a = value;
            _color = c;
        }
    }

    /// <summary>
    /// Drawing order among the widgets of a panel; a higher depth draws on top.
    /// </summary>
    public int depth
    {
        get
        {
            return _depth;
        }
        set
        {
            _depth = value;
        }
    }

    public Pivot pivot
    {
        get
        {
            return _pivot;
        }
        set
        {
            _pivot = value;
        }
    }

    /// <summary>
    /// The panel that draws the widget: the one set explicitly, otherwise the nearest UIPanel on
    /// this object or one of its parents (null when there is none).
    /// </summary>
    public UIPanel panel
    {
        get
        {
            if (_panel != null)
            {
                return _panel;
            }
            Transform t = transform;
            while (t != null)
            {
                UIPanel p = t.GetComponent<UIPanel>();
                if (p != null)
                {
                    return p;
                }
                t = t.parent;
            }
            return null;
        }
        set
        {
            _panel = value;
        }
    }

    public Transform cachedTransform
    {
        get
        {
            return transform;
        }
    }

    /// <summary>
    /// The widget's size before its transform's scale is applied. A sprite or texture is one unit
    /// square (its localScale is its size in pixels); a label overrides this with its text size.
    /// </summary>
    public virtual Vector2 relativeSize
    {
        get
        {
            return Vector2.one;
        }
    }

    /// <summary>
    /// The offset of the widget's rectangle from its pivot, in relative units: the rectangle spans
    /// offset .. offset + relativeSize, with y pointing up.
    /// </summary>
    internal Vector2 PivotOffset(Vector2 size)
    {
        float x;
        float y;
        switch (_pivot)
        {
            case Pivot.TopLeft:
            case Pivot.Left:
            case Pivot.BottomLeft:
                x = 0f;
                break;
            case Pivot.TopRight:
            case Pivot.Right:
            case Pivot.BottomRight:
                x = -size.x;
                break;
            default:
                x = -size.x * 0.5f;
                break;
        }
        switch (_pivot)
        {
            case Pivot.TopLeft:
            case Pivot.Top:
            case Pivot.TopRight:
                y = -size.y;
                break;
            case Pivot.BottomLeft:
            case Pivot.Bottom:
            case Pivot.BottomRight:
                y = 0f;
                break;
            default:
                y = -size.y * 0.5f;
                break;
        }
        return new Vector2(x, y);
    }
}
