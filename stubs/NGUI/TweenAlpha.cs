// Stand-in for the NGUI UI library: tweens an alpha from `from` to `to`. The target is the widget
// on the tween's object, else the panel on it, else the first panel under it.
using UnityEngine;

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    /// <summary>
    /// Tweens the alpha of the object's widget or panel from its current value to alpha over
    /// duration seconds.
    /// </summary>
    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tween = Prepare<TweenAlpha>(go, duration);
        tween.from = tween.CurrentAlpha();
        tween.to = alpha;
        tween.Restart();
        return tween;
    }

    protected override void Apply(float factor)
    {
        float value = from + (to - from) * factor;
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.alpha = value;
            return;
        }
        UIPanel panel = TargetPanel();
        if (panel != null)
        {
            panel.alpha = value;
        }
    }

    private float CurrentAlpha()
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            return widget.alpha;
        }
        UIPanel panel = TargetPanel();
        return panel != null ? panel.alpha : 1f;
    }

    private UIPanel TargetPanel()
    {
        UIPanel panel = GetComponent<UIPanel>();
        if (panel == null)
        {
            panel = GetComponentInChildren<UIPanel>();
        }
        return panel;
    }
}
