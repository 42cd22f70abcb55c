/*
 * Changes the look and behaviour of a tournament menu button. SetPoints writes a number into its
 * Points/Number child and Ready hides the points block. Block and Inactive each set every sprite
 * state to one fixed sprite and disable click messages.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(UIImageButton))]
[RequireComponent(typeof(UIButtonMessage))]
public class ButtonTournamentMenu : MonoBehaviour
{
    /// <summary>
    /// Needs a Points child holding a Number child with a UILabel; otherwise FindChild returns null
    /// and the call throws.
    /// </summary>
    public void SetPoints(int points)
    {
        var label = transform.FindChild("Points").FindChild("Number").GetComponent<UILabel>();
        label.text = points.ToString();
    }
    
    public void Ready()
    {
        if (transform.FindChild("Points") != null)
        {
            transform.FindChild("Points").gameObject.SetActive(false);
        } 
    }

    static string blockSprite = "rs_box_opacity";

    public void Block()
    {
        UIImageButton uiButton = GetComponent<UIImageButton>();
		UISprite sprite         = GetComponentInChildren<UISprite>();
        // All three button states get the same sprite, so hover and press no longer change the
        // look.
        sprite.spriteName       =
            uiButton.normalSprite =
            uiButton.hoverSprite  =
            uiButton.pressedSprite = blockSprite;

		// Disabling UIButtonMessage stops the button from sending its click message.
		GetComponent<UIButtonMessage>().enabled = false;

        // Passing true includes inactive labels, so hidden ones are recoloured as well.
        var labels = GetComponentsInChildren<UILabel>(true);
        foreach (var label in labels)
        {
            if (label.name == "Play")
            {
                label.gameObject.SetActive(false);
            }

            label.color = Color.white;
        }
    }

    static string inactiveSprite = "rs_box_sopacity";

    public void Inactive()
    {
        UIImageButton uiButton = GetComponent<UIImageButton>();
		UISprite sprite        = GetComponentInChildren<UISprite>();
		sprite.spriteName      =
            uiButton.normalSprite =
            uiButton.hoverSprite  =
            uiButton.pressedSprite = inactiveSprite;
		GetComponent<UIButtonMessage>().enabled = false;

        // First throws if no child label is named Play, whereas Block simply finds nothing to
        // hide.
        GetComponentsInChildren<UILabel>(true).First(x => x.name == "Play").gameObject.SetActive(false);

        if (transform.FindChild("Points") != null)
        {
            transform.FindChild("Points").gameObject.SetActive(false);
        }
    }
}
