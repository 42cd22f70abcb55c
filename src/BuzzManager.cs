/*
 * Runs the buzz-in race for one question round between the player and a simulated opponent. Update
 * polls every frame. It mirrors the keyboard, treats Enter as buzz or submit, runs the answer
 * countdown while ScoreManager's timer is stopped, and fires the opponent's buzz once RoundTime
 * passes timeAnswerAI. The player path (Interup, ShowInput, OnApply) and the opponent path
 * (AIAnswer, AIEndsAnswer) both start the countdown through StartAnsweringProcess. Both also end
 * in AfterAnswer, which sets the round flags and starts a two-second feedback coroutine that
 * switches back to the general timer. PrepareAI must run before each round to reset the flags and
 * pick the opponent's buzz time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using UnityEngine;

public class BuzzManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance in Start and cleared in OnDestroy; Circle reaches this manager
    /// through it.
    /// </summary>
    public static BuzzManager Instance;
    public AudioClip Buzzer;
    public UIInput inputBox;
    public TweenPosition OpponentAnswering;
    public GameObject wordCountObject;
    public GameObject answerTimerObject;
    public UISprite answerTimerCounter;
    public UISprite button;
    /// <summary>
    /// Counts down from helperDuration in seconds; their ratio drives the answer timer's fill.
    /// </summary>
    private float helperTimer;
    private float helperDuration;
    /// <summary>
    /// RoundTime at which the opponent buzzes; PrepareAI sets it and a wrong player answer moves
    /// it.
    /// </summary>
    private float timeAnswerAI;
    /// <summary>
    /// While true, the answer countdown is paused, so a timeout cannot fire during the two-second
    /// result feedback.
    /// </summary>
    private bool answerFeedbackActive;
    /// <summary>
    /// Flag indicating whether a player or AI has existengly answered the question. 
    /// </summary>
    private bool roundEnded = false;
    /// <summary>
    /// Flag indicating whether the player has successfully buzzed. 
    /// </summary>
    public bool PlayerAnswering { get; private set; }
    /// <summary>
    /// Whether the AI is currently making its answer. 
    /// Suspends player answering interuption.
    /// </summary>
    private bool AIAnswering = false;
    /// <summary>
    /// Flag indicating whether AI has answered the question. 
    /// </summary>
    private bool AIAnswered = false;
    /// <summary>
    /// Flag indicating whether the player has already failed the question. 
    /// </summary>
    private bool PlayerAlreadyAnswered = false;
    private bool keyboardVisible = false;
    /// <summary>
    /// Grows in ReportOverlap, drops 0.01 per frame and is clamped to 0..0.3, so the panel alpha (1
    /// minus this) never falls below 0.7.
    /// </summary>
    private float overlappingPower;
    /// <summary>
    /// How much time does the AI take before submitting an answer.
    /// </summary>
    private float timeOfWaitingToAnswerAI = 1000;

    private TouchScreenKeyboard keyboard;
    /// <summary>
    /// Reset only in Start, not in PrepareAI, so it accumulates across rounds.
    /// </summary>
    public int timesNotFirst = 0;

    void Start()
    {
        if (Instance == null)
        {
            Instance = this;

        }
        PlayerAnswering = false;
        timesNotFirst = 0;
    }

    private bool shouldKeyboardBeUp = false;
    /// <summary>
    /// Remembers whether the keyboard was open when the app paused, and reopens it on resume unless
    /// a purchase is in progress.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            shouldKeyboardBeUp = keyboard != null && keyboard.active;
        }
        else
        {
            if (keyboard != null && shouldKeyboardBeUp && !PurchaseManager.Instance.IsWhilePurchase)
                keyboard.active = true;
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }
    
    void Update()
    {
        if (keyboardVisible)
        {
            // The system keyboard can close itself; this notices that and restores the shrunken
            // circles.
            if (!keyboard.active)
            {
                HideKeyboard();
            }

            inputBox.selected = true;
            // The in-game text box shows an upper-cased copy of the input on every frame the
            // keyboard is up.
            TextBoxManager.Instance.SetValue(inputBox.text.ToUpper());
        }
        // The first Enter buzzes in and the second submits; Enter is ignored once the player has
        // used their answer this round.
        if (Input.GetKeyDown(KeyCode.Return) && !PlayerAlreadyAnswered)
        {
            if (!PlayerAnswering)
            {
                Interup();
            }
            else
            {
                OnApply(inputBox.text);
            }
        }
        // TimerStopped is true in answer mode. Example: a duration of 20 after 5 seconds gives
        // helperTimer 15 and fill 0.75; below zero the current text is submitted as a timeout.
        if (ScoreManager.Instance.TimerStopped)
        {
            if (!answerFeedbackActive)
            {
                helperTimer -= Time.deltaTime;
                answerTimerCounter.fillAmount = helperTimer / helperDuration;
                if (helperTimer < 0)
                {
                    OnApply(inputBox.text, true);
                }
            }

        }
        // The AI buzzes once when RoundTime passes timeAnswerAI, and never while it is already
        // answering or after it has answered.
        if (!AIAnswered && !AIAnswering)
        {
            if (ScoreManager.Instance.RoundTime > this.timeAnswerAI)
            {
                AIAnswer();
            }
        }
        if (AIAnswering)
        {
            this.timeOfWaitingToAnswerAI -= Time.deltaTime;
            if (this.timeOfWaitingToAnswerAI <= 0)
            {
                AIEndsAnswer();
            }
        }

        // Decays every frame, so the panel only dims while rings keep reporting overlap faster
        // than 0.01 per frame.
        overlappingPower -= 0.01f;
        overlappingPower = Mathf.Clamp(overlappingPower, 0, 0.3f);
        transform.FindChild("Panel").GetComponent<UIWidget>().alpha = (1 - overlappingPower);
    }

    public void ReportOverlap()
    {
        overlappingPower += 0.01f;
    }

    #region Buzzer Management
    public void HideActive()
    {
        OpponentAnswering.gameObject.SetActive(false);
        inputBox.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns before reactivating this object while the opponent is answering; the input is still
    /// cleared and circles re-enabled.
    /// </summary>
    public void ShowActive()
    {
        button.gameObject.SetActive(true);
        inputBox.text = string.Empty;
        OpponentAnswering.gameObject.SetActive(true);
        CircleManager.Instance.CanShowNextCircle = true;
        if (AIAnswering)
        {
            return;
        }
        gameObject.SetActive(true);
    }

    void ChangeBuzzerPicture(string picture)
    {
        button.GetComponent<UISprite>().spriteName = picture;
    }
    #endregion

    #region Pre Buzz mangement
    /// <summary>
    /// Press feedback only: sound, pressed sprite and vibration, skipped when someone is answering
    /// or the round has ended.
    /// </summary>
    void PreInterrup()
    {
        if (PlayerAnswering || AIAnswering || roundEnded)
        {
            return;
        }

        if (SoundsManager.Instance.isSoundOn)
            AudioSource.PlayClipAtPoint(Buzzer, Vector3.zero);

        ChangeBuzzerPicture("buzzer_pressed");

        Handheld.Vibrate();
    }
    #endregion

    #region Buzz Management
    public void Interup()
    {
        // The idle sprite is restored before the guard, so the button visually releases even when
        // the buzz is rejected.
        ChangeBuzzerPicture("buzzer_idle");

        if (PlayerAnswering || AIAnswering || roundEnded)
        {
            return;
        }
        PlayerAnswering = true;

        StartAnsweringProcess();
        ShowInput();
        button.gameObject.SetActive(false);
    }

    /// <summary>
    /// Makes all the necessary calls to start answering process. (for both user and ai)
    /// </summary>
    void StartAnsweringProcess()
    {
        // Both values reset from a tuned parameter, default 20 seconds, for the player and the
        // opponent alike.
        this.helperTimer = helperDuration = ParametersManager.Instance.getFloat("gameStructure_TV_round3_answerTime", 20f);
        SwitchTimerMode(false);
    }

    public void ShowInput(string startValue = "")
    {
        TextBoxManager.Instance.PrepareFree();
        TextBoxManager.Instance.SetActive(true);

        keyboardVisible = true;
        inputBox.gameObject.SetActive(true);
        inputBox.text = startValue;

        keyboard = TouchScreenKeyboard.Open(startValue, TouchScreenKeyboardType.Default, false, false, false, true);
        // Hides the system text field so typing shows only in the game's own input box.
        TouchScreenKeyboard.hideInput = true;
        CircleManager.Instance.MoveToTopAndShrink(true);
    }

    /// <summary>
    /// general true runs the round timer and shows the word count; false stops it and shows the
    /// answer countdown. ending true keeps new circles from appearing even in general mode.
    /// </summary>
    void SwitchTimerMode(bool general, bool ending = false)
    {
        ScoreManager.Instance.TimerStopped = !general;
        CircleManager.Instance.CanShowNextCircle = general && !ending;
        wordCountObject.SetActive(general);
        answerTimerObject.SetActive(!general);
    }

    public void OnSubmit()
    {
        HideKeyboard();
    }
    
    void HideKeyboard()
    {
        this.keyboardVisible = false;
        if (keyboard != null && keyboard.active)
        {
            keyboard.active = false;
        }
        
        CircleManager.Instance.MoveToTopAndShrink(false);
    }

    public void OnApply(string result, bool timeout = false)
    {
        if (timeout)
        {
            AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_21", 1);
        }
        HideKeyboard();
        // ValidateGameProgress decides whether the answer was correct.
        bool answered = GameManager.Instance.ValidateGameProgress(result, timeout);

        // if player failed, opponent should have less time
        if (!answered)
        {

            OpponentManager.Instance.SetAvatarValues(0, 0);

            // Moves the opponent's buzz to the midpoint plus 2 seconds. Example: RoundTime 10 and
            // timeAnswerAI 20 give 17.
            this.timeAnswerAI = (ScoreManager.Instance.RoundTime + timeAnswerAI) / 2 + 2; // give some more time
        }
        else if (CircleManager.Instance.visibleCircles <= 2)
        {
            // Counted only for a correct answer given while at most two circles are visible.
            AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_19", 1);
        }

        AfterAnswer(answered);
    }

    /// <summary>
    /// Appends ring text to both the keyboard buffer and the input box so the two stay in step.
    /// </summary>
    public void AddRingContent(string content)
    {
        if (keyboard != null)
        {
            keyboard.text += content;
        }
        inputBox.text += content;
    }
    #endregion

    #region AI Management
    /// <summary>
    /// Must run before each round; clears every per-round flag and draws the opponent's buzz time.
    /// </summary>
    public void PrepareAI()
    {
        timeAnswerAI = ScoreManager.Instance.GetNextOpponentAnswerTime();
        AIAnswered = false;
        AIAnswering = false;
        roundEnded = false;
        this.PlayerAnswering = false;
        this.PlayerAlreadyAnswered = false;
    }

    /// <summary>
    /// Checks whether player is not first to answer, starts AI answering..
    /// </summary>
    void AIAnswer()
    {
        if (!PlayerAlreadyAnswered)
        {
            timesNotFirst++;
            // should be executed only if the player has not answered earlier in the round
        }
        // Stops the opponent from buzzing again and blocks player buzzes until AIEndsAnswer.
        AIAnswering = true;

        if (SoundsManager.Instance.isSoundOn)
            AudioSource.PlayClipAtPoint(Buzzer, Vector3.zero);
        StartAnsweringProcess();
        // Seconds until the opponent's answer is resolved, counted down in Update.
        timeOfWaitingToAnswerAI = UnityEngine.Random.Range(3,4);

        // Disables the buzzer's click message so the player cannot buzz during the opponent's
        // answer.
        this.GetComponent<UIButtonMessage>().enabled = false;
        // If the player is mid-answer, the panel tint and banner animation are not played, though
        // the label still changes.
        if (!PlayerAnswering)
        {
            transform.FindChild("Panel").GetComponent<TweenColor>().Play(true);
            OpponentAnswering.Play(true);
        }

        OpponentAnswering.GetComponent<UILabel>().text = Helpers.LocalizePattern("IDS_TXT_OPPONENT_ANSWERING");
    }

    void AIEndsAnswer()
    {
        // ScoreManager decides whether the opponent is right, given its buzz time.
        bool answered = ScoreManager.Instance.MakeOpponentAnswer(timeAnswerAI);
        
        this.GetComponent<UIButtonMessage>().enabled = true;
        OpponentAnswering.GetComponent<UILabel>().text = Helpers.LocalizePattern(answered ? "IDS_TXT_OPPONENT_ANSWERING_RIGHT" : "IDS_TXT_OPPONENT_ANSWERING_WRONG");
        AIAnswering = false;
        AIAnswered = true;
        
        AfterAnswer(answered);
    }
    #endregion

    void AfterAnswer(bool answerCorrect)
    {
        // The round ends on any correct answer, or once both sides have tried.
        if (answerCorrect || (PlayerAnswering && AIAnswered))
        {
            roundEnded = true;
        }
        //Should happen only if player is second to answer
        if (PlayerAnswering && AIAnswered) // player is second to answer
        {
            ScoreManager.Instance.TimeoutRemainingPlayers();
        }

        // Marks the player's single attempt as spent, which blocks Enter and later buzzes.
        if (PlayerAnswering)
            PlayerAlreadyAnswered = true;

        this.answerFeedbackActive = true;
        // Started by name, which passes one object argument; that is why the coroutine takes
        // object and casts it.
        StartCoroutine("AfterResultAnimation", answerCorrect);
    }

    IEnumerator AfterResultAnimation(object answerCorrect)
    {
        yield return new WaitForSeconds(2);
        GameManager.Instance.result.gameObject.SetActive(false);
        // The panel tint is reversed unless the player still waits on an open round.
        if (!PlayerAnswering || roundEnded)
        {
            transform.FindChild("Panel").GetComponent<TweenColor>().Play(false);
        }
        // The player missed first and the opponent may still buzz, so the banner shows the
        // opponent thinking.
        if (PlayerAnswering && !roundEnded)
        {
            OpponentAnswering.GetComponent<UILabel>().text = Helpers.LocalizePattern("IDS_TXT_OPPONENT_THINKING");
            OpponentAnswering.Play(true);
        }
        // player answered wrong and AI answered
        if (roundEnded || (!(bool)answerCorrect && AIAnswered))
        {
            OpponentAnswering.Play(false);
        }
        // Back to the round timer, which also re-enables new circles.
        SwitchTimerMode(true);
        answerFeedbackActive = false;

    }
    
    public void TimeOut()
    {
        roundEnded = true;
        // If the player already missed and the opponent never buzzed, a time-over message is shown
        // and the banner is retracted after 1.5 seconds. Otherwise a timeout is validated
        // directly.
        if (PlayerAlreadyAnswered && !AIAnswering && !AIAnswered)
        {
            OpponentAnswering.GetComponent<UILabel>().text = Helpers.LocalizePattern("IDS_TXT_OPPONENT_ANSWERING_TIMEOVER");
            StartCoroutine(DelayedEnd());
        }
        else
        {
            GameManager.Instance.ValidateGameProgress("+++Timeout+++", true);
        }
    }

    IEnumerator DelayedEnd()
    {
        yield return new WaitForSeconds(1.5f);
        OpponentAnswering.Play(false);
    }
}
