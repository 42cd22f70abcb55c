/*
 * Pause popup: Yes returns to the main menu, No resumes the game, and Hide closes without
 * resuming.
 */
using UnityEngine;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay;

namespace Assets.Scripts.Menus.Popups
{
    public class PausePopup : BasePopup
    {
        public override void  Yes()
        {
            base.Yes();
            ScreenFlowManager.LoadLevel("MenuMain", false);
        }

        public override void No()
        {
            GameManager.Instance.Resume();
            base.No();
        }

        /// <summary>
        /// Closes through base.No but skips Resume.
        /// </summary>
        public void Hide()
        {
            base.No();
        }
    }
}
