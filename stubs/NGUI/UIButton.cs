// Stand-in for the NGUI UI library: a button that tints its widget. It holds whether it takes
// clicks and the colour it shows when enabled; a disabled button shows grey.
using UnityEngine;

public class UIButton : MonoBehaviour
{
    private static readonly Color DisabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    private bool _isEnabled = true;
    private bool _hasDefaultColor;
    private Color _defaultColor = Color.white;

    /// <summary>
    /// The colour of the button's widget while enabled: until set, the colour the widget had when
    /// the button first needed it (white with no widget). Setting it does not repaint;
    /// UpdateColor does.
    /// </summary>
    public Color defaultColor
    {
        get
        {
            if (!_hasDefaultColor)
            {
                UIWidget widget = TargetWidget();
                if (widget != null)
                {
                    _defaultColor = widget.color;
                }
                _hasDefaultColor = true;
            }
            return _defaultColor;
        }
        set
        {
            _defaultColor = value;
            _hasDefaultColor = true;
        }
    }

    /// <summary>
    /// Whether the button takes clicks (a UIButtonMessage on the same object sends nothing while
    /// it is false). Setting it repaints the widget.
    /// </summary>
    public bool isEnabled
    {
        get
        {
            return _isEnabled;
        }
        set
        {
            _isEnabled = value;
            UpdateColor(value, false);
        }
    }

    /// <summary>
    /// Paints the button's widget (the one on its object, else the first one under it) with
    /// defaultColor when shouldBeEnabled, grey otherwise. Nothing is animated, so immediate
    /// changes nothing.
    /// </summary>
    public void UpdateColor(bool shouldBeEnabled, bool immediate)
    {
        Color enabledColor = defaultColor;
        UIWidget widget = TargetWidget();
        if (widget != null)
        {
            widget.color = shouldBeEnabled ? enabledColor : DisabledColor;
        }
    }

    private UIWidget TargetWidget()
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget == null)
        {
            widget = GetComponentInChildren<UIWidget>();
        }
        return widget;
    }
}
