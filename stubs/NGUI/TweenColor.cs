// Stand-in for the NGUI UI library: tweens a widget's colour from `from` to `to`. The widget is
// the one on the tween's object, or else the first one under it.
using UnityEngine;

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    protected override void Apply(float factor)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget == null)
        {
            widget = GetComponentInChildren<UIWidget>();
        }
        if (widget != null)
        {
            widget.color = Color.Lerp(from, to, factor);
        }
    }
}
