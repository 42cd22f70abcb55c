/*
 * Animates a spinner by restarting the scale tween of one wheel piece after another, and closes
 * through Hide, which runs the base No path.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadingPopup : BasePopup
{

    #region Private Variables

    int position = 0;

    List<TweenScale> elements = new List<TweenScale>();
    float timeToSwitchPosition = 0.05f;
    /// <summary>
    /// Starting at -1 makes the first Update switch at once.
    /// </summary>
    float lastSwitchTime = -1;
    #endregion

    #region MonoBehaviour Functions

    private void Start()
    {
        Transform wheel = transform.FindChild("Progressbar/Wheel");

        for (int i = 0; i < wheel.childCount; i++)
        {
            wheel.GetChild(i).localScale = Vector3.one * 0.125f;
            elements.Add(wheel.GetChild(i).GetComponentInChildren<TweenScale>());
        }
    }

    private void Update()
    {
        if (Time.time - lastSwitchTime > timeToSwitchPosition)
        {
            lastSwitchTime = Time.time;
            // Needs at least one wheel piece; with none, the modulo divides by zero. From position
            // 0 the first piece animated is index 1.
            position = (position + 1) % elements.Count;
            elements[position].Reset();
            elements[position].Play(true);
        }
    }

    #endregion

    public void Hide()
    {
        No();
    }
}
