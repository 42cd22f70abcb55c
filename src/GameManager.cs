/*
 * Drives one round of timed questions as a singleton MonoBehaviour. Start loads the round's
 * question pack and plays an intro, then IntroAnimFinished shows the first question through
 * SwitchQuestion and GenerateNewRound, and StartGame sets IsGameReady so Update counts down.
 * Update runs the per-question and overall countdowns, shows hints, times out unanswered questions
 * and, once ScoreManager reports everyone answered, plays the end animation, whose callback waits
 * in NextQuestion and then calls SwitchQuestion again. Answers arrive at ValidateGameProgress,
 * which removes accents, scores, plays sounds and records isPlayersLastAnswerCorrect. EndGame
 * chooses between exiting through AnimateAndExit and a losing popup, and the pause methods freeze
 * input, timers and timeScale, then charge the time spent in the background on resume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay.IngameManagement;
using Assets.Scripts.GamePlay.Questions;
using Assets.Scripts.Menus.Popups;
using UnityEngine;

public class GameManager : MonoBehaviour {

    /// <summary>
    /// Set by the first GameManager to run Start and not replaced by later ones;
    /// OnApplicationResumeHard resumes through it rather than through this.
    /// </summary>
    public static GameManager Instance;

    [HideInInspector]
    public int actualQuestion;
    public Question question;
    /// <summary>
    /// In round index 1 this comes from each question, otherwise from GameGlobals.currentGameType;
    /// ClearGameplayArea, Update and ValidateGameProgress all branch on it.
    /// </summary>
    public GameplayType gType;
    public HintPopup hintPopup;

    public AudioClip correctAnwser, wrongAnwser, questionSwitch;
    private AudioSource backgroundSound;

    /// <summary>
    /// Receives the remaining-time fraction from Update and the question counter text from
    /// UpdateLevelsProgressBar.
    /// </summary>
    public BicolorComponent timeQuestion;
    public UILabel timeRound;

    public AnswerResult result;

    public GameObject exitButton;

    private UIPanel timerPanel;
    private IntroAnimation animationPanel;

    /// <summary>
    /// SwitchQuestion indexes this by actualQuestion, so the pack must hold at least
    /// GameGlobals.WordsInRound questions.
    /// </summary>
    private Question[] questionsSet;

    public GameObject timerPanelStandard, timerPanelReverted;

    private bool _pause;

    public bool isPause
    {
        get { return _pause; }
    }

    public TweenAlpha outroOverlay;
    public TweenAlpha outroOverlayLoading;

    /// <summary>
    /// Values saved by Pause and put back by Resume.
    /// </summary>
    private bool previousTimerStopped = false;
    private bool previousCanShowNextCircle = false;
    private bool previousSelectBlock = false;

    /// <summary>
    /// Seconds left for the current question, set to GameGlobals.WordDisplayTime by StartGame and
    /// the buy-time callback; -1 until then.
    /// </summary>
    private float roundTimeLeft = -1;
    /// <summary>
    /// Seconds left on the overall countdown shown in the reverted timer panel; clamped at zero in
    /// Update, where reaching zero ends a Finale question.
    /// </summary>
    private float finalTimeLeft;

    /// <summary>
    /// Gates all of Update's timing and scoring; cleared while a new question is built, when the
    /// end animation starts and in EndGame.
    /// </summary>
    [HideInInspector]
    public bool IsGameReady = false;
    /// <summary>
    /// Keeps Update from starting the end animation more than once per question; SwitchQuestion
    /// clears it.
    /// </summary>
    [HideInInspector]
    public bool EndAnimationStarted = false;
    /// <summary>
    /// Result of the latest ValidateGameProgress call, passed to the end animation and read by
    /// NextQuestion to pick the pause length.
    /// </summary>
    private bool isPlayersLastAnswerCorrect;

    /// <summary>
    /// DateTime ticks when the app went to the background; zero means no pause is recorded.
    /// </summary>
    private long hardInterruptStart;
    /// <summary>
    /// Seconds spent in the background, waiting to be charged to the timers by the next Update.
    /// </summary>
    private float timeInterrupted = 0;

    /// <summary>
    /// Submits the expected answer: outside SemiFinale it goes through ValidateGameProgress, in
    /// SemiFinale through BuzzManager, which handles that type's answers.
    /// </summary>
    public void CHEAT_CORRECT()
    {
        if (gType != GameplayType.SemiFinale)
        {
            this.ValidateGameProgress(question.expectedResult);
        }
        else
        {
            BuzzManager.Instance.OnApply(question.expectedResult);
        }

    }

    /// <summary>
    /// Forces a wrong answer the same two ways; in SemiFinale it interrupts first, then applies a
    /// fixed string.
    /// </summary>
    public void CHEAT_WRONG()
    {
        if (gType != GameplayType.SemiFinale)
        {
            this.ValidateGameProgress("Wrong");
        }
        else
        {
            BuzzManager.Instance.Interup();
            BuzzManager.Instance.OnApply("!?#@");
        }
    }

    /// <summary>
    /// Sends analytics tags for the current mode and round indices 0 to 3; other round indices send
    /// no round tag, and Quick mode sends one tag whatever the round. Tournament sends its ranking
    /// tag before the round tag.
    /// </summary>
    private void HandleStats()
    {
        if (GameGlobals.currentGameMode == GameplayMode.TV)
        {
            if (RoundsManager.Instance.CurrentRound == 0)
            {
                ATInternet.Instance.HitTag("jouer::classique::manche1::jouer-manche1");
            }

            if (RoundsManager.Instance.CurrentRound == 1)
            {
                ATInternet.Instance.HitTag("jouer::classique::manche2::jouer-manche2");
            }

            if (RoundsManager.Instance.CurrentRound == 2)
            {
                ATInternet.Instance.HitTag("jouer::classique::manche3::jouer-manche3");
            }
            if (RoundsManager.Instance.CurrentRound == 3)
            {
                ATInternet.Instance.HitTag("jouer::classique::manche4::jouer-manche4");
            }
        }
        if (GameGlobals.currentGameMode == GameplayMode.Quick)
        {
            ATInternet.Instance.HitTag("jouer::entrainement::jouer-entrainement");
        }

        if (GameGlobals.currentGameMode == GameplayMode.Tournament)
        {

            ATInternet.Instance.HitTag("jouer::competition::classement-competition");
            if (RoundsManager.Instance.CurrentRound == 0)
            {
                ATInternet.Instance.HitTag("jouer::competition::manche1::jouer-manche1");
            }

            if (RoundsManager.Instance.CurrentRound == 1)
            {
                ATInternet.Instance.HitTag("jouer::competition::manche2::jouer-manche2");
            }
            if (RoundsManager.Instance.CurrentRound == 2)
            {
                ATInternet.Instance.HitTag("jouer::competition::manche3::jouer-manche3");
            }
            if (RoundsManager.Instance.CurrentRound == 3)
            {
                ATInternet.Instance.HitTag("jouer::competition::manche4::jouer-manche4");
            }
        }
    }

    //MONO

    private void Start()
    {
        // A second GameManager leaves the existing Instance in place.
        if (Instance == null)
        {
            Instance = this;
        }

        HandleStats();

        backgroundSound = GetComponent<AudioSource>();
        timerPanel = GameObject.Find("TimerPanel").GetComponent<UIPanel>();
        animationPanel = GameObject.Find("IntroAnimation").GetComponent<IntroAnimation>();

        if (GameGlobals.currentGameMode == GameplayMode.TV)
        {
            // The overall countdown length is a parameter with 80 seconds as fallback; TV mode
            // reads the TV key, every other mode the tournament key.
            finalTimeLeft = ParametersManager.Instance.getFloat("gameStructure_TV_round4_round_time", 80);
        }
        else
        {
            finalTimeLeft = ParametersManager.Instance.getFloat("gameStructure_tournament_round3_round_time ", 80);
        }

        RoundsManager.Instance.RoundStarted();

        // -1 so the first SwitchQuestion advances to question 0.
        actualQuestion = -1;
        ReloadQuestions(true);

        // Hides the whole gameplay area until the intro ends; with the flag set, neither branch
        // reads question, which is still unset here.
        ClearGameplayArea(true);

        timeRound.text = GameGlobals.TimeToString(0);

        // Shows the starting overall time before Update begins refreshing the label from the
        // field.
        timerPanelReverted.transform.FindChild("Timer").GetComponent<UILabel>().text = FormatTimeLeft(finalTimeLeft);

        if (GameGlobals.currentGameMode != GameplayMode.Tournament)
        {
            animationPanel.StartAnimation(GameGlobals.currentGameMode);
        }
        else
        {
            animationPanel.StartAnimation(GameGlobals.currentGameMode);
        }

        // Applied after the intro starts, so tutorial and tournament players get no exit button.
        if (GameGlobals.isTutorial || GameGlobals.currentGameMode == GameplayMode.Tournament)
        {
            exitButton.SetActive(false);
        }

    }


    public void ReloadQuestions(bool fresh)
    {
        // fresh is true on the first load of a round.
        questionsSet = WordRepository.Instance.GetPack(RoundsManager.Instance.CurrentRound, fresh);
    }

    public void IntroAnimFinished()
    {
        StartShowingRings();
    }

    /// <summary>
    /// SwitchQuestion must run first: it sets question through GenerateNewRound, and
    /// ScoreManager.Reset then reads that question's averageTime.
    /// </summary>
    public void StartShowingRings()
    {
        SwitchQuestion();
        ScoreManager.Instance.Reset(question.averageTime);
    }

    /// <summary>
    /// Restores the per-question countdown to full length, restarts the score timer and lets Update
    /// run. Music starts only if enabled and not already playing, so repeated calls do not restart
    /// it.
    /// </summary>
    public void StartGame()
    {
        roundTimeLeft = GameGlobals.WordDisplayTime;

        IsGameReady = true;
        ScoreManager.Instance.TimerStopped = false;

        if (SoundsManager.Instance.isMusicOn && !backgroundSound.isPlaying)
        {
            backgroundSound.Play();
        }
    }
    private void Update()
    {

        // Back first closes the top popup; with none open it offers the exit popup, except in the
        // tutorial and tournament mode.
        if (Input.GetKeyDown(KeyCode.Escape))//Android "Escape"
        {
            if (PopupManager.Instance.HasActivePopups())
            {
                PopupManager.Instance.HideCurrentPopup();
            }
            else
            {
                if (!GameGlobals.isTutorial && GameGlobals.currentGameMode != GameplayMode.Tournament)
                {
                    PopupManager.Instance.ShowPopup<ExitPopup>();
                }
            }
        }

        if (IsGameReady)
        {

            // How many whole question slots the total time covers. Example: WordDisplayTime 20 and
            // TotalTime 65 give fakeQuestion 3; with actualQuestion 0, 3 > 1, so actualQuestion
            // jumps to 2. It only moves forward.
            int fakeQuestion = (int) ((ScoreManager.Instance.TotalTime + Time.deltaTime + timeInterrupted)/(GameGlobals.WordDisplayTime));
            if (fakeQuestion > actualQuestion + 1)
            {
                actualQuestion = fakeQuestion - 1;
            }

            if (!ScoreManager.Instance.TimerStopped)
            {
                // The countdowns only advance while the score timer runs. timeInterrupted is still
                // handed to ScoreManager below even when stopped.
                roundTimeLeft -= Time.deltaTime + timeInterrupted;
                finalTimeLeft -= Time.deltaTime + timeInterrupted;

                if (finalTimeLeft < 0)
                {
                    finalTimeLeft = 0;
                }

            }

            // Called every ready frame, then timeInterrupted is cleared so a background gap is
            // charged once.
            ScoreManager.Instance.UpdateTime(timeInterrupted);
            timeInterrupted = 0;

            if (gType == GameplayType.Finale)
            {
                // Finale questions also end when the overall countdown runs out, not only on
                // per-question timeout.
                if (finalTimeLeft <= 0)
                {
                    //If time left is zero, it's THE END OF TIMER.
                    EndGame();
                }
            }


            if (AwardsPointsManager.Instance.UserWon)
            {
                // Passing true makes EndGame exit straight away with no losing popup.
                this.EndGame(true);
            }

            // Fraction of question time left: 1 right after StartGame, 0.5 halfway, 0 or below on
            // timeout.
            timeQuestion.HandleDoubleColorMask(roundTimeLeft / GameGlobals.WordDisplayTime);

            if ((!hintPopup.IsVisible) && gType != GameplayType.Finale)
            {
                // Outside Finale, the hint appears once elapsed question time passes HintDelay, or
                // at once in SemiFinale. Example: WordDisplayTime 20, HintDelay 5, roundTimeLeft
                // 14.9 gives 5.1 elapsed, so it shows.
                if (((GameGlobals.WordDisplayTime - roundTimeLeft) > GameGlobals.HintDelay) || (gType == GameplayType.SemiFinale))
                {
                    hintPopup.Show(question.category, question.hint);
                }
            }

            // ===========================     SWITCH ROUNDS (next question / end of game)      ==========================================

            // >>>>>>>>>>>>>>>>>>>>>>>>>> TIMED OUT
            if (roundTimeLeft <= 0)
            {
                // Unanswered players are marked first; SemiFinale timeouts then go to BuzzManager,
                // other types count as a wrong answer shown as a timeout.
                ScoreManager.Instance.TimeoutRemainingPlayers();
                if (gType == GameplayType.SemiFinale)
                {
                    BuzzManager.Instance.TimeOut();
                }
                else
                {
                    ValidateGameProgress("+++Timeout+++", true);
                }
            }
            // <<<<<<<<<<<<<<<<<<<<<<<<<< TIMED OUT

            ScoreManager.Instance.UpdateScore();

            timeRound.text = ScoreManager.Instance.GetTimeString();

            timerPanelReverted.transform.FindChild("Timer").GetComponent<UILabel>().text = FormatTimeLeft();

            if (!EndAnimationStarted && ScoreManager.Instance.EveryoneAnswered)
            {
                // Stops timing so the end animation runs once; its callback waits in NextQuestion
                // and then moves to the next question.
                IsGameReady = false;

                EndAnimationStarted = true;
                CircleManager.Instance.PlayEndGame(() => StartCoroutine(NextQuestion()), isPlayersLastAnswerCorrect);
            }

        }

    }


    /// <summary>
    /// Decides how the round ends. A win in the finals or a player who is not losing exits
    /// directly; a losing player gets the losing popup, with a paid offer of extra time in the
    /// final gameplay.
    /// </summary>
    void EndGame(bool winningFinals = false)
    {

        IsGameReady = false;

        if (GameGlobals.isTutorial)
        {
            ProfileManager.Instance.UpdateProfileKeyValue(new KeyValue("displayTutorialFirstTime", true.ToString()));
        }

        if (winningFinals == false)
        {

            if (OpponentManager.Instance.UserIsLoosing)
            {
                // A losing player in the final gameplay who has passed the last question
                // (actualQuestion equals WordsInRound after SwitchQuestion) exits without a popup.
                if (RoundsManager.Instance.IsFinalGameplay && (actualQuestion == GameGlobals.WordsInRound))
                {
                    AnimateAndExit();
                }
                else
                {
                    // The flag tells the popup whether this is the last round index, RoundsCount -
                    // 1.
                    PopupManager.Instance.GetPopup<LoosingPopup>()
                        .FillPopup(RoundsManager.Instance.CurrentRound == RoundsManager.Instance.RoundsCount - 1);

                    if (RoundsManager.Instance.IsFinalGameplay)
                    {
                        Debug.Log("SHOWING LOOSING POPUP");

                        // Extra time is offered only when the token balance reaches the cost
                        // parameter, 150 by default; with 149 tokens the game exits at once.
                        bool canPurchase = TokenManager.Instance.GetTokens >=
                                                  ParametersManager.Instance.getInt("web_cost_finaleBuyMoreTime", 150);
                        if (canPurchase)
                        {
                            // Three callbacks: the first only hides a visible LoadingPopup, the
                            // second restores play after extra time is bought, the third exits.
                            PopupManager.Instance.ShowPopup<LoosingPopup>(() =>
                            {
                                Debug.Log("THERE WAS -CLOSE- FOR POPUP");
                                //If Popup is Showing, turn it off (In Buy time popup for loosing user)
                                if (PopupManager.Instance.IsPopupVisible<LoadingPopup>())
                                {
                                    PopupManager.Instance.GetPopup<LoadingPopup>().Hide();
                                }
                            },
                                () =>

                                {
                                    Debug.Log("ADDING SECONDS FROM IAP SUCESS");
                                    // Gives a full question countdown and a new overall time
                                    // (parameter, 30 seconds by default), restarts the score
                                    // timer, locks the guaranteed award and sets IsGameReady so
                                    // Update carries on.
                                    roundTimeLeft = GameGlobals.WordDisplayTime;
                                    finalTimeLeft = ParametersManager.Instance.getFloat("cheat_finalsBonusTimeAfterDefeat",
                                        30);
                                    ScoreManager.Instance.TimerStopped = false;
                                    AwardsPointsManager.Instance.LockGuaranteed();
                                    IsGameReady = true;
                                    Debug.Log("ADDED!");

                                },
                                () => { Debug.Log("THERE WAS -NO- FOR POPUP"); AnimateAndExit(); });
                        }
                        else
                        {
                            AnimateAndExit();
                        }
                    }
                    else
                    {


                        // Outside the final gameplay the popup only informs; its callback exits.
                        PopupManager.Instance.ShowPopup<LoosingPopup>(() =>
                        {
                            AnimateAndExit();
                        });
                    }
                }
            }
            else
            {
                AnimateAndExit();
            }
        }
        else
        {
            AnimateAndExit();
        }

    }

    /// <summary>
    /// Fades the outro overlay, plus a loading overlay in tournament mode, and finishes the round
    /// through RoundsManager when the fade ends.
    /// </summary>
    public void AnimateAndExit()
    {
        if (GameGlobals.currentGameMode == GameplayMode.Tournament)
        {
            outroOverlayLoading.Reset();
            outroOverlayLoading.Play(true);
        }

        outroOverlay.Reset();
        outroOverlay.Play(true);
        
        outroOverlay.onFinished = (s) =>
        {
            // In tournament mode a failed live connection logs an error and returns, so
            // RoundFinished is not called.
            if (GameGlobals.currentGameMode == GameplayMode.Tournament && TournamentManager.Instance.CheckIsConnectionFailToPlayLiveGame())
            {
                Debug.LogError("GameManager : Connection error at tournament");
                return;
            };
            
            RoundsManager.Instance.RoundFinished();
        };

    }


    /// <summary>
    /// Formats finalTimeLeft as whole seconds, a quote mark and hundredths. Example: 12.5 gives 12"
    /// 50. Hundredths are not zero-padded, so values under ten show as one digit.
    /// </summary>
    string FormatTimeLeft()
    {
        int intPart = (int) finalTimeLeft;
        int fractPart = (int) ((finalTimeLeft - intPart)*100);

        return intPart + "\" " + fractPart;
    }

    /// <summary>
    /// Same format for a passed value, used in Start before Update refreshes from the field.
    /// </summary>
    string FormatTimeLeft(float finalTimeLeft)
    {
        int intPart = (int) finalTimeLeft;
        int fractPart = (int) ((finalTimeLeft - intPart) * 100);

        return intPart + "\" " + fractPart;
    }

    void SaveRoundStats()
    {
    }

    /// <summary>
    /// Advances to the next question or ends the round. EndAnimationStarted is cleared so Update
    /// can play the end animation again for the new question.
    /// </summary>
    void SwitchQuestion()
    {
        SaveRoundStats();

        actualQuestion++;

        EndAnimationStarted = false;
        if (OpponentManager.Instance != null)
            OpponentManager.Instance.SwitchRound();

        // In TV semi-finals the round ends early when OpponentManager reports TopPlayerReached(5),
        // before the question count is checked.
        if (isTVSemiFinals() && OpponentManager.Instance.TopPlayerReached(5))
        //If this is active: The user ( if in TV Semis ) is not in top 5
        {
            EndGame();
        }
        else
        {
            // Example: with WordsInRound 10, the call that makes actualQuestion 10 ends the game
            // instead of reading questionsSet.
            if (actualQuestion >= GameGlobals.WordsInRound)
            {
                EndGame();
            }
            else
            {
                // The switch sound plays for every question but the first.
                if (SoundsManager.Instance.isSoundOn && actualQuestion != 0)
                {
                    AudioSource.PlayClipAtPoint(questionSwitch, Vector3.zero);

                }

                UpdateLevelsProgressBar();


                GenerateNewRound(questionsSet[actualQuestion]);
            }
        }

    }

    bool isTVFinals()
    {
        // Round indices count from 0, so 3 is the fourth round and 2 in isTVSemiFinals the third.
        return GameGlobals.currentGameMode == GameplayMode.TV && RoundsManager.Instance.CurrentRound == 3;
    }

    bool isTVSemiFinals()
    {
        return GameGlobals.currentGameMode == GameplayMode.TV && RoundsManager.Instance.CurrentRound == 2;
    }

    void UpdateLevelsProgressBar()
    {
        // Example: actualQuestion 0 and WordsInRound 10 give the localised label followed by 1 /
        // 10.
        timeQuestion.HandleDoubleColorMask(Helpers.LocalizePattern("IDS_TXT_HUD_WORD_COUNTER") + " " + (actualQuestion + 1) + " / " + GameGlobals.WordsInRound);
    }

    /// <summary>
    /// With true it hides the gameplay area; with false it shows the parts that fit gType. It reads
    /// question when showing, so gType and question must be set first.
    /// </summary>
    void ClearGameplayArea(bool clearGameplayArea = false)
    {

        /// Circle Manager Do:
        CircleManager.Instance.ClearManager();

        /// Text Box Manager Do:
        TextBoxManager.Instance.ClearManager();

        timerPanel.gameObject.SetActive(!clearGameplayArea);
        exitButton.SetActive(!clearGameplayArea);
        timeQuestion.gameObject.SetActive(!clearGameplayArea);

        // Finale uses the reverted panel with the overall countdown; other types use the standard
        // one.
        timerPanelStandard.SetActive(gType != GameplayType.Finale && !clearGameplayArea);
        timerPanelReverted.SetActive(gType == GameplayType.Finale && !clearGameplayArea);
        MiniLeaderboardsManager.Instance.SetActive(GameGlobals.currentGameMode == GameplayMode.Tournament && !clearGameplayArea);
        if (gType != GameplayType.SemiFinale)
        {
            if (!clearGameplayArea)
            {
                // Intruder prepares one text box fewer than the question has segments; 5 segments
                // give 4 boxes.
                if (gType == GameplayType.Intruder)
                {
                    TextBoxManager.Instance.Prepare(question.segments.Length - 1, 100);
                }
                else
                {
                    TextBoxManager.Instance.Prepare(question.segments.Length, 100);
                }
                // Finale shows award points instead of opponents.
                OpponentManager.Instance.SetActive(!(GameplayType.Finale == gType));
                AwardsPointsManager.Instance.SetActive(GameplayType.Finale == gType);
            }
            else
            {
                OpponentManager.Instance.SetActive(false);
                AwardsPointsManager.Instance.SetActive(false);
            }

            hintPopup.gameObject.SetActive(gType != GameplayType.Finale && !clearGameplayArea);
            TextBoxManager.Instance.SetActive(!clearGameplayArea);

            result.gameObject.SetActive(false);
            BuzzManager.Instance.HideActive();

        }
        else
        {
            // SemiFinale answers go through BuzzManager, so the text boxes stay hidden, and the
            // hint shows without a category as soon as the area is shown.
            BuzzManager.Instance.ShowActive();
            TextBoxManager.Instance.SetActive(false);

            OpponentManager.Instance.SetActive(!clearGameplayArea);

            if (!clearGameplayArea)
            {
                hintPopup.Show(string.Empty, question.hint);
            }
        }

        // Overrides the exit button enabled above, for the tutorial and tournament mode.
        if (GameGlobals.isTutorial || GameGlobals.currentGameMode == GameplayMode.Tournament)
        {
            exitButton.SetActive(false);
        }

    }

    /// <summary>
    /// Builds the screen for one question with IsGameReady off. It hides the hint and result, sets
    /// gType and question, rebuilds the gameplay area and circles, starts score timing and plays
    /// the intro for that type.
    /// </summary>
    void GenerateNewRound(Question newQuestion)
    {
        IsGameReady = false;

        hintPopup.Hide();
        result.gameObject.SetActive(false);

        // Only round index 1 mixes gameplay types per question.
        gType = RoundsManager.Instance.CurrentRound == 1 ? newQuestion.gameplayType : GameGlobals.currentGameType;

        question = newQuestion;

        hintPopup.SetCategory(question.category);

        // Must follow the gType and question assignments because ClearGameplayArea reads both.
        ClearGameplayArea();

        ///Fun Circle Manager Do:
        CircleManager.Instance.GenerateCircles(question);

        // The second argument flags the round's last question.
        ScoreManager.Instance.StartRound(question.averageTime, actualQuestion == (GameGlobals.WordsInRound - 1));
        
        if (gType != GameplayType.SemiFinale)
        {
            CircleManager.Instance.PlayIntro();
        }
        else
        {
            CircleManager.Instance.PlayIntroSemiFinal();
            BuzzManager.Instance.PrepareAI();
        }
    }

    /// <summary>
    /// Each correct answer adds one to four achievement counters; a fifth counts only on Hard
    /// difficulty with questions of exactly 5 segments.
    /// </summary>
    public void HandleAchievementsCorrectAnswer()
    {
        //Send Correct Anwsers
        AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_01", 1);
        AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_02", 1);
        AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_03", 1);
        AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_04", 1);
        if (GameGlobals.currentDifficulty == Difficulty.Hard && question.segments.Length == 5)
        {
            AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_25", 1);
        }
    }
    public void HandleFlurryCorrectAnswer()
    {
        //Send flurry Info
        string ev = "Word_Answer_Right";
        Dictionary<string, string> par = new Dictionary<string, string>();
        // Example: question id 42, difficulty enum value 0 and RoundTime 7.2 give 42_1_8, since
        // difficulty is made 1-based and time is rounded up.
        par.Add("ID-Diff-Time", question.id + "_" + ((int)GameGlobals.currentDifficulty + 1) + "_" + Mathf.CeilToInt(ScoreManager.Instance.RoundTime));

        Flurry.LogEvent(ev, par);
    }

    public void HandleFlurryWrongAnswer()
    {
        //Send flurry info
        string ev = "Word_Answer_Wrong";
        Dictionary<string, string> par = new Dictionary<string, string>();
        par.Add("ID-Diff", question.id + "_" + ((int)GameGlobals.currentDifficulty + 1));
        Flurry.LogEvent(ev, par);
    }
    /// <summary>
    /// Upper-cases with the invariant culture first, so lower-case accented letters are mapped too;
    /// "café" becomes "CAFÉ" and then "CAFE". The result is built one character at a time.
    /// </summary>
    public string NormaliseFrench(string input)
    {
        string ch = input.ToUpperInvariant();
        string newToken = string.Empty;

        foreach (char character in ch)
        {
            // Maps accented capitals to plain letters (ligatures to their two) after upper-casing,
            // so answers compare without accents. Characters not listed are kept unchanged. The
            // comments on these branches name only one of the matched characters.
            if (character == 192 || character == 194) //À
            {
                newToken += 'A';
            }
            else if (character == 198) //Æ
            {
                newToken += "AE";
            }
            else if (character == 199) //Ç
            {
                newToken += 'C';
            }
            else if (character == 206 || character == 207) //Ï
            {
                newToken += 'I';
            }
            else if (character == 212) //Ô
            {
                newToken += 'O';
            }
            else if (character == 338) //Œ
            {
                newToken += "OE";
            }
            else if (character == 217 || character == 219 || character == 220) //Ù 
            {
                newToken += 'U';
            }
            else if (character == 201 || character == 200 || character == 202 || character == 203) //É È Ê Ë
            {
                newToken += 'E';
            }
            else if (character == 376) //Ÿ
            {
                newToken += 'Y';
            }
            else
            {
                newToken += character;
            }
        }
        return newToken;

    }

    //Returns a positive if it's correct:
    public bool ValidateGameProgress(string GameProgress, bool timeOut = false)
    {
        // The normalised answer is searched for question.expectedResult as a substring, and
        // expectedResult itself is not normalised. Example: "été" becomes "ETE" and matches an
        // expectedResult of "ETE"; a longer input containing it matches too.
        GameProgress = GameProgress == null ? null : NormaliseFrench(GameProgress);
        bool isPositive = false;
        // A null answer or no question yet returns false with no sound, score or result shown.
        if (GameProgress == null || question == null)
        {

            return isPositive;
        }

        if (GameProgress.Contains(question.expectedResult))
        {
            HandleFlurryCorrectAnswer();
            HandleAchievementsCorrectAnswer();
            
            if (SoundsManager.Instance.isSoundOn)
            {
                AudioSource.PlayClipAtPoint(correctAnwser, Vector3.zero);
            }

            /// Score Manager Do:
            isPositive = true;
            // Counts the player as finished on any correct answer, SemiFinale included.
            ScoreManager.Instance.AddFinishedPlayer(true, true);

            //SHOW CORRECT
            result.ShowCorrect();

            if (gType == GameplayType.Finale)
            {
                AwardsPointsManager.Instance.NotifyCorrectAnswer();
            }

        }
        else
        {
            HandleFlurryWrongAnswer();

            if (SoundsManager.Instance.isSoundOn)
            {
                AudioSource.PlayClipAtPoint(wrongAnwser, Vector3.zero);
            }

            //Show User "Timed-out" || "Wrong!"
            if (!timeOut)
            {
                result.ShowWrong();
            }
            else
            {
                result.ShowTimeOut();
            }

            //SemiFinal Logic happens through BuzzManager.cs
            if (gType != GameplayType.SemiFinale)
            {
                ScoreManager.Instance.AddFinishedPlayer(true, false);
            }
            if (gType == GameplayType.Finale)
            {
                AwardsPointsManager.Instance.NotifyWrongAnswer();
            }
        }

        // The result panel is shown for both outcomes; GenerateNewRound hides it again.
        result.gameObject.SetActive(true);
        // Read by Update's end animation and by NextQuestion.
        isPlayersLastAnswerCorrect = isPositive;
        return isPositive;
    }

    IEnumerator NextQuestion()
    {

        // Wrong answers wait one second more than correct ones, except in the tournament from
        // round index 2, where -1 is clamped to 0. Example: NextQuestionInSec 2 gives 2 s correct,
        // 3 s wrong, 2 s late in a tournament.
        float waitTimeAdd = isPlayersLastAnswerCorrect ? 0f : 1f;

        if (GameGlobals.currentGameMode == GameplayMode.Tournament && !isPlayersLastAnswerCorrect && TournamentManager.Instance.CurrentRound >= 2)
        {
            waitTimeAdd = -1f;
        }

        yield return new WaitForSeconds(GameGlobals.NextQuestionInSec + Mathf.Max(0,waitTimeAdd));

        SwitchQuestion();
    }

    /// <summary>
    /// Outside SemiFinale, adds the chosen segment to the text boxes and blocks more selection once
    /// they are full; RemoveSelection unblocks it.
    /// </summary>
    public void SelectedRing(QuestionSegment questionSegment)
    {
        if (gType != GameplayType.SemiFinale)
        {
            TextBoxManager.Instance.Insert(questionSegment);
            if (TextBoxManager.Instance.IsTextBoxFull)
            {
                CircleManager.Instance.IsSelectBlock = true;
            }
        }
    }

    public void RemoveSelection()
    {
        CircleManager.Instance.UnSelectedAll();
        CircleManager.Instance.IsSelectBlock = false;
    }

    public void Pause()
    {
        // Disabling the UI camera hides the gameplay view while paused.
        GameObject.Find("UI Root (2D)").transform.FindChild("Camera").gameObject.SetActive(false);
        if (SoundsManager.Instance.isMusicOn)
            this.backgroundSound.Pause();
        // The previous circle, selection and timer flags are saved so Resume restores them exactly
        // instead of forcing the timer back on. Calling Pause twice without Resume would overwrite
        // these with the paused values.
        previousCanShowNextCircle = CircleManager.Instance.CanShowNextCircle;
        previousSelectBlock = CircleManager.Instance.IsSelectBlock;
        previousTimerStopped = ScoreManager.Instance.TimerStopped;
        // Stops the score timer and blocks selection and circle rotation in one assignment, and
        // stops new circles from appearing.
        ScoreManager.Instance.TimerStopped = CircleManager.Instance.IsSelectBlock = CircleManager.Instance.IsCircleRotateBlock = true;
        CircleManager.Instance.CanShowNextCircle = false;
        _pause = true;
    }
    public void Resume()
    {
        // While the losing popup is up or a purchase is running, Resume returns early and the game
        // stays paused.
        if (PopupManager.Instance.IsPopupVisible<LoosingPopup>() || PurchaseManager.Instance.IsWhilePurchase)
        {
            return;
        }
        GameObject.Find("UI Root (2D)").transform.FindChild("Camera").gameObject.SetActive(true);
        _pause = false;
        if (SoundsManager.Instance.isMusicOn)
            this.backgroundSound.Play();
        // Rotation is always unblocked because Pause saves no earlier value for it.
        CircleManager.Instance.IsCircleRotateBlock = false;
        CircleManager.Instance.IsSelectBlock = previousSelectBlock;
        CircleManager.Instance.CanShowNextCircle = previousCanShowNextCircle;
        ScoreManager.Instance.TimerStopped = previousTimerStopped;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            // An open pause popup means Pause already saved the flags; resuming first lets the
            // Pause inside OnApplicationPrePause save the real values.
            if (PopupManager.Instance.IsPopupVisible<PausePopup>())
            {
                Resume();
            }
            // Ticks are passed as strings and parsed back; the start is recorded even if
            // OnApplicationPrePause declines to pause.
            OnApplicationPrePause("true");
            OnApplicationPauseHard(DateTime.Now.Ticks.ToString());
        }
        else if (hardInterruptStart != 0)
        {
            // Only after a recorded pause: a resume with none before it (the engine sends one as
            // the object starts) has nothing to resume.
            OnApplicationResumeHard(DateTime.Now.Ticks.ToString());
            Time.timeScale = 1;
        }
    }
    void OnApplicationPauseHard(string pauseStatusString)
    {
        hardInterruptStart = Int64.Parse(pauseStatusString);
        Debug.Log(hardInterruptStart);
    }
    void OnApplicationResumeHard(string pauseStatusString)
    {
        // Closes the pause popup and resumes, so play continues as soon as the app returns.
        if (PopupManager.Instance.IsPopupVisible<PausePopup>())
        {
            PopupManager.Instance.GetPopup<PausePopup>().Hide();
        }
        Instance.Resume();

        // Converts the wall-clock gap between OS pause and resume into seconds. Update adds it to
        // the timers once on the next frame, then resets it to zero. Example: a 12-second
        // background gives timeInterrupted 12, and both countdowns drop by 12 plus that frame's delta.
        timeInterrupted = (float)TimeSpan.FromTicks(Int64.Parse(pauseStatusString) - hardInterruptStart).TotalSeconds;
        hardInterruptStart = 0;

        /// "Loosing Popup Fix"
        if (PopupManager.Instance.IsPopupVisible<LoosingPopup>())
        {
            // With the losing popup up, the background time is not charged to the timers.
            timeInterrupted = 0;
        }

        Time.timeScale = 1;
    }
    /// <summary>
    /// Skipped during the losing popup or a purchase, so timeScale stays unchanged; otherwise it
    /// pauses, shows the pause popup by name and freezes time with timeScale 0 until resume sets it
    /// back to 1.
    /// </summary>
    void OnApplicationPrePause(string prePauseString)
    {
        if (PopupManager.Instance.IsPopupVisible<LoosingPopup>() || PurchaseManager.Instance.IsWhilePurchase)
        {
            return;
        }
        Pause();
        PopupManager.Instance.ShowPopup("PausePopup", null, null, null);
        Time.timeScale = 0;

    }

}
