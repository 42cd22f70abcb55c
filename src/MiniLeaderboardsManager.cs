/*
 * Shows a six-row tournament leaderboard around the player and animates the player's row climbing
 * when their points rise. Entry data sits in static fields, so SetLeaderBoardData must run before
 * Start builds the view. It sorts the entries by rank and records each one's list index, which
 * InitLeaderBoardView uses to pick the entries around the player. Each frame, Update compares the
 * tournament points with the stored player entry; on a gain it starts a coroutine that swaps the
 * player row upward until it reaches the rank those points earn. In round 2 the view holds only
 * the player row and shows a running total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay.Scoring;
using UnityEngine;
using Assets.Scripts.GamePlay.IngameManagement;
using System.Linq;


public class MiniLeaderboardsManager : MonoBehaviour
{

    /// <summary>
    /// Set before the tournament check, so it is assigned even when the object is then deactivated.
    /// </summary>
    public static MiniLeaderboardsManager Instance { get; private set; }

    /// <summary>
    /// Static so SetLeaderBoardData can fill it without an instance; OnDestroy empties it, so it
    /// must be set again before another view is built.
    /// </summary>
    private static List<MiniLeaderboardEntry> rowData = null;
    private static MiniLeaderboardEntry playerData;
    /// <summary>
    /// The player's index in rowData after SortRowData, used as the centre when picking neighbours.
    /// </summary>
    private static int playerDataIndex;

    public MiniLeaderboardRow Prefab_Row;

    /// <summary>
    /// Exactly six rows are created, and several loops below assume that count.
    /// </summary>
    private List<MiniLeaderboardRow> Rows = new List<MiniLeaderboardRow>();
    private MiniLeaderboardRow PlayerRow_;
    /// <summary>
    /// Blocks a second climb while one is running; IncreaseRankPlayer clears it when it ends.
    /// </summary>
    private bool isIncreaseRankPlayerStart;

    /// <summary>
    /// Number of UpdatePosition steps run per frame, recomputed for each swap from the remaining
    /// rank distance.
    /// </summary>
    public int SpeedAnimation;


    private void Start()
    {
        Instance = this;

        // Outside tournaments no rows are built at all.
        if (GameGlobals.currentGameMode != GameplayMode.Tournament)
        {
            gameObject.SetActive(false);
            return;
        }

        InitLeaderBoardView();
    }

    private void Update()
    {
        UpdatePlayerPoints();
    }

    void OnDestroy()
    {
        if (Rows != null) { Rows.Clear(); }
        // rowData is static, so this empties the shared list itself.
        if (rowData != null) { rowData.Clear(); }
    }

    public void SetActive(bool isActive)
    {
        gameObject.SetActive(isActive);
    }

    public static void SetLeaderBoardData(List<MiniLeaderboardEntry> opponentsData)
    {
        rowData = new List<MiniLeaderboardEntry>(opponentsData);
        // A descending sort puts the worst rank first, so rowData[0].rank + 1 places a new player
        // entry just below everyone: opponents ranked 1 to 9 give the player rank 10.
        rowData.Sort((x, y) => y.rank.CompareTo(x.rank));

        if (TournamentManager.Instance.CurrentRound == 0)
        {
            playerData = new MiniLeaderboardEntry()
            {
                avatar = ProfileManager.Instance.GetPictureName(),
                name = GameGlobals.playerProfile.PlayerInfo.Name,
                points = TournamentManager.Instance.PointsSoFar,
                rank = opponentsData.Count == 0 ? 1 : (rowData[0].rank + 1),
                isPlayer = true
            };

            rowData.Add(playerData);
        }
        else
        {
            // Later rounds expect the player's entry to be among the given entries.
            playerData = opponentsData.Find(x => x.isPlayer);
        }

        SortRowData();
    }

    static void SortRowData()
    {
        // An ascending sort puts rank 1 at index 0, and positionArray keeps each entry's index so
        // rows can find neighbours in rowData later.
        rowData.Sort((x, y) => x.rank.CompareTo(y.rank));

        for (int i = 0; i < rowData.Count; i++)
        {
            rowData[i].positionArray = i;
        }

        // Must follow the numbering loop, because it reads the index that loop just assigned.
        playerDataIndex = playerData.positionArray;
    }

    MiniLeaderboardRow PlayerRow
    {
        get
        {
            // Cached on first use; rows must already hold data by then, because the search reads
            // each row's opponentData.
            if (PlayerRow_ == null)
            {
                PlayerRow_ = Rows.Find(x => x.opponentData.isPlayer);
            }

            return PlayerRow_;
        }
    }

    /// <summary>
    /// Returns up to countPick entries next to position, in ascending rank order either way.
    /// Entries below start after position and stop at the list end; entries above run toward index
    /// 0 and are reversed afterward. With includePosition, position itself is added as well, e.g.
    /// position 6, above, countPick 4: start 6, stop 2 then 1, giving indexes 6 down to 2, returned
    /// as 2 to 6.
    /// </summary>
    private List<MiniLeaderboardEntry> PickNearestPlayers(int position, bool isUnderPosition, bool includePosition = false, int countPick = 5)
    {
        List<MiniLeaderboardEntry> nearestEntries = new List<MiniLeaderboardEntry>();

        int increment = isUnderPosition ? 1 : -1;
        int colStartIndex = includePosition ? position : (position + increment);
        int colStopIndex;

        if (isUnderPosition)
        {
            colStopIndex = (((colStartIndex + countPick) > rowData.Count) ? (rowData.Count) : (colStartIndex + countPick));
        }
        else
        {
            colStopIndex = ((colStartIndex - countPick) < 0 ? -1 : (colStartIndex - countPick));
        }

        if (includePosition)
        {
            if (isUnderPosition)
            {
                if (colStopIndex < rowData.Count)
                {
                    colStopIndex += 1;
                }
            }
            else
            {
                if (colStopIndex > -1)
                {
                    colStopIndex -= 1;
                }
            }
        }

        if (isUnderPosition)
        {
            for (int i = colStartIndex; i < colStopIndex; i += increment)
            {
                nearestEntries.Add(rowData[i]);
            }
        }
        else
        {
            for (int i = colStartIndex; i > colStopIndex; i += increment)
            {
                nearestEntries.Add(rowData[i]);
            }
        }

        if (!isUnderPosition)
        {
            nearestEntries.Reverse();
        }

        return nearestEntries;
    }

    private void CreateLeaderboardRows()
    {
        for (int i = 0; i < 6; i++)
        {
            Rows.Add(Instantiate(Prefab_Row, Vector3.zero, Quaternion.identity) as MiniLeaderboardRow);
            Rows[i].transform.parent = transform;
            Rows[i].transform.localPosition = Vector3.zero;
            Rows[i].transform.localScale = new Vector3(1, 1, 1);
            // Rows start in slots -2 to 3, so the row at index 2 sits in slot 0.
            Rows[i].MoveToSlot(i - 2, true);
        }
    }

    public void InitLeaderBoardView()
    {
        CreateLeaderboardRows();

        // In round 2 only the player's row gets data.
        if (TournamentManager.Instance.CurrentRound == 2)
        {
            Rows[0].SetData(playerData);
            PlayerRow.MoveToSlot(0, true);
        }
        else
        {
            // The player plus up to four entries above, then up to five below through the default
            // countPick.
            MiniLeaderboardEntry[] aboveOpponents = PickNearestPlayers(playerDataIndex, false, true, 4).ToArray();
            MiniLeaderboardEntry[] underOpponents = PickNearestPlayers(playerDataIndex, true, false).ToArray();

            for (int i = 0; i < aboveOpponents.Length; i++)
            {
                Rows[i].SetData(aboveOpponents[i]);
            }

            // The rows left after those above are filled with as many entries below as there are:
            // for example, 3 above (player included) leave Rows[3] to Rows[5] for up to 3 of them.
            for (int i = 0; i < underOpponents.Length && aboveOpponents.Length + i < Rows.Count; i++)
            {
                Rows[aboveOpponents.Length + i].SetData(underOpponents[i]);
            }
        }

        PlayerRow.MarkPlayer();

        // A negative slot means the player is one of the top two entries, so fewer than two rows
        // sit above it. Shifting every row to slots 0 to 5 puts the top entry in slot 0; for
        // example, a player at index 0 is Rows[0], in slot -2, and moves to slot 0.
        if (PlayerRow.CurrentSlot < 0)
        {
            for (int i = 0; i < 6; i++)
            {
                Rows[i].MoveToSlot(i, true);
            }
        }

        foreach (var row in Rows)
        {
            row.FillWithData(false);
        }
    }

    void VisualiseReward()
    {
        // The reward is shown only when ShouldApplyBonusTime(-1) is true.
        if (StatsManager.Instance.ShouldApplyBonusTime(-1))
        {
            int baseScore = StatsManager.Instance.CalculateTournamentLastRoundBase();
            int bonus = StatsManager.Instance.CalculateTournamentLastRoundBonus();

            PlayerRow.GainedScore(baseScore, bonus);
        }
    }

    void UpdatePlayerPoints()
    {
        var currentPoints = StatsManager.Instance.CalculateTournamentPointsSoFar();

        // In round 2 the text shows tournament points plus the finals ladder score for
        // AwardsPointsManager.Instance.Correct, with no rank animation.
        if (TournamentManager.Instance.CurrentRound == 2)
        {
            var roundPoints = ScoreManager.Instance.GetFinalsLadderScoreValue(AwardsPointsManager.Instance.Correct);

            PlayerRow.points.text = (currentPoints + roundPoints).ToString();
            return;
        }

        // Fires once per gain: the flag blocks re-entry until the coroutine ends, and storing the
        // points first stops the same total from triggering again.
        if (!isIncreaseRankPlayerStart && currentPoints > playerData.points)
        {
            playerData.points = currentPoints;
            isIncreaseRankPlayerStart = true;
            VisualiseReward();
            StartCoroutine(IncreaseRankPlayer(currentPoints));
        }
    }

    IEnumerator IncreaseRankPlayer(int currentPoints)
    {
        int targetRank = 1;
        // Scans from the worst rank upward, so the first entry with more points is the
        // lowest-ranked one still ahead, and the player lands just below it. For example, ranks 1
        // to 5 holding 50, 40, 30, 20 and 10 points, with the player at rank 6 on 35, give target
        // rank 3. If no entry has more points, the target stays 1.
        for (int i = rowData.Count - 1; i >= 0; i--)
        {
            if (rowData[i].points > currentPoints)
            {
                targetRank = rowData[i].rank + 1;
                break;
            }
        }

        {
            playerData.points = currentPoints;
            PlayerRow.RefillPoints();
        }

        // Nothing in this method assigns playerData.rank, so the loop ends only when it changes
        // elsewhere.
        while (playerData.rank != targetRank)
        {
            int deltaRankPosition = playerData.rank - targetRank;
            // Integer division: 1 rank away gives 1 step per frame, and 5 ranks away gives 3.
            SpeedAnimation = 1 * (1 + (deltaRankPosition / 2));
            // Swaps with the row one slot above the player row.
            PlayerRow.Swipe(Rows.Find(x => x.CurrentSlot == PlayerRow.CurrentSlot - 1));

            // From rank 5 on, all six rows also get IncMoveToSlot(false) before the animation
            // runs.
            if (playerData.rank >= 5)
            {
                for (int i = 0; i < 6; i++)
                {
                    Rows[i].IncMoveToSlot(false);
                }
            }

            bool moveAvatars = true;

            // Runs up to SpeedAnimation position steps per frame and stops once all six rows
            // report UpdatePosition true.
            do
            {
                int countEndState;

                for (int i = 0; i < SpeedAnimation; i++)
                {
                    countEndState = 0;
                    Rows.ForEach(x =>
                    {
                        if (x.UpdatePosition()) countEndState++;
                    });

                    moveAvatars = countEndState == 6 ? false : true;

                    if (!moveAvatars)
                    {
                        break;
                    }
                }

                yield return new WaitForEndOfFrame();
            } while (moveAvatars);

            if (playerData.rank >= 5)
            {
                {
                    // After the shift, the row in slot 4 is recycled to slot -2; its texture is
                    // dropped first so Resources.UnloadUnusedAssets can release it.
                    MiniLeaderboardRow skipAboveRow = Rows.Find(x => x.CurrentSlot == 4);
                    if (skipAboveRow.opponentData != null)
                    {
                        skipAboveRow.texture.mainTexture = null;
                        Resources.UnloadUnusedAssets();
                    }

                    skipAboveRow.MoveToSlot(-2, true);

                    MiniLeaderboardRow firstRow = Rows.Find(x => x.CurrentSlot == 0);
                    // The recycled row takes the entry two places above the one in slot 0,
                    // matching its new slot -2. This is skipped when the player is in slot 0 or
                    // slot 0 holds the top entry.
                    if (firstRow != PlayerRow && firstRow.opponentData.positionArray != 0)
                    {
                        skipAboveRow.SetData(rowData[firstRow.opponentData.positionArray - 2]);
                        skipAboveRow.FillWithData(false);
                    }
                }

            }

            // Applied after every swap.
            Rows.ForEach(x => x.CorrectPosition());
        }

        // Lets the next points gain start a new climb.
        isIncreaseRankPlayerStart = false;

        yield break;
    }
}
