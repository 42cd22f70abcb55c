// Stand-in for the NGUI UI library: the camera component that turns touches into messages. It
// holds which layers receive events and the touch being handled.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    /// <summary>
    /// A mouse or finger touch.
    /// </summary>
    public class MouseOrTouch
    {
        /// <summary>
        /// Screen position of the touch, in pixels.
        /// </summary>
        public Vector2 pos;
    }

    /// <summary>
    /// The touch whose message (OnPress, OnClick...) is being sent. Never null; tests move it by
    /// setting its pos.
    /// </summary>
    public static MouseOrTouch currentTouch = new MouseOrTouch();

    /// <summary>
    /// Layer mask of the objects that receive events (1 &lt;&lt; layer); all layers by default.
    /// </summary>
    public int eventReceiverMask = -1;
}
