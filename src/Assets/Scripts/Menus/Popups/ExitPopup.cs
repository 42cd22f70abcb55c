/*
 * Confirming runs the base confirm step, then loads the MenuMain level, passing false as second
 * argument.
 */
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using UnityEngine;

namespace Assets.Scripts.Menus.Popups
{
    public class ExitPopup : BasePopup
    {
        public override void Yes()
        {
            base.Yes();
            ScreenFlowManager.LoadLevel("MenuMain", false);
        }
    }
}
