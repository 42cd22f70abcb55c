/*
 * Sets up and highlights one slice of the wheel. Init stores the slice's token value, colors its
 * "Body" sprite and writes a signed label. Indicated then switches the body between its normal and
 * selected sprite, scale, depth and color.
 */
using UnityEngine;


public class PieceWheel : MonoBehaviour
{

    [HideInInspector]
    public UISprite body = null;

    public int tokenValue;
    [HideInInspector]
    public Color primaryColor;
    [HideInInspector]
    public Color indicatedColor;

    public void Init(Color color, int bonusPoints)
    {
        primaryColor = color;
        indicatedColor = color;
        // The highlight color is the base color scaled to 90% with 0.1 added to red. For yellow
        // (254, 203, 0) this gives about (1.0, 0.72, 0). The multiply also scales alpha, to 0.9.
        indicatedColor *= 0.9f;
        indicatedColor.r += 0.1f;

        tokenValue = bonusPoints;

        body = transform.FindChild("Body").GetComponent<UISprite>();
        body.color = color;

        if (transform.FindChild("Label") != null)
        {
            // Positive values get a plus sign, so 5 shows "+5", while zero and negative values
            // show as plain numbers.
            transform.FindChild("Label").GetComponent<UILabel>().text = (bonusPoints > 0) ? "+" + bonusPoints : bonusPoints.ToString();
        }
    }

    public void Indicated(bool isIndicated)
    {
        if (isIndicated == false)
        {
            body.spriteName = "wof_partofwhell";
            // Scaling is relative: deselecting multiplies the height by 1.1 and selecting divides
            // it by 1.1. Calls must alternate, or the slice keeps growing or shrinking.
            body.transform.localScale = new Vector3(body.transform.localScale.x * 1.0f, body.transform.localScale.y * 1.1f, 1.0f);
            body.depth = -2;
            body.color = primaryColor;
        }
        else
        {
            body.spriteName = "wof_partofwhellSelected";
            body.transform.localScale = new Vector3(body.transform.localScale.x / 1.0f, body.transform.localScale.y / 1.1f, 1.0f);
            body.depth = +2;
            body.color = indicatedColor;
        }

    }
}
