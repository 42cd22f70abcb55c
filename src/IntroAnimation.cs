/*
 * Plays a timed intro on this object, its round labels, a logo and sweeping horizontal lines. It
 * runs as a small state machine that moves forward one state per AnimationStep call. Each state
 * adds NGUI tweens to the objects it animates, and exactly one tween per state is set to call
 * AnimationStep by name when it finishes, which chains start through fadeInLogo, blinkInRoundName,
 * blinkInEmpty and growRing to ended. In the WheelFortune scene, Start sets the labels itself and
 * begins once no popup is showing; in other scenes the game calls StartAnimation with a gameplay
 * mode. Reaching ended hides the object and, in game, tells GameManager the intro is done.
 */
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay.IngameManagement;
using UnityEngine;

public class IntroAnimation : MonoBehaviour
{
    /// <summary>
    /// Order matters: AnimationStep reaches the next state by adding one to the underlying integer,
    /// so the members must stay in playing order, with start first and ended last.
    /// </summary>
    private enum AnimationState
    {
        start, 
        fadeInLogo, 
        blinkInRoundName,
        blinkInEmpty,
        growRing,
        ended
    }

    /// <summary>
    /// Begins as start, the enum's zero value, until a run begins; IsBlockingIntro reads it.
    /// </summary>
    private AnimationState currentState;

    public UISprite ring;
    public UISprite logo;
    public UILabel roundText;
    public UILabel roundNumber;
    public UILabel roundType;
    public UISprite horizontalLines;

    public AudioClip beginningGameSound;
    /// <summary>
    /// False only for the wheel scene intro, where reaching ended must not notify GameManager.
    /// </summary>
    private bool isInGame;

    public void Start()
    {
        isInGame = true;
        // Only the wheel scene starts itself. Round number and type stay empty, the text is
        // centred vertically and chosen by whether the spin is the daily one, and all three labels
        // start invisible so the blink-in tweens can fade them up.
        if (Application.loadedLevelName == "WheelFortune")
        {
            currentState = AnimationState.start;
            roundType.text = string.Empty;
            roundNumber.text = string.Empty;
            roundText.transform.localPosition = new Vector3(roundText.transform.localPosition.x, 0, roundText.transform.localPosition.z);
            roundText.text = Helpers.LocalizePattern(WheelOfFortuneManager.isDailySpin ? "IDS_TXT_WHEELOFCHANCE_INTRO_DAILY" : "IDS_TXT_WHEELOFCHANCE_INTRO_REWARD");
            roundType.alpha = 0;
            roundNumber.alpha = 0;
            roundText.alpha = 0;
            isInGame = false;
            // Deferred to a coroutine so the intro does not play underneath an open popup.
            StartCoroutine(DelayedAnimation());
        }
    }

    /// <summary>
    /// Polls once per frame until PopupManager reports no active popups, then makes the first step
    /// from start to fadeInLogo.
    /// </summary>
    public System.Collections.IEnumerator DelayedAnimation()
    {
        while (PopupManager.Instance.HasActivePopups())
        {
            yield return null;
        }
        AnimationStep();
    }

    /// <summary>
    /// True from the start of a run until the final step, and also before any run, since the state
    /// begins at start.
    /// </summary>
    public bool IsBlockingIntro
    {
        get
        {
            return currentState != AnimationState.ended;
        }
    }

    /// <summary>
    /// Resets the labels and state for a new run, lays out the label text and positions by mode and
    /// round, hides all three labels, then makes the first step.
    /// </summary>
    public void StartAnimation(GameplayMode mode)
    {
        currentState = AnimationState.start;
        roundType.text = string.Empty;
        roundNumber.text = string.Empty;
        roundText.text = Helpers.LocalizePattern("IDS_TXT_INTRO_ROUND");
        if (SoundsManager.Instance.isMusicOn)
        {
            AudioSource.PlayClipAtPoint(beginningGameSound, Vector3.zero);
        }

        // Tournament layout follows the tournament round, not the in-match round. Round 0 raises
        // the text to y 80 above the number; round 1 raises it to y 110 with an enlarged, centred
        // number and a type label; later rounds show only a title.
        if (mode == GameplayMode.Tournament)
        {
            int tournamentRound = TournamentManager.Instance.CurrentRound;
            // Resets the text to y 0 first so the later-round branch, which sets no position,
            // starts centred.
            roundText.transform.localPosition = new Vector3(roundText.transform.localPosition.x, 0, roundText.transform.localPosition.z);
            if (tournamentRound == 0)
            {
                roundText.transform.localPosition = new Vector3(roundText.transform.localPosition.x, 80, roundText.transform.localPosition.z);
                roundNumber.text = (RoundsManager.Instance.CurrentRound + 1).ToString();
            }
            else if (tournamentRound == 1)
            {
                roundText.transform.localPosition = new Vector3(roundText.transform.localPosition.x, 110, roundText.transform.localPosition.z);
                roundNumber.text = (RoundsManager.Instance.CurrentRound + 1).ToString();
                roundNumber.transform.localScale = new Vector3(150f, 150f, 1f);
                roundNumber.transform.localPosition = new Vector3(roundNumber.transform.localPosition.x, 0f, roundNumber.transform.localPosition.z);
                // Any type other than Empty or Intruder falls through to the picture label.
                if (WordRepository.haxTournamentType == GameplayType.Empty)
                {
                    roundType.text = Helpers.LocalizePattern("IDS_TXT_GAMPELAY_TYPE_EMPTY");
                } 
                else if (WordRepository.haxTournamentType == GameplayType.Intruder)
                {
                    roundType.text = Helpers.LocalizePattern("IDS_TXT_GAMPELAY_TYPE_INTRUDER");
                }
                else
                {
                    roundType.text = Helpers.LocalizePattern("IDS_TXT_GAMPELAY_TYPE_PICTURE");
                }
            }
            else
            {
                if (tournamentRound >= 2) roundText.transform.localScale = new Vector3(80, 80, 1);
                roundText.text = string.Empty;
                // The key suffix is the one-based round: tournament round 2 gives ..._M3 and round
                // 3 gives ..._M4.
                roundText.text = Helpers.LocalizePattern("IDS_TXT_RESULTS_TOURNAMENT_TITLE_M" + (tournamentRound + 1));
            }
        }

        // Quick games show only the game type name, centred, with the classic label for any type
        // not listed.
        if (mode == GameplayMode.Quick)
        {
            roundText.transform.localPosition = new Vector3(roundText.transform.localPosition.x, 0, roundText.transform.localPosition.z);
            string gameTypeName = "IDS_TXT_GAMPELAY_TYPE_CLASSIC";
            if (GameGlobals.currentGameType == GameplayType.Empty)
            {
                gameTypeName = "IDS_TXT_GAMPELAY_TYPE_EMPTY";
            }
            else if (GameGlobals.currentGameType == GameplayType.Intruder)
            {
                gameTypeName = "IDS_TXT_GAMPELAY_TYPE_INTRUDER";
            }
            else if (GameGlobals.currentGameType == GameplayType.Picture)
            {
                gameTypeName = "IDS_TXT_GAMPELAY_TYPE_PICTURE";
            }
            roundText.text = Helpers.LocalizePattern(gameTypeName);
        }
        else if (mode == GameplayMode.TV)
        {
            // TV layout mirrors the tournament one but is keyed on RoundsManager's round.
            if (RoundsManager.Instance.CurrentRound == 0)
            {
                roundText.transform.localPosition = new Vector3(roundText.transform.localPosition.x, 80, roundText.transform.localPosition.z);
                roundNumber.text = (RoundsManager.Instance.CurrentRound + 1).ToString();
            }
            else if (RoundsManager.Instance.CurrentRound == 1)
            {
                roundText.transform.localPosition = new Vector3(roundText.transform.localPosition.x, 110, roundText.transform.localPosition.z);
                roundNumber.text = (RoundsManager.Instance.CurrentRound + 1).ToString();
                roundNumber.transform.localScale = new Vector3(150f, 150f, 1f);
                roundNumber.transform.localPosition = new Vector3(roundNumber.transform.localPosition.x, 0f, roundNumber.transform.localPosition.z);
                // These are separate checks, so a type outside these three leaves the type label
                // empty.
                if (GameGlobals.currentGameType == GameplayType.Empty)
                {
                    roundType.text = Helpers.LocalizePattern("IDS_TXT_GAMPELAY_TYPE_EMPTY");
                } 
                if (GameGlobals.currentGameType == GameplayType.Intruder)
                {
                    roundType.text = Helpers.LocalizePattern("IDS_TXT_GAMPELAY_TYPE_INTRUDER");
                }
                if (GameGlobals.currentGameType == GameplayType.Picture)
                {
                    roundType.text = Helpers.LocalizePattern("IDS_TXT_GAMPELAY_TYPE_PICTURE");
                }
            }
            else
            {
                roundText.transform.localPosition = new Vector3(roundText.transform.localPosition.x, 0, roundText.transform.localPosition.z);
                roundNumber.text = string.Empty;
                // For rounds other than 2 or 3 the text keeps the generic round label set above.
                if (RoundsManager.Instance.CurrentRound == 2)
                {
                    roundText.text = Helpers.LocalizePattern("IDS_TXT_RESULTS_TV_TITLE_M3");
                }
                if (RoundsManager.Instance.CurrentRound == 3)
                {
                    roundText.text = Helpers.LocalizePattern("IDS_TXT_RESULTS_TV_TITLE_M4");
                }
            }
        }

        // Hidden here so the blinkInRoundName tweens can fade them in from zero.
        roundType.alpha = 0;
        roundNumber.alpha = 0;
        roundText.alpha = 0;

        AnimationStep();
    }

    /// <summary>
    /// Advances the state and starts that state's tweens; the tween given the callback decides when
    /// the next step runs. Measured from the start of each step, fadeInLogo hands over after 0.2 s,
    /// blinkInRoundName after 1 + 0.3 + 1 = 2.3 s, blinkInEmpty after 2.15 + 0.3 = 2.45 s and
    /// growRing after 0.5 s.
    /// </summary>
    void AnimationStep()
    {
        currentState = (AnimationState)((int)currentState + 1);

        if (currentState == AnimationState.fadeInLogo)
        {
            TweenAlpha tAlpha = gameObject.AddComponent<TweenAlpha>();
            SetupTween(tAlpha, 0f, 0.2f, false);
            tAlpha.from = 0f;
            tAlpha.to = 1f;

            // The lines sweep from y -1500 to 1500 over 4 s and fade out in the last second (delay
            // 3, duration 1), so they keep moving after this state hands over at 0.2 s.
            TweenPosition tPos = horizontalLines.gameObject.AddComponent<TweenPosition>();
            SetupTween(tPos, 0f, 4f, false);
            tPos.from = new Vector3(0, -1500f, 0);
            tPos.to = new Vector3(0, 1500f, 0);

            TweenAlpha tAlphaL = horizontalLines.gameObject.AddComponent<TweenAlpha>();
            SetupTween(tAlphaL, 3f, 1f, false);

            tAlphaL.from = 1f;
            tAlphaL.to = 0f;

            TweenScale tScale = gameObject.AddComponent<TweenScale>();
            // Shares the fade-in's 0.2 s and carries the callback that moves on to
            // blinkInRoundName.
            SetupTween(tScale, 0, tAlpha.duration, true);
            tScale.from = new Vector3(0.5f, 0.5f, 0.5f);
            tScale.to = new Vector3(1f, 1f, 1f);
        }

        else if (currentState == AnimationState.blinkInRoundName)
        {
            // The logo holds for 1 s, then fades over 0.3 s; the labels begin fading in at that
            // 1.3 s mark.
            TweenAlpha tAlphaRn = logo.gameObject.AddComponent<TweenAlpha>();
            SetupTween(tAlphaRn, 1f, 0.3f, false);

            tAlphaRn.from = 1f;
            tAlphaRn.to = 0f;

            TweenAlpha tAlphaRt = roundText.gameObject.AddComponent<TweenAlpha>();
            SetupTween(tAlphaRt, tAlphaRn.delay + tAlphaRn.duration, 1f, false);

            tAlphaRt.from = 0f;
            tAlphaRt.to = 1f;

            TweenAlpha tAlphaRNm = roundNumber.gameObject.AddComponent<TweenAlpha>();
            // The number's tween carries the callback, finishing at 1.3 + 1 = 2.3 s and moving on
            // to blinkInEmpty.
            SetupTween(tAlphaRNm, tAlphaRn.delay + tAlphaRn.duration, tAlphaRt.duration, true);

            tAlphaRNm.from = 0f;
            tAlphaRNm.to = 1f;
            
            TweenAlpha tAlphaRt2 = roundType.gameObject.AddComponent<TweenAlpha>();
            SetupTween(tAlphaRt2, tAlphaRn.delay + tAlphaRn.duration, tAlphaRt.duration, false);

            tAlphaRt2.from = 0f;
            tAlphaRt2.to = 1f;
        }
        else if (currentState == AnimationState.blinkInEmpty)
        {
            // The labels stay visible until 2.15 s, then fade out over 0.3 s; the number's tween
            // starts growRing at 2.45 s.
            TweenAlpha tAlphaRt = roundText.gameObject.AddComponent<TweenAlpha>();
            SetupTween(tAlphaRt, 2.15f, 0.3f, false);

            tAlphaRt.from = 1f;
            tAlphaRt.to = 0f;
            
            TweenAlpha tAlphaRn = roundNumber.gameObject.AddComponent<TweenAlpha>();
            SetupTween(tAlphaRn, tAlphaRt.delay, tAlphaRt.duration, true);
            tAlphaRn.delay = tAlphaRt.delay;
            tAlphaRn.duration = tAlphaRt.duration;
            tAlphaRn.from = 1f;
            tAlphaRn.to = 0f;
            
            TweenAlpha tAlphaRt2 = roundType.gameObject.AddComponent<TweenAlpha>();
            SetupTween(tAlphaRt2, tAlphaRt.delay, tAlphaRt.duration, false);

            tAlphaRt2.delay = tAlphaRt.delay;
            tAlphaRt2.duration = tAlphaRt.duration;

            tAlphaRt2.from = 1f;
            tAlphaRt2.to = 0f;
        }
        else if (currentState == AnimationState.growRing)
        {
            // Sets its fields directly rather than through SetupTween. The object fades out while
            // it grows fivefold over 0.5 s, and the scale tween is the one that calls
            // AnimationStep to reach ended.
            TweenAlpha tAlpha = gameObject.AddComponent<TweenAlpha>();
            tAlpha.duration = 0.5f;

            tAlpha.from = 1f;

            tAlpha.to = 0f;
            
            TweenScale tScale = gameObject.AddComponent<TweenScale>();
            tScale.callWhenFinished = "AnimationStep";
            tScale.eventReceiver = gameObject;
            tScale.duration = tAlpha.duration;
            tScale.from = new Vector3(1f, 1f, 1f);
            tScale.to = new Vector3(5f, 5f, 5f);
        }
        else
        {
            // ended and any later value land here; the sequence stops because no tween with a
            // callback is added.
            gameObject.SetActive(false);
            if (isInGame)
            {
                GameManager.Instance.IntroAnimFinished();
            }
        }
    }

    /// <summary>
    /// Sets a tween's timing and, when asked, names AnimationStep as the method to run on this
    /// object when the tween finishes.
    /// </summary>
    void SetupTween(UITweener tween, float delay, float duration, bool withCallback = false)
    {
        if (withCallback)
        {
            tween.callWhenFinished = "AnimationStep";
            tween.eventReceiver = gameObject;
        }

        tween.delay = delay;
        tween.duration = duration;
    }
}
