/*
 * Copies a server Achievement into an engine IAchievementDescription once, at creation; the
 * factory fills private fields that read-only getters expose afterwards, so later changes to the
 * Achievement do not reach it.
 */
using UnityEngine.SocialPlatforms;

/// <summary>
/// A server achievement's texts seen through the engine's IAchievementDescription. The id is the
/// achievement code, as in SocialAchievement, so the two can be matched.
/// </summary>
public class SocialAchievementDescription : IAchievementDescription
{
    public static IAchievementDescription PlayliveAchievementToIAchievementDescription(Achievement achievement)
    {
        SocialAchievementDescription result = new SocialAchievementDescription();
        result.id = achievement.AchievementCode;
        result._title = achievement.Title;
        // DescriptionAfter is the text shown once the achievement is earned; DescriptionBefore is
        // the text shown until then.
        result._achievedDescription = achievement.DescriptionAfter;
        result._unachievedDescription = achievement.DescriptionBefore;
        result._hidden = achievement.IsHidden;
        // The achievement's Value becomes the engine's point count.
        result._points = achievement.Value;
        return result;
    }

    private string _title;
    private string _achievedDescription;
    private string _unachievedDescription;
    private bool _hidden;
    private int _points;

    /// <summary>
    /// Unlike the other members, id keeps a public setter, so callers can change it after creation.
    /// </summary>
    public string id { get; set; }

    public string title
    {
        get { return _title; }
    }

    public string achievedDescription
    {
        get { return _achievedDescription; }
    }

    public string unachievedDescription
    {
        get { return _unachievedDescription; }
    }

    public bool hidden
    {
        get { return _hidden; }
    }

    public int points
    {
        get { return _points; }
    }
}
