using UnityEngine;

public class AnchorClipping : MonoBehaviour
{
    public UIWidget matcher;
    void Start()
    {
        UIPanel panel = GetComponent<UIPanel>();
        UIWidget.Pivot btournpivot = matcher.pivot;

        Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(matcher.transform);
        // The clip centre sits one matcher width right of the matcher's centre, with the same
        // width; the height is kept. This runs only once, at Start.
        panel.clipRange = new Vector4(bounds.center.x + bounds.size.x, bounds.center.y, bounds.size.x, panel.clipRange.w);
    }

}
