/*
 * Builds a leaderboard entry's profile from a hashtable. The level is derived from experience
 * through ParametersManager, and GameGlobals.defaultPicture replaces a null or empty picture.
 */
using System;
using System.Collections;

using Assets.Scripts.Common;
using Assets.Scripts.Tools;
using Assets.Scripts.GamePlay;

namespace Assets.Scripts.Network.Entities
{
	public class LeaderboardProfileEntity
	{
		public int Level;
		public int Experience;
		public string Picture;

		/// <summary>
		/// Creates an instance of LeaderboardEntity from its hashtable representation
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static LeaderboardProfileEntity CreateLeaderboardProfileEntity(Hashtable data)
		{
			try
			{
				LeaderboardProfileEntity ret = new LeaderboardProfileEntity();
				
				// Experience arrives as text and is parsed with Int32.Parse. A non-numeric or
				// empty value throws, and the catch returns an entity with Level 0 and a null
				// Picture.
				ret.Experience = Int32.Parse(ServiceManager.Instance.DecodeString(data, "Experience"));
				ret.Picture = ServiceManager.Instance.DecodeString(data, "Picture");
                ret.Level = ParametersManager.Instance.getLevelBasedOnExperience(ret.Experience);
				
				if (string.IsNullOrEmpty(ret.Picture))
				{
					ret.Picture = GameGlobals.defaultPicture;
				}

				return ret;
			}
			catch(Exception e)
			{
				Utils.Log(e.Message);
				return new LeaderboardProfileEntity();
			}
		}
	}
}
