/*
 * Grants the first-login token bonus when confirmed with Ok. The getFirstBonusPack profile flag is
 * set on every hide, so closing the popup any other way sets the flag without paying the bonus.
 */
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using UnityEngine;

public class FirstStartPopup : BasePopup
{
    #region MonoBehaviour Variables

    public UILabel BonusToken;

    #endregion

    int CountBonusToken = 0;

    private void Start()
    {
        CountBonusToken = ParametersManager.Instance.getInt("reward_firstLogin", 0);
        BonusToken.text = CountBonusToken.ToString();
    }

    public override void Ok()
    {
        base.Ok();
        TokenManager.Instance.AddTokens(CountBonusToken, null, delegate { });
    }

    protected override void OnHide()
    {
        ProfileManager.Instance.UpdateProfileKeyValue(new KeyValue("getFirstBonusPack", true.ToString()), null);
        base.OnHide();
    }
}
