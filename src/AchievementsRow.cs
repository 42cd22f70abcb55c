/*
 * Sets up one achievement row under the list panel: it positions the row by slot index, tints it
 * and swaps its background for locked or unlocked, and fills its text.
 */
using UnityEngine;
using Assets.Scripts.Tools;

public class AchievementsRow : MonoBehaviour {

    public UISprite background;
    public UISprite token;
    public UISprite tokenFace;
    public UILabel pts;
    public UILabel points;
    public UILabel title;
    public UILabel description1;
    public UISprite newUnviewed;

    void Start () {
	}

    public void Init(UIPanel parentPanel, int slot, Achievement achievement)
    {

        // An id still in the unviewed set counts as unlocked and also shows the new badge, even
        // when the Achievement itself is not flagged unlocked.
        bool freshlyUnlocked = SocialClass.Instance.unviewedAchieves.Contains(achievement.AchievementID) == true;
        bool finallyUnlocked = (achievement.IsUnlocked || freshlyUnlocked);

        background.panel = parentPanel;
        transform.parent = parentPanel.transform;
        // Rows stack downward 270 units apart; for example, slot 3 sits at y -810.
        transform.localPosition = new Vector3(0, slot*-270, 0);


        tokenFace.gameObject.SetActive(finallyUnlocked);

        // Locked rows use this light blue tint; unlocked rows are white.
        Color lockedColor = new Color(175 / 255f, 185 / 255f, 1);

        token.color = finallyUnlocked ? Color.white : lockedColor;
        pts.color = finallyUnlocked ? Color.white : lockedColor;
        points.color = finallyUnlocked ? Color.white : lockedColor;
        title.color = finallyUnlocked ? Color.white : lockedColor;
        description1.color = finallyUnlocked ? Color.white : lockedColor;


        background.spriteName = finallyUnlocked
            ? "achievements_03"
            : "achievements_06";

        // Titles containing this text get its leading '?' replaced by the Œ character.
        achievement.Title = achievement.Title.Replace("?il de lynx", 'Œ' + "il de lynx");


        points.text = achievement.Value.ToString();
        title.text = achievement.Title;
        description1.text = finallyUnlocked ? achievement.DescriptionAfter : achievement.DescriptionBefore;

        newUnviewed.gameObject.SetActive(freshlyUnlocked);

        // The points text is set above, but both points labels are then hidden.
        points.gameObject.SetActive(false);
        pts.gameObject.SetActive(false);

	}

	void Update () {
	
	}
}
