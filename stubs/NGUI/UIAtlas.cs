// Stand-in for the NGUI UI library: a sprite atlas. No atlas art ships; the class gives the type
// the game's fields name and the sprite entry that UISprite.GetAtlasSprite returns.
using UnityEngine;

public class UIAtlas
{
    /// <summary>
    /// One sprite of an atlas: its outer rectangle in pixels.
    /// </summary>
    public class Sprite
    {
        public Rect outer;
    }
}
