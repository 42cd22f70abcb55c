// Stand-in for the NGUI UI library: a sprite from an atlas. It holds its sprite name, draw type
// and fill amount.
using UnityEngine;

public class UISprite : UIWidget
{
    /// <summary>
    /// How the sprite is drawn over its rectangle.
    /// </summary>
    public enum Type
    {
        Simple,
        Sliced,
        Tiled,
        Filled,
    }

    private string _spriteName = string.Empty;
    private Type _type = Type.Simple;
    private float _fillAmount = 1f;

    public string spriteName
    {
        get
        {
            return _spriteName;
        }
        set
        {
            _spriteName = value;
        }
    }

    public Type type
    {
        get
        {
            return _type;
        }
        set
        {
            _type = value;
        }
    }

    /// <summary>
    /// The filled part of a filled sprite, kept between 0 and 1; 1 by default.
    /// </summary>
    public float fillAmount
    {
        get
        {
            return _fillAmount;
        }
        set
        {
            _fillAmount = Mathf.Clamp01(value);
        }
    }

    /// <summary>
    /// The atlas entry of the current sprite. No atlas ships, so its outer rectangle is the size
    /// the widget is drawn at: (0, 0, localScale.x, localScale.y).
    /// </summary>
    public UIAtlas.Sprite GetAtlasSprite()
    {
        Vector3 scale = transform.localScale;
        UIAtlas.Sprite sprite = new UIAtlas.Sprite();
        sprite.outer = new Rect(0f, 0f, scale.x, scale.y);
        return sprite;
    }
}
