/*
 * Shows an interstitial ad image after sending an analytics tag and running onDisplay; AdClicked
 * runs the stored click callback, then closes through No.
 */
using UnityEngine;
using System;

public class AdvertisingPopup : BasePopup
{
	public UITexture texture;
	
	Action onAdClickCallback;

	public void FillUp(Texture texture, Action onDisplay, Action onAdClick)
	{
		ATInternet.Instance.HitTag("Interstitiel", null, null, null, null);

		onAdClickCallback = onAdClick;
		onDisplay();
		this.texture.mainTexture = texture;
	}
	
	public void AdClicked()
	{
		onAdClickCallback();
		No();
	}
}
