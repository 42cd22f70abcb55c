// Stand-in for the NGUI UI library: tweens the object's local rotation between two sets of Euler
// angles (degrees), so from (0,0,0) to (0,0,360) makes one full turn.
using UnityEngine;

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void Apply(float factor)
    {
        transform.localRotation = Quaternion.Euler(from * (1f - factor) + to * factor);
    }
}
