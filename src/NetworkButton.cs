using UnityEngine;

/// <summary>
/// Keeps a button that needs the server clickable only while the game is online. Disabling the
/// component (MainMenuScreen does so once the broadcaster account is connected) leaves the button
/// clickable.
/// </summary>
public class NetworkButton : MonoBehaviour
{
    private UIButton _button;

    void Awake()
    {
        _button = GetComponent<UIButton>();
    }

    void Update()
    {
        if (_button == null || NetworkManager.Instance == null)
        {
            return;
        }

        bool isOnline = NetworkManager.Instance.IsOnline;
        if (_button.isEnabled != isOnline)
        {
            _button.isEnabled = isOnline;
        }
    }

    void OnDisable()
    {
        if (_button != null)
        {
            _button.isEnabled = true;
        }
    }
}
