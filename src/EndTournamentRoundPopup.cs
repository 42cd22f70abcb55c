/*
 * Shown when a tournament round ends, either as the final results screen or as an offer to buy a
 * bonus round. FillPopup picks the mode and must be called before Start, which reads the mode for
 * the title, loads the bonus cost and fills score and rank from the running tournament. Update
 * then rewrites both descriptions every frame with a countdown. Yes spends the bonus cost to start
 * the next round, or opens the out-of-coins popup.
 */
using System;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay.IngameManagement;
using UnityEngine;
using Assets.Scripts.Network.Entities;
using Assets.Scripts.Common;

public class EndTournamentRoundPopup : BasePopup
{
    #region MonoBehaviour Variables

    public UILabel title;

    public UILabel description1;

    public UILabel description2;

    public UILabel bonusRoundCost;

    int costBonusRound;

    public GameObject ButtonBonus;
    public GameObject ButtonsFinal;

    public GameObject scorePanel;
    public UILabel Score;
    public UILabel Rank;
    public UILabel EndedLabel;

    public UILabel th_label;

    #endregion

    bool isBonusRound;
    /// <summary>
    /// Overwritten in Start before any Update uses it.
    /// </summary>
    TimeSpan timeLeftTournamentEnd = new TimeSpan(5, 34, 25);

    public void FillPopup(bool isBonusRound = false)
    {
        this.isBonusRound = isBonusRound;
        ButtonBonus.SetActive(isBonusRound);
        ButtonsFinal.SetActive(!isBonusRound);
        description1.gameObject.SetActive(!isBonusRound);
        description2.gameObject.SetActive(isBonusRound);
    }

    private void Start()
    {
        timeLeftTournamentEnd = GameGlobals.TournamentTimeLeft;
        costBonusRound = ParametersManager.Instance.getInt("cost_game_tournamentBonus", 0);
        title.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern(isBonusRound ? "IDS_TXT_POST_TOURNAMENT_POPUP_TITLE" : "IDS_TXT_POPUP_TOURNAMENT_DONE_TITLE");

        // These date-based texts are replaced on the first Update by countdown versions of the
        // same patterns.
        description1.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_POPUP_TOURNAMENT_DONE_DESC", NetworkManager.Instance.CurrentlyRunningTournament.EndTime.ToString("dd/MM/yyyy"));
        description2.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_POPUP_TOURNAMENT_BONUS_DONE_DESC", NetworkManager.Instance.CurrentlyRunningTournament.EndTime.ToString("dd/MM/yyyy"));
        EndedLabel.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_POST_TOURNAMENT_POPUP_DATEINFO", NetworkManager.Instance.CurrentlyRunningTournament.StartTime.ToString("dd/MM/yyyy"));

        bonusRoundCost.text = costBonusRound.ToString();

        int rank = NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardRank;
        // Total score is the sum of every round's score in the current tournament progress.
        Score.text = NetworkManager.Instance.CurrentlyRunningTournamentProgress.ListOfRounds.SumAll(x => x.Score).ToString();
        Rank.text = rank.ToString();
        if (rank == 1)
        {
            th_label.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_RANKING_MY_RANK_FIRST");
        }
        else if (rank == 2)
        {
            th_label.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_RANKING_MY_RANK_SECOND");
        }
        else if (rank == 3)
        {
            th_label.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_RANKING_MY_RANK_THIRD");
        }
        else
        {
            th_label.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_RANKING_MY_RANK_OTHER");
        }
    }

    private void Update()
    {
        timeLeftTournamentEnd -= TimeSpan.FromSeconds(Time.deltaTime);
        // Days are folded into hours: 1 day, 2 h, 5 m, 3 s displays as 26h 5m 3s.
        var time = string.Format("{0}h {1}m {2}s", timeLeftTournamentEnd.Days * 24 + timeLeftTournamentEnd.Hours, timeLeftTournamentEnd.Minutes, timeLeftTournamentEnd.Seconds);
        description1.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_POPUP_TOURNAMENT_DONE_DESC", time);
        description2.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_POPUP_TOURNAMENT_BONUS_DONE_DESC", time);
    }

    public override void Yes()
    {
        // With the default cost of 0 this check always passes and the deduction removes nothing.
        if (TokenManager.Instance.GetTokens >= costBonusRound)
        {
            // Tokens are removed by adding a negative amount, and the round starts right after
            // without waiting for the callback.
            TokenManager.Instance.AddTokens(-costBonusRound, null, delegate { });
            base.Yes();
            RoundsManager.Instance.NextRound();
        }
        else
        {
            // The out-of-coins popup is filled before it is shown; this popup is not closed on
            // this path.
            PopupManager.Instance.GetPopup<OutOfCoinsPopup>().FillPopup(costBonusRound);
            PopupManager.Instance.ShowPopup<OutOfCoinsPopup>();
        }
    }

}
