// Stand-in for the NGUI UI library: tweens the object's local scale from `from` to `to`.
using UnityEngine;

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    /// <summary>
    /// Tweens the object's local scale from what it is now to scale over duration seconds.
    /// </summary>
    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale tween = Prepare<TweenScale>(go, duration);
        tween.from = go.transform.localScale;
        tween.to = scale;
        tween.Restart();
        return tween;
    }

    protected override void Apply(float factor)
    {
        transform.localScale = from * (1f - factor) + to * factor;
    }
}
