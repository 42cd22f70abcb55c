/*
 * Base for objects that can hold back the intro animation.
 */
using UnityEngine;

public abstract class IntroOutroBaseBlocker : MonoBehaviour 
{
    public abstract bool isBlocking();
}
