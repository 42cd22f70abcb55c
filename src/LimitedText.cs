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
        // Room for the dots is reserved; the width is measured again after each removed character.
        while (label.text.Length > 0 && realWidth+dotsWidth > maxWidth)
        {
            performedManipulation = true;
            label.text = label.text.Substring(0, label.text.Length - 1);
            realWidth = label.font.CalculatePrintedSize(label.text, false, UIFont.SymbolStyle.None).x;
        }
        if (performedManipulation)
        {
            // lastText takes the trimmed text, so Update does not cut it again.
            label.text += "..";
            lastText = label.text;
        }
    }
}
