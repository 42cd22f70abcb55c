// Stand-in for the NGUI UI library: a panel the player drags to scroll. Nothing is dragged here.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
    /// <summary>
    /// Would pull the content back inside the panel's clipping area; the stand-in leaves it where
    /// it is and reports that nothing had to move.
    /// </summary>
    public bool RestrictWithinBounds(bool instant)
    {
        return false;
    }
}
