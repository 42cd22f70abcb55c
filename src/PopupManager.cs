/*
 * Keeps one active popup plus a stack of earlier ones, all taken from the children of the "Anchor"
 * child that Awake collects. Showing a popup pushes the current one onto the stack and activates
 * the requested one. It also toggles the dark mask and zeroes the event mask of every camera not
 * tagged "PopupCamera", so those cameras stop receiving input. HidePopup pops the stack to bring
 * back the previous popup, and once nothing is left it sets those cameras back to layer 9. Awake
 * must run before any lookup, because it fills the popup list and sets Instance, which OnDestroy
 * clears again.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PopupManager : MonoBehaviour {

    private UISprite DarkMask;

    public static AudioClip warningSound { get; private set; }

    private BasePopup actualPopup;
    private Stack<BasePopup> showPopups = new Stack<BasePopup>();
    private List<GameObject> popups;
    private static PopupManager _Instance = null;
    public static PopupManager Instance { get { return _Instance; } }

    /// <summary>
    /// Checks the stacked popups as well as the current one, so a popup that was pushed and
    /// deactivated still counts as visible.
    /// </summary>
    public bool IsPopupVisible<T>() {
        if (actualPopup is T) {
            return true;
        }

        foreach (BasePopup bp in showPopups) {
            if (bp is T) return true;
        }
        return false;
    }

    public bool HasActivePopups() {
        return actualPopup != null || showPopups.Count > 0;
    }

    void Awake() {
        Transform anchor = transform.FindChild("Anchor");
        // Every child of Anchor is collected, including the DarkMask sprite, so lookups filter by
        // name or by component.
        popups = new List<GameObject>(anchor.GetChildCount());
        for (int i = 0; i < anchor.GetChildCount(); i++) {
            popups.Add(anchor.GetChild(i).gameObject);
        }

        DarkMask = transform.FindChild("Anchor").FindChild("DarkMask").GetComponent<UISprite>();
        _Instance = this;
        // The clip is static, so it is loaded only once and kept for any later manager.
        if (warningSound == null) {
            warningSound = Resources.Load("SFX/Menus/warring_popup") as AudioClip;
        }
    }

    public T GetPopup<T>() where T : BasePopup {
        // When no child carries T, Find returns null and the chained GetComponent call throws.
        return popups.Find(x => x.GetComponent<T>() != null).GetComponent<T>();
    }

    public T GetPopup<T>(string name) where T : BasePopup {
        return popups.Find(x => x.name == name && x.GetComponent<T>() != null).GetComponent<T>();
    }

    public void HideCurrentPopup() {
        // Closing goes through the popup's own No(), and actualPopup must be non-null here, which
        // callers check with HasActivePopups first.
        actualPopup.No();
    }

    public void HidePopup() {
        if (showPopups.Count > 0) {
            actualPopup = showPopups.Pop();
            actualPopup.gameObject.SetActive(true);
            // The mask stays off under ExitGamePopup and LoadingPopup, both when shown and when
            // restored from the stack.
            DarkMask.gameObject.SetActive(actualPopup.name != "ExitGamePopup" && actualPopup.name != "LoadingPopup");
        }
        else {
            actualPopup = null;
            DarkMask.gameObject.SetActive(false);
        }
        // This can only be true after the else branch, because a successful Pop always leaves
        // actualPopup set.
        if (showPopups.Count == 0 && actualPopup == null) {
            UICamera[] uiCameras = Camera.allCameras.Where(x => x.tag != "PopupCamera").Select(x => x.GetComponent<UICamera>()).ToArray();
            for (int i = 0; i < uiCameras.Length; i++) {
                // Input goes back to layer 9 only, a mask value of 512.
                uiCameras[i].eventReceiverMask = 1 << 9;
            }
        }
    }

    public void ShowNativePopup(string title, string desc) {
        AndroidExternal.ShowNativePopup(title, desc);
    }

    public void ShowPopup(string name, System.Action callback = null, System.Action OnYes = null, System.Action OnNo = null, bool hidePreviousPopup = true) {
        if (actualPopup != null) {
            // Asking again for the popup already on top does nothing, but a popup deeper in the
            // stack is not checked and can be shown a second time.
            if (actualPopup.name == name) {
                return;
            }
            showPopups.Push(actualPopup);
            // With hidePreviousPopup false, the previous popup stays visible beneath the new one
            // while still being stacked.
            if (hidePreviousPopup) {
                actualPopup.gameObject.SetActive(false);
            }
            
        }
        // The name must match a child of Anchor exactly.
        actualPopup = popups.Find(x => x.name == name).GetComponent<BasePopup>();
        actualPopup.Show(callback, OnYes, OnNo);
        DarkMask.gameObject.SetActive(name != "ExitGamePopup" && name != "LoadingPopup");

        SharedShowPopup();
    }

    //spawn popup only from UI thread.
    public T ShowPopup<T>(System.Action callback = null, System.Action OnYes = null, System.Action OnNo = null) where T : BasePopup {
        BasePopup bp = popups.Find(x => x.GetComponent<T>() != null).GetComponent<BasePopup>();
        if (actualPopup != null) {
            // When T is already on top, the existing instance is returned without calling Show
            // again.
            if(actualPopup.name == bp.name) {
                return actualPopup as T;
            }
            showPopups.Push(actualPopup);
            // Unlike the named overload, this one always hides the previous popup.
            actualPopup.gameObject.SetActive(false);
        }
        actualPopup = bp;
        actualPopup.Show(callback, OnYes, OnNo);
        DarkMask.gameObject.SetActive(actualPopup.name != "ExitGamePopup" && actualPopup.name != "LoadingPopup");

        SharedShowPopup();
        return actualPopup as T;
    }

    private void SharedShowPopup() {
        // Zeroing the event mask blocks input to every non-popup camera until HidePopup empties
        // the stack and restores layer 9.
        UICamera[] uiCameras = Camera.allCameras.Where(x => x.tag != "PopupCamera").Select(x => x.GetComponent<UICamera>()).ToArray();
        for (int i = 0; i < uiCameras.Length; i++) {
            uiCameras[i].eventReceiverMask = 0;
        }
    }

    void OnDestroy() {
        popups.Clear();
        _Instance = null;
    }
}
