/*
 * Drives one player's row on a scoreboard, showing the name, position badge, points, picture and a
 * floating points popup. SetUp binds a PlayerInfo and may run before Start, so both call
 * InitReferences, which caches the child widgets once. Start then fills the row and loads the
 * picture. Answered tints the badge for each answer and launches the popup, and ChangePosition
 * slides the row to a new slot.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Avatars;
using Assets.Scripts.GamePlay.Globals;
using UnityEngine;

public class Avatar : MonoBehaviour
{
    /// <summary>
    /// These are the badge colours indexed by PlayerInfo.ColorAvatar, so that value must be 0 to 3.
    /// </summary>
    static Avatar()
    {
        var list = new List<Color>();

        list.Add(new Color(248 / 255.0f, 161 / 255.0f, 0 / 255.0f));
        list.Add(new Color(228 / 255.0f, 30 / 255.0f, 172 / 255.0f));
        list.Add(new Color(152 / 255.0f, 53 / 255.0f, 255 / 255.0f));
        list.Add(new Color(0 / 255.0f, 160 / 255.0f, 211 / 255.0f));

        constColors = list;
    }

    private static List<Color> constColors;

    private UISprite PositionPlayer;
    private Transform PlayerHighlight;

    private UILabel NamePlayer;

    private UILabel PointsPlayer;

    private UILabel PointsPlayerConst;

    private UITexture PicturePlayer;

    private UITweener[] animationTweens;

    private TweenPosition tweenPosition;

    [HideInInspector]
    public int Rank;

    public PlayerInfo Player { get; private set; }

	/// <summary>
	/// No answer restores the player's own colour, true shows green and false shows red; the popup
	/// plays only for a positive point count.
	/// </summary>
	public void Answered(bool? correct = null, int? points = null)
	{
		#region switch color stuffs

		if (correct.HasValue == false)
		{
			this.PositionPlayer.color = Avatar.constColors[this.Player.ColorAvatar];
		}
		else if (correct.Value)
		{
			this.PositionPlayer.color = new Color(112.0f / 255.0f, 224.0f / 255.0f, 18.0f / 255.0f);
		}
		else
		{
			this.PositionPlayer.color = new Color(255.0f / 255.0f, 21.0f / 255.0f, 24.0f / 255.0f);
		}

		#endregion

		if (points.HasValue && points > 0)
		{
			this.LaunchAnimation(points.Value, 0);
		}
    }

	/// <summary>
	/// Needs a pointsAnim child, because animationTweens is only filled when one exists; the first
	/// tween's label shows the gain, so 25 becomes +25, and its scale is set to 0.01 after the
	/// tweens begin.
	/// </summary>
	void LaunchAnimation(int points, int time)
	{
		animationTweens[0].GetComponent<UILabel>().text = "+" + points;
		ShuffleList.Each(animationTweens, x => x.Reset());

		UITweener.Begin<TweenScale>(transform.FindChild("pointsAnim").gameObject, 1.0f);
		UITweener.Begin<TweenAlpha>(transform.FindChild("pointsAnim").gameObject, 0.5f);
		TweenRotation tweenr = UITweener.Begin<TweenRotation>(transform.FindChild("pointsAnim").gameObject, 0.5f);

		animationTweens[0].gameObject.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
	}

    void InitReferences()
    {
        // PointsPlayer doubles as the done flag: once it has been found, later calls return at
        // once.
        if (this.PointsPlayer != null) return;
        this.PositionPlayer = this.GetComponentInChildren<UISprite>();
        this.PicturePlayer = this.GetComponentInChildren<UITexture>();

        this.NamePlayer = this.transform.FindChild("Name").GetComponent<UILabel>();

        this.PointsPlayer = this.GetComponentsInChildren<UILabel>().First(x => x.name == "points");

        this.PlayerHighlight = this.transform.FindChild("PlayerHighlight");

        // pointsConst is optional; without it the field stays null and DisplayRoundStats skips
        // positioning it.
        bool label = this.GetComponentsInChildren<UILabel>().Any(x => x.name == "pointsConst");

        this.PointsPlayerConst = label ? this.GetComponentsInChildren<UILabel>().First(x => x.name == "pointsConst") : null;

        if(this.transform.FindChild("pointsAnim")!= null)
			animationTweens = this.transform.FindChild("pointsAnim").GetComponents<UITweener>() ;
    }

    void Start()
    {
        this.InitReferences();
        this.tweenPosition = this.GetComponent<TweenPosition>();

        this.PositionPlayer.spriteName = "p" + (Rank);
        this.NamePlayer.text = this.Player.Name;

        if (this.PlayerHighlight != null)
        {
            // The highlight, and the profile-based picture below, depend on name equality with the
            // local profile, so two players sharing a name both match.
            this.PlayerHighlight.gameObject.SetActive(this.Player.Name == GameGlobals.playerProfile.PlayerInfo.Name);
		}

        this.PositionPlayer.color = constColors[this.Player.ColorAvatar];

        this.PointsPlayer.text = Player.Points + string.Empty;

        bool myPlayer = GameGlobals.playerProfile.PlayerInfo.Name == this.Player.Name;
        if (myPlayer)
        {
            // this guy
            Debug.Log("SETTING PLAYER TEX " + ProfileManager.Instance.GetPictureName());

            GameGlobals.playerProfile.PlayerInfo.LoadAvatar(this, delegate(Texture x)
            {
                Debug.Log("SETTING TEXTURE " + x);
                this.PicturePlayer.mainTexture = x;
            }, ProfileManager.Instance.GetPictureName());
        }
        else
             LoadAvatar(this.Player.textureName);
    }

    public void SetUp(PlayerInfo pl, bool zeroPoints = true)
    {
        this.InitReferences();
        this.Player = pl;
        // The PlayerInfo is shared rather than copied, so zeroing here changes Points for every
        // holder of that object; passing false keeps the current value.
        this.Player.Points = zeroPoints ? 0 : pl.Points;

        this.DisplayRoundStats();
    }

    public void DisplayRoundStats()
    {
        this.PointsPlayer.text = this.Player.Points.ToString();

        if (this.PointsPlayerConst != null)
            this.PointsPlayerConst.transform.localPosition = new Vector3(85 * (PointsPlayer.relativeSize.x + 0.6f), this.PointsPlayerConst.transform.localPosition.y, this.PointsPlayerConst.transform.localPosition.z);
    }

    public void ChangePosition(int position)
    {
        this.tweenPosition.from = this.transform.localPosition;
        // Slots are 90 units apart from the top, so position 1 goes to y 0 and position 3 to y
        // -180; the slide starts from wherever the row is now.
        this.tweenPosition.to = new Vector3(0, -90 * (position - 1), 0);
        this.tweenPosition.Reset();

        this.PositionPlayer.spriteName = "p" + position;

        this.tweenPosition.Play(true);
    }

    public void LoadAvatar(string textureName)
    {
        this.StartCoroutine(this.LoadTexture(textureName));
    }

    IEnumerator LoadTexture(string textureName)
    {
        var newpath = GameGlobals.AvatarsSavePath + "/" + textureName;
        var wwwLoader = new WWW("file:///" + newpath);
        yield return wwwLoader;

        if (wwwLoader.error == null)
        {
            this.PicturePlayer.mainTexture = wwwLoader.texture;
        }
        else
        {
            // On a load error the name is looked up under Resources/Avatars, and if nothing is
            // found there the texture becomes null.
            this.PicturePlayer.mainTexture = Resources.Load("Avatars/" + textureName) as Texture;
        }

        yield break;
    }
}
