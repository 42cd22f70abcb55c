/*
 * Runs the end-of-round result screen: Start activates the one panel that matches the current game
 * mode (quick, TV round, TV final or tournament) and starts result music when music is on. Each
 * panel calls back into this manager: AfterAchievements lists achievements earned this session,
 * and IntroAnimationsFinished chains the panel's animation into MainScreen's, then shows buttons
 * and adds XP through UpdatePlayLive. The static flags isWin and BackFromLeaderboards are shared
 * with other classes. Escape closes the top popup or, with none open, leaves through Finish.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay.IngameManagement;
using Assets.Scripts.GamePlay.Scoring;


public class ResultScreenManager : MonoBehaviour {

    [SerializeField]
    public ResultScreen MainScreen;
    [SerializeField]
    public ResultScreenModeQuick QuickScreen;
    [SerializeField]
    public ResultScreenModeTV TVScreen;
    [SerializeField]
    public ResultScreenModeTVFinal TVFinalScreen;
    [SerializeField]
    public ResultScreenModeTournament TournamentScreen;

    /// <summary>
    /// When true, the tournament branch of IntroAnimationsFinished skips every animation and XP
    /// gain, only shows the buttons, and clears the flag.
    /// </summary>
    public static bool BackFromLeaderboards = false;

    /// <summary>
    /// Quick and Tournament force this to true in Start; in TV mode it keeps whatever
    /// ResultScreenModeTV.Awake wrote from the ranking.
    /// </summary>
    [SerializeField]
    public static bool isWin = true;

    /// <summary>
    /// Needs a child named Grid that receives one row per awarded achievement; it is hidden
    /// together with achievementSeparator when none are awarded.
    /// </summary>
    public GameObject achievementList;
    public GameObject achievementSeparator;
    /// <summary>
    /// Moved to one of two x positions depending on whether the achievement list is visible.
    /// </summary>
    public GameObject xpBar;

    /// <summary>
    /// Prefab cloned once per awarded achievement; it needs a UILabel in its children for the
    /// title.
    /// </summary>
    public GameObject AchievementItem;

    // Use this for initialization
    void Start() {

        // Activating an inactive panel runs its Awake inside SetActive, so panel setup (stats,
        // AfterAchievements, isWin for TV) is done before the music call below reads isWin.
        switch (GameGlobals.currentGameMode) {
            case GameplayMode.Quick:
                isWin = true;
                QuickScreen.gameObject.SetActive(true);
                break;
            case GameplayMode.TV:
                // The TV final panel is chosen only when RoundsManager flags the final result
                // screen; isWin is left for the TV panel to set.
                if (!RoundsManager.Instance.IsFinalResultScreen) {
                    TVScreen.gameObject.SetActive(true);
                } else {
                    TVFinalScreen.gameObject.SetActive(true);
                }
                break;
            case GameplayMode.Tournament:
                isWin = true;
                TournamentScreen.gameObject.SetActive(true);
                break;
        }

        if(SoundsManager.Instance.isMusicOn){
            MusicResultScreen.Instance.SetMusicAndPlay(isWin);
        }
    }

    void Update() {

        // One press closes only the current popup; leaving the screen takes a further press with
        // no popup open.
        if(Input.GetKeyDown(KeyCode.Escape)) {

            if(PopupManager.Instance.HasActivePopups()) {

                PopupManager.Instance.HideCurrentPopup();

            } else {

                Finish();
            }
        }
    }

    /// <summary>
    /// The work runs inside the GetLoadedAchievements callback rather than in this method's own
    /// body. Session duplicates are first removed by Distinct, which relies on Achievement's own
    /// equality.
    /// </summary>
    public void AfterAchievements() {

        List<Achievement> unlockedFiltered = RoundsManager.achievementsFromThisSession.Distinct().ToList();
        AchievementsController.GetLoadedAchievements((x) => {

            bool AtLeastOneGotUnlocked = false;

            //loop through the total to remove unneccesary ones
            List<Achievement> newlyUnlocked = new List<Achievement>();
            for (int i = 0; i < unlockedFiltered.Count; i++) {
                // A session achievement is dropped when any loaded entry with the same code is
                // already unlocked; for example, session codes A and B with A unlocked leave only
                // B.
                int count = x.Where(y => y.AchievementCode == unlockedFiltered[i].AchievementCode && y.IsUnlocked == true).Count();
                if (count > 0) {
                    continue;
                } else {
                    newlyUnlocked.Add(unlockedFiltered[i]);
                }
            }

            if (newlyUnlocked.Count > 0) {
                Transform table = achievementList.transform.Find("Grid");
                achievementList.SetActive(true);
                achievementSeparator.SetActive(true);
                int shown = 0;
                for(int i=0; i<newlyUnlocked.Count; i++) {
                    Achievement ach = newlyUnlocked[i];

                    //check that it hasn't been awarded before
                    if (ES.Load<string>("ACHIV_" + ach.AchievementID, string.Empty) != string.Empty)
                        continue;

                    // Writes "true" under the ACHIV_ key of this ID before building its row; the
                    // check just above skips any ID whose key does not load as an empty string.
                    ES.Save("ACHIV_" + ach.AchievementID, "true");

                    // Only rows actually built set this flag, so if every candidate was skipped,
                    // the block below hides the list again after it was shown above.
                    AtLeastOneGotUnlocked = true;
                    Debug.Log(ach);
                    GameObject go = Instantiate(AchievementItem, Vector3.zero, Quaternion.identity) as GameObject;
                    // Assigning parent keeps the world transform, so scale and local position are
                    // reset afterwards to place the row in Grid's own space.
                    go.transform.parent = table;
                    go.transform.localScale = Vector3.one;
                    // Rows are spaced 40 units apart in the order shown, so skipped entries leave
                    // no gaps; for example, the entries at index 0 and 2 land at y 0 and -40.
                    go.transform.localPosition = new Vector3(0, -40 * shown++, 0);
                    go.GetComponentInChildren<UILabel>().text = ach.Title;
                }
                // This position pairs with the visible list; the other position below is used when
                // the list is hidden.
                xpBar.transform.localPosition = new Vector3(-747.9f, -377f, 0f);
            }

            if (!AtLeastOneGotUnlocked) {
                achievementList.SetActive(false);
                achievementSeparator.SetActive(false);
                xpBar.transform.localPosition = new Vector3(-426.8f, -377f, 0f);
            }

        }, false);
    }

    /// <summary>
    /// Each branch nests callbacks: the panel's animation, then MainScreen's, then buttons and XP;
    /// TV and Tournament also call AdjustNewRoundParameters last. Quick passes the inverse of
    /// displayTutorialFirstTime2 decoded from the profile as its tutorial flag.
    /// </summary>
    public void IntroAnimationsFinished() {
        //Play different animations depending on the mode (Quick, Classic)
        switch (GameGlobals.currentGameMode) {
            case GameplayMode.Quick:
                QuickScreen.StartAnimation(!ServiceManager.Instance.DecodeBool(ProfileManager.Instance.ProfileHashtable, "displayTutorialFirstTime2"), () => { MainScreen.StartAnimation(() => { QuickScreen.ShowButton(); UpdatePlayLive(); }); });
                break;
            case GameplayMode.TV:
                if (!RoundsManager.Instance.IsFinalResultScreen) {
                    TVScreen.StartAnimation(() => { MainScreen.StartAnimation(() => { TVScreen.ShowButton(); UpdatePlayLive(); RoundsManager.Instance.AdjustNewRoundParameters(); }); });
                } else {
                    TVFinalScreen.StartAnimation(() => { MainScreen.StartAnimation(() => { TVFinalScreen.ShowButton(); UpdatePlayLive(); RoundsManager.Instance.AdjustNewRoundParameters(); }); });
                }
                break;
            case GameplayMode.Tournament:

                if(!BackFromLeaderboards) {
                    TournamentScreen.StartAnimation(() => { MainScreen.StartAnimation(() => { TournamentScreen.ShowButton(); UpdatePlayLive(); RoundsManager.Instance.AdjustNewRoundParameters(); }); });
                } else {
                    TournamentScreen.ShowButton();
                    BackFromLeaderboards = false;
                }

                break;
        }
    }

    /// <summary>
    /// Passes CurrentRound - 1, the same round index the panels use for their stats, and adds the
    /// resulting XP to the profile each time it runs.
    /// </summary>
    public void UpdatePlayLive() {

        int xpTotal = 0;
        xpTotal = StatsManager.Instance.CalculateXPGain(RoundsManager.Instance.CurrentRound - 1, GameGlobals.currentGameMode);

        ProfileManager.Instance.AddExp(xpTotal, null);
    }

    //Button to finish this screen
    void Finish() {
        // Music is removed before any of the three exits below.
        MusicResultScreen.Instance.RemoveThisSound();

        
        // In tournament mode, when CurrentRound - 1 equals 3 the wheel of fortune is invoked with
        // MenuTournament as its target instead of loading it directly; other tournament rounds go
        // straight to MenuTournament and every other mode to MenuMain.
        if (GameGlobals.currentGameMode == GameplayMode.Tournament && RoundsManager.Instance.CurrentRound - 1 == 3) {
            WheelOfFortuneManager.InvokeWheelOfFortune("MenuTournament", false);
            return;
        } else if (GameGlobals.currentGameMode == GameplayMode.Tournament) {
            ScreenFlowManager.LoadLevel("MenuTournament", false);
        } else {
            ScreenFlowManager.LoadLevel("MenuMain", false);
        }
    }

    /// <summary>
    /// The type key comes from currentGameType in TV mode and from expectedSecondRoundType in
    /// tournament; for example TV round 1 with Picture gives
    /// IDS_TXT_POPUP_HELP_RESULT_ROUND2_CLASSIC_PICTURE_TITLE and image
    /// help_classic_round2_picture_03.
    /// </summary>
    void Help() {
        HelpPopup helpPopup = PopupManager.Instance.GetPopup<HelpPopup>();

        string gameTypeKey = string.Empty;

        if (GameGlobals.currentGameMode == GameplayMode.TV) {
            if (GameGlobals.currentGameType == GameplayType.Picture) {
                gameTypeKey = "PICTURE";
            } else if (GameGlobals.currentGameType == GameplayType.Intruder) {
                gameTypeKey = "INTRUDER";
            } else if (GameGlobals.currentGameType == GameplayType.Empty) {
                gameTypeKey = "EMPTY";
            }
        } else if(GameGlobals.currentGameMode == GameplayMode.Tournament) {
            if (GameGlobals.expectedSecondRoundType == GameplayType.Picture) {
                gameTypeKey = "PICTURE";
            } else if (GameGlobals.expectedSecondRoundType == GameplayType.Intruder) {
                gameTypeKey = "INTRUDER";
            }else if (GameGlobals.expectedSecondRoundType == GameplayType.Empty) {
                gameTypeKey = "EMPTY";
            }
        }

        // Only rounds 1 to 3 of TV and Tournament fill the popup; in any other case it is shown
        // with the content it already held.
        if (GameGlobals.currentGameMode == GameplayMode.TV) {
            if (RoundsManager.Instance.CurrentRound == 1) {
                helpPopup.FillPopup(("IDS_TXT_POPUP_HELP_RESULT_ROUND2_CLASSIC_" + gameTypeKey + "_TITLE").LocalizePattern(), ("IDS_TXT_POPUP_HELP_RESULT_ROUND2_CLASSIC_" + gameTypeKey + "_DESC").LocalizePattern(), "help_classic_round2_" + gameTypeKey.ToLower() + "_03");
            } else if (RoundsManager.Instance.CurrentRound == 2) {
                helpPopup.FillPopup("IDS_TXT_POPUP_HELP_CLASSIC_DIFFICULTY_4_TITLE".LocalizePattern(), "IDS_TXT_POPUP_HELP_CLASSIC_DIFFICULTY_4_DESC".LocalizePattern(), "help_classic_difficulty_3_03");
            } else if (RoundsManager.Instance.CurrentRound == 3) {
                helpPopup.FillPopup("IDS_TXT_POPUP_HELP_CLASSIC_DIFFICULTY_5_TITLE".LocalizePattern(), "IDS_TXT_POPUP_HELP_CLASSIC_DIFFICULTY_5_DESC".LocalizePattern(), "help_classic_difficulty_4_03");
            }
        }else if(GameGlobals.currentGameMode == GameplayMode.Tournament) {
            if(RoundsManager.Instance.CurrentRound == 1) {
                helpPopup.FillPopup(("IDS_TXT_POPUP_HELP_RESULT_ROUND2_TOURNAMENT_" + gameTypeKey + "_TITLE").LocalizePattern(), ("IDS_TXT_POPUP_HELP_RESULT_ROUND2_TOURNAMENT_" + gameTypeKey + "_DESC").LocalizePattern(), "help_tournament_round2_" + gameTypeKey.ToLower() + "_03");
            } else if(RoundsManager.Instance.CurrentRound == 2) {
                helpPopup.FillPopup("IDS_TXT_POPUP_HELP_TOURNAMENT_5_TITLE".LocalizePattern(), "IDS_TXT_POPUP_HELP_TOURNAMENT_5_DESC".LocalizePattern(), "help_tournament_3_scrn");
            } else if(RoundsManager.Instance.CurrentRound == 3) {
                helpPopup.FillPopup("IDS_TXT_POPUP_HELP_TOURNAMENT_6_TITLE".LocalizePattern(), "IDS_TXT_POPUP_HELP_TOURNAMENT_6_DESC".LocalizePattern(), "help_tournament_4_03");
            }
        }

        PopupManager.Instance.ShowPopup<HelpPopup>();
    }

    void NextRound() {
        // A failed connection check in tournament mode stops the music and returns without
        // advancing the round.
        if(GameGlobals.currentGameMode == GameplayMode.Tournament && TournamentManager.Instance.CheckIsConnectionFailToPlayLiveGame()){
            Debug.LogError("ResultScreenManager : NextRound : no internet");
            MusicResultScreen.Instance.RemoveThisSound();
            return;
        }
        MusicResultScreen.Instance.RemoveThisSound();
        RoundsManager.Instance.NextRound();
    }

}
