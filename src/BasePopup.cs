/*
 * Base for popups, built on the UIPanel of the same GameObject. Show stores three optional actions
 * and opens the panel with a bounce-in scale, except for the loading, wheel and pause popups. Ok,
 * Yes and No all close through TogglePopup, so the stored callback runs before OnYes or OnNo.
 * Subclasses hook into OnShow and OnHide.
 */
using UnityEngine;
using System;
using Assets.Scripts.Common;
using Assets.Scripts.Menus.Popups;

public class BasePopup : MonoBehaviour 
{
	UIPanel content;
	Action callback;

    Action OnYes;
    Action OnNo;
	
	public virtual void Ok()
	{
		TogglePopup(false);
	}
	
	public virtual void No()
	{
		TogglePopup(false);
		if(OnNo != null)
		{
			OnNo();
		}
	}
	
	public virtual void Yes()
	{
		TogglePopup(false);
		if(OnYes != null)
		{
			OnYes();
		}
	}
	
	public virtual void Show(Action callback = null, Action OnYes = null, Action OnNo = null)
	{
		this.callback = callback;
		
		this.OnYes = OnYes;
		this.OnNo = OnNo;
		
		TogglePopup(true);
		if (!BlockPopupAnimation())
		{
			TweenScale tween = TweenScale.Begin(this.gameObject, 1, Vector3.one);
			tween.method = UITweener.Method.BounceIn;
			tween.from = new Vector3(0.001f,0.001f, 1);
		}
	}

    bool BlockPopupAnimation()
    {
        return this is LoadingPopup || this is WheelFortunePopup || this is PausePopup;
    }
	
	/// <summary>
	/// Closing first tells PopupManager to hide, then turns off the panel, runs the callback and
	/// calls OnHide. Each time it looks the panel up again and resets it to local zero.
	/// </summary>
	void TogglePopup(bool makeVisible)
	{
		if (!makeVisible)
			PopupManager.Instance.HidePopup();

		content = GetComponent<UIPanel>();
		content.transform.localPosition = Vector3.zero;
	    content.gameObject.SetActive(makeVisible);
		
		if (!makeVisible && callback != null)
		{
			callback();
		}
		
		if (!makeVisible)
		{
            OnHide();
		}
		else
		{
			OnShow();
		}
	}
	
	protected virtual void OnShow()
	{
	}
	
    protected virtual void OnHide()
    {
    }
}
