using UnityEngine;

/// <summary>
/// The menus' white button: plays the click sound when clicked with sound on. The clip is shared so
/// that code can play it for a click the button itself did not sound (turning sound back on).
/// </summary>
public class WhiteButton : MonoBehaviour
{
    public static AudioClip clickSound;

    /// <summary>
    /// Set on the prefab; the first button awake shares it.
    /// </summary>
    public AudioClip sound;

    void Awake()
    {
        if (clickSound == null && sound != null)
        {
            clickSound = sound;
        }
    }

    void OnClick()
    {
        if (SoundsManager.Instance.isSoundOn && clickSound != null)
        {
            AudioSource.PlayClipAtPoint(clickSound, Vector3.zero);
        }
    }
}
