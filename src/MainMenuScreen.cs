/*
 * Runs the main menu. Start picks a tutorial or login popup, logs analytics, and decides whether
 * the running tournament's end popup is due and whether to show an ad; it then waits to show
 * results of earlier tournaments. Update handles the back key and keeps the tournament countdown
 * current; it refetches the tournament once the countdown has sat at zero for five seconds and
 * shows the end popup when time runs out. Earlier results come from the semicolon-separated list
 * ES.Load returns for TOURNAMENT_UNCLAIMED_INDEX_<account id>, one per popup, each close starting
 * the next. The button handlers share pressState, so a second press is ignored until a scene loads
 * or a popup closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.Tools;
using Assets.Scripts.GamePlay.IngameManagement;
using System;
using Assets.Scripts.Network.Entities;
using Assets.Scripts.GamePlay;
using System.Linq;
/// Map to NGUI Group Button
public class MainMenuScreen : MonoBehaviour
{
    public UILabel timeLeftToTournament_label;
    public UILabel connectCYMERO;

    public GameObject clock;
    public UILabel clockText;

    public GameObject ExitBackground;
    public GameObject UIRoot;
    List<string> mockedRemoved = new List<string>();
    /// <summary>
    /// Set once in Start and cleared by Update when it shows the end popup, so that popup appears
    /// at most once per menu visit.
    /// </summary>
    private bool showEndTournamentPopup = false;
    /// <summary>
    /// True while a GetTournament request from Update is pending: it freezes the countdown, stops
    /// further requests and keeps the clock visible offline, and the request's callback clears it.
    /// </summary>
    private bool _blockTimer;
    /// <summary>
    /// Seconds the countdown has shown zero; Update refetches the tournament when this reaches 5
    /// and then resets it.
    /// </summary>
    private float _waitToUpdateTournament;

    /// <summary>
    /// Frees the button lock on every pause or resume, so a press that was in progress does not
    /// leave the menu unresponsive.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        pressState = false;
    }

    /// <summary>
    /// Shows the exit background over a hidden UI root and waits five end-of-frame yields so it is
    /// on screen before the app quits.
    /// </summary>
    IEnumerator ExitGame()
    {       
        ExitBackground.SetActive(true);
        this.UIRoot.SetActive(false);
        for (int i = 0; i < 5; i++)
            yield return new WaitForEndOfFrame();
        Application.Quit();
    }

    void Start()
    {
        // With a login token the profile is marked so the login popup is not offered again; the
        // same key is checked below and in GameTournament.
        if (NetworkManager.Instance.HaveEvmeRiaToken)
        {
            ProfileManager.Instance.UpdateProfileKeyValue(new KeyValue("displayEvmeRiaConnect", true.ToString()));
        }

        ATInternet.Instance.HitTag("accueil_jeu");
        Flurry.LogEvent("MainMenuReached", new Dictionary<string, string> { { "RevNumber", Utils.ReadFileFromResources("buildNumber").Trim() } });
        GameGlobals.isTutorial = false;

        connectCYMERO.text = Helpers.LocalizePattern(NetworkManager.Instance.HaveEvmeRiaToken ? "IDS_BTN_MENU_MAIN_FTVLOGOUT" : "IDS_BTN_MENU_MAIN_FTVLOGIN");
        connectCYMERO.transform.parent.GetComponent<NetworkButton>().enabled = !NetworkManager.Instance.HaveEvmeRiaToken;
        // The device flag is set to 1 only after the second tutorial is shown or by
        // GameTournament; until then the profile keys decide which tutorial, if any, runs.
        bool isAlreadyDisplayedFirstTime = PlayerPrefs.GetInt("isTutorialAlreadyDisplayedOnDevice") == 1;

        if (!isAlreadyDisplayedFirstTime)
        {
            bool isAlreadyDisplayedFirstTimeProfile2 = ServiceManager.Instance.DecodeBool(ProfileManager.Instance.ProfileHashtable, "displayTutorialFirstTime2");
            // First tutorial: three pages whose play button starts an easy classic quick game in
            // tutorial mode behind a loading popup. This branch itself writes neither the profile
            // key nor the device flag.
            if (!ServiceManager.Instance.DecodeBool(ProfileManager.Instance.ProfileHashtable, "displayTutorialFirstTime"))
            {
                GameGlobals.isTutorial = true;
                PopupManager.Instance.GetPopup<TutorialPopup>().FillUp(1, new List<string> { "IDS_TXT_POPUP_HELP_TUTORIAL_1_TITLE", "IDS_TXT_POPUP_HELP_TUTORIAL_2_TITLE", "IDS_TXT_POPUP_HELP_TUTORIAL_5_TITLE" }, "IDS_BTN_POPUP_HELP_PLAY",
delegate
{
    GameGlobals.currentGameMode = GameplayMode.Quick;
    GameGlobals.currentGameType = GameplayType.Classic;
    GameGlobals.currentDifficulty = Difficulty.Easy;
    GameGlobals.isTutorial = true;
    PopupManager.Instance.ShowPopup<LoadingPopup>(null, null, null);
    RoundsManager.Instance.InitialiseGame(true);
});

                PopupManager.Instance.ShowPopup<TutorialPopup>();
            }

            else if (!isAlreadyDisplayedFirstTimeProfile2)
            {
                // Second tutorial, reached once the first one's profile key is true: both markers
                // are written before it shows, and closing it ends tutorial mode and shows an ad.
                PlayerPrefs.SetInt("isTutorialAlreadyDisplayedOnDevice", 1);
                ProfileManager.Instance.UpdateProfileKeyValue(new KeyValue("displayTutorialFirstTime2", true.ToString()));

                GameGlobals.isTutorial = true;
                PopupManager.Instance.GetPopup<TutorialPopup>().FillUp(2, new List<string> { "IDS_TXT_POPUP_HELP_TUTORIAL_6_1_TITLE", "IDS_TXT_POPUP_HELP_TUTORIAL_6_2_TITLE", "IDS_TXT_POPUP_HELP_TUTORIAL_6_3_TITLE" }, "IDS_BTN_POPUP_HELP_TUTORIAL_6_3_OK");
                PopupManager.Instance.ShowPopup<TutorialPopup>(delegate
                {
                    GameGlobals.isTutorial = false;
                    GameGlobals.ShowAd();
                });
            }
        }

        else if (!NetworkManager.Instance.HaveEvmeRiaToken && !ServiceManager.Instance.DecodeBool(ProfileManager.Instance.ProfileHashtable, "displayEvmeRiaConnect"))
        {
            // Reached only when the device flag is set: login is offered if there is no token and
            // the profile has not been marked.
            PopupManager.Instance.ShowPopup<EvmeRiaPopup>();
        }
        
       // FOR TOURNAMENT ENDED :
        TournamentEntity lastTournament = NetworkManager.Instance.CurrentlyRunningTournament;
        // A rank of 0 or int.MaxValue counts as not having played.
        bool hasDone = (lastTournament != null && lastTournament.LeaderboardRank != 0 && lastTournament.LeaderboardRank != int.MaxValue);
        // Update writes the leaderboard ID under Popup_EndTournament when it shows the end popup,
        // so a match means it was already shown.
        bool givenRecompense = (NetworkManager.Instance.CurrentlyRunningTournament != null && ES.Load<string>("Popup_EndTournament", string.Empty) == lastTournament.LeaderboardID);
        // The end popup also needs a connection to EvmeRia and being online.
        showEndTournamentPopup = NetworkManager.Instance.IsConnectedToEvmeRia && NetworkManager.Instance.IsOnline && hasDone && !givenRecompense;
        Debug.Log("SHOW END TUTORIAL POPUP " + givenRecompense);

        if (NetworkManager.Instance.IsOnline)
        {
            // Online, the ad is shown unless the unclaimed index exists and holds entries other
            // than the running tournament's; in that case result popups are pending instead.
            if (!(ES.Exists("TOURNAMENT_UNCLAIMED_INDEX_" + ProfileManager.Instance.GetAccountID) && HasNewUnclaimed()))
            {
                GameGlobals.doShowAd = true;
                GameGlobals.ShowAd();
            }
        }
        // Waits, 1.5 seconds at a time, until no other popup is open or no unclaimed entry other
        // than the running tournament is left; then the results go on from each close.
        StartCoroutine(KeepTryingResultPopup());
	}

    IEnumerator KeepTryingResultPopup()
    {
        // HasNewUnclaimed reads storage on each pass, so the loop ends once the popups have
        // removed their entries. It asks once: entries with no result yet wait for the next visit.
        while (HasNewUnclaimed())
        {
            yield return new WaitForSeconds(1.5f);
            // A tutorial, login or end popup opened by Start keeps this waiting until it is
            // closed.
            if (!PopupManager.Instance.HasActivePopups())
            {
                ShowEndedTournamentsPopups();
                yield break;
            }
        }
        yield break;
    }

	void Update ()
    {
        // Escape is the Android back key in Unity. It closes the top popup, otherwise asks for
        // confirmation, and the second callback passed to ShowPopup starts ExitGame.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (PopupManager.Instance.HasActivePopups())
            {
                PopupManager.Instance.HideCurrentPopup();
            }
            else
            {
                PopupManager.Instance.GetPopup<InformPopup>().FillUp(Helpers.LocalizePattern("IDS_TXT_ANDROID_BACK_TITLE"), Helpers.LocalizePattern("IDS_TXT_ANDROID_BACK_DESC"), Helpers.LocalizePattern("IDS_BTN_ANDROID_BACK_NO"), Helpers.LocalizePattern("IDS_BTN_ANDROID_BACK_YES"),true);
                PopupManager.Instance.ShowPopup<InformPopup>(null, delegate
                {
                    StartCoroutine(ExitGame());
                });
            }
        }

        // The clock shows only when online with a running tournament.
        if (NetworkManager.Instance.IsOnline && NetworkManager.Instance.CurrentlyRunningTournament != null)
        {
            if (!_blockTimer)
            {
                clock.SetActive(true);
                timeLeftToTournament_label.gameObject.SetActive(true);
                clockText.gameObject.SetActive(true);

                TimeSpan timeSpanLeftToPlay = TimeSpan.Zero;
                if (GameGlobals.TournamentTimeLeft.Ticks > 0)
                {
                    timeSpanLeftToPlay = GameGlobals.TournamentTimeLeft;
                    clockText.text = Helpers.LocalizePattern("IDS_BTN_MENU_MAIN_TOURNAMENT_REMAINING");
                }
                else
                {
                    // After the end, TournamentTimeLeft is zero or negative, so adding the
                    // cooldown gives the time to the next one: a 2 h cooldown and -30 min left
                    // shows 1 h 30 min.
                    timeSpanLeftToPlay = GameGlobals.TournamentCooldownDuration + GameGlobals.TournamentTimeLeft;
                    clockText.text = Helpers.LocalizePattern("IDS_BTN_MENU_MAIN_TOURNAMENT_NEXT");
                }

                if (timeSpanLeftToPlay.TotalSeconds > 0)
                {
                    timeLeftToTournament_label.text = GameGlobals.BigTimeToString(timeSpanLeftToPlay);
                }
                else
                {
                    // Once both reach zero, Time.deltaTime is summed frame by frame. After 5 s one
                    // refetch runs, and if a tournament comes back its rank is fetched too.
                    _waitToUpdateTournament += Time.deltaTime;
                    timeLeftToTournament_label.text = string.Format("{0}h {1}m {2}s", 0, 0, 0);
                    if (_waitToUpdateTournament >= 5.0f)
                    {
                        // Set before the request so later frames neither count nor send another;
                        // the callback clears it whether or not a tournament came back.
                        _blockTimer = true;
                        _waitToUpdateTournament = 0;
                        NetworkManager.Instance.GetTournament(delegate(TournamentEntity _runningTournament)
                        {
                            NetworkManager.Instance.CurrentlyRunningTournament = _runningTournament;
                            _blockTimer = false;
                            if (NetworkManager.Instance.CurrentlyRunningTournament != null)
                            {
                                NetworkManager.Instance.GetMyTournamentRank(delegate(int _myRank)
                                {
                                    NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardRank = _myRank;
                                });
                            }
                        });
                    }
                }
            }
            else
            {
                // While the request is pending the label stays at zero.
                timeLeftToTournament_label.text = string.Format("{0}h {1}m {2}s", 0, 0, 0);
            }
        }
        else
        {
            // A pending request keeps the clock visible while offline.
            if (!_blockTimer)
            {
                clock.SetActive(false);
                timeLeftToTournament_label.gameObject.SetActive(false);
                clockText.gameObject.SetActive(false);
            }
        }

        if (showEndTournamentPopup)
        {
            // Fires on the first frame the time left is negative. The saved leaderboard ID stops
            // Start from showing it again. The score is the sum of the progress's round scores,
            // and the date is the start day as dd/MM/yyyy.
            if (GameGlobals.TournamentTimeLeft < TimeSpan.Zero)
            {
                showEndTournamentPopup = false;
                ES.Save("Popup_EndTournament", NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardID);
                //fill popup end tournament
                PopupManager.Instance.GetPopup<EndTournamentPopup>().FillPopup(NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardRank, NetworkManager.Instance.CurrentlyRunningTournamentProgress.ListOfRounds.SumAll(x => x.Score), NetworkManager.Instance.CurrentlyRunningTournament.StartTime.ToString("dd/MM/yyyy"));
                PopupManager.Instance.ShowPopup<EndTournamentPopup>();

                GameGlobals.RemoveTournamentFromUnclaimedList(NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardID);
            }
        }
	}

    /// <summary>
    /// Returns false with no running tournament, which ends KeepTryingResultPopup and lets Start
    /// show the ad. With "TOURNAMENT_UNCLAIMED_42;TOURNAMENT_UNCLAIMED_57" and running ID 57, one
    /// entry counts and the result is true; with only the 57 entry it is false.
    /// </summary>
    bool HasNewUnclaimed()
    {
        if (NetworkManager.Instance.CurrentlyRunningTournament == null)
        {
            return false;
        }
        string unclaimed = ES.Load<string>("TOURNAMENT_UNCLAIMED_INDEX_" + ProfileManager.Instance.GetAccountID, string.Empty);
        List<string> separateUnclaimed = unclaimed.Split(';').ToList();

        // Empty entries (an empty string splits into one) and the running tournament's entry are
        // not counted.
        return separateUnclaimed.Count(x => x.Trim() != string.Empty && !x.Contains(NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardID)) > 0;

    }

    /// <summary>
    /// Asks for the result of one unclaimed ended tournament. Outside callers first check
    /// HasNewUnclaimed, which requires the running tournament read below.
    /// </summary>
    void ShowEndedTournamentsPopups(int skip = 0)
    {
        string unclaimed = ES.Load<string>("TOURNAMENT_UNCLAIMED_INDEX_" + ProfileManager.Instance.GetAccountID, string.Empty);
        List<string> separateUnclaimed = unclaimed.Split(';').ToList();
        foreach (string us in separateUnclaimed.ToList())
	    {
	    	// Drops empty and single-space entries, looping over a copy so the list can be changed
	    	// inside the loop.
	    	if(us == null || us == string.Empty || us == " ")
            {
                separateUnclaimed.Remove(us);
            }
	    }

        // index counts entries other than the running one, and skip says how many of these to
        // pass. With entries A and B: skip 0 asks for A; if A has no result, skip 1 passes A and
        // asks for B; if B also fails, skip 2 passes both and nothing is shown.
        int index = 0;
        foreach (string us in separateUnclaimed)
        {
            // The running tournament is left to the countdown popup in Update; entries whose
            // result could not be had in this pass are skipped.
            if (us.Contains(NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardID) || index++ < skip)
            {
                continue;
            }

            // The entry text is itself a key whose ES.Load value is the date shown in the popup;
            // the ID given to GetMyTournamentRankAndScore is the entry without its
            // TOURNAMENT_UNCLAIMED_ prefix.
            String date = ES.Load<string>(us, string.Empty);
            string tourID = us.Replace("TOURNAMENT_UNCLAIMED_", string.Empty);

            // One result at a time. A rank or score of -1 means no result, so the entry is kept
            // and the next one is tried.
            NetworkManager.Instance.GetMyTournamentRankAndScore(tourID, delegate(int r, int s)
                {
                    if (r != -1 && s != -1)
                    {
                        PopupManager.Instance.GetPopup<EndTournamentPopup>().FillPopup(r, s, date);
                        PopupManager.Instance.ShowPopup<EndTournamentPopup>(delegate
                        {
                            // On close, the entry is passed to RemoveTournamentFromUnclaimedList
                            // and the scan restarts with skip 0, so the next remaining entry is
                            // asked for.
                            GameGlobals.RemoveTournamentFromUnclaimedList(tourID);
                            ShowEndedTournamentsPopups();
                        });
                    }
                    else
                    {
                        // index is read when the callback runs; because of the break it still
                        // holds the count up to and including this entry.
                        ShowEndedTournamentsPopups(index);
                    }
                });
            // Only one request is in flight at a time; its callback continues the chain.
            break;
        }
    }

    /// <summary>
    /// Button lock: a press sets it and returns early while it is set. It is cleared on pause, by
    /// popup close callbacks and along GameTournament's paths, and each change is logged.
    /// </summary>
    bool pressState { get { return _pressState; } set { _pressState = value; Debug.Log(value); } }
    bool _pressState;

    /// <summary>
    /// Leaves the lock set, since the scene is being replaced.
    /// </summary>
    void GameQuick()
    {
        if (pressState) return;
        pressState = true;
        GameGlobals.currentGameMode = GameplayMode.Quick;
        ScreenFlowManager.LoadLevel("MenuTypeChoose");
    }

    /// <summary>
    /// Same lock pattern as GameQuick; mode TV leads to the difficulty choice.
    /// </summary>
    void GameClassic()
    {
        if (pressState) return;
        pressState = true;
        GameGlobals.currentGameMode = GameplayMode.TV;
        ScreenFlowManager.LoadLevel("MenuDifficultyChoose");
    }

    void GameTournament()
    {
        if (pressState) return;
        pressState = true;
        
        // Tournament press while the profile lacks displayEvmeRiaConnect. With a token the profile
        // is marked and the press goes on; without one the login popup opens and the press stops,
        // with the lock freed on close. Either way the device tutorial flag is set.
        if (!ServiceManager.Instance.DecodeBool(ProfileManager.Instance.ProfileHashtable, "displayEvmeRiaConnect"))
        {
            bool needConnect = false;
            if(NetworkManager.Instance.HaveEvmeRiaToken)
            {
                ProfileManager.Instance.UpdateProfileKeyValue(new KeyValue("displayEvmeRiaConnect", true.ToString()));
            }
            else
            {
                PopupManager.Instance.ShowPopup<EvmeRiaPopup>(delegate{ pressState = false; });
                needConnect = true;
            }
            PlayerPrefs.SetInt("isTutorialAlreadyDisplayedOnDevice", 1);
            pressState = false;

            if (needConnect)
                return;
        }

        // Not connected goes straight to the network error popup.
        if (!NetworkManager.Instance.IsConnectedToEvmeRia)
        {
            GoToMenuTournament(false);
            pressState = false;
            return;
        }

        Debug.Log("WE ARE ABOUT TO SHOW LOADING POPUP");
        PopupManager.Instance.ShowPopup<LoadingPopup>();
        Debug.Log("WE JUST SHOWN LOADING POPUP");
        
        // With a running tournament, existing progress must also load its details, and no progress
        // starts the tournament. Any null result or a failed progress request shows the network
        // error popup; StartTournament's second callback shows a device security message instead.
        if (NetworkManager.Instance.CurrentlyRunningTournament != null)
        {
            NetworkManager.Instance.GetTournamentProgress(NetworkManager.Instance.CurrentlyRunningTournament.TournamentID, delegate(TournamentProgressEntity _tournamentProgress)
            {
                if (_tournamentProgress != null)
                {
                    NetworkManager.Instance.GetTournamentProgressDetails(_tournamentProgress.MatchID, delegate(TournamentProgressEntity __tournamentProgressDetails)
                    {
                        if (__tournamentProgressDetails != null)
                        {
                            GoToMenuTournament(true);
                        }
                        else
                        {
                            GoToMenuTournament(false);
                        }
                    });
                }
                else
                {
                    NetworkManager.Instance.StartTournament(NetworkManager.Instance.CurrentlyRunningTournament.TournamentID,
                    delegate(TournamentProgressEntity _startedTournamentProgress)
                    {
                        if (_startedTournamentProgress != null)
                        {
                            GoToMenuTournament(true);
                        }
                        else
                        {
                            GoToMenuTournament(false);
                        }
                    },
                     delegate
                     {

                         PopupManager.Instance.GetPopup<InformPopup>().FillUp(Helpers.LocalizePattern("IDS_TXT_POPUP_TOURNAMENT_DEVICE_SECURITY_TITLE"),
                             Helpers.LocalizePattern("IDS_TXT_POPUP_TOURNAMENT_DEVICE_SECURITY_DESC"),
                             Helpers.LocalizePattern("IDS_BTN_POPUP_TOURNAMENT_DEVICE_SECURITY_CLOSE"),
                             string.Empty, true);
                         PopupManager.Instance.ShowPopup<InformPopup>();
                     });
                }
            }, delegate
            {
                GoToMenuTournament(false);
            });

        }
        else
        {
            GoToMenuTournament(false);
        }
    }

    void GoToMenuTournament(bool isAvailable)
    {
        // The player's rank is fetched before the loading popup hides, so it is set when the
        // tournament menu opens. If ES.Exists finds the key from
        // TournamentManager.GetActualESTournamentName, SendQueuedFinishedRound is called instead
        // of loading MenuTournament.
        if (isAvailable)
        {
            NetworkManager.Instance.GetMyTournamentRank(delegate(int _myRank)
            {
                NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardRank = _myRank;
               
                PopupManager.Instance.GetPopup<LoadingPopup>().Hide();

                GameGlobals.currentGameMode = GameplayMode.Tournament;

                if (ES.Exists(TournamentManager.GetActualESTournamentName()))
                {
                    TournamentManager.Instance.SendQueuedFinishedRound();
                }
                else
                {
                    ScreenFlowManager.LoadLevel("MenuTournament");
                }
               
            });
        }
        else
        {
            // The loading popup is hidden and a network error popup is shown; its close frees the
            // lock.
            PopupManager.Instance.GetPopup<LoadingPopup>().Hide();
            PopupManager.Instance.GetPopup<InformPopup>().FillUp(Helpers.LocalizePattern("IDS_TXT_POPUP_NETWORK_ERROR_TITLE"),
                Helpers.LocalizePattern("IDS_TXT_POPUP_NETWORK_ERROR_DESC"),
                Helpers.LocalizePattern("IDS_BTN_POPUP_NETWORK_ERROR_RETRY"),
                string.Empty, true);
            PopupManager.Instance.ShowPopup<InformPopup>(delegate{ pressState = false; });
        }
    }

    /// <summary>
    /// Not behind the lock. On connection it applies the same label and button state Start uses
    /// when a token exists, then shows waiting results if there are any.
    /// </summary>
    void ConnectEvmeRia()
    {
        NetworkManager.Instance.OpenEvmeRiaConnection(false, delegate
        {
            Debug.Log("Connect");
            connectCYMERO.text = Helpers.LocalizePattern("IDS_BTN_MENU_MAIN_FTVLOGOUT");
            connectCYMERO.transform.parent.GetComponent<NetworkButton>().enabled = false;
            ATInternet.Instance.HitTag("Landing-selection-compte");

            if (ES.Exists("TOURNAMENT_UNCLAIMED_INDEX_" + ProfileManager.Instance.GetAccountID) && HasNewUnclaimed())
            {
                ShowEndedTournamentsPopups();
            }
        });
    }

    void Settings()
    {
        if (pressState) return;
        pressState = true;
        ScreenFlowManager.LoadLevel("MenuOptions");
    }

    /// <summary>
    /// Does nothing when the language is already current; otherwise it sets both Localization and
    /// GameGlobals.
    /// </summary>
    void SwitchLanguage(global::Assets.Scripts.GamePlay.Language language)
    {
        if (Localization.instance.currentLanguage == language.ToString())
            return;

        Localization.instance.currentLanguage = language.ToString();
        GameGlobals.language = language;
    }

    void LangEnglish()
    {
        SwitchLanguage(global::Assets.Scripts.GamePlay.Language.English);
    }

    void LangFrench()
    {
        SwitchLanguage(global::Assets.Scripts.GamePlay.Language.French);
    }
}
