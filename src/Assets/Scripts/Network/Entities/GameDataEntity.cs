/*
 * Turns the game-configuration hashtable into lookup tables. Every top-level key except "Levels"
 * is copied, undecoded, into Parameters. Each entry of the "Levels" list then adds its experience
 * threshold and its currency reward, both keyed by level number. If anything fails, the result is
 * an empty instance whose three dictionaries are null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Assets.Scripts.Tools;

namespace Assets.Scripts.Network.Entities
{
	public class GameDataEntity
	{	
		public Dictionary<string, object> Parameters;
		public Dictionary<int, int> LevelExpRequired;
		public Dictionary<int, int> LevelRewardTokens;
		
		/// <summary>
		/// Creates an instance of GameDataEntity from its hashtable representation
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static GameDataEntity CreateGameDataEntity(Hashtable data)
		{
			try
			{
                GameDataEntity ret = new GameDataEntity();
				
			    ret.Parameters = new Dictionary<string, object>();
				ret.LevelExpRequired = new Dictionary<int, int>();
				ret.LevelRewardTokens = new Dictionary<int, int>();
				foreach (var item in data.Keys)
				{
                    if (item.ToString() != "Levels")
                   {
                       ret.Parameters.Add(item.ToString(), data[item]);
                   }
				}
				// If "Levels" is missing or is not a list, levelList is null, so reading Count
				// throws and the catch returns an empty instance.
				ArrayList levelList = data["Levels"] as ArrayList;

               for (int i = 0; i < levelList.Count; i++)
                {
                    int LevelNumber = ServiceManager.Instance.DecodeInteger((levelList[i] as Hashtable), "Number");
                    int expRequired = ServiceManager.Instance.DecodeInteger((levelList[i] as Hashtable), "ExperienceRequired");
                    int tokenReward = 0;
                    // The reward stays 0 unless the level has a "Reward" table that contains
                    // "Currency". The amount is read from Currency's "0" key.
                    if ((levelList[i] as Hashtable).ContainsKey("Reward") && ((levelList[i] as Hashtable)["Reward"] as Hashtable).ContainsKey("Currency"))
                    {
                        tokenReward = ServiceManager.Instance.DecodeInteger(((levelList[i] as Hashtable)["Reward"] as Hashtable)["Currency"] as Hashtable, "0");                        
                    }
                    // A repeated level number makes Dictionary.Add throw, which discards the whole
                    // result, not just that level.
                    ret.LevelExpRequired.Add(LevelNumber, expRequired);
                    ret.LevelRewardTokens.Add(LevelNumber, tokenReward);
                  }
				return ret;
			}
			catch(Exception e)
			{
				Utils.Log(e.Message);
				return new GameDataEntity();
			}
		}
	}
}
