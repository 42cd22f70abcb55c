/*
 * Builds the player's profile from a hashtable, covering name, picture, level derived from
 * experience, token balance, points, answer statistics and the last coin-increment string. It
 * replaces a placeholder name with a localized guest name and an empty picture with a default one.
 * It takes the account ID from the current session when one exists. Any failure is logged and
 * returns an empty profile.
 */
using System;
using System.Collections;
using System.Globalization;

using Assets.Scripts.Common;
using Assets.Scripts.Tools;
using Assets.Scripts.GamePlay;

namespace Assets.Scripts.Network.Entities
{
	public class ProfileDataEntity
	{
		public int Level;
		public int Experience;
		public int Tokens;
		public int Points;
		public int TotalAnswersCorrect;
		public int TotalAnswersWrong;
		public float TotalTimeAnsweringQuestionsSeconds;
		public string Name;
		public string Picture;
		public string AccountID;
        public string LastCoinIncremental;
		
		/// <summary>
		/// Creates an instance of ProfileDataEntity from its hashtable representation
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static ProfileDataEntity CreateProfileDataEntity(Hashtable data)
		{
			try
			{
				ProfileDataEntity ret = new ProfileDataEntity();

				ret.Name = ServiceManager.Instance.DecodeString(data, "PlayerName");
                // Only this exact placeholder string is swapped for the localized guest-account
                // label; any other name is kept as sent.
                if (ret.Name =="$InitialHarryGuestName$"){
                     ret.Name=Localization.instance.Get("IDS_BTN_MENU_MAIN_GUESTACCOUNTNAME");
                }
                ret.Picture = ServiceManager.Instance.DecodeString(data, "Picture");
				if (string.IsNullOrEmpty(ret.Picture))
				{
					ret.Picture = GameGlobals.defaultPicture;
				}
				ret.Experience = ServiceManager.Instance.DecodeInteger(data, "Experience");
                // The level is derived from Experience, so it must be computed after the line
                // above has set Experience.
                ret.Level = ParametersManager.Instance.getLevelBasedOnExperience(ret.Experience);
				// Tokens come from the "quantity" key of the first element of the "Money" list. A
				// missing or empty list throws, and the whole profile falls back to an empty
				// instance.
				ret.Tokens = ServiceManager.Instance.DecodeInteger((data["Money"] as ArrayList)[0] as Hashtable, "quantity");
                
                ret.Points = ServiceManager.Instance.DecodeInteger(data, "Points");
				ret.TotalAnswersCorrect = ServiceManager.Instance.DecodeInteger(data, "TotalAnswersCorrect");
				ret.TotalAnswersWrong = ServiceManager.Instance.DecodeInteger(data, "TotalAnswersWrong");
				// The server writes a decimal point, whatever the device's locale.
				ret.TotalTimeAnsweringQuestionsSeconds = float.Parse(ServiceManager.Instance.DecodeString(data, "TotalTimeAnsweringQuestionsSeconds"), CultureInfo.InvariantCulture);
				ret.LastCoinIncremental = ServiceManager.Instance.DecodeString(data,"LastCoinIncrementDateTime");

                // When a session exists, its AccountID is used even if the data carries one.
                // Without a session, the data's AccountID is used only if the key is present;
                // otherwise AccountID stays null.
                if (ServiceManager.Instance.CurrentSession != null)
                {
                    ret.AccountID = ServiceManager.Instance.CurrentSession.AccountID;
                }
                else if (data.ContainsKey("AccountID"))
                {
                    ret.AccountID = ServiceManager.Instance.DecodeString(data, "AccountID");
                }

                return ret;
			}
			catch(Exception e)
			{
				Utils.Log(e.Message);
				return new ProfileDataEntity();
			}
		}
	}
}
