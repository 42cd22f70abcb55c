/*
 * Switches scenes with an outro before the load and an intro after it. LoadLevel ignores calls
 * while a switch is running or when the target scene is already loaded. Otherwise a coroutine on
 * the single persistent instance plays the current outro and waits its predicted length. It then
 * loads the scene named empty, then the target, and one frame later plays the new scene's intro.
 * An animator object is created when a scene has none.
 */
using System.Collections;

using UnityEngine;

public class ScreenFlowManager : MonoBehaviour 
{
	public static ScreenFlowManager Instance = null;
    static bool instanceCreated;
    /// <summary>
    /// Set by LoadLevel and cleared one frame after the target scene loads, so overlapping requests
    /// are dropped.
    /// </summary>
    static bool transitionStarted;
    // Use this for initialization; in Awake, so Instance is set before any scene script's Start
    // asks for a scene change.
    void Awake () 
    {
        if(instanceCreated)
        {
            Destroy(this);
            return;
        }
    	Instance = this;
        instanceCreated = true;
        DontDestroyOnLoad(this);
	}
    public static void LoadLevel(string sceneName, bool instant = false)
    {
        if(transitionStarted || Application.loadedLevelName == sceneName)
        {
            return;
        }
        transitionStarted = true;
        Instance.ChangeSceneAsync(sceneName, instant);
    }
    private void ChangeSceneAsync(string sceneName, bool instant = false)
    {
        StartCoroutine(SwapScene(sceneName, instant));
    }
    IEnumerator SwapScene(string sceneName, bool instant = false)
    {
        if (!instant)
        {
            var anim = FindObjectOfType(typeof(IntroOutroAnimation)) as IntroOutroAnimation;
            if(anim == null)
            {
                anim = new GameObject("ScreenAnimator").AddComponent<IntroOutroAnimation>();
            }
            yield return new WaitForSeconds(anim.PlayOutro());
        }
        
        Application.LoadLevel("empty");
        Application.LoadLevel(sceneName);
        yield return null;
        transitionStarted = false;
        var anim2 = FindObjectOfType(typeof(IntroOutroAnimation)) as IntroOutroAnimation;
        if (anim2 == null)
        {
            anim2 = new GameObject("ScreenAnimator").AddComponent<IntroOutroAnimation>();
        }
        anim2.PlayIntro();
    }
}
