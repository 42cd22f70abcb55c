/*
 * Pairs a Texture2D with a name; the constructor sets both fields.
 */
using UnityEngine;

namespace Assets.Scripts.Common
{
    public class ImageTexItem
    {
        public Texture2D texture;
        public string name = string.Empty;

        public ImageTexItem(string p_name, Texture2D p_texture)
        {
            name = p_name;
            texture = p_texture;
        }
    }
}
