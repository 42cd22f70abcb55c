/*
 * Invites the player to log in to Facebook for a token bonus read from the reward_FBLogin
 * parameter. Start fills the texts and fits the title, and Ok closes the popup and grants the
 * bonus only if the login callback reports success. Every hide, whatever the outcome, sets the
 * getFirstBonusPackFacebook profile flag.
 */
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using UnityEngine;

public class FacebookPopup : BasePopup
{
    #region MonoBehaviour Variables

    public UILabel Description;
    public UILabel BonusToken;
    public UILabel Title;

    #endregion

    int CountBonusToken = 0;

    private void Start()
    {
        CountBonusToken = ParametersManager.Instance.getInt("reward_FBLogin",0);
        Description.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_POPUP_FACEBOOK_DESC", CountBonusToken);
        BonusToken.text = CountBonusToken.ToString();

        UpdateSizeTitle();
    }

    /// <summary>
    /// Shrinks the title proportionally once its relative width reaches 5.5, so an 11-wide title
    /// gets half the base scale.
    /// </summary>
    private void UpdateSizeTitle()
    {
        float maxWidth = 5.5f;
        Vector3 startValue = new Vector3(93, 79, 1);
        if (Title.relativeSize.x < maxWidth)
        {
            Title.transform.localScale = startValue;
        }
        else
        {
            Title.transform.localScale = startValue * (maxWidth / Title.relativeSize.x);
        }
    }

    #region Popups Overide

    public override void Ok()
    {
        base.Ok();
        SocialFramework.Instance.Login((isLogin) =>
        {
            if (isLogin)
            {
                TokenManager.Instance.AddTokens(CountBonusToken, null,  delegate { });
            }
        });
    }


    protected override void OnHide()
    {
        ProfileManager.Instance.UpdateProfileKeyValue(new KeyValue("getFirstBonusPackFacebook", true.ToString()), null);
        base.OnHide();
    }

    #endregion
}
