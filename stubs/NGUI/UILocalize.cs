// Stand-in for the NGUI UI library: writes the localized text of a key into the label on its
// object when it is enabled and whenever the language changes.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
    /// <summary>
    /// The key to show; when empty, the label's text at first localization is used as the key.
    /// </summary>
    public string key;

    void OnEnable()
    {
        Localize();
    }

    void Start()
    {
        Localize();
    }

    /// <summary>
    /// Sets the label's text to the key's text in the current language.
    /// </summary>
    internal void Localize()
    {
        UILabel label = GetComponent<UILabel>();
        if (label == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(key))
        {
            key = label.text;
        }
        if (!string.IsNullOrEmpty(key))
        {
            label.text = Localization.instance.Get(key);
        }
    }
}
