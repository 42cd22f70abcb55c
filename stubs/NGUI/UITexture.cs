// Stand-in for the NGUI UI library: a widget that draws one texture (pictures, avatars). It
// holds the texture it was given.
using UnityEngine;

public class UITexture : UIWidget
{
    private Texture _mainTexture;

    public Texture mainTexture
    {
        get
        {
            return _mainTexture;
        }
        set
        {
            _mainTexture = value;
        }
    }
}
