/*
 * Fills the quick-play result panel in Awake, which runs when the manager activates it: score,
 * correct count, total time, community time and a comparison comment, all for round index
 * CurrentRound - 1, then asks the manager to list achievements. The manager later calls
 * StartAnimation and ShowButton. Replay charges tokens and restarts the game through
 * RoundsManager.
 */
using UnityEngine;
using Assets.Scripts.GamePlay.Scoring;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.IngameManagement;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.Common;
using System.Linq;
using System;
using System.Collections.Generic;

public class ResultScreenModeQuick : MonoBehaviour {

    int points_val = 0, correct_val = 0, correctMerge_val;
    string time_val;

    /// <summary>
    /// Found by name in PrepareContent, which must run before any text is assigned.
    /// </summary>
    UILabel Points, Correct, Time, TimeMerge, ProgressMerge;

    public ResultScreenManager resultScreenManager;

    void Awake() {

        // Enumerable.First throws when no label has the requested name, so each named label must
        // exist under this panel, inactive ones included.
        PrepareContent();

        // Gets the community value before the player's own stats; both come from StatsManager for
        // the finished game.
        correctMerge_val = StatsManager.Instance.BetterThanOpponentsPercentage(RoundsManager.Instance.CurrentRound - 1);

        points_val = StatsManager.Instance.SumTotalPoints(RoundsManager.Instance.CurrentRound - 1);
        correct_val = StatsManager.Instance.CorrectCount(RoundsManager.Instance.CurrentRound - 1);
        time_val = GameGlobals.TimeToString(StatsManager.Instance.SumUserTimes(RoundsManager.Instance.CurrentRound - 1));

        Points.text = points_val.ToString();
        Correct.text = correct_val + "/" + GameGlobals.WordsInRound;
        Time.text = time_val;

        TimeMerge.text = "IDS_TXT_RESULTS_TRAINING_COMMUNITYTIME".LocalizePattern() + ": " + GameGlobals.TimeToString(StatsManager.Instance.SumTotalAverages(RoundsManager.Instance.CurrentRound - 1));

        // With zero correct answers the comment pattern gets 1 instead of the opponent percentage.
        if(correct_val == 0) {
            ProgressMerge.text = "IDS_TXT_RESULTS_TRAINING_COMMENT".LocalizePattern(1);
        } else {
            ProgressMerge.text = "IDS_TXT_RESULTS_TRAINING_COMMENT".LocalizePattern(correctMerge_val);
        }

        resultScreenManager.AfterAchievements();

        ATInternet.Instance.HitTag("jouer::entrainement::resultats-entrainement");
    }

    //Find all the UILabels to add the values
    void PrepareContent() {

        UILabel[] labels = GetComponentsInChildren<UILabel>(true);

        Points = labels.First(x => x.name == "Score");
        Correct = labels.First(x => x.name == "Correct");
        Time = labels.First(x => x.name == "Time");
        TimeMerge = labels.First(x => x.name == "MergeTimeToOthers");
        ProgressMerge = labels.First(x => x.name == "MergeProgreesToOthers");
    }

    //Play the initial animation and then start the animations of the main screen
    public void StartAnimation(bool isTutorial, Action onEndAnimationScreen) {

        if (isTutorial) {
            Transform buttonsTransform = transform.FindChild("Buttons");
            buttonsTransform.FindChild("Button-END").localPosition = new Vector3(0f, -721.2823f, 0f);
            buttonsTransform.FindChild("Button-Replay").gameObject.SetActive(false);
        }

        if (onEndAnimationScreen != null) {
            onEndAnimationScreen.Invoke();
        }
    }

    //Show the final buttons of the level to play again or end
    public void ShowButton() {
        transform.FindChild("Buttons").gameObject.SetActive(true);
    }

    //Go back to the gameplay
    bool LaunchedReplayStage = false;
    public void ReplayGameClicked() {
        LaunchReplayStage();
    }

    /// <summary>
    /// The flag blocks repeat clicks once a paid replay is under way and is reset only when tokens
    /// are short, so the player can retry. Cost comes from cost_game_quickPlay with 25 given as the
    /// default argument; for example 30 tokens against cost 25 passes the check, deducts 25 and
    /// runs InitialiseGame(true) in the AddTokens callback.
    /// </summary>
    void LaunchReplayStage() {
        if (LaunchedReplayStage)
            return;

        int reLaunchCost = ParametersManager.Instance.getInt("cost_game_quickPlay", 25);

        LaunchedReplayStage = true;
        if (TokenManager.Instance.GetTokens >= reLaunchCost) {

            string eventStr = "Classic_New_Game";
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("Difficulty_Played", GameGlobals.currentDifficulty.ToString());
            Flurry.LogEvent(eventStr, dictionary);


            TokenManager.Instance.AddTokens(-reLaunchCost, null, () => { RoundsManager.Instance.InitialiseGame(true); });
        } else {
            LaunchedReplayStage = false;
            OutOfCoinsPopup popup = PopupManager.Instance.GetPopup<OutOfCoinsPopup>();
            popup.FillPopup(reLaunchCost);
            PopupManager.Instance.ShowPopup<OutOfCoinsPopup>();
        }
    }

}
