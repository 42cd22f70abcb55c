/*
 * Shows the result of an answer as a localized label plus either the good or the wrong sprite, all
 * hidden at Start. Each Show method turns on the label, hides the other sprite and sets the text,
 * then PositionResultBox hides the shared TextBoxManager and reveals the chosen sprite; a timeout
 * reuses the wrong sprite.
 */
using UnityEngine;
using Assets.Scripts.GamePlay.Globals;

public class AnswerResult : MonoBehaviour
{
    public UILabel text;
    public UISprite good;
    public UISprite wrong;

    void Start()
    {
        text     .gameObject.SetActive(false);
        good     .gameObject.SetActive(false);
        wrong    .gameObject.SetActive(false);
    }

    public void ShowCorrect()
    {
        text.gameObject.SetActive(true);
        wrong.gameObject.SetActive(false);
        text.text = Helpers.LocalizePattern("IDS_TXT_HUD_ANSWERBOX_RIGHT");

        PositionResultBox(good);
    }

    public void ShowWrong()
    {
        text.gameObject.SetActive(true);
        good.gameObject.SetActive(false);
        text.text = Helpers.LocalizePattern("IDS_TXT_HUD_ANSWERBOX_WRONG");

        PositionResultBox(wrong);
    }

    public void ShowTimeOut()
    {
        text.gameObject.SetActive(true);
        good.gameObject.SetActive(false);
        text.text = Helpers.LocalizePattern("IDS_TXT_HUD_ANSWERBOX_TIMEOVER");

        PositionResultBox(wrong);
    }

    /// <summary>
    /// Reads TextBoxManager.Instance, which that manager sets in its own Start, so this must not
    /// run before it.
    /// </summary>
    public void PositionResultBox(UISprite target)
    {
        TextBoxManager.Instance.SetActive(false);
        target.gameObject.SetActive(true);
    }
}
