/*
 * Shows the current player's name, rank, experience text, a two-colour experience bar and avatar
 * picture. Start writes the name and rank, then SetExpFromProfile sets the bar's fillAmount, and
 * only then does HandleDoubleColorMask split the bar between two clipped panels using that value.
 * The avatar texture arrives later through the LoadAvatar callback.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Avatars;
using Assets.Scripts.GamePlay.Globals;
using UnityEngine;

public class ProfileWidget : MonoBehaviour
{
	public UIPanel MaskedPanel;
	
	public UIPanel UnMaskedPanel;
	
	public UISprite Progress;
	
	public UILabel PlayerName;
	
	public UILabel PlayerLevel;
	
	public List<UILabel> PlayerExperience;
	
	public UITexture PlayerPicture;
	
	private void Start()
	{
		var pp = GameGlobals.playerProfile;
		PlayerName.text = pp.PlayerInfo.Name;
		PlayerLevel.text = pp.Rank.ToString();
		
		SetExpFromProfile();
		ReloadAvatar();
	}
	
	public void ReloadAvatar()
	{
		GameGlobals.playerProfile.PlayerInfo.LoadAvatar(this, delegate(Texture x)
		{
			PlayerPicture.mainTexture = x;
		}, ProfileManager.Instance.GetPictureName());
	}
	
	/// <summary>
	/// Gives MaskedPanel the filled segment and UnMaskedPanel the remainder, centring each clip on
	/// its own segment. For a length of 100 and fillAmount 0.25: widths 25.01 and 75.01, centres
	/// -37.495 and 12.515.
	/// </summary>
	private void HandleDoubleColorMask()
	{
		var progressLength = Progress.transform.localScale.x * 2.22f;
		var firstLength = Progress.fillAmount * progressLength;
		var secondLength = progressLength - firstLength;
		
		firstLength += 0.01f;
		secondLength += 0.01f;
		
		MaskedPanel.clipRange = new Vector4(firstLength / 2 - progressLength / 2, 0, firstLength, 100);
		UnMaskedPanel.clipRange = new Vector4(firstLength + secondLength / 2 - progressLength / 2, 0, secondLength, 100);
	}
	
	public void SetExpFromProfile()
	{
		PlayerLevel.text = ProfileManager.Instance.GetRank.ToString();
		bool full = false;
		for (int iex = 0; iex < PlayerExperience.Count; iex++)
		{
			// A result of -1 for the next rank is treated as maximum level, and every label gets
			// the same text.
			if (ParametersManager.Instance.getExperienceRequiredOnLevel(ProfileManager.Instance.GetRank + 1) != -1)
			{
				PlayerExperience[iex].text = ProfileManager.Instance.GetExp + "/" +
					ParametersManager.Instance.getExperienceRequiredOnLevel(ProfileManager.Instance.GetRank + 1);
			}
			else
			{
				PlayerExperience[iex].text = "LEVEL MAX";
				full = true;
			}
		}
		
		// full is set only inside the loop, so with no labels the ratio branch always runs.
		if (full)
		{
			Progress.fillAmount = 1;
		}
		else
		{
			int start = ParametersManager.Instance.getExperienceRequiredOnLevel(ProfileManager.Instance.GetRank);
			int end = ParametersManager.Instance.getExperienceRequiredOnLevel(ProfileManager.Instance.GetRank + 1);
			
			// Measures progress within the current rank. For a rank starting at 100, a next rank
			// at 250 and an experience of 175, the result is 75/150 = 0.5.
			var amount = (float)(ProfileManager.Instance.GetExp - start) / (end - start);
			Progress.fillAmount = amount; 
		}

		HandleDoubleColorMask();
	}
	
	public void AvatarPressed()
	{
		ScreenFlowManager.LoadLevel("MenuAvatar");
	}
}
