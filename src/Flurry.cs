/*
 * Static helpers around the FlurryAndroid analytics plugin. Init opens the session and logs at
 * most one daily event, choosing between a logged-in event and a guest event by whether an access
 * token is stored. LogEvent forwards an event name with or without a parameter dictionary. The
 * remaining methods turn Facebook friend counts and the current game mode, type, difficulty and
 * round into short label strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using System.Linq;

public class Flurry : MonoBehaviour
{    	 
	/// <summary>
	/// Must run before LogEvent is used, since it opens the Flurry session that the event calls
	/// report into.
	/// </summary>
	public static void Init()
	{		
		FlurryAndroid.onStartSession("YOUR_FLURRY_API_KEY");
		
		FlurryAndroid.setLogEnabled(true);

		if(PlayerPrefs.GetString("evmeria_access_token", string.Empty)!=string.Empty)
		{
			// The saved value is the day-of-year number as a string, so the event fires again once
			// that number changes. For example, a saved "45" and a launch on day 46 logs the event
			// and saves "46". A launch on day 45 of a later year, with no launch in between,
			// matches and logs nothing.
			if(ES.Load<string>("FLURRY_DAILY_CYMERO_LOGIN", null) != System.DateTime.Now.DayOfYear.ToString())
			{
				ES.Save<string>("FLURRY_DAILY_CYMERO_LOGIN",System.DateTime.Now.DayOfYear.ToString());
				Flurry.LogEvent("CYMERO_Daily");
			}
		}
		else 
		{
			if(ES.Load<string>("FLURRY_DAILY_GUEST", null) != System.DateTime.Now.DayOfYear.ToString())
			{
				ES.Save<string>("FLURRY_DAILY_GUEST",System.DateTime.Now.DayOfYear.ToString());
				Flurry.LogEvent("Guest_Daily");
			}
		}
	}
	
	public static void LogEvent(string eventName, Dictionary<string,string> parameters = null)
	{
		string testString = eventName + " ";
		// parameters check
		if(parameters != null)
		{
			foreach (KeyValuePair<string, string> item in parameters)
			{
				testString += " | " + item.Key + ": " + item.Value;
			}
		}

		// A null dictionary selects the two-argument call. An empty but non-null dictionary still
		// goes through the parameter overload.
		if(parameters==null)
		{
			FlurryAndroid.logEvent(eventName,false); // log without timed event
		}
		else
		{
			FlurryAndroid.logEvent(eventName,parameters,false); // log without timed event
		}
	}

	public static string DiscreteFriendsCount()
	{
		
		bool isFacebookConnect = false;

		isFacebookConnect = FacebookAndroid.isSessionValid ();

		// When the Facebook session is not valid, the result is "FB_Friends_off" whatever the
		// friend list holds.
		if(isFacebookConnect == false)
		{
			return ("FB_Friends_off");
		}

		// Buckets: 0 to 5 friends gives "_5", 6 to 10 gives "_10", and 11 or more gives "_over10".
		// For example, 7 friends returns "FB_Friends_10".
		if(SocialFramework.Instance.friends.Count<=5)
		{
			return ("FB_Friends_5");
		}
		else if(SocialFramework.Instance.friends.Count<=10)
		{
			return ("FB_Friends_10");
		}
		else
			return ("FB_Friends_over10");
	}
	/// <summary>
	/// Scud is reported as "Hard". A type or difficulty that matches no branch stays an empty
	/// string, which gives labels like "Training__Easy". For example, Quick, Picture and Scud give
	/// "Training_Picture_Hard".
	/// </summary>
	public static string GetCurrentGameModePrefix(Assets.Scripts.GamePlay.GameplayMode pmode, Assets.Scripts.GamePlay.GameplayType ptype, Assets.Scripts.GamePlay.Difficulty pdifficulty)
	{
		string gameType = string.Empty;
		
		string gameDifficulty = string.Empty;
		
		//GameplayType.Classic
		if (ptype == GameplayType.Classic)
		{
			
			gameType = "Classic";
		}
		//GameplayType.Picture
		if (ptype == GameplayType.Picture)
		{
			gameType = "Picture";
		}
		//GameplayType.Intruder
		if (ptype == GameplayType.Intruder)
		{
			gameType = "Intruder";
		}
		
		if (ptype == GameplayType.Empty)
		{
			gameType = "Empty";
		}
		
		//Difficulty.Easy
		if (pdifficulty == Difficulty.Easy)
		{
			
			gameDifficulty = "Easy";
		}
		//Difficulty.Normal
		if (pdifficulty == Difficulty.Normal)
		{
			gameDifficulty = "Normal";
		}
		//Difficulty.Hard
		if (pdifficulty == Difficulty.Hard || pdifficulty == Difficulty.Scud)
		{
			gameDifficulty = "Hard";
		}
		
		// TV mode ignores the gameplay type. Any mode other than TV or Quick returns only
		// "Tournament".
		if (pmode == GameplayMode.TV)
		{
			
			return "Classic" + "_" + gameDifficulty;
		}
		else if (pmode == GameplayMode.Quick)
		{
			return "Training" + "_" + gameType + "_" + gameDifficulty; 
		}
		else
		{
			return "Tournament"; 
		}
	}
	
	/// <summary>
	/// Reads the mode, type and difficulty from GameGlobals instead of taking them as parameters.
	/// Every result ends with an underscore so that a suffix can be appended.
	/// </summary>
	public static string GetCurrentGameModePrefix(int round)
	{
		string gameMode = string.Empty;
		
		string gameType = string.Empty;
		
		string gameDifficulty = string.Empty;
		
		//GameplayMode.TV
		if (GameGlobals.currentGameMode == GameplayMode.TV)
		{
			
			gameMode = "Classic";
		}
		//GameplayMode.Quick
		if (GameGlobals.currentGameMode == GameplayMode.Quick)
		{
			gameMode = "Training";
		}
		
		//GameplayType.Classic
		if (GameGlobals.currentGameType == GameplayType.Classic)
		{
			
			gameType = "Classic";
		}
		//GameplayType.Picture
		if (GameGlobals.currentGameType == GameplayType.Picture)
		{
			gameType = "Picture";
		}
		//GameplayType.Intruder
		if (GameGlobals.currentGameType == GameplayType.Intruder)
		{
			gameType = "Intruder";
		}
		
		if (GameGlobals.currentGameType == GameplayType.Empty)
		{
			gameType = "Empty";
		}
		
		//Difficulty.Easy
		if (GameGlobals.currentDifficulty == Difficulty.Easy)
		{
			
			gameDifficulty = "Easy";
		}
		//Difficulty.Normal
		if (GameGlobals.currentDifficulty == Difficulty.Normal)
		{
			gameDifficulty = "Normal";
		}
		//Difficulty.Hard
		if (GameGlobals.currentDifficulty == Difficulty.Hard || GameGlobals.currentDifficulty == Difficulty.Scud)
		{
			gameDifficulty = "Hard";
		}
		
		if (GameGlobals.currentGameMode == GameplayMode.TV)
		{
			
			// For example, TV mode with Normal difficulty in round 3 returns
			// "Classic_Normal_Round3_".
			return gameMode + "_" + gameDifficulty + "_" + "Round" + round + "_";
		}
		else if (GameGlobals.currentGameMode == GameplayMode.Quick)
		{
			return gameMode + "_" + gameType + "_" + gameDifficulty + "_"; 
		}
		else
		{
			// Any other mode ignores the type and difficulty strings and yields, for example,
			// "Tournament_Round2_".
			return "Tournament" + "_" + "Round" + round + "_"; 
		}
	}
}
