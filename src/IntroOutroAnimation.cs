/*
 * Plays screen-wide intro and outro tweens for each IntroOutroAnimationEntry found in the scene.
 * PlayIntro and PlayOutro gather the entries, sort them by delay and store the gaps between
 * consecutive delays. A coroutine then walks the list forward for the intro and backward for the
 * outro, starting a scale, slide or fade tween for each entry. Both methods return the predicted
 * length so a caller can wait on it. beingPlayed stays true until the coroutine ends. The outro
 * first waits out any predicted intro time still left, measured from the start time that PlayIntro
 * recorded.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IntroOutroAnimation : MonoBehaviour 
{
    #region State variables
    List<IntroOutroAnimationEntry> steps = null;
    /// <summary>
    /// Gap between each step's delay and the previous step's delay; index 0 stays 0.
    /// </summary>
    float[] delayOffsets = null;
    int currentStep = 0;
    /// <summary>
    /// Reports the beingPlayed flag of the first IntroOutroAnimation found in the scene, or false
    /// when there is none.
    /// </summary>
    public static bool AnimationBeingPlayed
    {
        get
        {
            var found = FindObjectOfType(typeof(IntroOutroAnimation));
            if ((found == null) || !(found as IntroOutroAnimation)) return false;
            return (found as IntroOutroAnimation).beingPlayed;
        }
    }
    #endregion

    #region Interface variables
    public float globalIntroDelay = 0.0f;
    public float globalOutroDelay = 0.0f;
    /// <summary>
    /// Object that receives the IntroAnimationsFinished message when the intro coroutine ends.
    /// </summary>
    public GameObject introCallback = null;
    #endregion
    
    #region Static
    public IntroOutroBaseBlocker introBlocker = null;
    bool beingPlayed = false;
    /// <summary>
    /// Recorded by PlayIntro; PlayOutro compares it with timeIntroPredictedTime to find how much
    /// intro time is left.
    /// </summary>
    DateTime timeIntroStart;
    float timeIntroPredictedTime;
    void Start () {
    }
    #endregion

    #region Animation control methods
    /// <summary>
    /// Returns 0 and starts nothing when the scene has no entries; otherwise returns the predicted
    /// length in seconds.
    /// </summary>
    public float PlayIntro()
    {
        FindAllAdequate(true);
        if(steps.Count == 0)
        {
            return 0.0f;
        }
        this.beingPlayed = true;
        // Total length is the latest delay + duration over all steps, e.g. steps (0, 0.5) and
        // (0.3, 0.4) give 0.7, plus globalIntroDelay.
        timeIntroPredictedTime = Mathf.Max(steps.Select(x => x.delay + x.duration).ToArray())+globalIntroDelay;
        timeIntroStart = DateTime.Now;
        StartCoroutine(PlayIntroAnimation());
        return timeIntroPredictedTime;
    }

    public float PlayOutro()
    {
        FindAllAdequate();
        if (steps.Count == 0)
        {
            return 0.0f;
        }
        this.beingPlayed = true;
        // diff is the predicted intro time not yet elapsed. For example, a predicted 2.0 with 0.5
        // seconds taken gives 1.5, which the outro waits first and adds to its returned length.
        // Once the intro time has passed, diff is not positive and is ignored.
        var timeTook = DateTime.Now - timeIntroStart;
        var diff = timeIntroPredictedTime - (float)timeTook.TotalSeconds;
        var predictedTime = Mathf.Max(steps.Select(x => x.delay + x.duration).ToArray()) + globalOutroDelay;
        if (diff > 0)
        {
            predictedTime += diff;
        }
        StartCoroutine(PlayOutroAnimation(diff));
        return predictedTime;
    }
    #endregion

    #region Helper methods for the coroutines
    /// <summary>
    /// Rebuilds steps from every entry in the scene, sorted by ascending delay, and fills
    /// delayOffsets with the differences. For example, delays 0.2, 0.5 and 0.9 give offsets 0, 0.3
    /// and 0.4.
    /// </summary>
    void FindAllAdequate(bool reorganise = false)
    {
        steps = FindObjectsOfType(typeof(IntroOutroAnimationEntry)).Select(x => x as IntroOutroAnimationEntry).ToList();
        steps.Sort((x, y) => { return x.delay.CompareTo(y.delay); });
        delayOffsets = new float[steps.Count];
        for (int i = steps.Count - 1; i > 0; --i)
        {
            delayOffsets[i] = steps[i].delay - steps[i-1].delay;
        }

    }
    #endregion

    #region Coroutines
    IEnumerator PlayIntroAnimation()
    {
        // Wait for the important popups to finish
        while (PopupManager.Instance.HasActivePopups())
        {
            yield return null;
        }
        while (introBlocker != null && introBlocker.isBlocking())
        {
            yield return null;
        }
        yield return new WaitForSeconds(this.globalIntroDelay);
        // Because offset 0 is 0, the first step starts right after globalIntroDelay whatever its
        // own delay. Offsets 0, 0.3 and 0.4 start the steps at 0, 0.3 and 0.7 seconds after that
        // delay.
        for (int i=0; i<steps.Count; i++)
        {
            yield return new WaitForSeconds(delayOffsets[i]);
            IntroStep(steps[i]);
        }
        // Waits until the latest tween ends. The list is not empty here, because PlayIntro returns
        // before starting this coroutine when there are no steps.
        yield return new WaitForSeconds(Mathf.Max(steps.Select(x => x.delay + x.duration).ToArray()) - steps.Last().delay);
        // Cleared only after the last tween's predicted end, so AnimationBeingPlayed stays true
        // through the whole intro.
        this.beingPlayed = false;
        if (introCallback != null)
        {
            introCallback.SendMessage("IntroAnimationsFinished", SendMessageOptions.DontRequireReceiver);
        }
    }
    IEnumerator PlayOutroAnimation(float diff)
    {
        if(diff > 0)
        {
            yield return new WaitForSeconds(diff);
        }
        // Runs from the latest delay to the earliest, starting each tween before waiting its own
        // gap. Offsets 0, 0.3 and 0.4 start the third, second and first steps at 0, 0.4 and 0.7
        // seconds.
        for (int i = steps.Count - 1; i >= 0; --i)
        {
            OutroStep(steps[i]);
            yield return new WaitForSeconds(delayOffsets[i]);
        }
        yield return new WaitForSeconds(globalOutroDelay);
        this.beingPlayed = false;
    }
    #endregion

    #region Animation steps
    /// <summary>
    /// Tweens the entry from the pose set in IntroOutroAnimationEntry.Start back to its stored pose
    /// over the entry's duration. Scale uses a bounce, slides ease out to the stored local
    /// position, and fades go from alpha 0 to 1. Entries with playIntro off are skipped.
    /// </summary>
    void IntroStep(IntroOutroAnimationEntry step)
    {
        if (!step.playIntro)
        {
            return;
        }
        try
        {
            if (step.type == IntroOutroAnimationType.BumpyScale)
            {

                var tween = TweenScale.Begin(step.gameObject, step.duration, step.storedTransform.localScale);
                tween.method = UITweener.Method.BounceIn;
            }
            if (step.type == IntroOutroAnimationType.SlideFromLeft || step.type == IntroOutroAnimationType.SlideFromRight || step.type == IntroOutroAnimationType.SlideFromLeftExtraFar || step.type == IntroOutroAnimationType.SlideFromRightExtraFar)
            {
                var tween = TweenPosition.Begin(step.gameObject, step.duration, step.storedTransform.position);
                tween.method = UITweener.Method.EaseOut;
            }
            if (step.type == IntroOutroAnimationType.FadeInAllChildren)
            {
                // Fades every UIWidget under the entry, each with its own tween.
                step.gameObject.GetComponentsInChildren<UIWidget>().Each(x =>
                {
                    var tween2 = TweenAlpha.Begin(x.gameObject, step.duration, 1.0f);
                    tween2.from = 0.0f;
                    tween2.method = UITweener.Method.Linear;
                });
            }
            if (step.type == IntroOutroAnimationType.FadeInPanel)
            {
                var tween2 = TweenAlpha.Begin(step.gameObject, step.duration, 1.0f);
                tween2.from = 0.0f;
                tween2.method = UITweener.Method.Linear;
            }
        }
        catch (Exception e)
        {
            Debug.Log("ERROOOOOR intro " + step.name + "/" + step.transform.parent.name);
        }
    }
    /// <summary>
    /// Slides from the current local position, not the stored one, by the given offset with
    /// ease-in.
    /// </summary>
    void OutroSlideStep(IntroOutroAnimationEntry step, Vector3 offset)
    {
        var tween = TweenPosition.Begin(step.gameObject, step.duration, step.transform.localPosition + offset);
        tween.method = UITweener.Method.EaseIn;
    }
    /// <summary>
    /// Reverses IntroStep: shrinks to 0.001 scale, slides 2000 or 4000 units toward the type's
    /// side, or fades alpha from 1 to 0.
    /// </summary>
    void OutroStep(IntroOutroAnimationEntry step)
    {
        if (!step.playOutro)
        {
            return;
        }
        try
        {
            if (step.type == IntroOutroAnimationType.BumpyScale)
            {

                var tween = TweenScale.Begin(step.gameObject, step.duration, new Vector3(0.001f, 0.001f, 0.001f));
                tween.method = UITweener.Method.BounceIn;
            }
            if (step.type == IntroOutroAnimationType.SlideFromLeft)
            {
                OutroSlideStep(step, new Vector3(-2000.0f, 0.0f, 0.0f));
            }
            if (step.type == IntroOutroAnimationType.SlideFromRight)
            {
                OutroSlideStep(step, new Vector3(2000.0f, 0.0f, 0.0f));
            }
            if (step.type == IntroOutroAnimationType.SlideFromLeftExtraFar)
            {
                OutroSlideStep(step, new Vector3(-4000.0f, 0.0f, 0.0f));
            }
            if (step.type == IntroOutroAnimationType.SlideFromRightExtraFar)
            {
                OutroSlideStep(step, new Vector3(4000.0f, 0.0f, 0.0f));
            }
            if (step.type == IntroOutroAnimationType.FadeInAllChildren)
            {
                step.gameObject.GetComponentsInChildren<UIWidget>().Each(x =>
                {
                    var tween2 = TweenAlpha.Begin(x.gameObject, step.duration, 0.0f);
                    tween2.from = 1.0f;
                    tween2.method = UITweener.Method.Linear;
                });
            }
            if (step.type == IntroOutroAnimationType.FadeInPanel)
            {
                var tween2 = TweenAlpha.Begin(step.gameObject, step.duration, 0.0f);
                tween2.from = 1.0f;
                tween2.method = UITweener.Method.Linear;
            }
        }
        catch (Exception e)
        {
            Debug.Log("ERROOOOOR outro " + step.name + "/" + step.transform.parent.name);
        }
    }
    #endregion
}
