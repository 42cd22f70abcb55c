/*
 * Splits a bar of width Width into two clipped NGUI panels, the left one sized to the filled share
 * and the right one to the rest. It writes the same text to both labels and, when a slider is set,
 * moves it to the same share.
 */
using UnityEngine;

public class BicolorComponent : MonoBehaviour {

	public UIPanel MaskedPanel;
	public UIPanel UnMaskedPanel;
	public UILabel XPMasked;
	public UILabel XPUnmasked;
	public UISlider Slider;
	public float Width;
	// Use this for initialization
	void Start () {
	}

	public void HandleDoubleColorMask (string value)
	{
		XPMasked.text = value;
		XPUnmasked.text = value;
	}
	
	public void HandleDoubleColorMask (float percentValue)
	{
		float valueMasked = percentValue * Width;
		float valueUnmasked = Width - valueMasked;
		valueMasked += 0.01f;
		valueUnmasked += 0.01f;
		// With Width 200 and 0.25, the clips are 50 and 150 wide and centred at -75 and 25 from
		// the bar's middle; each width is padded by 0.01.
		MaskedPanel.clipRange = new Vector4(valueMasked / 2.0f - (Width / 2.0f), 0, valueMasked, 100.0f);
		UnMaskedPanel.clipRange = new Vector4(valueMasked + valueUnmasked / 2.0f - (Width / 2.0f), 0, valueUnmasked, 100.0f);
		if(Slider != null)
			Slider.sliderValue = percentValue;
	}
	
	public void HandleDoubleColorMask (string value, float percentValue)
	{
		HandleDoubleColorMask (value);
		HandleDoubleColorMask (percentValue);		
	}
	
	public void HandleDoubleColorMask (int current, int max, float percentValue)
	{
		HandleDoubleColorMask (current + " / " + max, percentValue);
	}	
}
