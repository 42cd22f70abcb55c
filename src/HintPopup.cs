/*
 * Shows a hint on two labels after stripping "-----" markers, and blanks the text during round 3.
 * It fades in the "Hint" child, and shrinks the title so its width stays within a fixed limit.
 * Hide only deactivates that child, so the popup object itself stays active.
 */
using UnityEngine;


public class HintPopup : MonoBehaviour {
    public UILabel Title;
    public UILabel Description;

    public bool IsVisible { get; private set; }

    public void SetCategory(string category){
        category = category.Replace ("-----", string.Empty);
        if (Assets.Scripts.GamePlay.IngameManagement.RoundsManager.Instance.CurrentRound == 3) {
            category = string.Empty;
        }
        Title.text = category;
        UpdateSizeTitle();
	}

    public void Show(string title, string description)
    {
		title = title.Replace ("-----", string.Empty);
		description = description.Replace ("-----", string.Empty);
        if (Assets.Scripts.GamePlay.IngameManagement.RoundsManager.Instance.CurrentRound == 3) {
            title = string.Empty;
			description = string.Empty;
        }
        Title.text = title;
        Description.text = description;

        gameObject.SetActive(true);
        transform.FindChild("Hint").gameObject.SetActive(true);
        // Reset before Play restarts the fade from its start, so repeated Show calls fade in
        // again.
        transform.FindChild("Hint").GetComponent<TweenAlpha>().Reset();
        transform.FindChild("Hint").GetComponent<TweenAlpha>().Play(true);
        IsVisible = true;
        UpdateSizeTitle();
    }

    public void Hide()
    {
        transform.FindChild("Hint").gameObject.SetActive(false);
        IsVisible = false;
    }

    private void UpdateSizeTitle()
    {
        float MaxWidth = 5.0f;
        Vector3 maxWidthVector = new Vector3(120.0f, 120.0f, 1.0f);

        // Titles narrower than 5 relative units keep the full 120 scale.
        if (Title.relativeSize.x < MaxWidth)
        {
            Title.transform.localScale =  maxWidthVector;
        }
        else
        {
            // For example, a relativeSize.x of 10 gives a factor of 0.5, so the scale becomes (60,
            // 60, 0.5).
            Title.transform.localScale = maxWidthVector * (MaxWidth / Title.relativeSize.x);   
        }
    }
}
