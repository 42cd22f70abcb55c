using UnityEngine;

/// <summary>
/// Trims the label to maxWidth and appends "..", and trims again whenever the text changes.
/// </summary>
public class LimitedText : MonoBehaviour 
{
    public float maxWidth = 0.0f;
    public string lastText;
    UILabel label;
	// Use this for initialization
	void Start () 
    {
        label = GetComponent<UILabel>();
        Cut();
	}
    void Update()
    {
        if(lastText != label.text)
        {
            Cut();
        }
    }
    public void Cut()
    {
        lastText = label.text;
        var realWidth = label.font.CalculatePrintedSize(label.text, false, UIFont.SymbolStyle.None).x;
        var dotsWidth = label.font.CalculatePrintedSize("..", false, UIFont.SymbolStyle.None).x;
        var performedManipulation = false;
        // Room for the dots is reserved before measuring. Width is measured before a character is
        // removed, so the result can end one character shorter than needed.
        while (label.text.Length > 0 && realWidth+dotsWidth > maxWidth)
        {
            performedManipulation = true;
            realWidth = label.font.CalculatePrintedSize(label.text, false, UIFont.SymbolStyle.None).x;
            label.text = label.text.Substring(0, label.text.Length - 1);
        }
        if (performedManipulation)
        {
            // lastText still holds the untrimmed text, so Update runs Cut again once on the
            // shortened text.
            label.text += "..";
        }
    }
}
