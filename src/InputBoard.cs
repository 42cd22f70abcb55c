/*
 * Clears the attached UIInput's text, then hides the board's game object.
 */
using UnityEngine;

public class InputBoard : MonoBehaviour 
{
    void HideInput()
    {
        GetComponent<UIInput>().text = string.Empty;
        gameObject.SetActive(false);
    }
}
