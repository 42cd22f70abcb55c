/*
 * Builds the achievements screen. It loads a list of Achievement objects, either from the social
 * platform after authentication or from a bundled offline description resource, and lays them out
 * as rows in a scrollable panel. Start shows a loading popup and forces a reload through
 * GetLoadedAchievements, whose callback PopulateAchievements hides the popup and builds the rows
 * once. The loaded list is kept in a static field, so later callers get the cached list unless
 * they force a reload. Update handles the mouse wheel and Escape, re-clamps the panel and dims the
 * scroll buttons based on the panel's position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Tools;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class AchievementsController : MonoBehaviour
{
	public AchievementsRow achievementRow;
	public UIPanel draggablePanel;
	public UIButton gameCenter;
	public UILabel achievementsCountLabel;
    /// <summary>
    /// Number of rows built by PopulateAchievements; it sets the scroll limits in Update and
    /// Scroll, and stays 0 until the list arrives.
    /// </summary>
    int achievementsCount;

	/// <summary>
	/// Guards PopulateAchievements so the rows are built only for the first callback this instance
	/// receives.
	/// </summary>
	private bool wasLoaded;

	public UISprite TopButtonImage;
	public UISprite UpButtonImage;
	public UISprite DownButtonImage;
	public UISprite BottomButtonImage;

	/// <summary>
	/// Static cache shared by every instance and by every GetLoadedAchievements caller; it stays
	/// null until a load completes.
	/// </summary>
	private static List<Achievement> loadedAchievements;

	private static string[] cachedOfflineData = null;
	private static string[] offlineData
	{
		get
		{
			if (cachedOfflineData == null)
			{
				// Read once per process: each ';'-separated entry describes one achievement and is
				// later split on '|' into at least seven fields.
				cachedOfflineData = Utils.ReadFileFromResources("AchievementsDescription").Split(';');
			}

			return cachedOfflineData;
		}
	}

	void Start()
	{
		gameCenter.gameObject.SetActive(false);

		PopupManager.Instance.ShowPopup<LoadingPopup>();

		wasLoaded = false;
		// Passing true always rebuilds the list, so this screen never starts from the cache.
		GetLoadedAchievements(PopulateAchievements, true);
	}

	public static void GetLoadedAchievements(Action<List<Achievement>> callback, bool forceReload = false)
	{
		Debug.Log("Getting Achievemetns");
		// With a cache and no forced reload, the callback runs synchronously with the cached list;
		// otherwise it may run later, after the platform answers.
		if (loadedAchievements == null || forceReload)
		{
			List<Achievement> newAchievements = new List<Achievement>();
			// Without network the list is built from the offline data. A NullReferenceException
			// thrown by Authenticate falls back to the same offline build.
			if (ServiceManager.Instance.IsPingReachable)
			{
				try
				{
					SocialClass.Instance.Authenticate(Social.localUser, (x) => OnAuthenticate(forceReload, newAchievements, callback));
				}
				catch (NullReferenceException)
				{
					foreach (string data in offlineData)
					{
						string[] splitted = data.Split('|');

						if (AchievementsProgressManager.Instance.IsUnlocked(splitted[0]))
						{
							Debug.Log(AchievementsProgressManager.Instance.IsUnlocked(splitted[0]) + ": unlocked");
						}

						// Fields 2, 0, 6, 1 and 4 of the entry feed the Achievement, with progress
						// fixed at 0. Field 1 must parse as an int, or int.Parse throws. The
						// unlocked flag comes from local progress.
						newAchievements.Add(new Achievement(splitted[2], splitted[0], splitted[6],
							int.Parse(splitted[1]), AchievementsProgressManager.Instance.IsUnlocked(splitted[0]), null,
							splitted[0], null, null, 0, splitted[4], false));
					}

					loadedAchievements = newAchievements;
					callback(newAchievements);
				}
            }
			else
			{
				foreach (string data in offlineData)
				{
					string[] splitted = data.Split('|');

                    if (AchievementsProgressManager.Instance.IsUnlocked(splitted[0]))
                    {
                        Debug.Log(AchievementsProgressManager.Instance.IsUnlocked(splitted[0]) + ": unlocked");
                    }

					// Same offline build as in the catch branch above.
					newAchievements.Add(new Achievement(splitted[2], splitted[0], splitted[6],
						int.Parse(splitted[1]), AchievementsProgressManager.Instance.IsUnlocked(splitted[0]), null,
						splitted[0], null, null, 0, splitted[4], false));
				}

				loadedAchievements = newAchievements;
				callback(newAchievements);
			}
		}
		else
		{
			callback(loadedAchievements);
		}		
	}

	/// <summary>
	/// Runs after authentication: it fetches progress, then descriptions, and builds one
	/// Achievement per description.
	/// </summary>
	private static void OnAuthenticate(bool forceReload, List<Achievement> newAchievements, Action<List<Achievement>> callback)
	{
        // A cached, non-empty list means the fetch is skipped and the callback gets the cache.
        if (!forceReload && loadedAchievements != null && loadedAchievements.Count > 0)
		{
			callback(loadedAchievements);
			return;
		}	
		SocialClass.Instance.LoadAchievements(delegate(IAchievement[] ach)
		{
			SocialClass.Instance.LoadAchievementDescriptions(delegate(IAchievementDescription[] desc)
			{
				foreach (IAchievementDescription iAchievementDescription in desc)
				{
					// If several progress entries share the id, the last one wins; a description
					// with no entry becomes a locked achievement at 0 percent.
					IAchievement matchingAchievement = null;
					foreach (IAchievement iAchievement in ach)
					{
						if (iAchievement.id == iAchievementDescription.id)
						{
							matchingAchievement = iAchievement;
						}
					}

					if (matchingAchievement != null)
					{
						// percentCompleted is truncated by the int cast, so 99.9 becomes 99.
						newAchievements.Add(new Achievement(
							iAchievementDescription.title,
							iAchievementDescription.id,
							iAchievementDescription.achievedDescription,
							iAchievementDescription.points,
							matchingAchievement.completed, null,
							iAchievementDescription.id,
							null,
							null,
							(int) matchingAchievement.percentCompleted,
							iAchievementDescription.unachievedDescription,
							iAchievementDescription.hidden));
					}
					else
					{
						newAchievements.Add(new Achievement(
							iAchievementDescription.title,
							iAchievementDescription.id,
							iAchievementDescription.achievedDescription,
							iAchievementDescription.points, false, null, iAchievementDescription.id, null, null, 0,
							iAchievementDescription.unachievedDescription,
							iAchievementDescription.hidden));
					}
				}

				//check for missing achives
				foreach (IAchievement iAchievement in ach)
				{
					if (iAchievement.completed)
					{
						// Each completed achievement reported by the platform is stored locally
						// under an UNLOCKED_ tag keyed by its id.
						ES.Save("achievements.txt?tag=UNLOCKED_" + iAchievement.id, true);
					}
				}

				// Sorting by AchievementCode fixes the display order no matter what order the
				// platform returned.
				newAchievements.Sort((z, v) => { return z.AchievementCode.CompareTo(v.AchievementCode); });

				loadedAchievements = newAchievements;
				callback(newAchievements);
			});
		});
	}


	public void PopulateAchievements(List<Achievement> list)
	{
		PopupManager.Instance.GetPopup<LoadingPopup>().Hide();

		// Later callbacks only hide the loading popup and leave the existing rows in place.
		if (wasLoaded)
		{
			return;
		}

		wasLoaded = true;

		if (draggablePanel == null)
		{
			Debug.Log("Stopped loading achievements. Most likely, trying to load from wrong scene.");
			return;
		}

		// Any children already under the panel are cleared before the new rows are instantiated.
		List<GameObject> toDestroy = new List<GameObject>();
		foreach (var child in draggablePanel.transform)
		{
			toDestroy.Add(((Transform) child).gameObject);
		}

		toDestroy.ForEach(child =>
		{
			Destroy(child);
		});

		achievementsCount = list.Count;
		// The label reads unlocked/total; for example, 3 unlocked out of 12 gives "3/12".
		achievementsCountLabel.text = list.Where(x => x.IsUnlocked).Count() + "/" + achievementsCount;

		for (int i = 0; i < list.Count; i++)
		{
			AchievementsRow row = Instantiate(achievementRow, Vector3.zero, Quaternion.identity) as AchievementsRow;
			// Init parents the row to the panel and positions it by its index.
			row.Init(draggablePanel, i, list[i]);
		}


		draggablePanel.gameObject.SetActive(false);
		draggablePanel.gameObject.SetActive(true);

		// Called after every row's Init, so each row reads the unviewed ids for its new badge
		// before they are marked viewed.
		SocialClass.Instance.MarkAchievementsViewed();
	}

	private void BackButton()
	{
		ScreenFlowManager.LoadLevel("MenuMain");
	}

	private void GameCenter()
	{
		SocialClass.Instance.ShowAchievementsUI();
	}

	private void Update()
	{
		if (Input.GetAxis("Mouse ScrollWheel") > 0f) // forward
		{
			ScrollUp();
		}
		if (Input.GetAxis("Mouse ScrollWheel") < 0f) // backwards
		{
			ScrollDown();
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (PopupManager.Instance.HasActivePopups())
			{
				PopupManager.Instance.HideCurrentPopup();
			}
			else
			{
				// Escape closes the top popup first; returning to the main menu waits until no
				// intro/outro animation is playing.
				if(IntroOutroAnimation.AnimationBeingPlayed == false){
					BackButton();

				}
			}
		}

        // Counts down every frame; Scroll only sets a new spring target once this reaches 0 or
        // below.
        scrollCooldown--;

		// With more than 4 rows, the panel is re-clamped to its bounds every fifth frame.
		if (achievementsCount > 4)
		{
			if (frameCounter++ % 5 == 0)
			{
				draggablePanel.GetComponent<UIDraggablePanel>().RestrictWithinBounds(false);
			}
		}

		// Below y 130 the top and up buttons go to half alpha and their colliders are disabled.
		// Above achievementsCount*235 (2350 for 10 rows) the down and bottom buttons are treated
		// the same way.
		bool canUp = draggablePanel.transform.localPosition.y < 130f;
		bool canDown = draggablePanel.transform.localPosition.y > achievementsCount*235;
		TopButtonImage.alpha = canUp ? 0.5f : 1f;
		UpButtonImage.alpha = canUp ? 0.5f : 1f;
		DownButtonImage.alpha = canDown ? 0.5f : 1f;
		BottomButtonImage.alpha = canDown ? 0.5f : 1f;
		TopButtonImage.transform.parent.GetComponent<BoxCollider>().enabled = !canUp;
		UpButtonImage.transform.parent.GetComponent<BoxCollider>().enabled = !canUp;
		DownButtonImage.transform.parent.GetComponent<BoxCollider>().enabled = !canDown;
		BottomButtonImage.transform.parent.GetComponent<BoxCollider>().enabled = !canDown;
	}
	
	int scrollCooldown = 0;
	int frameCounter = 0;

	void Scroll(float target)
	{
	    // Four or fewer rows get no scrolling, so every scroll request returns here.
	    if (achievementsCount < 5)
	    {
	        return;
	    }
	    
		SpringPanel panel = draggablePanel.GetComponent<SpringPanel>();

		if (panel != null)
		{
			if (scrollCooldown <= 0)
			{
				// Blocks new targets for 9 frames, so rapid wheel ticks don't stack moves.
				scrollCooldown = 9;
				panel.target = new Vector3(0f, target, 0f);
				panel.enabled = true;
			}
			// The realign coroutine starts on every call, even when the cooldown blocked a new
			// target.
			StartCoroutine(DelayedAlign(panel));
		}
	}

	/// <summary>
	/// This exist because slowly scroll break the "RestictWithinBonds"
	/// </summary>
	/// <param name="spring"></param>
	/// <returns></returns>
	public IEnumerator DelayedAlign(SpringPanel spring)
	{
		// Waits each frame until the spring disables itself, then clamps the panel.
		while (spring.enabled)
		{
			yield return null;
		}

		draggablePanel.GetComponent<UIDraggablePanel>().RestrictWithinBounds(false);
	}

    public void ScrollUp()
    {
        // Each step is 840 units: up subtracts from y, down adds.
        Scroll(draggablePanel.transform.localPosition.y - 840);
    }

    public void ScrollDown()
    {
        Scroll(draggablePanel.transform.localPosition.y + 840);
    }

    public void ScrollTop()
    {
        Scroll(0f);
    }

    public void ScrollBottom()
    {
        // The bottom target is 240 per row; for example, 12 rows aim at y 2880.
        Scroll(achievementsCount * 240);
    }
}
