/*
 * Animates a loading wheel. Start shrinks each child of Progressbar/Wheel to an eighth of its
 * scale and collects its TweenScale, and Update replays the next one every 0.05 seconds, cycling
 * through them in order.
 */
using System.Collections.Generic;
using UnityEngine;


public class SimplifiedLoading : BasePopup {

    void Start() {
        var bar = gameObject.transform.FindChild("Progressbar/Wheel");
        for (int i = 0; i < bar.childCount; i++) {
            bar.GetChild(i).localScale = Vector3.one * 0.125f;
            elements.Add(bar.GetChild(i).GetComponentInChildren<TweenScale>());
        }
    }

    int position;
    List<TweenScale> elements = new List<TweenScale>();
    float timeToSwitchPosition = 0.05f;
    /// <summary>
    /// Starting at -1 makes the first Update fire at once, and because position begins at 0, index
    /// 1 is played first.
    /// </summary>
    float lastSwitchTime = -1;

    void Update() {
        if (Time.time - lastSwitchTime > timeToSwitchPosition) {
            lastSwitchTime = Time.time;
            // With no wheel children, Count is 0 and the modulo throws DivideByZeroException.
            position = (position + 1) % elements.Count;
            elements[position].Reset();
            elements[position].Play(true);
        }
    }

    public void Hide() {
        No();
    }
}
