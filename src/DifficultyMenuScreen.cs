using UnityEngine;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay.IngameManagement;

/// <summary>
/// Difficulty menu (scene "MenuDifficultyChoose"), reached from the type menu for quick play and
/// from the main menu for the TV show. Difficulties are locked by rank and can be unlocked for
/// tokens; the chosen one is set for the game, which then starts if the tokens cover its cost.
/// </summary>
public class DifficultyMenuScreen : MonoBehaviour
{
    public GameObject buttonEasy;
    public GameObject buttonNormal;
    public GameObject buttonHard;

    private bool pressState = false;

    void Start()
    {
        PrepareButton(buttonEasy, Difficulty.Easy);
        PrepareButton(buttonNormal, Difficulty.Normal);
        PrepareButton(buttonHard, Difficulty.Hard);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (PopupManager.Instance.HasActivePopups())
            {
                PopupManager.Instance.HideCurrentPopup();
            }
            else
            {
                Back();
            }
        }
    }

    /// <summary>
    /// A locked button is disabled and shows the rank it needs with its unlock button.
    /// </summary>
    void PrepareButton(GameObject button, Difficulty diff)
    {
        bool isUnlock = PlayerUnlockContentManager.Instance.isUnlocked(GameGlobals.currentGameMode, GameGlobals.currentGameType, diff);
        button.GetComponent<UIButton>().isEnabled = isUnlock;
        button.transform.Find("Requirement").gameObject.SetActive(!isUnlock);
        button.transform.Find("Unlock").gameObject.SetActive(!isUnlock);
        button.transform.Find("Requirement/LabelValue").GetComponent<UILabel>().text = PlayerUnlockContentManager.Instance.getRequiredRank(GameGlobals.currentGameMode, diff, GameGlobals.currentGameType).ToString();
    }

    void Unlock(GameObject button, Difficulty diff)
    {
        GameplayMode mode = GameGlobals.currentGameMode;
        GameplayType type = GameGlobals.currentGameType;
        string modeText = mode == GameplayMode.TV ? "IDS_TXT_RESULTS_TV_TITLE" : "IDS_TXT_GAMPELAY_TYPE_" + type.ToString().ToUpper();

        PopupManager.Instance.GetPopup<UnlockContentPopup>().FillPopup(PlayerUnlockContentManager.Instance.getRequiredRank(mode, diff, type),
            PlayerUnlockContentManager.Instance.getRequiredTokenToUnlock(mode, type, diff),
            modeText.LocalizePattern(),
            ("IDS_TXT_DIFFICULTY_" + diff.ToString().ToUpper()).LocalizePattern());
        PopupManager.Instance.ShowPopup<UnlockContentPopup>(null, () =>
        {
            PlayerUnlockContentManager.Instance.UnlockContent(mode, type, diff);
            PrepareButton(button, diff);
        }, null);
    }

    /// <summary>
    /// The game's cost is checked here and paid by RoundsManager.InitialiseGame.
    /// </summary>
    void Play(Difficulty diff)
    {
        if (pressState)
            return;

        int cost = ParametersManager.Instance.getInt(GameGlobals.currentGameMode == GameplayMode.TV ? "cost_game_TVshow" : "cost_game_quickPlay", 1);
        if (TokenManager.Instance.GetTokens < cost)
        {
            PopupManager.Instance.GetPopup<OutOfCoinsPopup>().FillPopup(cost);
            PopupManager.Instance.ShowPopup<OutOfCoinsPopup>();
            return;
        }
        pressState = true;
        GameGlobals.currentDifficulty = diff;
        RoundsManager.Instance.InitialiseGame(false);
    }

    void GameEasy()
    {
        Play(Difficulty.Easy);
    }

    void GameNormal()
    {
        Play(Difficulty.Normal);
    }

    void GameHard()
    {
        Play(Difficulty.Hard);
    }

    void UnlockEasy()
    {
        Unlock(buttonEasy, Difficulty.Easy);
    }

    void UnlockNormal()
    {
        Unlock(buttonNormal, Difficulty.Normal);
    }

    void UnlockHard()
    {
        Unlock(buttonHard, Difficulty.Hard);
    }

    void Back()
    {
        if (pressState)
            return;
        pressState = true;

        ScreenFlowManager.LoadLevel(GameGlobals.currentGameMode == GameplayMode.Quick ? "MenuTypeChoose" : "MenuMain", false);
    }
}
