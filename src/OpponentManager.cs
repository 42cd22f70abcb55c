/*
 * Tracks the user and the computer opponents of a match, builds one avatar per player under the
 * scene object named "Avatars", and keeps avatar ranks in step with points. GeneratePlayers fills
 * the shared players list and the avatar list, with the user first. Each frame, Update takes one
 * pending score from ScoreManager and passes it to SetAvatarValues, which adds the points and
 * re-ranks every avatar. The other methods sort, trim or reorder the same players list.
 * GeneratePlayers must run before SetActive, because MainPanel is only assigned there.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Avatars;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay.IngameManagement;
using Assets.Scripts.GamePlay.Scoring;
using Assets.Scripts.Tools;

public class OpponentManager : MonoBehaviour
{
    private static OpponentManager _instance;

    /// <summary>
    /// Lazily creates a host GameObject with this component when none is registered; Start also
    /// registers the instance and keeps it across scene loads.
    /// </summary>
    public static OpponentManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("OpponentManager").AddComponent<OpponentManager>();
            }
            return _instance;
        }
    }

    public Avatar avatar_prefab;

    /// <summary>
    /// The capacity is read from RoundsManager when this component is constructed, so that
    /// singleton must already be usable at that point.
    /// </summary>
    private readonly List<Avatar> playersAvatars = new List<Avatar>(RoundsManager.Instance.PlayersCount);
    private Difficulty difficulty;
    private Transform MainPanel;

    [HideInInspector]
    public List<PlayerInfo> players;
    /// <summary>
    /// Shallow copy taken when a player set is made: sorting or removing from players leaves it
    /// intact, but point changes show in both because the PlayerInfo objects are shared.
    /// </summary>
    public List<PlayerInfo> playersUnchangable;
    
    /// <summary>
    /// The other methods treat index 0 as the top player and the last index as the weakest, so they
    /// call this first.
    /// </summary>
    public void SortPlayers()
    {
        players.Sort();
        // Stays 0 if the user's name is not found.
        int userIndex = 0;
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].Name == GameGlobals.playerProfile.PlayerInfo.Name)
            {
                userIndex = i;
            }
        }
        // Moves the user ahead of every neighbour with equal points, so the user leads a tie; for
        // points [30, 20, 20, 20] with the user at index 3, the user ends at index 1.
        while (userIndex > 0 && players[userIndex - 1].Points == players[userIndex].Points)
        {
            var tempo = players[userIndex];
            players[userIndex] = players[userIndex - 1];
            players[userIndex - 1] = tempo;
            userIndex--;
        }
    }

    void Start()
    {
        DontDestroyOnLoad(this);
        _instance = this;
    }

    public void SetActive(bool active)
    {
        MainPanel.gameObject.SetActive(active);
    }

    public List<PlayerInfo> GeneratePlayers(bool newSetOfPlayers)
    {
        // A new set replaces both lists; otherwise an existing list is kept, for example after
        // KickWeakestPlayer, and a null one becomes empty.
        if (newSetOfPlayers)
        {
            Debug.Log("Making new players");
            players = GenerateRandomPlayers();
            playersUnchangable = new List<PlayerInfo>(players);
        }
        else 
            if (players == null)
        {
            players = new List<PlayerInfo>();
            playersUnchangable = new List<PlayerInfo>(players);
        }
        MoveUserToTop(players);
        Utils.Log("Generating players");
        MainPanel = GameObject.Find("Avatars").transform;
        playersAvatars.Clear();

        // With one player or none, no avatars are made and playersAvatars stays empty.
        if (players.Count <= 1)
        {
            return players;
        }
        for (int i = 0; i < players.Count; i++)
        {
            players[i].ColorAvatar = i; 
            var newAvatar = (Instantiate(avatar_prefab)) as Avatar;
            newAvatar.gameObject.name = "Avatar" + i;
            // Avatars are stacked 192 units apart below the panel, in list order, so index 0 (the
            // user) is on top.
            newAvatar.gameObject.transform.position = MainPanel.position - new Vector3(0, 192 * i, 0);
            newAvatar.gameObject.transform.rotation = transform.rotation;
            newAvatar.Rank = i + 1;
            playersAvatars.Add(newAvatar);
            newAvatar.SetUp(players[i], true);
            newAvatar.transform.parent = MainPanel;
            newAvatar.transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
        }

        return players;
    }

    private void MoveUserToTop(List<PlayerInfo> players)
    {
        if (players.Count < 2)
        {
            return;
        }
        // With two or more entries the list must contain the user's name, or First throws
        // InvalidOperationException.
        var userPlayer = players.First(x => x.Name == GameGlobals.playerProfile.PlayerInfo.Name);
        players.Remove(userPlayer);
        players.Insert(0, userPlayer);
    }

    public void SetCorrectRankAvatars()
    {
        SortPlayers();
        for(int i=0;i<players.Count;i++)
            for (int j = 0; j < playersAvatars.Count; j++)
            {
                // Avatars are matched to players by name, so names must be unique.
                if(players[i].Name==playersAvatars[j].Player.Name)
                {
                    playersAvatars[j].ChangePosition(i+1);
                    break;
                }
            }
    }

    public void KickWeakestPlayer()
    {
        if(players!=null&&players.Count>0)
        {
            SortPlayers();
            // Only the players list shrinks; playersAvatars is not changed here.
            players.RemoveAt(players.Count - 1);
        }
    }

    public void SaveWeakestPlayer()
    {
        if (players != null && players.Count > 1)
        {
            SortPlayers();
            // Swaps the last two players' points and re-sorts; for 10 and 15 points the weakest
            // gets 15 and moves up one place.
            int tempoPoints=players[players.Count - 1].Points;
            players[players.Count - 1].Points = players[players.Count - 2].Points;
            players[players.Count - 2].Points = tempoPoints;
            SortPlayers();
        }
    }

    public bool UserIsLoosing
    {
        get
        {
            // Does not sort first; it reads the current order and needs a non-empty list.
            return GameGlobals.currentGameMode == GameplayMode.TV && players[players.Count - 1].Name ==
                   GameGlobals.playerProfile.PlayerInfo.Name;
        }
    }

    private void Update()
    {
        var score = ScoreManager.Instance.CheckAndPopPendingScore();

        if (score != null)
        {
            // playerID indexes the avatar list in the order set by GeneratePlayers, not the
            // current rank.
            if (playersAvatars.Count > score.playerID)
            {
                SetAvatarValues(score.playerID, score.score);
            }
        }
    }

    public void SetAvatarValues(int player, int score)
    {
        if (playersAvatars.Count <= player)
        {
            return;
        }
        playersAvatars[player].Player.Points += score;
        playersAvatars[player].DisplayRoundStats();
        // A score of zero is passed on as a wrong answer.
        playersAvatars[player].Answered(score != 0, score);
        if (Instance != null)
        {
            Instance.SetCorrectRankAvatars();
        }
    }

    private List<PlayerInfo> GenerateRandomPlayers()
    {
        List<PlayerInfo> listOfPlayers = new List<PlayerInfo>();
        if (GameGlobals.currentDifficulty == Difficulty.Easy)
        {
            AddPlayer(listOfPlayers, Helpers.LocalizePattern("IDS_TXT_AI_NAME_EASY_1"), "OpponentEasy1");
            AddPlayer(listOfPlayers, Helpers.LocalizePattern("IDS_TXT_AI_NAME_EASY_2"), "OpponentEasy2");
            AddPlayer(listOfPlayers, Helpers.LocalizePattern("IDS_TXT_AI_NAME_EASY_3"), "OpponentEasy3");
        }
        if (GameGlobals.currentDifficulty == Difficulty.Normal)
        {
            AddPlayer(listOfPlayers, Helpers.LocalizePattern("IDS_TXT_AI_NAME_NORMAL_1"), "OpponentNormal1");
            AddPlayer(listOfPlayers, Helpers.LocalizePattern("IDS_TXT_AI_NAME_NORMAL_2"), "OpponentNormal2");
            AddPlayer(listOfPlayers, Helpers.LocalizePattern("IDS_TXT_AI_NAME_NORMAL_3"), "OpponentNormal3");
        }
        if (GameGlobals.currentDifficulty == Difficulty.Hard)
        {
            AddPlayer(listOfPlayers, Helpers.LocalizePattern("IDS_TXT_AI_NAME_HARD_1"), "OpponentHard1");
            AddPlayer(listOfPlayers, Helpers.LocalizePattern("IDS_TXT_AI_NAME_HARD_2"), "OpponentHard2");
            AddPlayer(listOfPlayers, Helpers.LocalizePattern("IDS_TXT_AI_NAME_HARD_3"), "OpponentHard3");
        }
        // Resets the user's points before each new set.
        GameGlobals.playerProfile.PlayerInfo.Points= 0;
        ShuffleList.Shuffle(listOfPlayers);
        listOfPlayers.Insert(0, GameGlobals.playerProfile.PlayerInfo);
        // Keeps the user plus the first shuffled opponents; with PlayersCount 3 that is the user
        // and two of the three.
        return listOfPlayers.Take(RoundsManager.Instance.PlayersCount).ToList();
    }


    private void AddPlayer(List<PlayerInfo> listOfPlayers, string name, string file)
    {
        listOfPlayers.Add(new PlayerInfo { Name = name, Points = 0, textureName = file + ".png" });
    }

    public void SwitchRound()
    {
        foreach (Avatar ava in playersAvatars)
        {
            ava.Answered();
        }
    }


    public bool TopPlayerReached(int points)
    {
        SortPlayers();
        // Compares against the leader after sorting; it needs at least one player.
        return players[0].Points >= points;
    }
}
