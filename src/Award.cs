/*
 * Renders one rung of a finals ladder, showing its step number, token reward and score, coloured
 * by ScoreManager. Init must run first: it places the rung, fetches its widgets, hides the parts
 * that do not apply and leaves it dimmed. NotifyAward and TakeBackAward scale widget colours up
 * and down by the same factor, so alternating them returns colours to where they started.
 */
using System.Linq;
using Assets.Scripts.GamePlay;
using UnityEngine;

public class Award : MonoBehaviour
{
    UISprite MainBG;
    UISprite ExtendedBG;
    UISprite PointsBG;

    UISprite Token;

    UILabel LabelStep;
    UILabel LabelReward;
    UILabel LabelPoints;
    UILabel LabelPointsPTS;

    TweenScale TweenScale;
    TweenColor TweenColor;

    Color fullColor;

    public void Init(int step)
    {
        // Rungs stack 46 units apart going upward, so step 0 sits at y -414 and step 9 at y 0.
        transform.localPosition = new Vector3(0, 46 * step - 414, 0);

        MainBG = GetComponentsInChildren<UISprite>(true).First(x => x.name == "BodyMain");
        ExtendedBG = GetComponentsInChildren<UISprite>(true).First(x => x.name == "BodyExtended");
        PointsBG = GetComponentsInChildren<UISprite>(true).First(x => x.name == "BodyPoints");

        LabelStep = GetComponentsInChildren<UILabel>(true).First(x => x.name == "LabelStep");
        LabelReward = GetComponentsInChildren<UILabel>(true).First(x => x.name == "Label");
        LabelPoints = GetComponentsInChildren<UILabel>(true).First(x => x.name == "LabelPoints");
        Token = GetComponentsInChildren<UISprite>(true).First(x => x.name == "Sprite");
        LabelPointsPTS = GetComponentsInChildren<UILabel>(true).First(x => x.name == "LabelPointsPTS");

        LabelStep.text = (step + 1).ToString();
        LabelReward.text = ScoreManager.Instance.GetFinalsLadderTokensDisplay(step).ToString();
        LabelPoints.text = ScoreManager.Instance.GetFinalsLadderScoreDisplay(step).ToString();

        fullColor = ScoreManager.Instance.GetFinalsLadderColor(step);
        MainBG.color = fullColor;
        ExtendedBG.color = fullColor;

        TweenScale = GetComponent<TweenScale>();

        // Token parts are hidden in Tournament mode or when the reward text is 0; the points parts
        // below follow the same rule for TV mode.
        if (GameGlobals.currentGameMode == GameplayMode.Tournament || LabelReward.text == "0")
        {
            ExtendedBG.gameObject.SetActive(false);
            LabelReward.gameObject.SetActive(false);
            Token.gameObject.SetActive(false);
        }

        if (GameGlobals.currentGameMode == GameplayMode.TV || LabelPoints.text == "0")
        {
            PointsBG.gameObject.SetActive(false);
            LabelPoints.gameObject.SetActive(false);
            LabelPointsPTS.gameObject.SetActive(false);
        }

        // The rung starts dimmed, with the background colours set to the ladder colour divided by
        // 1.7.
        TakeBackAward(true);
    }

    public void NotifyAward()
    {
        // Only active children are affected, because no includeInactive argument is passed, so
        // parts hidden in Init keep their colour; alpha is reset to 1 because Color multiplication
        // also scales alpha.
        ShuffleList.Each<UIWidget>(GetComponentsInChildren<UIWidget>(), x => x.color = x.color * 1.7f);
        ShuffleList.Each<UIWidget>(GetComponentsInChildren<UIWidget>(), x => x.alpha = 1);

        PointsBG.color = Color.white;
        LabelPoints.color = Color.white;

        PointsBG.alpha = 0.7f;
        LabelPoints.alpha = 0.7f;

        TweenScale.Reset();
        TweenScale.Play(true);
    }

    public void TakeBackAward(bool init = false)
    {
        ShuffleList.Each<UIWidget>(GetComponentsInChildren<UIWidget>(), x => x.color = x.color / 1.7f);
        ShuffleList.Each<UIWidget>(GetComponentsInChildren<UIWidget>(), x => x.alpha = 1);

        PointsBG.color = Color.white;
        LabelPoints.color = Color.white;

        PointsBG.alpha = 0.3f;
        LabelPoints.alpha = 0.3f;
    }
}
