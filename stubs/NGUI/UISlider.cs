// Stand-in for the NGUI UI library: a slider or progress bar. It holds its value.
using UnityEngine;

public class UISlider : MonoBehaviour
{
    private float _sliderValue = 1f;

    /// <summary>
    /// The slider's position, kept between 0 and 1; 1 by default.
    /// </summary>
    public float sliderValue
    {
        get
        {
            return _sliderValue;
        }
        set
        {
            _sliderValue = Mathf.Clamp01(value);
        }
    }
}
