/*
 * Shows a TV-mode round result as ranked avatars, decides win or loss and offers either next-round
 * buttons or paid game-over options. Awake sorts players, binds them to avatars, writes the shared
 * ResultScreenManager.isWin, lists achievements and sends a tracking tag. The manager then calls
 * StartAnimation and ShowButton. After sorting, the last entry of OpponentManager.players is the
 * one marked with the cross, and the cheat path swaps that avatar with the one before it using
 * tweens.
 */
using UnityEngine;
using System.Collections;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Avatars;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay.IngameManagement;
using System.Collections.Generic;
using System.Linq;
using System;
using Assets.Scripts.GamePlay.Scoring;

public class ResultScreenModeTV : MonoBehaviour {

    int continueCost, restartCost;

    List<Avatar> avatars;

    public ResultScreenManager resultScreenManager;

    /// <summary>
    /// Static flag; when set, the next StartAnimation plays the swap animation instead of the
    /// normal one and clears the flag.
    /// </summary>
    public static bool PlayerIsCheating = false;

    void Awake() {

        PrepareAvatars();

        // A win means the player's name differs from the last sorted player's name.
        ResultScreenManager.isWin = OpponentManager.Instance.players[OpponentManager.Instance.players.Count - 1].Name != GameGlobals.playerProfile.PlayerInfo.Name;

        // Progress is counted only on a win, with BuzzManager present and timesNotFirst at zero.
        if (ResultScreenManager.isWin && BuzzManager.Instance != null && BuzzManager.Instance.timesNotFirst == 0) {
            AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_20");
        }

        resultScreenManager.AfterAchievements();

        HandleStats(ResultScreenManager.isWin);
    }

    void HandleStats(bool isWin) {

        int round = RoundsManager.Instance.CurrentRound;

        if (isWin) {
            // For example, a win in round 2 sends jouer::classique::manche2::victoire-manche2.
            ATInternet.Instance.HitTag("jouer::classique::manche" + round + "::victoire-manche" + round);
        } else {
            ATInternet.Instance.HitTag("jouer::classique::manche" + round + "::defaite-manche" + round);
        }
    }

    //Put the avatars in correct place with stats updated
    void PrepareAvatars() {

        // Avatar order comes from the hierarchy, inactive ones included; index i gets rank i + 1,
        // so at least MaxPlayers avatars must exist under this panel.
        avatars = new List<Avatar>(GetComponentsInChildren<Avatar>(true));

        //We need the players to be sorted by actual order
        OpponentManager.Instance.SortPlayers();

        for (int i = 0; i < GameGlobals.MaxPlayers; i++) {

            avatars[i].Rank = i + 1;

            if (i < OpponentManager.Instance.players.Count) {
                avatars[i].SetUp(OpponentManager.Instance.players[i], false);
            } else {
                avatars[i].gameObject.SetActive(false);
            }
        }
        // The cross marks the avatar of the last sorted player.
        avatars[OpponentManager.Instance.players.Count - 1].transform.FindChild("cross").gameObject.SetActive(true);
    }

    //Show the final buttons to play again or continue to the map / come back to the lobby
    public void ShowButton() {

        // Same loss test as in Awake; costs depend on the current round.
        if (OpponentManager.Instance.players[OpponentManager.Instance.players.Count - 1].Name == GameGlobals.playerProfile.PlayerInfo.Name) { //Player lost
                                                                                                                                      //Set costs
            UILabel continueCostLabel = GetComponentsInChildren<UILabel>(true).First(x => x.name == "CostToken-Continue");
            UILabel restartCostLabel = GetComponentsInChildren<UILabel>(true).First(x => x.name == "CostToken-Replay");

            continueCost = GameGlobals.ContinueGameCheatCost(RoundsManager.Instance.CurrentRound);
            restartCost = GameGlobals.RestartGameCheatCost(RoundsManager.Instance.CurrentRound);

            continueCostLabel.text = continueCost.ToString();
            restartCostLabel.text = restartCost.ToString();

            transform.FindChild("GameOverButtons").gameObject.SetActive(true);

        } else { //Player won
            transform.FindChild("NextRoundButtons").gameObject.SetActive(true);
        }

    }

    //Play the cheat animation
    //If animCrossOnPlayer = false then the play doesn't move and just shows the cross on top
    void CheatAnimation(Action callback, bool animCrossOnPlayer = true) {

        // With fewer than two players it returns without flagging cheating or running the
        // callback.
        if (OpponentManager.Instance.players.Count < 2)
            return;

        RoundsManager.Instance.ThereWasCheating = true;

        //if the player didn't answer a single word correctly in this round, then achievement can be played
        if(StatsManager.Instance.CorrectCount(RoundsManager.Instance.CurrentRound - 1) == 0) {
            AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_10");
        }

        // me is the last player's avatar and opponent the one before it; their positions are
        // swapped into each tween's from and to.
        TweenPosition me = avatars[OpponentManager.Instance.players.Count - 1].GetComponent<TweenPosition>(), opponent = avatars[OpponentManager.Instance.players.Count - 2].GetComponent<TweenPosition>();

        //Get all UITweener that are not the main gameObject
        IEnumerable<UITweener> listOfTweens_opponent = opponent.GetComponentsInChildren<UITweener>(true).Where(x => x.gameObject != opponent.gameObject);
        IEnumerable<UITweener> listOfTweens_me = me.GetComponentsInChildren<UITweener>().Where(x => x.gameObject != me.gameObject);
        
        opponent.from = opponent.transform.localPosition;
        opponent.to = me.transform.localPosition;
        me.from = me.transform.localPosition;
        me.to = opponent.transform.localPosition;

        //When the change movement of the avatars finish, change the numbers of the avatars
        opponent.onFinished = (tween) => {
            callback();
        };
        listOfTweens_opponent.First().onFinished = (tween) => {
            // Body sprites swap rank numbers; with 4 players, me becomes p3 and opponent p4.
            me.transform.FindChild("Body").GetComponent<UISprite>().spriteName = "p" + (OpponentManager.Instance.players.Count - 1);
            opponent.transform.FindChild("Body").GetComponent<UISprite>().spriteName = "p" + OpponentManager.Instance.players.Count;

            me.Play(true);
            opponent.Play(true);
        };

        // Order with the cross animated: my child tweens play in reverse; when the first ends, the
        // cross moves and the opponent's child tweens play forward; when its first ends, sprites
        // change and the position tweens play; the opponent's position tween then runs the
        // callback.
        if (animCrossOnPlayer) {

            //When the cross is already in the player, animate it to the opponent
            listOfTweens_me.First().onFinished = (tween_) => {
                opponent.transform.FindChild("cross").gameObject.SetActive(true);
                me.transform.FindChild("cross").gameObject.SetActive(false);

                foreach (UITweener t in listOfTweens_opponent) {
                    t.Play(true);
                }
            };

            foreach (UITweener t in listOfTweens_me) {
                t.Play(false);
            }

        } else {
            opponent.transform.FindChild("cross").gameObject.SetActive(true);
            me.transform.FindChild("cross").gameObject.SetActive(false);

            foreach (UITweener t in listOfTweens_opponent) {
                t.Play(true);
            }
        }
    }

    //Play the initial animations of the avatars
    public void StartAnimation(Action onEndAnimationScreen) {
        // The cheat path moves the cross without animating it off the player, then saves the
        // weakest player before the manager continues.
        if (PlayerIsCheating) {

            PlayerIsCheating = false;

            CheatAnimation(() => {
                OpponentManager.Instance.SaveWeakestPlayer();
                if (onEndAnimationScreen != null) {
                    onEndAnimationScreen.Invoke();
                }
            }, false);
        } else {
            // The callback is tied to the first child tween of the last player's avatar.
            UITweener last = avatars[OpponentManager.Instance.players.Count - 1].GetComponentsInChildren<UITweener>().First(x => x.gameObject != avatars[OpponentManager.Instance.players.Count - 1].gameObject);

            last.onFinished = (tween) => {
                if (onEndAnimationScreen != null) {
                    onEndAnimationScreen.Invoke();
                }
            };

            // Plays the child tweens of the highest-index active avatar among 3 down to 1; for
            // example, with 3 players avatars[3] is inactive, so avatars[2] plays, which is also
            // the avatar whose tween carries the callback.
            for (int i = 3; i > 0; i--) {
                if (avatars[i].gameObject.activeSelf) {

                    foreach (UITweener t in avatars[i].GetComponentsInChildren<UITweener>().Where(x => x.gameObject != avatars[i].gameObject)) {
                        t.Play(true);
                    }
                    break;
                }
            }
        }
    }

    //Handle replay the game or continue the next round when player has lost
    bool buttonInteracted = false;
    /// <summary>
    /// One flag guards both game-over buttons; it is reset only when tokens are short.
    /// </summary>
    void GAMEOVER_ReplayGame() {
        if (buttonInteracted)
            return;

        buttonInteracted = true;
        if (TokenManager.Instance.GetTokens >= restartCost) {

            // Tokens are deducted first, and RestartRound(true) runs in the AddTokens callback.
            TokenManager.Instance.AddTokens(-restartCost, null, () => { RoundsManager.Instance.RestartRound(true); });

        } else {
            buttonInteracted = false;
            OutOfCoinsPopup popup = PopupManager.Instance.GetPopup<OutOfCoinsPopup>();
            popup.FillPopup(restartCost);
            PopupManager.Instance.ShowPopup<OutOfCoinsPopup>();
        }
    }
    void GAMEOVER_ContinueGame() {
        if (buttonInteracted)
            return;

        buttonInteracted = true;
        if (TokenManager.Instance.GetTokens >= continueCost) {

            // The swap animation plays before tokens are deducted; NextRound runs in the AddTokens
            // callback.
            CheatAnimation(() => {

                OpponentManager.Instance.players.Last().Points += 1000; //Only for showing a difference at the end

                TokenManager.Instance.AddTokens(-continueCost, null, RoundsManager.Instance.NextRound);

            });

        } else {
            buttonInteracted = false;
            OutOfCoinsPopup popup = PopupManager.Instance.GetPopup<OutOfCoinsPopup>();
            popup.FillPopup(continueCost);
            PopupManager.Instance.ShowPopup<OutOfCoinsPopup>();
        }
    }
}
