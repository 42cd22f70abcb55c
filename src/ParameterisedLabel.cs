/*
 * Sets the sibling UILabel's text once at Start from a named parameter with a default, optionally
 * keeping one space-separated word by index.
 */
using Assets.Scripts.Common;
using UnityEngine;

public class ParameterisedLabel : MonoBehaviour 
{
	public string key;
    public string defaultValue;
    public int subsegmentIndex = -1;

    void Start () 
    {
        string s = ParametersManager.Instance.getString(key, defaultValue);
        if (subsegmentIndex >= 0)
        {
            s = s.Split(' ')[subsegmentIndex];
        }
        this.GetComponent<UILabel>().text = s;
	}
}
