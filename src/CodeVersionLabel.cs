using System;
using Assets.Scripts.Tools;
using UnityEngine;

public class CodeVersionLabel : MonoBehaviour
{
    /// <summary>
    /// Changed the number in the label to the detected and reported build number
    /// </summary>
    void Start()
    {
        // A UILabel is required on this object. Trim strips whitespace and line breaks around the
        // stored number.
        GetComponent<UILabel>().text = "rev : " + Utils.ReadFileFromResources("buildNumber").Trim();
    }
}
