using Assets.Scripts.GamePlay;
using UnityEngine;

/// <summary>
/// The object stays active only when GameGlobals.isCheats is set. The check runs once, so later
/// changes have no effect.
/// </summary>
public class CheatComponent : MonoBehaviour
{
    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
        // Enable/Disable this game object based on the cheats setting
        gameObject.SetActive(GameGlobals.isCheats);
    }
}
