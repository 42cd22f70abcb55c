/*
 * Shows the end-of-round results: Awake reads this game's XP gain and the profile's XP, records
 * achievement progress and analytics events, fills the title labels and sets the XP bar to where
 * the player stood before the gain. A caller then passes StartAnimation a callback and the panel's
 * tweens play. When the gained-XP label's tween finishes, FillProgressBar animates the bar level
 * by level, updates the level labels, raises the level-up popup if the rank moved, and invokes the
 * callback. At the maximum level the fill is skipped and the callback runs straight away. Awake
 * must run before StartAnimation, because Gained_Exp is only found in PrepareProgressBar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay.IngameManagement;
using Assets.Scripts.GamePlay.Scoring;
using Assets.Scripts.Menus.Popups;

public class ResultScreen : MonoBehaviour
{
    /// <summary>
    /// XP earned this game. FillProgressBar adds it to Player_Exp to get the post-game total, so
    /// Player_Exp is handled as the total before this game.
    /// </summary>
    int Player_ExpGained;
    int Player_Exp;

    /// <summary>
    /// Set false while the level-up popup is open, and set back to true by the popup's close
    /// callback.
    /// </summary>
    bool levelPopupReady = true;
    /// <summary>
    /// Stored by StartAnimation. PrepareAnimation's lambda reads this field only when the tween
    /// finishes, so it sees the callback even though the callback is stored after Awake.
    /// </summary>
    Action onEndAnimationScreen;
    AudioSource progressBarFill;
    public AudioClip levelUp;

    private BicolorComponent resultXPBar;
    private UISlider ProgressBarLvl;
    private UILabel Level_Next;
    private UILabel Level_Actual;
    private UILabel Gained_Exp;

    /// <summary>
    /// SaveExperience runs first so Player_ExpGained and Player_Exp are set before
    /// PrepareProgressBar uses them.
    /// </summary>
    void Awake()
    {
        progressBarFill = GetComponent<AudioSource>();
        SaveExperience();
        HandleAchievements();
        HandleStats();
        PrepareTitle();
        PrepareAchievements();
        PrepareProgressBar();
        PrepareAnimation();
    }

    /// <summary>
    /// Sends one analytics event per results screen, or none. Tournament rounds log nothing, and
    /// tutorials log only a fixed event.
    /// </summary>
    private void HandleStats()
    {
        if (GameGlobals.currentGameMode == GameplayMode.Tournament)
        {
            return;
        }

        if (GameGlobals.isTutorial)
        {
            Flurry.LogEvent("Tutorial_Round_Completed", null);
            return;
        }

        string gameModePrefix = Flurry.GetCurrentGameModePrefix(RoundsManager.Instance.CurrentRound);
        // Stats are indexed one below CurrentRound; for example, round 2 reads stats index 1.
        int roundNumber = RoundsManager.Instance.CurrentRound - 1;
        Dictionary<string, string> flurryParams = new Dictionary<string, string>();
        
        // True when a TV round other than index 3 ends with the user's name on the last entry of
        // the opponent list. In that case, unless cheating is flagged, no completion event is
        // sent.
        bool UserWinsTVMode = (roundNumber != 3 && GameGlobals.currentGameMode == GameplayMode.TV)
            && OpponentManager.Instance.players[OpponentManager.Instance.players.Count - 1].Name == GameGlobals.playerProfile.PlayerInfo.Name;
        if (!ResultScreenModeTV.PlayerIsCheating && !UserWinsTVMode)
        {
            flurryParams.Add("Words_Found", Assets.Scripts.GamePlay.Scoring.StatsManager.Instance.CorrectCount(roundNumber).ToString());

            // On TV index 3 the ladder level reached is reported instead of the points total.
            if (GameGlobals.currentGameMode == GameplayMode.TV 
                && roundNumber==3)
            {
                flurryParams.Add("Ladder_Level_Reached", AwardsPointsManager.Instance.Correct.ToString());
            }
            else
            {
                flurryParams.Add("Score_Reached", Assets.Scripts.GamePlay.Scoring.StatsManager.Instance.SumTotalPoints(roundNumber).ToString());
            }
            Flurry.LogEvent(gameModePrefix + "Complete", flurryParams);
        }
        else if (ResultScreenModeTV.PlayerIsCheating)
        {
            // Difficulty is sent as its enum value plus one, and the event name ends in
            // roundNumber + 1, which equals CurrentRound.
            flurryParams.Add("Difficulty_Played", ((int)GameGlobals.currentDifficulty + 1).ToString());
            Flurry.LogEvent("Classic_Cheat_Continue_Buy_Round"+ (roundNumber + 1),flurryParams);
        }


    }

    /// <summary>
    /// Quick mode records the played game type as a prerequisite of HARRY_ACHI_12 and, on an
    /// all-correct round, adds one to a type-specific achievement. TV mode adds one to
    /// HARRY_ACHI_13 on every results screen and records the type for HARRY_ACHI_18; Classic is not
    /// recorded there.
    /// </summary>
    private void HandleAchievements()
    {
        if (GameGlobals.currentGameMode == GameplayMode.Quick)
        {
            bool hasUserAllAnswersCorrect = Assets.Scripts.GamePlay.Scoring.StatsManager.Instance.AllCorrect(RoundsManager.Instance.CurrentRound - 1);

            if (GameGlobals.currentGameType == GameplayType.Classic)
            {
                AchievementsProgressManager.Instance.AddPrerequisite("HARRY_ACHI_12","CLASSIC");
                if (hasUserAllAnswersCorrect)
                {
                    AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_14", 1);
                }
            }

            if (GameGlobals.currentGameType == GameplayType.Picture)
            {
                AchievementsProgressManager.Instance.AddPrerequisite("HARRY_ACHI_12", "IMAGE");
                if (hasUserAllAnswersCorrect)
                {
                    AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_16", 1);
                }
            }

            if (GameGlobals.currentGameType == GameplayType.Intruder)
            {
                AchievementsProgressManager.Instance.AddPrerequisite("HARRY_ACHI_12", "INTRUDER");
                if (hasUserAllAnswersCorrect)
                {
                    AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_15", 1);
                }
            }
            if (GameGlobals.currentGameType == GameplayType.Empty)
            {
                AchievementsProgressManager.Instance.AddPrerequisite("HARRY_ACHI_12", "EMPTY");
                if (hasUserAllAnswersCorrect)
                {
                    AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_17", 1);
                }
            }
        }
        
        if (GameGlobals.currentGameMode == GameplayMode.TV)
        {
            AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_13", 1);

            if (GameGlobals.currentGameType == GameplayType.Intruder)
            {
                AchievementsProgressManager.Instance.AddPrerequisite("HARRY_ACHI_18", "INTRUDER");
            }
            if (GameGlobals.currentGameType == GameplayType.Empty)
            {
                AchievementsProgressManager.Instance.AddPrerequisite("HARRY_ACHI_18", "EMPTY");
            }
            if (GameGlobals.currentGameType == GameplayType.Picture)
            {
                AchievementsProgressManager.Instance.AddPrerequisite("HARRY_ACHI_18", "IMAGE");
            }
        }
    }

    private void SaveExperience()
    {
        // Uses the same one-below-CurrentRound stats index as HandleStats.
        Player_ExpGained = Assets.Scripts.GamePlay.Scoring.StatsManager.Instance.CalculateXPGain(
            RoundsManager.Instance.CurrentRound-1,
            GameGlobals.currentGameMode);

        Player_Exp = ProfileManager.Instance.GetExp;
    }

    private void PrepareTitle()
    {
        // Passing true includes inactive children. First throws if no label has the exact name.
        var UILabels = GetComponentsInChildren<UILabel>(true);
        UILabel Title = UILabels.First(x => x.name == "Title");
        UILabel SubTitle = UILabels.First(x => x.name == "SubTitle");

        String GameDifficultyEasyPattern = string.Empty;
        String GameModePattern = string.Empty;
        // Modes without a case here leave both labels as they were in the scene.
        switch (GameGlobals.currentGameMode)
        {
            
            case GameplayMode.Quick:
                Title.text = Helpers.LocalizePattern("IDS_TXT_RESULTS_TRAINING_TITLE");
                switch (GameGlobals.currentDifficulty)
                {
                    case Difficulty.Easy:
                        GameDifficultyEasyPattern = Helpers.LocalizePattern("IDS_TXT_RESULTS_TRAINING_SUBTITLE_D1");
                        break;
                    case Difficulty.Normal:
                        GameDifficultyEasyPattern = Helpers.LocalizePattern("IDS_TXT_RESULTS_TRAINING_SUBTITLE_D2");
                        break;
                    case Difficulty.Hard:
                        GameDifficultyEasyPattern = Helpers.LocalizePattern("IDS_TXT_RESULTS_TRAINING_SUBTITLE_D3");
                        break;
                    default:
                        break;
                }
                switch (GameGlobals.currentGameType)
                {
                    case GameplayType.Classic:
                        GameModePattern = Helpers.LocalizePattern("IDS_TXT_RESULTS_TRAINING_SUBTITLE_M1");
                        break;
                    case GameplayType.Empty:
                        GameModePattern = Helpers.LocalizePattern("IDS_TXT_RESULTS_TRAINING_SUBTITLE_M4");
                        break;
                    case GameplayType.Intruder:
                        GameModePattern = Helpers.LocalizePattern("IDS_TXT_RESULTS_TRAINING_SUBTITLE_M3");
                        break;
                    case GameplayType.Picture:
                        GameModePattern = Helpers.LocalizePattern("IDS_TXT_RESULTS_TRAINING_SUBTITLE_M2");
                        break;
                    default:
                        break;
                }
                // Joins the localized subtitle prefix, the game type and the difficulty, as
                // "prefix type - difficulty".
                SubTitle.text = Helpers.LocalizeCustomPattern("{0} {1} - {2}", Helpers.LocalizePattern("IDS_TXT_RESULTS_TRAINING_SUBTITLE"),
                                                                               GameModePattern,
                                                                               GameDifficultyEasyPattern);
                break;
            case GameplayMode.TV:
                // The final result screen and a non-losing user both get the normal title. A
                // losing user gets the game-over title only when not flagged as cheating.
                if (RoundsManager.Instance.IsFinalResultScreen)
                {
                    Title.text = Helpers.LocalizePattern("IDS_TXT_RESULTS_TV_TITLE");
                }
                else if (OpponentManager.Instance.UserIsLoosing)
                {
                    if (ResultScreenModeTV.PlayerIsCheating)
                    {
                        Title.text = Helpers.LocalizePattern("IDS_TXT_RESULTS_TV_TITLE");
                    }
                    else
                    {
                        Title.text = Helpers.LocalizePattern("IDS_TXT_RESULTS_TV_GAMEOVER_TITLE");
                    }
                }
                else
                {
                    Title.text = Helpers.LocalizePattern("IDS_TXT_RESULTS_TV_TITLE");
                }
                switch (GameGlobals.currentDifficulty)
                {
                    case Difficulty.Easy:
                        GameDifficultyEasyPattern = Helpers.LocalizePattern("IDS_TXT_RESULTS_TV_SUBTITLE_EASY");
                        break;
                    case Difficulty.Normal:
                        GameDifficultyEasyPattern = Helpers.LocalizePattern("IDS_TXT_RESULTS_TV_SUBTITLE_MEDIUM");
                        break;
                    case Difficulty.Hard:
                        GameDifficultyEasyPattern = Helpers.LocalizePattern("IDS_TXT_RESULTS_TV_SUBTITLE_HARD");
                        break;
                    default:
                        break;
                }
                // The key is built from the round number; for example, round 2 looks up
                // "IDS_TXT_RESULTS_TV_TITLE_M2".
                string roundPattern = Helpers.LocalizePattern("IDS_TXT_RESULTS_TV_TITLE_M" + RoundsManager.Instance.CurrentRound);
                SubTitle.text = Helpers.LocalizeCustomPattern("{0} {1} - {2}", Helpers.LocalizePattern("IDS_TXT_RESULTS_TV_SUBTITLE"),
                                                                               roundPattern,
                                                                               GameDifficultyEasyPattern);
                break;
            case GameplayMode.Tournament:
                Title.text = Helpers.LocalizePattern("IDS_TXT_TOURNAMENT_TITLE");
                string roundTournamentPattern = Helpers.LocalizePattern("IDS_TXT_RESULTS_TOURNAMENT_TITLE_M" + RoundsManager.Instance.CurrentRound);
                SubTitle.text = Helpers.LocalizeCustomPattern("{0} {1}", Helpers.LocalizePattern("IDS_TXT_RESULTS_TOURNAMENT_SUBTITLE"),
                                                                         roundTournamentPattern);
                break;
        }
    }

    private void PrepareAchievements()
    {
    }

    /// <summary>
    /// Shows the pre-game position on the bar; FillProgressBar animates it from here later.
    /// </summary>
    private void PrepareProgressBar()
    {
        resultXPBar = GetComponentInChildren<BicolorComponent>();
        ProgressBarLvl = GetComponentInChildren<UISlider>();
        UILabel[] Labels = GetComponentsInChildren<UILabel>(true);
        Level_Actual = Labels.First(x => x.name == "Level-Actual");
        Level_Next = Labels.First(x => x.name == "Level-Next");
        Gained_Exp = Labels.First(x => x.name == "PointsExperience");


        // When coming back from the leaderboards, the gained-XP label is hidden. StartAnimation
        // still finds its parent, and PrepareAnimation still hooks its tween.
        if (!ResultScreenManager.BackFromLeaderboards)
        {
            Gained_Exp.text = "+" + Player_ExpGained + " " + Helpers.LocalizePattern("IDS_TXT_RESULTS_TV_XP_GAIN");
        }
        else
        {
            Gained_Exp.gameObject.SetActive(false);
        }
        
        Level_Actual.text = ProfileManager.Instance.GetRank.ToString();

        // At LevelMax there is no next level, so the next-level label is blanked.
        if (ProfileManager.Instance.GetRank != ParametersManager.Instance.getInt("LevelMax", 0))
        {
            Level_Next.text = (ProfileManager.Instance.GetRank + 1).ToString();
        }
        else
        {
            Level_Next.text = string.Empty;
        }

        float Number_ExpLevelDown = ProfileManager.Instance.GetExpRequiredOnLevel(ProfileManager.Instance.GetRank);
        float Number_ExpLevelUp = ProfileManager.Instance.GetExpRequiredOnLevel(ProfileManager.Instance.GetRank + 1);
        // This is the fraction of the current level already filled. With thresholds of 100 and 200
        // and Player_Exp of 150, it gives (150-100)/(200-100) = 0.5.
        float Level_Progress = (Player_Exp - Number_ExpLevelDown) / (Number_ExpLevelUp - Number_ExpLevelDown);

        if (ProfileManager.Instance.GetRank != ParametersManager.Instance.getInt("LevelMax", 0))
        {
            ProgressBarLvl.sliderValue = Level_Progress;
            resultXPBar.HandleDoubleColorMask(Player_Exp, (int)Number_ExpLevelUp, Level_Progress);
        }
        else
        {
            // At the maximum level the bar is drawn full, using the max level's threshold as both
            // the current and the required value.
            Number_ExpLevelUp = ProfileManager.Instance.GetExpRequiredOnLevel(ParametersManager.Instance.getInt("LevelMax", 0));
            ProgressBarLvl.sliderValue = 1;
            resultXPBar.HandleDoubleColorMask((int)Number_ExpLevelUp, (int)Number_ExpLevelUp, 1);
        }
    }

    /// <summary>
    /// Chains the gained-XP label's tween to the bar fill, or, at LevelMax, straight to the end
    /// callback. The null check lets the screen finish even if StartAnimation was given no
    /// callback.
    /// </summary>
    void PrepareAnimation()
    {
        SetNextAnimation(Gained_Exp.GetComponent<UITweener>(), 
            () =>
            {
                if (ProfileManager.Instance.GetRank != ParametersManager.Instance.getInt("LevelMax", 0))
                    StartCoroutine(FillProgressBar());

                else
                    if (onEndAnimationScreen != null)
                    onEndAnimationScreen();
            });
    }

    /// <summary>
    /// Steps the bar by 0.02 per frame. It first runs from the pre-game fraction to the post-game
    /// fraction, capped at 1. Then it repeats from 0 for each level the total passes. LocalRank
    /// tracks the displayed level separately from the profile's rank.
    /// </summary>
    IEnumerator FillProgressBar()
    {
        int LocalRank = ProfileManager.Instance.GetRank;
        float ReqLevelExpdown = ProfileManager.Instance.GetExpRequiredOnLevel(LocalRank);
        float ReqLevelExpUp = ProfileManager.Instance.GetExpRequiredOnLevel(LocalRank + 1);
       
        float fillValue = (Player_Exp - ReqLevelExpdown) / (ReqLevelExpUp - ReqLevelExpdown);
        float stepFloat = 0.02f;
        // Target fraction after the gain. With thresholds of 100 and 200, Player_Exp of 150 and a
        // gain of 30, it is 0.8, and the first loop runs 15 steps from 0.5.
        float MaxValueFloat = (Player_Exp + Player_ExpGained - ReqLevelExpdown) / (ReqLevelExpUp - ReqLevelExpdown);
        MaxValueFloat = MaxValueFloat > 1 ? 1 : MaxValueFloat;

        if (SoundsManager.Instance.isSoundOn)
        {
            // The fill sound starts 0.4 seconds into the clip. It is stopped after the loops
            // whether or not it was started.
            progressBarFill.time = 0.4f;
            progressBarFill.Play();
            UnityEngine.Debug.Log("Play filling progressbar");
        }
        // The test comes before the increment, so fillValue can end up to 0.02 past the target.
        while (fillValue < MaxValueFloat)
        {
            fillValue += stepFloat;
            ProgressBarLvl.sliderValue = fillValue;
            // The first argument interpolates an XP number from the fraction, so the displayed
            // count rises with the bar.
            resultXPBar.HandleDoubleColorMask((int)((ReqLevelExpdown)
                + fillValue * (ReqLevelExpUp - ReqLevelExpdown)+ 1), (int)ReqLevelExpUp, fillValue);
            yield return new WaitForEndOfFrame();
        }

        // Float division: the loop runs while the total reaches the next level's threshold.
        // Example: thresholds of 100, 200 and 300 with 150 + 100 = 250. The first fill caps at 1,
        // 250/200 passes the test, the rank goes up, and the bar refills to 0.5 of 200–300. Then
        // 250/300 ends the loop.
        while ((Player_Exp + Player_ExpGained) / (ReqLevelExpUp) >= 1)
        {
            ProgressBarLvl.sliderValue = MaxValueFloat;
            resultXPBar.HandleDoubleColorMask((int)ReqLevelExpUp, (int)ReqLevelExpUp, MaxValueFloat);

            LocalRank++;
            Level_Actual.text = LocalRank + (string.Empty);

            // Reaching LevelMax leaves the loop with the bar full, on to the sound stop, final bar
            // set, level-up popup and callback at the end of this method.
            if (LocalRank != ParametersManager.Instance.getInt("LevelMax", 0))
            {
                Level_Next.text = (LocalRank+1) + (string.Empty);
            }
            else
            {
                Level_Next.text = (string.Empty);
                break;
            }

            // Thresholds shift up one level, and the fill restarts from empty toward the new
            // capped target.
            ReqLevelExpUp = ProfileManager.Instance.GetExpRequiredOnLevel(LocalRank + 1);
            ReqLevelExpdown = ProfileManager.Instance.GetExpRequiredOnLevel(LocalRank);
            fillValue = 0;
            MaxValueFloat = (Player_Exp + Player_ExpGained - ReqLevelExpdown) / (ReqLevelExpUp - ReqLevelExpdown);
            MaxValueFloat = MaxValueFloat > 1 ? 1f : MaxValueFloat;

            while (fillValue < MaxValueFloat)
            {
                fillValue += stepFloat;
                ProgressBarLvl.sliderValue = fillValue;
                resultXPBar.HandleDoubleColorMask((int)((ReqLevelExpdown)
                    + (fillValue * (ReqLevelExpUp - ReqLevelExpdown)) + 1), (int)ReqLevelExpUp, fillValue);
                yield return new WaitForEndOfFrame();
            }
        }
        progressBarFill.Stop();
        UnityEngine.Debug.Log("Stop filling progressbar");
        // Redraws with the exact post-game total, so the shown number does not carry the
        // interpolation's rounding or its +1.
        resultXPBar.HandleDoubleColorMask(Player_Exp + Player_ExpGained, (int)ReqLevelExpUp, fillValue);
        ProgressBarLvl.sliderValue = fillValue;
        UnityEngine.Debug.Log("fillValue : "+fillValue);

        // A popup appears only when the animation crossed at least one level relative to the
        // profile's rank.
        if (LocalRank != ProfileManager.Instance.GetRank)
        {
            NotifyLevelUp(LocalRank);
        }

        if (onEndAnimationScreen != null)
            onEndAnimationScreen();


        yield break;
    }

    /// <summary>
    /// Logs the level-up with the new level. It plays the clip at the world origin when sound is
    /// on, and initialises the popup with the level before showing it.
    /// </summary>
    private void NotifyLevelUp(int newLevel)
    {
        UnityEngine.Debug.Log("Level Up !");


        String eventId = "Level_Up";
        Dictionary<string, string> Params = new Dictionary<string, string>();
        Params.Add("New_Level", newLevel.ToString());
        Flurry.LogEvent(eventId, Params);

        if (SoundsManager.Instance.isSoundOn)
        {
          
            AudioSource.PlayClipAtPoint(levelUp,Vector3.zero,1.0f);
        }
        PopupManager.Instance.GetPopup<LvlUpPopup>().Init(newLevel);
        levelPopupReady = false;
        // The close callback restores levelPopupReady.
        PopupManager.Instance.ShowPopup("LevelUpPopup",()=> 
        {
            levelPopupReady = true;
        }, null, null, true);
    }

    #region Animation
    /// <summary>
    /// Plays forward every tweener under the gained-XP label's parent, the label's own tween
    /// included. That tween's finish then triggers the chain set up in PrepareAnimation.
    /// </summary>
    public void StartAnimation(Action onEndAnimationScreen)
    {
        this.onEndAnimationScreen = onEndAnimationScreen;
       
        UITweener[] Tweeners = Gained_Exp.transform.parent.GetComponentsInChildren<UITweener>();
       
        foreach (UITweener tween in Tweeners)
        {
            tween.Play(true);
        }
    }

    /// <summary>
    /// Assigns onFinished, replacing any handler set before, so that each following tweener plays
    /// forward when the first one finishes.
    /// </summary>
    public static void SetNextAnimation(UITweener tweener_first, params UITweener[] tweener_second)
    {
        tweener_first.onFinished = (tween) =>
        {
            foreach (UITweener tw in tweener_second)
            {
                tw.Play(true);
            }
        };
    }

    /// <summary>
    /// Same as the other overload, but it runs an arbitrary action. As with that overload, this
    /// assignment replaces any earlier handler.
    /// </summary>
    public static void SetNextAnimation(UITweener tweener_first, Action action)
    {
        tweener_first.onFinished = (tween) =>
        {
            action();
        };
    }
    #endregion
}
