/*
 * Marks a UI object for the screen intro and outro. In Start it saves its local pose, then moves
 * to where the intro begins: tiny scale, 2000 or 4000 units left or right, or alpha 0 on child
 * widgets or the first child panel. Only entries with playIntro set are moved.
 * RevertToStoredPosition restores scale, position and rotation from the saved pose.
 */
using UnityEngine;

public class IntroOutroAnimationEntry : MonoBehaviour 
{
    public bool playIntro = true;
    public bool playOutro = true;
    public IntroOutroAnimationType type = IntroOutroAnimationType.SlideFromLeft;
    /// <summary>
    /// Seconds each tween lasts; delay orders the entries and sets their start gaps in
    /// IntroOutroAnimation.
    /// </summary>
    public float duration = 0.0f;
    public float delay = 0.0f;

    /// <summary>
    /// Local position, rotation and scale captured before Start applies any intro offset.
    /// </summary>
    [HideInInspector]
    public StoreTransform storedTransform;
    // Use this for initialization
    void Start () {
        storedTransform = this.transform.BackupLocal();
        if (playIntro)
        {
            if (type == IntroOutroAnimationType.BumpyScale)
            {
                transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
            }
            if (type == IntroOutroAnimationType.SlideFromLeft)
            {
                transform.localPosition += new Vector3(-2000.0f, 0.0f, 0.0f);
            }
            if (type == IntroOutroAnimationType.SlideFromRight)
            {
                transform.localPosition += new Vector3(2000.0f, 0.0f, 0.0f);
            }
            if (type == IntroOutroAnimationType.SlideFromLeftExtraFar)
            {
                transform.localPosition += new Vector3(-4000.0f, 0.0f, 0.0f);
            }
            if (type == IntroOutroAnimationType.SlideFromRightExtraFar)
            {
                transform.localPosition += new Vector3(4000.0f, 0.0f, 0.0f);
            }
            if (type == IntroOutroAnimationType.FadeInAllChildren)
            {
                GetComponentsInChildren<UIWidget>().Each(x =>
                {
                    x.alpha = 0.0f;
                });
            }
            if (type == IntroOutroAnimationType.FadeInPanel)
            {
                GetComponentInChildren<UIPanel>().alpha = 0.0f;
            }
        }
    }
    public void RevertToStoredPosition()
    {
        transform.localScale = storedTransform.localScale;
        transform.localPosition = storedTransform.position;
        transform.localRotation = storedTransform.rotation;
    }
}
