/*
 * Blocks the intro while a sibling WheelOfFortuneManager reports intro blocking; without one, it
 * never blocks.
 */
using UnityEngine;

public class IntroOutroWOFBlocker : IntroOutroBaseBlocker
{
    public override bool isBlocking()
    {
        var wofGameObj = GetComponent<WheelOfFortuneManager>();
        if (wofGameObj == null)
        {
            return false;
        }
        return wofGameObj.introAnimation.IsBlockingIntro;
    }

}
