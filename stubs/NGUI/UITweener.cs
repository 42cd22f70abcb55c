// Stand-in for the NGUI UI library: the base of the tweens. A tween moves a factor from 0 to 1
// (forward) or 1 to 0 (reverse) over its duration, frame by frame, after its delay; each frame it
// applies the eased factor to its target. At the end it calls onFinished, then sends
// callWhenFinished to eventReceiver, then disables itself.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    /// <summary>
    /// The easing curve applied to the factor.
    /// </summary>
    public enum Method
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut,
        BounceIn,
        BounceOut,
    }

    public delegate void OnFinished(UITweener tween);

    /// <summary>
    /// The easing curve; linear by default.
    /// </summary>
    public Method method = Method.Linear;

    /// <summary>
    /// Seconds the tween waits after it is started (played, reset, begun or added) before it
    /// moves.
    /// </summary>
    public float delay = 0f;

    /// <summary>
    /// Seconds from one end to the other; 0 or less jumps straight to the end.
    /// </summary>
    public float duration = 1f;

    /// <summary>
    /// Called with this tween when it reaches its end.
    /// </summary>
    public OnFinished onFinished;

    /// <summary>
    /// Receives callWhenFinished (with this tween as the argument) when the tween reaches its end.
    /// </summary>
    public GameObject eventReceiver;

    public string callWhenFinished;

    private float _factor;
    private bool _forward = true;
    private float _elapsed;
    private int _playCount;

    /// <summary>
    /// Plays towards the end (true: from to to) or back towards the start (false), from wherever
    /// the tween is now, after the delay, and enables the tween.
    /// </summary>
    public void Play(bool forward)
    {
        _forward = forward;
        _elapsed = 0f;
        _playCount++;
        enabled = true;
    }

    /// <summary>
    /// Rewinds to the start: the factor goes back to 0 (the from value is applied), the
    /// direction to forward and the delay starts again. It does not enable the tween.
    /// </summary>
    public void Reset()
    {
        _factor = 0f;
        _forward = true;
        _elapsed = 0f;
        _playCount++;
        Apply(Ease(0f));
    }

    /// <summary>
    /// Adds a T to the object (or reuses the one it has), sets its duration, resets it and enables
    /// it so that it plays forward from the start.
    /// </summary>
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T tween = Prepare<T>(go, duration);
        tween.Reset();
        tween.Restart();
        return tween;
    }

    /// <summary>
    /// Gets or adds the tween component for a Begin and sets its duration.
    /// </summary>
    protected static T Prepare<T>(GameObject go, float duration) where T : UITweener
    {
        T tween = go.GetComponent<T>();
        if (tween == null)
        {
            tween = go.AddComponent<T>();
        }
        tween.duration = duration;
        return tween;
    }

    /// <summary>
    /// Starts a begun tween: forward from the start. A tween with no duration is put at its end at
    /// once and stays disabled.
    /// </summary>
    protected void Restart()
    {
        _factor = 0f;
        _forward = true;
        _elapsed = 0f;
        _playCount++;
        if (duration <= 0f)
        {
            _factor = 1f;
            Apply(Ease(1f));
            enabled = false;
            return;
        }
        enabled = true;
    }

    /// <summary>
    /// Applies the tween's value for an eased factor (0 = from, 1 = to) to its target.
    /// </summary>
    protected abstract void Apply(float factor);

    private void Update()
    {
        float step = NGUIRealTime.DeltaTime;
        _elapsed += step;
        float active = _elapsed - delay;
        if (active <= 0f)
        {
            return;
        }
        if (active < step)
        {
            step = active;
        }

        if (duration <= 0f)
        {
            _factor = _forward ? 1f : 0f;
        }
        else
        {
            _factor += (_forward ? step : -step) / duration;
        }
        _factor = Mathf.Clamp01(_factor);
        Apply(Ease(_factor));

        bool atEnd = _forward ? _factor >= 1f : _factor <= 0f;
        if (atEnd)
        {
            Finish();
        }
    }

    private void Finish()
    {
        int playCount = _playCount;
        if (onFinished != null)
        {
            onFinished(this);
        }
        if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
        {
            eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
        }
        // A callback that played or reset this tween again keeps it running.
        if (playCount == _playCount)
        {
            enabled = false;
        }
    }

    private float Ease(float factor)
    {
        switch (method)
        {
            case Method.EaseIn:
                return 1f - Mathf.Sin((1f - factor) * Mathf.PI * 0.5f);
            case Method.EaseOut:
                return Mathf.Sin(factor * Mathf.PI * 0.5f);
            case Method.EaseInOut:
                return factor - Mathf.Sin(factor * Mathf.PI * 2f) / (Mathf.PI * 2f);
            case Method.BounceIn:
                return 1f - BounceOut(1f - factor);
            case Method.BounceOut:
                return BounceOut(factor);
            default:
                return factor;
        }
    }

    /// <summary>
    /// A ball dropped onto the end value: it reaches 1 at 36% of the time, then bounces three
    /// times, lower each time.
    /// </summary>
    private static float BounceOut(float t)
    {
        const float k = 7.5625f;
        const float d = 2.75f;
        if (t < 1f / d)
        {
            return k * t * t;
        }
        if (t < 2f / d)
        {
            t -= 1.5f / d;
            return k * t * t + 0.75f;
        }
        if (t < 2.5f / d)
        {
            t -= 2.25f / d;
            return k * t * t + 0.9375f;
        }
        t -= 2.625f / d;
        return k * t * t + 0.984375f;
    }
}
