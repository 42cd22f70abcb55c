/*
 * Sets the sibling UILabel's text once at Start from a localized key, optionally keeping only one
 * space-separated word by index.
 */
using Assets.Scripts.GamePlay.Globals;
using UnityEngine;

public class LocalisedLabel : MonoBehaviour
{
    public string key;
    public int subsegmentIndex = -1;

	// Use this for initialization
	void Start () 
    {
        var s = Helpers.LocalizePattern(key);
        if (subsegmentIndex >= 0)
        {
            s = s.Split(' ')[subsegmentIndex];
        }
        this.GetComponent<UILabel>().text = s;
	}
}
