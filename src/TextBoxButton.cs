/*
 * Switches a box button between usable (full alpha, message on) and dimmed (half alpha, message
 * off); isActivate reads the message state.
 */
using UnityEngine;

public class TextBoxButton : MonoBehaviour
{
    public UIButtonMessage  message;
    public UISprite         sprite;

    public bool isActivate {
        get {
            return message.enabled;
        }
    }

    public void Activate()
    {
        sprite.alpha    = 1.0f;
        message.enabled = true;
    }

    public void Deactivate()
    {
        sprite.alpha    = 0.5f;
        message.enabled = false;
    }
}
