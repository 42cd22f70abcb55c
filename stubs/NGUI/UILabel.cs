// Stand-in for the NGUI UI library: a text label. It holds its text and measures it with the
// stand-in font's fixed character size.
using UnityEngine;

public class UILabel : UIWidget
{
    private string _text = string.Empty;
    private UIFont _font;

    /// <summary>
    /// The text shown; null is kept as an empty string.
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
    /// The font the label prints with; the stand-in font when none was assigned.
    /// </summary>
    public UIFont font
    {
        get
        {
            return _font ?? UIFont.Default;
        }
        set
        {
            _font = value;
        }
    }

    /// <summary>
    /// The text's size relative to the font's line height (the label's localScale is its line
    /// height in pixels): x = longest line's width, y = number of lines. With the stand-in font
    /// each character is 0.5 wide, so "12345" gives (2.5, 1). Empty text gives (0, 1).
    /// </summary>
    public override Vector2 relativeSize
    {
        get
        {
            Vector2 size = font.CalculatePrintedSize(_text, false, UIFont.SymbolStyle.None);
            float lines = size.y / UIFont.LineHeight;
            return new Vector2(size.x / UIFont.LineHeight, lines < 1f ? 1f : lines);
        }
    }
}
