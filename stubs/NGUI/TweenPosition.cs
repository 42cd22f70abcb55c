// Stand-in for the NGUI UI library: tweens the object's local position from `from` to `to`.
using UnityEngine;

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    /// <summary>
    /// The object's local position.
    /// </summary>
    public Vector3 position
    {
        get
        {
            return transform.localPosition;
        }
        set
        {
            transform.localPosition = value;
        }
    }

    /// <summary>
    /// Tweens the object's local position from where it is now to pos over duration seconds.
    /// </summary>
    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition tween = Prepare<TweenPosition>(go, duration);
        tween.from = tween.position;
        tween.to = pos;
        tween.Restart();
        return tween;
    }

    protected override void Apply(float factor)
    {
        position = from * (1f - factor) + to * factor;
    }
}
