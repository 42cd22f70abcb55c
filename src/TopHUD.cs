/*
 * Top bar shown on menu screens. It exposes itself through a static Instance, shows a badge while
 * the social layer reports unviewed achievements, opens the achievements screen, and fills and
 * shows a help popup chosen by the loaded level's name. Awake wires the help button to call Help
 * on this object, and other code can retarget it through SetUpHelpButton. HelpCallbacked picks
 * title, description and image entries for the current level and treats the main menu's first
 * post-tutorial visit as a special case. In all other cases it shows the help popup with the
 * caller's callback.
 */
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using UnityEngine;

public class TopHUD : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it points to the TopHUD that woke most recently.
    /// </summary>
    public static TopHUD Instance;

    public UIButtonMessage helpButton;
    public TokenWidget tokenWidget;
    public UIButtonMessage cupButton;
    public ProfileWidget profileWidget;
    public GameObject newAchievementNotification;

    private void Awake()
    {
        Instance = this;

        // In the credits scene the help button is hidden, but it is still wired below.
        if (Application.loadedLevelName == "MenuCredits")
        {
            helpButton.gameObject.SetActive(false);
        }
        // By default, a button press sends the Help message to this object.
        SetUpHelpButton(this.gameObject, "Help");
    }

    private void LeaderboradsClick()
    {
        Debug.Log("Here - achievement");
    }
    
    private void AchievementClick()
    {
        // Reports the click to analytics before loading the achievements screen.
        ATInternet.Instance.HitClick("succes");
        ScreenFlowManager.LoadLevel("MenuAchievements", false);
    }

    void Update()
    {
        // Polled every frame, so the badge follows the unviewed state without any event.
        if (SocialClass.Instance.HasUnviewedAchievements)
        {
            newAchievementNotification.SetActive(true);
        }
        else
        {
            newAchievementNotification.SetActive(false);
        }
    }

    /// <summary>
    /// Lets a screen send the help button's message to its own method on another object instead of
    /// Help.
    /// </summary>
    public void SetUpHelpButton(GameObject target, string functionName)
    {
        helpButton.target = target;
        helpButton.functionName = functionName;
    }

    public void Help()
    {
        HelpCallbacked();
    }

    /// <summary>
    /// callback is passed to the popup when it is shown; the tutorial path ignores it.
    /// </summary>
    public void HelpCallbacked(System.Action callback = null){
        ATInternet.Instance.HitTag("aide");

		HelpPopup popup = PopupManager.Instance.GetPopup<HelpPopup>();
        // Each FillPopup array is a run of triples: localized title, localized description, then a
        // sprite name for that page's image. For example, MenuMain supplies four pages in 12
        // entries.
        switch (Application.loadedLevelName)
        {
            case "MenuMain":
			
                popup.FillPopup(new string[] {
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_MAIN_1_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_MAIN_1_DESC"),
                    "help_classic_scr",
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_MAIN_2_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_MAIN_2_DESC"),
                    "help_tournament_main_03",
                    
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_MAIN_3_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_MAIN_3_DESC"),
                    "help_training_main_03",
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_MAIN_4_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_MAIN_4_DESC"),
                    "step_6-2_03",
                });

				// On the first pass after the tutorial, the flag moves to justAfterTutorial, the
				// popup switches to its tutorial form, and closing it opens EvmeRiaPopup.
				if (GameGlobals.isTutorial) {
					GameGlobals.isTutorial = false;
					GameGlobals.justAfterTutorial = true;
					popup.MakeTutoPopup();
					PopupManager.Instance.ShowPopup<HelpPopup>(delegate{
						PopupManager.Instance.ShowPopup<EvmeRiaPopup>();
					});
					// Returning here skips the final ShowPopup, so the help popup is shown only
					// once.
					return;
				}


                break;

            case "MenuTypeChoose":
                popup.FillPopup(new string[] {
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TRAINING_GAMETYPE_1_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TRAINING_GAMETYPE_1_DESC"),
                    "help_training_classic_03",
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TRAINING_GAMETYPE_2_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TRAINING_GAMETYPE_2_DESC"),
                    "help_training_picture_03",

                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TRAINING_GAMETYPE_3_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TRAINING_GAMETYPE_3_DESC"),
                    "help_training_intruder_03",
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TRAINING_GAMETYPE_4_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TRAINING_GAMETYPE_4_DESC"),
                    "help_training_empty_03"
                });

                break;

            case "MenuDifficultyChoose":

                // Quick mode gets two training pages; every other mode gets the six classic pages.
                if (GameGlobals.currentGameMode == GameplayMode.Quick)
                {
					popup.FillPopup(new string[] {
						Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TRAINING_DIFFICULTY_1_TITLE"),
						Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TRAINING_DIFFICULTY_1_DESC"),
                        "help_training_difficulty_1_03",
						Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TRAINING_DIFFICULTY_2_TITLE"),
						Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TRAINING_DIFFICULTY_2_DESC"),
						"step_8_03",

					});
				}
				else
				{
						popup.FillPopup(new string[] {
						Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_CLASSIC_DIFFICULTY_1_TITLE"),
						Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_CLASSIC_DIFFICULTY_1_DESC"),
						"help_classic_scr",
						Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_CLASSIC_DIFFICULTY_2_TITLE"),
						Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_CLASSIC_DIFFICULTY_2_DESC"),
						"help_classic_difficulty_1_03",
						
						Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_CLASSIC_DIFFICULTY_3_TITLE"),
						Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_CLASSIC_DIFFICULTY_3_DESC"),
						"help_classic_difficulty_2_03",
						Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_CLASSIC_DIFFICULTY_4_TITLE"),
						Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_CLASSIC_DIFFICULTY_4_DESC"),
						"help_classic_difficulty_3_03",

						Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_CLASSIC_DIFFICULTY_5_TITLE"),
						Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_CLASSIC_DIFFICULTY_5_DESC"),
						"help_classic_difficulty_4_03",
						Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_CLASSIC_DIFFICULTY_6_TITLE"),
						Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_CLASSIC_DIFFICULTY_6_DESC"),
						"step_8_03"
						
					});
				}
                break;

            // MenuResult fills nothing; the popup is still shown below with its content untouched.
            case "MenuResult":
                break;

            case "MenuTournament":

                popup.FillPopup(new string[] {
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TOURNAMENT_1_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TOURNAMENT_1_DESC"),
                    "step_9_03",
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TOURNAMENT_2_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TOURNAMENT_2_DESC"),
                    "help_tournament_timer_03",
                    
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TOURNAMENT_3_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TOURNAMENT_3_DESC"),
                    "help_tournament_1_03",
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TOURNAMENT_4_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TOURNAMENT_4_DESC"),
                    "help_classic_difficulty_2_03",
                    
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TOURNAMENT_5_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TOURNAMENT_5_DESC"),
                    "help_tournament_3_scrn",
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TOURNAMENT_6_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TOURNAMENT_6_DESC"),
                    "help_tournament_4_03"
                });

                break;

            case "MenuOptions":
                popup.FillPopup(new string[] {
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_OPTIONS_1_TITLE"),
                Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_OPTIONS_1_DESC"),
                "help_option_03"
            });
                break;

            case "MenuAvatar":
                popup.FillPopup(new string[] {
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_AVATAR_1_TITLE"),
                Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_AVATAR_1_DESC"),
                "help_avatar_03"
            });
                break;

            case "MenuAchievements":
                popup.FillPopup(new string[] {
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_ACHIEVEMENT_1_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_ACHIEVEMENT_1_DESC"),
                    "help_achievement_03"
                });
                break;

            case "Store":
                popup.FillPopup(new string[] {
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_SHOP_1_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_SHOP_1_DESC"),
                    "help_shop_03"
                });
                break;

            case "WheelFortune":
                popup.FillPopup(new string[] {
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_WHEEL_1_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_WHEEL_1_DESC"),
                    "step_11_03"
                });
                break;

            case "MenuLeaderboardsTournament":
                popup.FillPopup(new string[] {
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_COMPETITION_LEADERBOARD_1_TITLE"),
                    Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_COMPETITION_LEADERBOARD_1_DESC"),
                    "help_tournament_main_03"
                });
                break;
        }

        // Levels not matched above also reach this call without new content.
        PopupManager.Instance.ShowPopup<HelpPopup>(callback);
    }
}
