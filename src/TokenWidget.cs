/*
 * Shows the token count as "count/max", shows a refill countdown on the main menu while below the
 * maximum, and plays a gain or loss animation. The animation counts the label toward its target,
 * plays a sound, and can slide the panel down and back first. While an animated update runs,
 * isSafe is false, so UpdateCountTokenSafe ignores outside updates until the counter reaches its
 * target. BuyMoreClicked opens the store and, if purchasing is not ready, waits up to five seconds
 * first.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Avatars;
using Globals = Assets.Scripts.GamePlay.Globals;
using UnityEngine;

public class TokenWidget : MonoBehaviour
{
	public bool isSlidingDown;
	
	public UILabel CountToken;

	private UILabel tokenGain;
	
	private TweenScale tokenIcon;

	private int countToken;

	private int maxcountToken;
	
	public AudioClip addTokensSound;
	public AudioClip removeTokensSound;
	
	public UILabel TimerToken;
	
	/// <summary>
	/// Cleared by UpdateCountTokenAnimated and set again only at the end of HandleAnimation's
	/// counting loop.
	/// </summary>
	private bool isSafe = true;
	
	private void Start()
	{
		// First throws if no child with these names exists, so the prefab must contain "Token" and
		// "TokenGain".
		tokenIcon = GetComponentsInChildren<TweenScale>().First(x => x.name == "Token");
		tokenGain = GetComponentsInChildren<UILabel>().First(x => x.name == "TokenGain");
		
		var pp = GameGlobals.playerProfile;
		SetWidget(TokenManager.Instance.GetTokens, ParametersManager.Instance.getInt("MoneyMaximumValueForIncrement", 100));
	}
	
	private float timeToRefil;
	private float checkStartTime;
	
	
	private void Update()
	{
		if (Application.loadedLevelName != "MenuMain")
		{
			if (TimerToken != null)
			{
				TimerToken.gameObject.SetActive(false);
			}
			return;
		}
		
		UpdateContentSize();
		
		// Splits the seconds left until refill, for example 125 seconds into 2 and 5, which is
		// shown as "2:05".
		var minutesLeft = (int)TokenManager.TimeLeftToRefill / 60;
		var secondsLeft = (int)TokenManager.TimeLeftToRefill % 60;

		if (Application.loadedLevelName == "MenuMain" && countToken < maxcountToken)
		{
			TimerToken.gameObject.SetActive(true);
			
			var st = string.Empty;
			if (minutesLeft > 0)
			{
				st = minutesLeft.ToString();
			}
			else
			{
				st = "0";
			}
			
			st += ":";
			
			if (secondsLeft < 10)
			{
				
				st += "0" + secondsLeft;
			
			}
			else if (secondsLeft > 0)
			{
				st += secondsLeft;
			}
			else
			{
				st += "00";
			}
			
			TimerToken.text = Globals.Helpers.LocalizePattern("IDS_TXT_TOKEN_AVAILABLE_TIME", st);
		}
		else
		{
			TimerToken.gameObject.SetActive(false);
		}
	}
	
	public void SetWidget(int countToken, int maxCountToken)
	{
		this.maxcountToken = maxCountToken;
		UpdateCountToken(countToken);
	}

	public void UpdateCountToken(int countToken)
	{
		this.countToken = countToken;
		CountToken.text = countToken + "/" + maxcountToken;
		UpdateContentSize();
	}
	
	public void UpdateCountTokenSafe(int countToken)
	{
		if (!isSafe)
		{
			return;
		}
		this.countToken = countToken;
		CountToken.text = countToken + "/" + maxcountToken;
		UpdateContentSize();
	}
	
	public void UpdateCountTokenAnimated(int countToken, int countDiff, Action callback)
	{
		isSafe = false;
		if (isSlidingDown)
		{
			StartCoroutine(PullSlidingPanelDown(countToken, countDiff, callback));
		}
		else
		{
			PlayTokenAnimation(countToken, countDiff, callback);
		}
	}
	
	/// <summary>
	/// Slides the panel forward and waits 1.5 times the tween duration before counting. When the
	/// gain fade finishes, the panel slides back after a 2 second delay. Once that reverse
	/// finishes, the callback runs after another 1.5 durations.
	/// </summary>
	private IEnumerator PullSlidingPanelDown(int countToken, int countDiff, Action callback)
	{
		var tween = GetComponent<TweenPosition>();
		// The slide up of an earlier gain left its delay and finish handler on the tween.
		tween.delay = 0;
		tween.onFinished = null;
		tween.Reset();
		tween.Play(true);
		yield return new WaitForSeconds(tween.duration * 1.5f);
		PlayTokenAnimation(countToken, countDiff, () => 
		{ 
			tween.delay = 2; 
			tween.onFinished = t => StartCoroutine(PushSlidingPanelUp(callback, tween.duration * 1.5f)); 
			tween.Play(false); 
		});
	}
	
	private IEnumerator PushSlidingPanelUp(Action callback, float delay)
	{
		yield return new WaitForSeconds(delay);
		callback();
	}
	
	public void BuyMoreClicked()
	{
		if (PurchaseManager.Instance.isManagerReady || GameGlobals.blockShop)
		{
			StoreScreen.InvokeStore(Application.loadedLevelName);
		}
		else
		{
			PopupManager.Instance.ShowPopup<LoadingPopup>();
			StartCoroutine(CheckStore());
		}
	}
	
	/// <summary>
	/// Polls purchase readiness every frame for up to 5 seconds. The loading popup is hidden either
	/// way, and the store opens only if the manager became ready.
	/// </summary>
	private IEnumerator CheckStore()
	{
		checkStartTime = Time.time;
		while (Time.time - checkStartTime < 5)
		{
			if (PurchaseManager.Instance.isManagerReady)
			{
				break;
			}
			yield return new WaitForEndOfFrame();
		}
		PopupManager.Instance.GetPopup<LoadingPopup>().Hide();
		if (PurchaseManager.Instance.isManagerReady)
		{
			StoreScreen.InvokeStore(Application.loadedLevelName);
		}
		else
		{
			PopupManager.Instance.ShowNativePopup(Globals.Helpers.LocalizePattern("IDS_TXT_POPUP_TOURNAMENT_DISCONNECTED_TITLE"), Globals.Helpers.LocalizePattern("IDS_TXT_POPUP_SHOP_NOT_AVAILABLE"));
		}
	}
	
	/// <summary>
	/// Keeps the label at scale 50 until its relative width reaches 3.2, then shrinks it in
	/// proportion. A width of 6.4 gives a scale of 25.
	/// </summary>
	private void UpdateContentSize()
	{
		var label = CountToken;

		float maxWidth = 3.2f;

		var justSize = new Vector3(50f, 50f, 1f);
		if (label.relativeSize.x < maxWidth)
		{
			CountToken.transform.localScale = justSize;
		}
		else
		{
			CountToken.transform.localScale = justSize * (maxWidth / label.relativeSize.x);
		}
	}
	
	public void PlayTokenAnimation(int count, int change, Action callback)
	{
		tokenGain.GetComponents<UITweener>().Each(x => x.Reset());
		StartCoroutine(HandleAnimation(count, change, callback));
	}
	
	private IEnumerator HandleAnimation(int totalCount, int change, Action callback)
	{
		if (TimerToken != null)
		{
			TimerToken.gameObject.SetActive(false);
		}
		
		// A change of zero is shown as "-0".
		tokenGain.text = (change > 0 ? "+" : "-") + Math.Abs(change);
		tokenGain.GetComponent<TweenScale>().Play(true);
		tokenIcon.Reset();
		tokenIcon.Play(true);
		tokenGain.GetComponent<TweenAlpha>().Play(true);
		// The callback is tied to the fade ending, not to the counter reaching its target, so it
		// can run before isSafe is restored.
		tokenGain.GetComponent<TweenAlpha>().onFinished = x =>
		{
			if(callback != null) callback();
		};

		if (SoundsManager.Instance.isSoundOn)
		{
			if (change > 0)
			{
				AudioSource.PlayClipAtPoint(addTokensSound, Vector3.zero);
			}
			else if (change < 0)
			{
				AudioSource.PlayClipAtPoint(removeTokensSound, Vector3.zero);
			}
		}

		int start = totalCount - change;

		// Each frame moves 9% of the remaining distance, at least one step in the direction of
		// change, and is clamped so it cannot overshoot. For a gain from 0 to 100 the steps are 9,
		// then 8, and they shrink to single units near the end. A zero change skips the loop.
		while (start != totalCount)
		{
			int gain = (int)((totalCount - start) * 0.09f);
			if (change > 0)
			{
				gain = Math.Max(gain, 1);
			}
			else
			{
				gain = Math.Min(gain, -1);
			}
			start += gain;
			
			if (change > 0) 
			{
				start = Math.Min(start, totalCount);
			} 
			else
			{
				start = Math.Max(start, totalCount);
			}
			
			UpdateCountToken(start);
			yield return null;
		}
		if (TimerToken != null)
		{
			TimerToken.gameObject.SetActive(true);
		}
		
		isSafe = true;
	}
	
	public bool IsInPopup()
	{
		return findClosestAncestor<Camera>().tag == "PopupCamera";
	}
	
	/// <summary>
	/// The search starts at the parent, so a component on this object itself is never returned.
	/// </summary>
	private T findClosestAncestor<T>() where T : Component
	{
		var t = transform.parent;
		while (t != null)
		{
			if (t.GetComponent<T>() != null)
			{
				return t.GetComponent<T>();
			}
			t = t.parent;
		}
		return null;
	}
	
	/// <summary>
	/// Adds a new tween component each time it is called, set to 0.3 seconds with ease-in.
	/// </summary>
	private T PrepareTween<T>(GameObject gameObject) where T : UITweener
	{
		var tween = gameObject.AddComponent<T>();
		tween.duration = 0.3f;
		tween.method = UITweener.Method.EaseIn;
		return tween;
	}
}
