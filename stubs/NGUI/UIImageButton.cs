// Stand-in for the NGUI UI library: a button that swaps its sprite by state. It holds the sprite
// names for its normal, hover and pressed states and the sprite it changes.
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
    /// <summary>
    /// The sprite whose name the button changes.
    /// </summary>
    public UISprite target;

    public string normalSprite;
    public string hoverSprite;
    public string pressedSprite;
}
