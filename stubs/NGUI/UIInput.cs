// Stand-in for the NGUI UI library: a text input field. It holds its text and whether it has the
// keyboard focus.
using UnityEngine;

public class UIInput : MonoBehaviour
{
    private string _text = string.Empty;
    private bool _selected;

    /// <summary>
    /// The typed text; null is kept as an empty string.
    /// </summary>
    public string text
    {
        get
        {
            return _text;
        }
        set
        {
            _text = value ?? string.Empty;
        }
    }

    /// <summary>
    /// Whether the field has the keyboard focus.
    /// </summary>
    public bool selected
    {
        get
        {
            return _selected;
        }
        set
        {
            _selected = value;
        }
    }
}
