/*
 * Keeps achievement progress, unlocked flags and prerequisite lists in the ES save file, each
 * under a tagged key made of the prefix, a kind ("CHARGE_", "UNLOCKED_" or "PREREQUISITES_") and
 * the achievement key. IncrementProgress adds to a stored charge and turns it into a percentage of
 * a per-key maximum. At 100 or more it hands off to InstantUnlockAchievement, which stores the
 * flag, reports 100 to SocialClass and deletes the charge. AddPrerequisite collects named
 * prerequisites and unlocks once hasAllPrerequisites accepts the set. The lazily created single
 * instance holds only the prefix; all state lives in the file.
 */
using UnityEngine;
using System.Collections.Generic;
public class AchievementsProgressManager
{
    private readonly string prefix = "achievements.txt?tag=";

    private static AchievementsProgressManager _instance;
    private AchievementsProgressManager() { }

    public static AchievementsProgressManager Instance
    {
        get {
            if (_instance == null)
                _instance = new AchievementsProgressManager ();
            return _instance;
        }
    }

    public bool IsUnlocked(string key){ 
        return ES.Exists(prefix + "UNLOCKED_" + key);
    }

	/// <summary>
	/// Every tagged key shares this one file, so deleting it clears all charges, flags and
	/// prerequisite lists at once.
	/// </summary>
	public void ClearData(){
		ES.Delete("achievements.txt");
	}
	
    public void InstantUnlockAchievement(string key)
    {
        // The flag is saved before reporting, and the empty delegate ignores the report's result,
        // so the unlock stands even if reporting fails.
        ES.Save(prefix + "UNLOCKED_" + key , true);

        SocialClass.Instance.ReportProgress (key , 100 , delegate(bool result) {
			
		});
		
        // With the charge gone, a later GetProgress on this key loads the default 0.
        ES.Delete(prefix + "CHARGE_" + key);
    }

    /// <summary>
    /// Saves the incremented charge, then returns it as a percent of the key's maximum. Example:
    /// HARRY_ACHI_02 at 149 plus 1 gives 150, and 100 * 150 / 150.0 = 100. Unlisted keys,
    /// HARRY_ACHI_05 among them, keep a maximum of 1.0 here, so a charge of 1 gives 100.
    /// </summary>
    private double CalculateProgress(string key , int increase){
        int charge = ES.Load<int> (prefix + "CHARGE_" + key , 0) + increase; 
        ES.Save (prefix + "CHARGE_" + key , charge);
        double _max = 1.0;
        if (key == "HARRY_ACHI_01") {
            _max = 10.0;
        }
        if (key == "HARRY_ACHI_02") {
            _max = 150.0;
        }
        if (key == "HARRY_ACHI_03") {
            _max = 300.0;
        }
        if (key == "HARRY_ACHI_04") {
            _max= 1000.0;
        }
        if (key == "HARRY_ACHI_06") {
            _max = 100.0;
        }
        if (key == "HARRY_ACHI_07") {
            _max = 1000.0;
        }
        if (key == "HARRY_ACHI_08") {
            _max = 10000.0;
        }
        return 100 * charge / _max;
    }
	
    /// <summary>
    /// Reads the charge without saving it. For HARRY_ACHI_05, 1.0/2 is 0.5, so a charge of 1
    /// reports 200.
    /// </summary>
    public double GetProgress(string key){
        int charge  = ES.Load<int> (prefix + "CHARGE_" + key, 0);
        double _max = 1.0;
        switch (key) {
		case "HARRY_ACHI_01":
			_max = 10.0;
			break;
		case "HARRY_ACHI_02":
			_max = 150.0;
			break;
		case "HARRY_ACHI_03":
			_max = 300.0;
			break;
		case "HARRY_ACHI_04":
			_max = 1000;
			break;
		case "HARRY_ACHI_05":
			_max = 1.0/2;
			break;
		case "HARRY_ACHI_06":
			_max = 100;
			break;
		case "HARRY_ACHI_07":
			_max = 1000;
			break;
		case "HARRY_ACHI_08":
			_max = 10000.0;
			break;
		}
        return 100 * charge / _max;
    }

    public void IncrementProgress (string key , int increase = 1)
    {
        // The charge is saved before the unlocked check, so increments on an already unlocked key
        // still add to its stored charge.
        double newProgress = CalculateProgress(key , increase );
        if (IsUnlocked(key))
            return;

        Debug.Log( "ACHIEVEMENT PROGRESS: " + key + " - " + newProgress );
        if( newProgress >= 100 )
            Debug.Log( "ACHIEVEMENT UNLOCKED: " + newProgress );
        if (newProgress >= 100) {
            InstantUnlockAchievement (key);
		}
    }

    public void AddPrerequisite(string key , string prerequisite){
        List<string> currentList = ES.LoadList<string> (prefix + "PREREQUISITES_" + key);
        // A repeated prerequisite is ignored, so the list holds each name once.
        if ( ! currentList.Contains(prerequisite) )
            currentList.Add (prerequisite);
        Debug.Log("CURRENT PREREQUISITES OF " + key + "  - " + currentList.ToStringArray());
        ES.SaveList (prefix + "PREREQUISITES_" + key , currentList);


        if( hasAllPrerequisites(key , currentList )  &&  ! IsUnlocked(key))
            InstantUnlockAchievement(key);
    }

    /// <summary>
    /// Only HARRY_ACHI_12 and HARRY_ACHI_18 can pass; any other key returns false, so
    /// AddPrerequisite never unlocks it. The order of names in the list does not matter.
    /// </summary>
    private bool hasAllPrerequisites(string key , List<string> p){
        if (key == "HARRY_ACHI_12")
        {
            return p.Contains("CLASSIC") && p.Contains("IMAGE") && p.Contains("EMPTY") && p.Contains("INTRUDER");
        }
        if (key == "HARRY_ACHI_18")
        {
            return p.Contains("IMAGE") && p.Contains("EMPTY") && p.Contains("INTRUDER");
        }    
        return false;
    }
}
