// Stand-in for the NGUI UI library: a bitmap font. No font art ships, so every character of the
// stand-in font is the same fixed width and every line the same height.
using UnityEngine;

public class UIFont
{
    /// <summary>
    /// How the font treats emoticon symbols; only None is used.
    /// </summary>
    public enum SymbolStyle
    {
        None,
        Uncolored,
        Colored,
    }

    /// <summary>
    /// Width of one character, in pixels.
    /// </summary>
    internal const float CharacterWidth = 10f;

    /// <summary>
    /// Height of one line, in pixels.
    /// </summary>
    internal const float LineHeight = 20f;

    private static UIFont _default;

    /// <summary>
    /// The font a label uses when none was assigned.
    /// </summary>
    internal static UIFont Default
    {
        get
        {
            if (_default == null)
            {
                _default = new UIFont();
            }
            return _default;
        }
    }

    /// <summary>
    /// The printed size of the text in pixels: the longest line's character count times the
    /// character width, and the number of lines times the line height. Example: "AB\nCDE" gives
    /// (30, 40). Null or empty text gives zero.
    /// </summary>
    public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle)
    {
        if (string.IsNullOrEmpty(text))
        {
            return Vector2.zero;
        }
        string[] lines = text.Split('\n');
        int longest = 0;
        foreach (string line in lines)
        {
            if (line.Length > longest)
            {
                longest = line.Length;
            }
        }
        return new Vector2(longest * CharacterWidth, lines.Length * LineHeight);
    }
}
