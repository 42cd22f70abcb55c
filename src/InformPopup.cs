/*
 * A generic message popup with either one button or a two-button choice. FillUp sets the texts,
 * picks the layout and stores whether to play an alert. It has to run before the popup is shown,
 * since OnShow reads that flag and plays the warning sound only when sound is on.
 */
using UnityEngine;
using Assets.Scripts.Common;

public class InformPopup : BasePopup
{
    #region MonoBehaviour Variables

    public UILabel description;
    public UILabel title;
    public GameObject DecisionButton;
    public GameObject OkButton;

    bool playAlert = false;

    #endregion

    /// <summary>
    /// With an empty second label only the OK button shows; otherwise buttonLabel goes on No and
    /// buttonLabel2 on Yes.
    /// </summary>
    public void FillUp(string title, string description, string buttonLabel, string buttonLabel2 = "", bool playAlert = false)
    {
        if (buttonLabel2 == string.Empty)
        {
            DecisionButton.SetActive(false);
            OkButton.SetActive(true);

            OkButton.transform.FindChild("Label").GetComponent<UILabel>().text = buttonLabel;
        }
        else
        {
            DecisionButton.SetActive(true);
            OkButton.SetActive(false);

            DecisionButton.transform.Find("ButtonYes").FindChild("Label").GetComponent<UILabel>().text = buttonLabel2;
            DecisionButton.transform.Find("ButtonNo").FindChild("Label").GetComponent<UILabel>().text = buttonLabel;
        }

        this.title.text = title;
        this.description.text = description;
        UpdateSizeTitle();

        this.playAlert = playAlert;
    }

    protected override void OnShow()
    {
        base.OnShow();

        if (SoundsManager.Instance.isSoundOn && playAlert)
        {
            AudioSource.PlayClipAtPoint(PopupManager.warningSound, Vector3.zero);
        }
    }
    /// <summary>
    /// Past a relative width of 5.5, the base scale shrinks by 5.5 divided by the width.
    /// </summary>
    private void UpdateSizeTitle()
    {
        float maxWidth = 5.5f;
        Vector3 startValue = new Vector3(93, 79, 1);
        if (title.relativeSize.x < maxWidth)
        {
            title.transform.localScale = startValue;
        }
        else
        {
            title.transform.localScale = startValue * (maxWidth / title.relativeSize.x);
        }
    }
}
