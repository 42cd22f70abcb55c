/*
 * Tracks which combinations of gameplay mode, type and difficulty a player may play, keyed by
 * strings built from enum names. The static constructor creates the single instance and reads each
 * instant-unlock flag from the profile hashtable, so ProfileManager must hold the profile before
 * this class is first touched. Access opens once the player's rank reaches a configured parameter,
 * or once UnlockContent has set the flag and saved it to the profile.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;

public class PlayerUnlockContentManager
{
    public static PlayerUnlockContentManager Instance { get; private set; }

    private Dictionary<string, bool> unlocked = new Dictionary<string, bool>();

    static PlayerUnlockContentManager()
    {
        PlayerUnlockContentManager.Instance = new PlayerUnlockContentManager();

        //in format unlockRank_easy_iqbuster unlockRank_normal_iqbuster etc
        for (int gameType = 0; gameType <= 3; ++gameType)
        {
            for (int diff = 0; diff <= 2; ++diff)
            {
                string parName = "unlockRank_" + ((Difficulty)diff).ToString().ToLower() + "_" +
                                 ((Assets.Scripts.GamePlay.GameplayType)gameType).ToString().ToLower();
                PlayerUnlockContentManager.Instance.unlocked.Add(parName,
                    ServiceManager.Instance.DecodeBool(
                        ProfileManager.Instance.ProfileHashtable,
                        parName));
            }
        }

        for (int diff = 0; diff <= 2; ++diff)
        {
            string parName = "unlockRank_TV_" + ((Difficulty)diff).ToString().ToLower();
            PlayerUnlockContentManager.Instance.unlocked.Add(parName,
                ServiceManager.Instance.DecodeBool(
                    ProfileManager.Instance.ProfileHashtable,
                    parName));
        }
    }

    public bool isUnlocked(GameplayMode mode, GameplayType type, Difficulty diff)
    {
        string prefix = string.Empty;
        if (mode == GameplayMode.Quick)
        {
            prefix = "unlockRank_" + diff.ToString().ToLower() + "_" +
                                 ((Assets.Scripts.GamePlay.GameplayType)type).ToString().ToLower();
        }
        if (mode == GameplayMode.TV)
        {
            prefix = "unlockRank_TV_" + diff.ToString().ToLower();
        }

        // The required rank parameter defaults to 0 when absent, which opens the combination at
        // any rank of 0 or more; only a higher configured rank falls through to the flag check.
        if (ParametersManager.Instance.getInt(prefix, 0) <= GameGlobals.playerProfile.Rank)
            return true;


        // For modes other than Quick and TV the key is empty, and the indexer throws if
        // the rank check above failed.
        if (unlocked[prefix])
            return true;

        return false;
    }

    /// <summary>
    /// The type argument only affects Quick keys; TV keys use difficulty alone.
    /// </summary>
    public int getRequiredRank(GameplayMode mode, Difficulty diff, GameplayType type = GameplayType.Classic)
    {
        string prefix = string.Empty;
        // For Quick mode and the Classic default the key has the shape
        // unlockRank_<difficulty>_classic.
        if (mode == GameplayMode.Quick)
        {
            prefix = "unlockRank_" + diff.ToString().ToLower() + "_" +
                                 ((Assets.Scripts.GamePlay.GameplayType)type).ToString().ToLower();
        }
        if (mode == GameplayMode.TV)
        {
            prefix = "unlockRank_TV_" + diff.ToString().ToLower();
        }

        return ParametersManager.Instance.getInt(prefix, 0);
    }

    /// <summary>
    /// Reads the token price from cost_instantUnlock_ keys shaped like the unlock keys, defaulting
    /// to 0 when the parameter is absent.
    /// </summary>
    public int getRequiredTokenToUnlock(GameplayMode mode, GameplayType type, Difficulty diff)
    {
        string prefix = string.Empty;
        if (mode == GameplayMode.Quick)
        {
            prefix = "cost_instantUnlock_" + diff.ToString().ToLower() + "_" +
                                 ((Assets.Scripts.GamePlay.GameplayType)type).ToString().ToLower();
        }
        if (mode == GameplayMode.TV)
        {
            prefix = "cost_instantUnlock_TV_" + diff.ToString().ToLower();
        }

        return ParametersManager.Instance.getInt(prefix, 0);
    }

    public void UnlockContent(GameplayMode mode, GameplayType type, Difficulty diff)
    {
        string prefix = string.Empty;
        if (mode == GameplayMode.Quick)
        {
            prefix = "unlockRank_" + diff.ToString().ToLower() + "_" +
                                 ((Assets.Scripts.GamePlay.GameplayType)type).ToString().ToLower();
        }
        if (mode == GameplayMode.TV)
        {
            prefix = "unlockRank_TV_" + diff.ToString().ToLower();
        }

        // The in-memory flag is set before saving so that isUnlocked reports true at once; the
        // profile stores the string True under the same key the static constructor decodes.
        unlocked[prefix] = true;
        HandleStats(mode, type, diff);
        ProfileManager.Instance.UpdateProfileKeyValue(new KeyValue(prefix, true.ToString()), null);
    }

    void HandleStats(GameplayMode mode, GameplayType type, Difficulty diff)
    {
        // Logs an analytics event named from the mode, type and difficulty, carrying the player's
        // current rank as Player_Lvl.
        var flurryHash = new Dictionary<string, string>() { { "Player_Lvl", ProfileManager.Instance.GetRank.ToString() } };
        string flurryName = "Quick_Unlock_" + Flurry.GetCurrentGameModePrefix(mode, type, diff);

        Flurry.LogEvent(flurryName, flurryHash);
    }
}
