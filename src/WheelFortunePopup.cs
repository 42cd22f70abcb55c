using Assets.Scripts.GamePlay.Globals;
using System;
using UnityEngine;

public class WheelFortunePopup : BasePopup {

    public UILabel Title;
    public GameObject description;

    System.Action callback;

    public void FillUp(string gainedTokens, System.Action callback) {

        this.callback = callback;
        Title.text = Helpers.LocalizePattern("IDS_TXT_WHEELOFCHANCE_RESULT_TITLE", gainedTokens);
    }

    public void HideDescription() {
        description.SetActive(false);
    }

    /// <summary>
    /// A press closes the popup and runs the callback once; its release does nothing. FillUp must
    /// run before the popup is shown.
    /// </summary>
    void OnPress(bool isDown) {
        if (!isDown) return;
        base.No();
        callback();
    }
}
