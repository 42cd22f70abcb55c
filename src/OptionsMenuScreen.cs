/*
 * Runs the options screen. Start reads the sound and music states from SoundsManager to colour
 * those buttons, loads the player's avatar into the profile button and labels the Facebook button
 * by login state. The handlers then toggle a setting or load another scene. The navigation
 * handlers share pressState, so only the first press acts. Only an application pause or the
 * Facebook login check clears it.
 */
using UnityEngine;
using System;
using System.Linq;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;

public class OptionsMenuScreen : MonoBehaviour
{
    public GameObject buttonSound;
    public GameObject buttonMusic;
    public GameObject buttonProfil;
    public GameObject buttonFacebook;
    public GameObject buttonCredits;

    private bool isSound = true;
    private bool isMusic = true;

    private bool pressState;

    private Color DeactiveButtonColor = new Color(0.49411765f, 0.5176471f, 0.85490197f);
    private Color ActiveButtonColor = Color.white;

    void Start()
    {
        ATInternet.Instance.HitTag("option-screen", null, null, null, null);

        isMusic = SoundsManager.Instance.isMusicOn;
        isSound = SoundsManager.Instance.isSoundOn;

        ToggleComponent(buttonSound.GetComponent<UIImageButton>(), isSound);
        ToggleComponent(buttonMusic.GetComponent<UIImageButton>(), isMusic);

        // Fills the child texture named "TexturePlayer" once the avatar loads. First throws if no
        // child has that name.
        GameGlobals.playerProfile.PlayerInfo.LoadAvatar(this, x => buttonProfil.GetComponentsInChildren<UITexture>().First(y => y.name == "TexturePlayer").mainTexture = x, GameGlobals.playerProfile.PlayerInfo.textureName);

        SocialFramework.Instance.IsLoginToFacebook((isLogin) =>
        {
            if (!isLogin)
                buttonFacebook.GetComponentInChildren<UILabel>().text = Helpers.LocalizePattern("IDS_BTN_OPTIONS_CONNECT");
            else
                buttonFacebook.GetComponentInChildren<UILabel>().text = Helpers.LocalizePattern("IDS_BTN_OPTIONS_DISCONNECT");
        });
    }

    void Update()
    {
        // Escape closes the top popup if there is one. Otherwise it goes back to the main menu,
        // unless the intro or outro animation is playing.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (PopupManager.Instance.HasActivePopups())
                PopupManager.Instance.HideCurrentPopup();
            else if (!IntroOutroAnimation.AnimationBeingPlayed)
                Back();
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        pressState = false;
    }

    /// <summary>
    /// Recolours the labels and the button, then rebuilds the sprite names from the text before the
    /// first underscore. For example, "a_b_on" with isOn false gives a normal sprite of "a_off" and
    /// a pressed and hover sprite of "a_off_p".
    /// </summary>
    void ToggleComponent(UIImageButton button, bool isOn)
    {
        button.GetComponentsInChildren<UILabel>().Each(x => x.color = isOn ? ActiveButtonColor : DeactiveButtonColor);
        button.GetComponent<UIButton>().defaultColor = isOn ? ActiveButtonColor : DeactiveButtonColor;
        var sprite = button.normalSprite.Split(new char[]{"_"[0]})[0] + "_";

        button.normalSprite = sprite + (isOn ? "on" : "off");
        var pressedName = sprite + (isOn ? "on" : "off") + "_p";
        button.target.spriteName = pressedName;
        button.pressedSprite = button.hoverSprite = pressedName;
        button.target.spriteName = button.normalSprite;
    }

    void Sound()
    {
        isSound = !isSound;
        ToggleComponent(buttonSound.GetComponent<UIImageButton>(), isSound);
        SoundsManager.Instance.isSoundOn = isSound;
        // The click only plays once sound has just been turned on.
        if (SoundsManager.Instance.isSoundOn)
            AudioSource.PlayClipAtPoint(WhiteButton.clickSound, Vector3.zero);

        // Reloads the current scene after a sound toggle, while the music toggle only refreshes
        // MusicBackground.
        ScreenFlowManager.LoadLevel(Application.loadedLevelName);
    }

    void Music()
    {
        isMusic = !isMusic;
        SoundsManager.Instance.isMusicOn = isMusic;
        MusicBackground.Instance.UpdateSetup();
        ToggleComponent(buttonMusic.GetComponent<UIImageButton>(), isMusic);
    }

    void Profil()
    {
        if (pressState)
            return;
        pressState = true;
        ScreenFlowManager.LoadLevel("MenuAvatar");
    }

    void Facebook()
    {
        if (pressState)
            return;
        pressState = true;

		// Logs in when no session exists and logs out when one does, then relabels the button only
		// when that action succeeds.
		SocialFramework.Instance.IsLoginToFacebook((isSuccessAccess) =>
		{
			if (!isSuccessAccess)
			{
			    SocialFramework.Instance.Login((isSuccess) =>
			        {
			            if (isSuccess)
			            {
							buttonFacebook.GetComponentInChildren<UILabel>().text = Helpers.LocalizePattern("IDS_BTN_OPTIONS_DISCONNECT");
			            }
			        });
			}
			else
			{
			    SocialFramework.Instance.Logout(x =>
			        {
			            if (x)
			            {
							// After logout the avatar goes back to the default picture on the
							// profile, on the top HUD and on this screen's button.
							ProfileManager.Instance.UpdateProfilePicture(GameGlobals.defaultPicture, x2 => TopHUD.Instance.profileWidget.ReloadAvatar());
							GameGlobals.playerProfile.PlayerInfo.textureName = GameGlobals.defaultPicture;
			                GameGlobals.playerProfile.PlayerInfo.LoadAvatar(this, y => buttonProfil.GetComponentsInChildren<UITexture>().First(z => z.name == "TexturePlayer").mainTexture = y, GameGlobals.playerProfile.PlayerInfo.textureName);

							buttonFacebook.GetComponentInChildren<UILabel>().text = Helpers.LocalizePattern("IDS_BTN_OPTIONS_CONNECT");
			            }
			        });
			}
			// Cleared inside the login-check callback right after Login or Logout is called, not
			// inside their own callbacks.
			pressState = false;
		});
    }

    void Credits()
    {
        if (pressState)
            return;
        pressState = true;
        ScreenFlowManager.LoadLevel("MenuCredits");
    }

    void Back()
    {
        if (pressState)
            return;
        pressState = true;
        ScreenFlowManager.LoadLevel("MenuMain");
    }
}
