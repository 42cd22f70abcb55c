// Stand-in for the NGUI UI library: a button that sends a message when it is clicked. A click
// (the OnClick message NGUI's camera sends to the pressed object) makes it send functionName to
// its target, or to its own object when no target is set.
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
    /// <summary>
    /// The object that receives the message; the button's own object when null.
    /// </summary>
    public GameObject target;

    /// <summary>
    /// The name of the method called on the target.
    /// </summary>
    public string functionName;

    /// <summary>
    /// The click: sends functionName to the target, with the button's object as the argument (a
    /// receiver method may also take no argument). Nothing is sent while this component is
    /// disabled, while a UIButton on the same object is not enabled, or when functionName is
    /// empty.
    /// </summary>
    public void OnClick()
    {
        if (!enabled || string.IsNullOrEmpty(functionName))
        {
            return;
        }
        UIButton button = GetComponent<UIButton>();
        if (button != null && !button.isEnabled)
        {
            return;
        }
        GameObject receiver = target != null ? target : gameObject;
        receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
