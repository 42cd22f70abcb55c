/*
 * Offers a bonus for connecting the EvmeRia account. Start reads the reward into a static property
 * that is readable elsewhere and sets the profile key displayEvmeRiaConnect to True; Ok closes the
 * popup and opens the connection.
 */
using Assets.Scripts.Common;
using UnityEngine;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;

public class EvmeRiaPopup : BasePopup
{
    #region MonoBehaviour Variables
    
    public UILabel BonusToken;
    
    #endregion

    public static int CountBonusToken { get; private set; }

    private void Start()
    {
        CountBonusToken = ParametersManager.Instance.getInt("reward_CYMEROLogin", 0);
        BonusToken.text = CountBonusToken.ToString();

        ProfileManager.Instance.UpdateProfileKeyValue(new KeyValue("displayEvmeRiaConnect", true.ToString()), null);
    }

    #region Popups Overide

    public override void Ok()
    {
        base.Ok();
        NetworkManager.Instance.OpenEvmeRiaConnection(true, null);
    }

    #endregion
}
