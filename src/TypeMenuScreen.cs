/*
 * Training game-type menu. Start enables or locks each of the four type buttons by querying
 * PlayerUnlockContentManager for the current game mode at Easy difficulty, and records a stats tag
 * in Quick mode. An unlock button opens UnlockContentPopup with the rank and token requirements;
 * when confirmed, the content is unlocked and that button is enabled. A play button stores the
 * chosen type in GameGlobals and loads the difficulty scene.
 */
using UnityEngine;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.IngameManagement;

/// <summary>
/// Type menu. The person can choose what type of training he wants to play
/// </summary>
public class TypeMenuScreen : MonoBehaviour
{
	public GameObject buttonClassic;
	public GameObject buttonImage;
	public GameObject buttonIntrus;
	public GameObject buttonEmpty;

	/// <summary>
	/// Lets only the first play or back press navigate, so a double tap cannot load two scenes.
	/// OnApplicationPause clears it whatever pauseStatus is.
	/// </summary>
	private bool pressState = false;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		PrepareButton(buttonClassic, GameplayType.Classic);
		PrepareButton(buttonImage, GameplayType.Picture);
		PrepareButton(buttonIntrus, GameplayType.Intruder);
		PrepareButton(buttonEmpty, GameplayType.Empty);

        HandleStats();
	}

	void Update()
	{
		// Back key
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

    void HandleStats() {
        if (GameGlobals.currentGameMode == GameplayMode.Quick) {
			ATInternet.Instance.HitTag("jouer::entrainement::selection-game-type");
        }
    }

	void OnApplicationPause(bool pauseStatus)
	{
		pressState = false;
	}

	/// <summary>
	/// Prepare the appearance of a button.
	/// </summary>
	/// <param name="button">Button.</param>
	/// <param name="type">Type.</param>
	void PrepareButton(GameObject button, GameplayType type)
	{
		int rankNeeded = PlayerUnlockContentManager.Instance.getRequiredRank(GameGlobals.currentGameMode, Difficulty.Easy, type);
		bool isUnlock = PlayerUnlockContentManager.Instance.isUnlocked(GameGlobals.currentGameMode, type, Difficulty.Easy);

		UnlockButton(button, isUnlock, rankNeeded);
	}

	/// <summary>
	/// Unlocking hides the requirement and unlock overlays. Locking disables the button, applies
	/// its disabled colour and shows the rank needed; the -1 default is never displayed, because
	/// only the unlock path omits it.
	/// </summary>
	void UnlockButton(GameObject button, bool unlockIt, int rankNeeded = -1)
	{
		if (unlockIt)
		{
			button.GetComponent<UIButton>().isEnabled = true;
			button.transform.Find("Requirement").gameObject.SetActive(false);
			button.transform.Find("Unlock").gameObject.SetActive(false);
		}
		else
		{
			button.GetComponent<UIButton>().isEnabled = false;
			button.GetComponent<UIButton>().UpdateColor(false, true);
			button.transform.Find("Requirement/LabelValue").GetComponent<UILabel>().text = rankNeeded.ToString();
		}
	}

	void Unlock(GameplayType type)
	{
		Difficulty diff = Difficulty.Easy;
		// Falls back to the current type's label. Classic, Picture, Intruder and Empty map to
		// subtitle keys M1, M2, M3 and M4.
		string type_locID = GameGlobals.currentGameType_LocID.LocalizePattern();
		string difficulty_locID = "IDS_TXT_DIFFICULTY_EASY".LocalizePattern();

		if (type == GameplayType.Classic) {
			type_locID = "IDS_TXT_RESULTS_TRAINING_SUBTITLE_M1".LocalizePattern();
		} else if (type == GameplayType.Empty) {
			type_locID = "IDS_TXT_RESULTS_TRAINING_SUBTITLE_M4".LocalizePattern();
		} else if (type == GameplayType.Intruder) {
			type_locID = "IDS_TXT_RESULTS_TRAINING_SUBTITLE_M3".LocalizePattern();
		} else if (type == GameplayType.Picture) {
			type_locID = "IDS_TXT_RESULTS_TRAINING_SUBTITLE_M2".LocalizePattern();
		}


		// Display unlock dialog
		UnlockContentPopup ucp = PopupManager.Instance.GetPopup<UnlockContentPopup>();
		ucp.FillPopup(PlayerUnlockContentManager.Instance.getRequiredRank(GameGlobals.currentGameMode, diff, type), 
					  PlayerUnlockContentManager.Instance.getRequiredTokenToUnlock(GameGlobals.currentGameMode, type, diff),
					  type_locID,
					  difficulty_locID);
		// The unlock and the button refresh run in the popup's second callback, so they happen
		// only if the player confirms.
		PopupManager.Instance.ShowPopup<UnlockContentPopup>(null, () => {
			PlayerUnlockContentManager.Instance.UnlockContent(GameGlobals.currentGameMode, type, diff);
			if (type == GameplayType.Classic)
			{
				UnlockButton(buttonClassic, true);
			}
			else if (type == GameplayType.Picture)
			{
				UnlockButton(buttonImage, true);
			}
			else if (type == GameplayType.Intruder)
			{
				UnlockButton(buttonIntrus, true);
			}
			else if (type == GameplayType.Empty)
			{
				UnlockButton(buttonEmpty, true);
			}
		}, null);
	}

	// Play buttons ------------------------------------

	void ChooseTypeGame(GameplayType type)
	{
		if (pressState)
			return;
		pressState = true;

		GameGlobals.currentGameType = type;
        
        ScreenFlowManager.LoadLevel("MenuDifficultyChoose", false);
	}

	void GameClassic()
	{
		ChooseTypeGame(GameplayType.Classic);
	}

	void GameImage()
	{
		ChooseTypeGame(GameplayType.Picture);
	}

	void GameIntrus()
	{
		ChooseTypeGame(GameplayType.Intruder);
	}

	void GameEmpty()
	{
		ChooseTypeGame(GameplayType.Empty);
	}

	// Unlock buttons ------------------------------------

	void UnlockClassic()
	{
		Unlock(GameplayType.Classic);
	}

	void UnlockImage()
	{
		Unlock(GameplayType.Picture);
	}

	void UnlockIntrus()
	{
		Unlock(GameplayType.Intruder);
	}

	void UnlockEmpty()
	{
		Unlock(GameplayType.Empty);
	}

	// ---------------------------------------------------
	void Back()
	{
		if (pressState)
			return;
		pressState = true;

		ScreenFlowManager.LoadLevel("MenuMain", false);
	}
}
