/*
 * Drives one animated row of a small leaderboard. Data arrives through SetData and is painted by
 * FillWithData. Swipe lets two rows trade their slots, ranks and array positions. MoveToSlot
 * records CurrentSlot and turns it into an inverted slot index, and UpdatePosition eases the row's
 * y toward that slot each frame until it reports done. MarkPlayer restyles the player's row and
 * collects its score tweens, which GainedScore later plays.
 */
using System;
using Assets.Scripts.GamePlay;
using UnityEngine;

public class MiniLeaderboardRow : MonoBehaviour
{
    [HideInInspector]
    public MiniLeaderboardEntry opponentData;
    public UITexture texture;
    public UILabel playerName;
    public UILabel points;
    public UILabel rank;
    public UILabel rankNumerator;
    public UISprite body;
    private UITweener[] animationTweens;
    /// <summary>
    /// Inverted slot index (3 minus CurrentSlot) whose y UpdatePosition eases toward; only
    /// MoveToSlot changes it.
    /// </summary>
    private int targetSlot;

    private float SlotPosition(int slot)
    {
        // Maps an inverted slot to a local y, 150 apart: slot 0 gives -220 and slot 3 gives 230.
        return slot * 150 - 220;
    }

    public void SetData (MiniLeaderboardEntry miniLeaderboardEntry)
    {
        opponentData = miniLeaderboardEntry;
    }

    public void RefillPoints()
    {
        points.text = opponentData.points.ToString();
    }
    
    public void FillWithData(bool onlyRank = false)
    {
        // A row without data is hidden instead of filled; onlyRank skips points, name and avatar.
        if (opponentData != null)
        {
            gameObject.SetActive(true);
            UpdateRank(opponentData.rank);
            if (!onlyRank)
            {
                points.text = opponentData.points.ToString();
                playerName.text = SafeParseName(opponentData.name, false);
                SetTexture(opponentData.avatar);
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private string SafeParseName(string name, bool user)
    {
        // A null, empty or one specific fixed name is replaced, by the profile name for the user
        // and otherwise by a random bronzeFixNames entry. Integer Random.Range excludes its upper
        // bound, so only indices 0 through Length-3 can be picked.
        if (name == null || name == string.Empty || name == "Invité_Harry")
        {
            if (user)
                return GameGlobals.playerProfile.PlayerInfo.Name;
            return
                TournamentLeaderboardsController.bronzeFixNames[
                    UnityEngine.Random.Range(0, TournamentLeaderboardsController.bronzeFixNames.Length - 2)];
        }
        return name;
    }

    public bool UpdatePosition()
    {
        // The step is proportional to the remaining gap, so the row slows as it nears its target.
        // finished reflects the gap before this frame's step, within 5 units.
        var difference = SlotPosition(targetSlot) - transform.localPosition.y;
        var finished = Math.Abs(difference) < 5;
        transform.position = transform.position + new Vector3(0, Time.deltaTime * difference * 3.5f,0);
        return finished;
    }

    public void CorrectPosition()
    {
        MoveToSlot(CurrentSlot, true);
    }

    public void Swipe(MiniLeaderboardRow swiper)
    {
        // Only CurrentSlot is swapped, not the eased target, so each row keeps heading to its old
        // y until MoveToSlot or CorrectPosition is called.
        int swap = CurrentSlot;
        CurrentSlot = swiper.CurrentSlot;
        swiper.CurrentSlot = swap;

        swap = swiper.opponentData.rank;
        swiper.opponentData.rank = opponentData.rank;
        opponentData.rank = swap;

        UpdateRank(opponentData.rank);
        swiper.UpdateRank(swiper.opponentData.rank);

        swap = opponentData.positionArray;
        opponentData.positionArray = swiper.opponentData.positionArray;
        swiper.opponentData.positionArray = swap;
    }

    public void MarkPlayer()
    {
        name += "###PLAYER###";
        body.panel = transform.parent.GetComponent<UIPanel>();
        body.spriteName = "white_tran_icon_background";
        // animationTweens is only filled here, and only when a pointsAnim child exists;
        // LaunchAnimation reads it, so the score animation depends on this call.
        if (transform.FindChild("pointsAnim") != null)
            animationTweens = transform.FindChild("pointsAnim").GetComponents<UITweener>();
    }

    public void GainedScore(int points, int bonus)
    {
        // A bonus of zero or less stays null, so no second animation is chained.
        int? posBonus = null;
        if (bonus > 0)
            posBonus = bonus;
        LaunchAnimation(points, posBonus, false);
    }

    private void LaunchAnimation(int points, int? bonus, bool showBonus)
    {
        // The label shows the amount, with '+' only for positive values: 5 becomes +5 and -3 stays
        // -3.
        animationTweens[0].GetComponent<UILabel>().text = (points > 0 ? "+" : string.Empty) + points;

        animationTweens.Each(x => x.Reset());

        UITweener.Begin<TweenScale>(transform.FindChild("pointsAnim").gameObject, 0.5f);
        UITweener.Begin<TweenAlpha>(transform.FindChild("pointsAnim").gameObject, 0.25f);
        TweenRotation rotator = UITweener.Begin<TweenRotation>(transform.FindChild("pointsAnim").gameObject, 0.25f);
        animationTweens[0].gameObject.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        // When the rotation ends, a pending bonus replays the animation once with its own amount;
        // the nested call passes null, so the chain stops there.
        rotator.onFinished = (s) =>
        {
            if (bonus != null)
                LaunchAnimation(bonus.Value, null, true);
        };
    }

    public void UpdateRank(int rank)
    {
        opponentData.rank = rank;
        rankNumerator.text = GameGlobals.OrderNumerator(rank);
        this.rank.text = rank.ToString();
        // Scale shrinks by 8 per character: rank 7 gives 80 and rank 123456 gives 40.
        var fontSize = 40 + (6 - this.rank.text.Length) * 8;
        this.rank.transform.localScale = new Vector3(fontSize, fontSize, 1);
    }

    public void SetTexture(string name)
    {
        GameGlobals.LoadAvatar(ServiceManager.Instance.RequestScript, ((tex) =>
        {
            texture.mainTexture = tex;
        }), name);
    }

    private int GetSlotPosition(int index)
    {
        // Inverts the index, so CurrentSlot 0 maps to slot 3, the top y of 230.
        return 3 - index;
    }


    public int CurrentSlot { get; private set; }

    public void IncMoveToSlot(bool instant = false)
    {
        MoveToSlot(CurrentSlot + 1, instant);
    }

    public void MoveToSlot(int position, bool instant = false)
    {
        CurrentSlot = position;
        var targetSlot = GetSlotPosition(position);
        this.targetSlot = targetSlot;
        // With instant the row snaps to the target y; otherwise UpdatePosition eases it there over
        // later frames.
        if (instant)
        {
            var pos = transform.localPosition;
            pos.y = SlotPosition(targetSlot);
            transform.localPosition = pos;
        }
    }
}
