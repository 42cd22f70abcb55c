// Stand-in for the NGUI UI library: a panel that draws the widgets under it. It holds its alpha
// and its clipping rectangle.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    private float _alpha = 1f;
    private Vector4 _clipRange = Vector4.zero;

    /// <summary>
    /// The panel's opacity, kept between 0 and 1; 1 by default.
    /// </summary>
    public float alpha
    {
        get
        {
            return _alpha;
        }
        set
        {
            _alpha = Mathf.Clamp01(value);
        }
    }

    /// <summary>
    /// The clipping rectangle: x and y are its centre, z and w its width and height.
    /// </summary>
    public Vector4 clipRange
    {
        get
        {
            return _clipRange;
        }
        set
        {
            _clipRange = value;
        }
    }

    /// <summary>
    /// Rebuilds the panel's draw calls. Nothing is drawn here, so there is nothing to rebuild.
    /// </summary>
    public void Refresh()
    {
    }
}
