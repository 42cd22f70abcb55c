/*
 * Intro and outro animation kinds, explicitly numbered 0 to 6 so that reordering keeps their
 * values.
 */
using UnityEngine;

public enum IntroOutroAnimationType 
{ 
    SlideFromLeft = 0,
    SlideFromRight = 1,
    BumpyScale = 2,
    SlideFromRightExtraFar = 3,
    SlideFromLeftExtraFar = 4,
    FadeInAllChildren = 5,
    FadeInPanel = 6
}
