using UnityEngine.SocialPlatforms;

/// <summary>
/// A server achievement's progress seen through the engine's IAchievement. The id is the
/// achievement code (e.g. HARRY_ACHI_01), the key the game unlocks and stores achievements by.
/// </summary>
public class SocialAchievement : IAchievement
{
    public static IAchievement PlayliveAchievementToIAchievement(Achievement achievement)
    {
        SocialAchievement result = new SocialAchievement();
        result.id = achievement.AchievementCode;
        result.percentCompleted = achievement.IsUnlocked ? 100.0 : 0.0;
        result._hidden = achievement.IsHidden;
        return result;
    }

    private bool _hidden;

    public string id { get; set; }

    public double percentCompleted { get; set; }

    public bool completed
    {
        get { return percentCompleted >= 100.0; }
    }

    public bool hidden
    {
        get { return _hidden; }
    }
}
