// Stand-in for the NGUI UI library: springs a scrolled panel to a target position. While enabled
// it moves its object's local position towards target a little each frame, then snaps to it and
// disables itself. A UIPanel on the same object keeps its clipping window in place by moving its
// clipRange the other way.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    /// <summary>
    /// How fast the spring pulls: each second closes all but e^-Strength of the distance.
    /// </summary>
    private const float Strength = 10f;

    /// <summary>
    /// Distance under which the spring snaps to its target and stops.
    /// </summary>
    private const float SnapDistance = 0.5f;

    /// <summary>
    /// The local position the object is pulled to. It starts as the object's own position, so a
    /// spring enabled before a target is set stays put.
    /// </summary>
    public Vector3 target;

    void Awake()
    {
        target = transform.localPosition;
    }

    void Update()
    {
        Vector3 before = transform.localPosition;
        Vector3 after;
        if ((target - before).magnitude <= SnapDistance)
        {
            after = target;
        }
        else
        {
            float pull = 1f - Mathf.Exp(-Strength * NGUIRealTime.DeltaTime);
            after = before + (target - before) * pull;
            if ((target - after).magnitude <= SnapDistance)
            {
                after = target;
            }
        }
        transform.localPosition = after;

        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            Vector3 moved = after - before;
            Vector4 clip = panel.clipRange;
            panel.clipRange = new Vector4(clip.x - moved.x, clip.y - moved.y, clip.z, clip.w);
        }

        if (after == target)
        {
            enabled = false;
        }
    }
}
