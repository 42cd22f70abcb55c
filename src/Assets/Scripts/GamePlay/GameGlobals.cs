/*
 * Holds process-wide game state and tuning in static members. Other code sets the current mode,
 * type, difficulty and tutorial flags here, and the word-time and word-count properties read them
 * together with round indexes from RoundsManager or TournamentManager and values from
 * ParametersManager. It also builds folder paths under the persistent data path and reads and
 * writes files there as text, bytes or JSON Hashtables. It keeps one texture cache that web loads
 * and GetSetCachedPicture both fill, formats times and ranks, and runs the ad flow that fires on
 * the first ShowAd call of a run. LoadInitialPicturesList must run before the two lookups into the
 * bundled picture list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Assets.Scripts.GamePlay.Avatars;
using Assets.Scripts.Common;
using System.Linq;
using System;

using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay.IngameManagement;

namespace Assets.Scripts.GamePlay
{
    public static class GameGlobals
    {
		public static bool isClientProvi = true;

		public const int MaxPlayers = 4;

		public const int ScoreMultiplier = 100000;
		public const int ScoreTimeMinus = 99999;

		public const float PingLostTimeToDisconnect = 5.0f;

		public static bool isCheats = false;

		public const string serverURL = "http://server.example/Harry/JSONtest.php";
        public const string configURL = "http://server.example/Harry/Config.php";

		public static bool blockShop = false;
		public static bool limitedShop = false;
		public static string[] keysInitialising = {
			"displayTournamentTuto",
			"displayTokenTuto",
			"displayTournamentRound3Tuto",
			"getFirstBonusPack",
			"getFirstBonusPackFacebook",
			"getFirstTutoWheelOfFortune",
			"displayTutorialFirstTime",
			"displayTutorialFirstTime2",
            "displayEvmeRiaConnect"
		};

        // Extension of the Question file
        public const string questionExtension = ".qes";
		/// <summary>
		/// Read by ShowAd, which shows no ad while it is set, and by the Quick branch of
		/// WordsInRoundValue, where it overrides the game type.
		/// </summary>
		public static bool isTutorial = false;
		public static bool justAfterTutorial;

		public static bool doShowAd = true;
		/// <summary>
		/// ShowAd clears this after its first request, so together with doShowAd it limits the ad
		/// request to one per run of the app.
		/// </summary>
		public static bool isGameJustLaunched = true;
		/// <summary>
		/// Set when the player clicks the ad; it blocks any later ShowAd from doing anything.
		/// </summary>
		public static bool isAdPressed = false;

		/// <summary>
		/// Reset to 0 each time the ad popup is shown.
		/// </summary>
		public static float timeToDisplayAdPassed = 0f;

		/// <summary>
		/// LoadAvatar uses this when it is given a null or empty name.
		/// </summary>
		public static string defaultPicture = "1";

		/// <summary>
		/// Stays null until LoadInitialPicturesList runs; it maps a picture name without its folder
		/// prefix to its MD5 string.
		/// </summary>
		private static Dictionary<string, string> _initialPicturesListWithMD5 = null;

		/// <summary>
		/// Static field initializers run once, when GameGlobals is first used, so these two delays
		/// keep the parameter values from that moment. Later changes in ParametersManager do not
		/// reach them.
		/// </summary>
		public static float NextQuestionInSec		= ParametersManager.Instance.getFloat("ingame_questionDelay", 2f);
		public static float HintDelay				= ParametersManager.Instance.getFloat("ingame_hint_delay", 10f);
        public static int FinalsDifficultyModifier = 0;


        public static GameplayMode currentGameMode;
        public static GameplayType currentGameType;
		public static GameplayType expectedSecondRoundType { get; set; }

		public static Difficulty currentDifficulty;

		public static Language language;
        public static Assets.Scripts.GamePlay.Avatars.PlayerProfile playerProfile;

        /// <summary>
        /// Maps the current game type to a subtitle localization key, Classic to M1 through
        /// Intruder to M4. Any other type gives an empty string.
        /// </summary>
        public static string currentGameType_LocID
        {
            get
            {
                if (currentGameType == GameplayType.Classic) return "IDS_TXT_RESULTS_TRAINING_SUBTITLE_M1";
                if (currentGameType == GameplayType.Empty) return "IDS_TXT_RESULTS_TRAINING_SUBTITLE_M2";
                if (currentGameType == GameplayType.Picture) return "IDS_TXT_RESULTS_TRAINING_SUBTITLE_M3";
                if (currentGameType == GameplayType.Intruder) return "IDS_TXT_RESULTS_TRAINING_SUBTITLE_M4";
                return string.Empty;
            }
        }

        /// <summary>
        /// Every save path joins Application.persistentDataPath with a fixed sub-folder using '/'.
        /// </summary>
        public static string TournamentSavePath
        {
            get { return Application.persistentDataPath + "/Question/Tournament"; }
        }
        public static string NormalSavePath
        {
            get { return Application.persistentDataPath + "/Question/Normal"; }
        }
        public static string PicturesSavePath
        {
            get { return Application.persistentDataPath + "/Question/Images";}
        }
		public static string AvatarsSavePath
		{
			get { return Application.persistentDataPath + "/Avatars"; }
		}
        public static string GameConfigSavePath
        {
            get { return Application.persistentDataPath + "/Config"; }
        }
		/// <summary>
		/// Uses the same folder as GameConfigSavePath; only the file names below keep the two
		/// configs apart.
		/// </summary>
		public static string ProfileConfigSavePath
		{
			get { return Application.persistentDataPath + "/Config"; }
		}
        public static string GameConfigFileName
        {
            get { return "gameconfig"; }
        }
		public static string ProfileConfigFileName
		{
			get { return "profileconfig"; }
		}
        /// <summary>
        /// The same prefix that LoadInitialPicturesList strips from bundled picture names.
        /// </summary>
        public static string PicturesURLCorePath
        {
            get {return "HarryPictures"; }
        }

        /// <summary>
        /// Creates the folder when it is missing and overwrites any existing file of that name.
        /// </summary>
        public static void SaveLocalFile(string path, string filename, string content)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path); //Create if first time here

            File.WriteAllText(path + "/" + filename, content);
        }
        public static void SaveLocalFile(string path, string filename, byte[] content)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path); //Create if first time here

            File.WriteAllBytes(path + "/" + filename, content);
        }
        /// <summary>
        /// Encodes the table to JSON and hands it to the string overload, which writes it as text.
        /// </summary>
        public static void SaveLocalFile(string path, string filename, Hashtable content)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path); //Create if first time here

            SaveLocalFile(path, filename, MiniJSON.JsonEncode(content));
        }

        public static bool CheckDirectoryExists(string path)
        {
            return Directory.Exists(path);
        }
        public static bool CheckIfFileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Returns an empty string only when the folder is missing. A missing file inside an
        /// existing folder makes File.ReadAllBytes throw. The bytes are decoded as UTF-8.
        /// </summary>
        public static string LoadLocalFile(string path, string filename)
        {
            if (!Directory.Exists(path))
                return string.Empty;

            UTF8Encoding encoder = new UTF8Encoding();
            return encoder.GetString(File.ReadAllBytes(path + "/" + filename));
        }
        /// <summary>
        /// Returns null when the folder is missing; otherwise it reads the whole file as raw bytes.
        /// </summary>
        public static byte[] LoadLocalFileInBytes(string path, string filename)
        {
            if (!Directory.Exists(path))
                return null;

            return File.ReadAllBytes(path + "/" + filename);
        }
        /// <summary>
        /// Reads the file through LoadLocalFile and casts the decoded JSON to a Hashtable. It
        /// returns null when the folder is missing.
        /// </summary>
        public static Hashtable LoadLocalFileInHashtable(string path, string filename)
        {
            if (!Directory.Exists(path))
                return null;

            return (Hashtable)MiniJSON.JsonDecode(LoadLocalFile(path, filename));
        }

        /// <summary>
        /// Rebuilds the lookup from the bundled text asset each time it is called. The asset holds
        /// ';'-separated entries of the form name|md5.
        /// </summary>
        public static void LoadInitialPicturesList()
        {
            _initialPicturesListWithMD5 = new Dictionary<string, string>();

            // If the asset is absent, the 'as' cast yields null and reading .text throws.
            string filesName = (Resources.Load("Config/picturesmd5") as TextAsset).text;
            string[] Splitted_filesName = filesName.Split(';');

            for (int i = 0; i < Splitted_filesName.Length; i++)
            {
                // Every entry, including an empty one after a trailing ';', must contain '|', or
                // the [1] index below throws.
                string name = Splitted_filesName[i].Split('|')[0];
                name = name.Replace("HarryPictures/", string.Empty);

                string md5 = Splitted_filesName[i].Split('|')[1];
                // Dictionary.Add throws if two entries share a name once the prefix is stripped.
                _initialPicturesListWithMD5.Add(name, md5);
            }
        }
        /// <summary>
        /// Needs LoadInitialPicturesList to have run first, since the dictionary is null before
        /// then.
        /// </summary>
        public static bool CheckIfFileExistsInInitialResources(string filename)
        {
            return _initialPicturesListWithMD5.ContainsKey(filename);
        }
        /// <summary>
        /// The indexer throws for an unknown name, so call CheckIfFileExistsInInitialResources
        /// first.
        /// </summary>
        public static string GetInitialPictureMD5(string filename)
        {
            return _initialPicturesListWithMD5[filename];
        }

        /// <summary>
        /// Seconds allowed per word. The mode chooses the branch: Quick goes by game type, while TV
        /// and Tournament go by their own manager's 0-based round index. Any other mode gets 20.
        /// </summary>
        public static float WordDisplayTime
        {
            get
            {
                if (currentGameMode == GameplayMode.Quick)
                {
                    if (currentGameType == GameplayType.Picture) return ParametersManager.Instance.getFloat("gameStructure_quick_picture_word_time", 20f);
                    if (currentGameType == GameplayType.Intruder) return ParametersManager.Instance.getFloat("gameStructure_quick_intruder_word_time", 20f);
                    if (currentGameType == GameplayType.Empty) return ParametersManager.Instance.getFloat("gameStructure_quick_empty_word_time", 20f);
                    return ParametersManager.Instance.getFloat("gameStructure_quick_classic_word_time", 20f);
                }
                else if (currentGameMode == GameplayMode.TV)
                {
                    // Rounds 0, 1 and 2 have their own keys; every later round uses the round-4
                    // key. For example, TV round 3 reads gameStructure_TV_round4_word_time, which
                    // defaults to 8.
                    if (RoundsManager.Instance.CurrentRound == 0) return ParametersManager.Instance.getFloat("gameStructure_TV_round1_word_time", 20f);
                    if (RoundsManager.Instance.CurrentRound == 1) return ParametersManager.Instance.getFloat("gameStructure_TV_round2_word_time", 20f);
                    if (RoundsManager.Instance.CurrentRound == 2) return ParametersManager.Instance.getFloat("gameStructure_TV_round3_word_time", 20f);
                    return ParametersManager.Instance.getFloat("gameStructure_TV_round4_word_time", 8f);
                }
                else if (currentGameMode == GameplayMode.Tournament)
                {
                    // Reads TournamentManager's round index, not RoundsManager's.
                    if (TournamentManager.Instance.CurrentRound == 0) return ParametersManager.Instance.getFloat("gameStructure_tournament_round1_word_time", 20f);
                    if (TournamentManager.Instance.CurrentRound == 1) return ParametersManager.Instance.getFloat("gameStructure_tournament_round2_word_time", 20f);
                    if (TournamentManager.Instance.CurrentRound == 2) return ParametersManager.Instance.getFloat("gameStructure_tournament_round3_word_time", 20f);
                    return ParametersManager.Instance.getFloat("gameStructure_tournament_round4_word_time", 20f);
                }

                return 20f;
            }
        }
        /// <summary>
        /// Passes CurrentRound - 1. In TV mode on round 0 that is -1, which matches no key check
        /// and falls through to the round-4 count.
        /// </summary>
        public static int WordsInPrevRound
        {
            get
            {
                return WordsInRoundValue(RoundsManager.Instance.CurrentRound - 1);
            }
        }
        public static int WordsInRound
        {
            get
            {
                return WordsInRoundValue(RoundsManager.Instance.CurrentRound);
            }
        }

		/// <summary>
		/// Number of words in a round. In Quick mode the round argument is ignored and the game
		/// type decides. In TV mode the round picks the key. In Tournament mode the value comes
		/// straight from TournamentManager.
		/// </summary>
		private static int WordsInRoundValue(int round)
		{
			if (currentGameMode == GameplayMode.Quick)
			{
				// The tutorial count wins over every game type.
				if (isTutorial) return ParametersManager.Instance.getInt("gameStructure_quick_tutorial_word_count", 5);

				if (currentGameType == GameplayType.Picture) return ParametersManager.Instance.getInt("gameStructure_quick_picture_word_count", 5);
				if (currentGameType == GameplayType.Intruder) return ParametersManager.Instance.getInt("gameStructure_quick_intruder_word_count", 5);
				if (currentGameType == GameplayType.Empty) return ParametersManager.Instance.getInt("gameStructure_quick_empty_word_count", 5);
				return ParametersManager.Instance.getInt("gameStructure_quick_classic_word_count", 5);
			}
			else if (currentGameMode == GameplayMode.TV)
			{
				if (round == 0) return ParametersManager.Instance.getInt("gameStructure_TV_round1_word_count", 5);
				if (round == 1) return ParametersManager.Instance.getInt("gameStructure_TV_round2_word_count", 5);
				if (round == 2) return ParametersManager.Instance.getInt("gameStructure_TV_round3_word_count", 5);
				return ParametersManager.Instance.getInt("gameStructure_TV_round4_word_count", 8);
			}
			else if (currentGameMode == GameplayMode.Tournament)
			{
				// Ignores round, so in tournaments WordsInPrevRound returns the same value as
				// WordsInRound.
				return TournamentManager.Instance.CurrentWordCount;
			}

            return 5;
		}

        /// <summary>
        /// Cost keys exist for rounds 1 to 3, with defaults of 2, 4 and 6. Any other round number
        /// costs 1.
        /// </summary>
        public static int ContinueGameCheatCost(int round)
        {
            if (round == 1) return ParametersManager.Instance.getInt("cost_nextRoundAfterDefeat_round1", 2);
            else if (round == 2) return ParametersManager.Instance.getInt("cost_nextRoundAfterDefeat_round2", 4);
            else if (round == 3) return ParametersManager.Instance.getInt("cost_nextRoundAfterDefeat_round3", 6);
            return 1;
        }
        /// <summary>
        /// Same layout as ContinueGameCheatCost, with defaults of 1, 2 and 3 and 1 for any other
        /// round.
        /// </summary>
        public static int RestartGameCheatCost(int round)
        {
            if (round == 1) return ParametersManager.Instance.getInt("cost_replayRoundAfterDefeat_round1", 1);
            else if (round == 2) return ParametersManager.Instance.getInt("cost_replayRoundAfterDefeat_round2", 2);
            else if (round == 3) return ParametersManager.Instance.getInt("cost_replayRoundAfterDefeat_round3", 3);
            return 1;
        }

		/// <summary>
		/// Keyed by URL or picture name. LoadTexture and GetSetCachedPicture share it, so a texture
		/// cached by either is returned by both.
		/// </summary>
		static private Dictionary<string, Texture> cachedTextures = new Dictionary<string, Texture>();
		static private Dictionary<string, Texture> cachedPictures = new Dictionary<string, Texture>();
		/// <summary>
		/// Coroutine that invokes the callback with a cached texture at once, or downloads it and
		/// caches it. The callback is never invoked when offline (PingState false) or when the
		/// download produces no texture.
		/// </summary>
		static IEnumerator LoadTexture(Action<Texture> callback, string path)
		{
			if (cachedTextures.ContainsKey(path)) {
				callback(cachedTextures[path]);
				yield break;
			}
			if (NetworkManager.Instance.PingState) {
				WWW loader = new WWW(path);
				yield return loader;
				if (loader.texture != null)
				{
					// Checked again after the yield, because another coroutine for the same path
					// may have cached it in the meantime, and Dictionary.Add would throw on the
					// duplicate.
					if (!cachedTextures.ContainsKey (path)) {
						cachedTextures.Add (path, loader.texture);
					}
					callback (loader.texture);
				}
			}
		}
        static private Texture LoadTextureFromLocal(string pictureName)
        {
			return Resources.Load("Avatars/" + pictureName) as Texture;
        }
        /// <summary>
        /// Tries the bundled Avatars resource first and calls back at once if it exists; otherwise
        /// it starts a web load on the owner's coroutine runner.
        /// </summary>
        public static void LoadAvatar(MonoBehaviour owner, Action<Texture> callback, string name)
        {
            if (string.IsNullOrEmpty(name)) name = defaultPicture;

            Texture local = LoadTextureFromLocal(name);
			// The replacement happens after the local lookup, so Resources is searched with the
			// unchanged name and only the web request sees the sized URL.
			name = name.Replace ("?type=large", "?width=100&height=100");
            if (local == null) 
                owner.StartCoroutine( LoadTexture(callback, name));
            else callback(local);
        }

        /// <summary>
        /// When offline, the callback runs synchronously with null. When online, it runs only if
        /// LoadTexture obtains a texture.
        /// </summary>
        public static void LoadTexture2D(MonoBehaviour owner, Action<Texture> callback, string URL)
        {
            Texture tex = null;
            if (NetworkManager.Instance.IsOnline)
            {
                owner.StartCoroutine(LoadTexture( callback, URL));
            }
            else callback(tex);
        }


		/// <summary>
		/// Folds days into hours. For example, 1 day 3 h 5 m 7 s becomes "27h 5m 7s".
		/// </summary>
		public static string BigTimeToString(TimeSpan time)
		{
			return (string.Format("{0}h {1}m {2}s", time.Days * 24 + time.Hours, time.Minutes, time.Seconds));
		}

		/// <summary>
		/// Under one minute it shows seconds and hundredths. For example, 12.34 gives seconds 12
		/// and (12.34 - 12) * 100, truncated to 33 or 34 by float precision. From one minute up it
		/// shows minutes and seconds only.
		/// </summary>
		public static string TimeToString(float TotalTime)
		{
			int intTime = (int)TotalTime;

			int minutes = intTime /60;
			int seconds = (int)(intTime %60.0f);
			int milliseconds = (int)((TotalTime - seconds) * 100);

			if (minutes == 0) return seconds + "\" " + milliseconds + "";
			else return minutes + "' " + seconds + "\"";
		}

		/// <summary>
		/// Ranks 1 to 3 have their own localized suffix; every other rank, 0 and negatives
		/// included, uses the OTHER key.
		/// </summary>
		public static string OrderNumerator(int rank)
		{
            switch (rank)
            {
                case 1: return Helpers.LocalizePattern("IDS_TXT_RANKING_MY_RANK_FIRST");
                case 2: return Helpers.LocalizePattern("IDS_TXT_RANKING_MY_RANK_SECOND");
                case 3: return Helpers.LocalizePattern("IDS_TXT_RANKING_MY_RANK_THIRD");
                default: return Helpers.LocalizePattern("IDS_TXT_RANKING_MY_RANK_OTHER");
            }
		}

		/// <summary>
		/// Tournament end minus server time, minus seconds since app start, minus the contest
		/// cooldown. For example, an end 10 h after server time, 1 h of runtime and a 2 h cooldown
		/// leave 7 h.
		/// </summary>
		public static TimeSpan TournamentTimeLeft
		{
			get { return NetworkManager.Instance.CurrentlyRunningTournament.EndTime - NetworkManager.Instance.CurrentlyRunningTournament.ServerTime - TimeSpan.FromSeconds(Time.realtimeSinceStartup) - TimeSpan.FromHours(ParametersManager.Instance.getFloat("gameStructure_tournament_contestCooldown", 2.0f)); }
		}
		/// <summary>
		/// Same subtraction as TournamentTimeLeft, but it starts from a fixed 2 h 1 min instead of
		/// the tournament's times.
		/// </summary>
		public static TimeSpan TournamentTimeLeft2
		{
			get { return (new TimeSpan(2, 1, 0)) - TimeSpan.FromSeconds(Time.realtimeSinceStartup) - TimeSpan.FromHours(ParametersManager.Instance.getFloat("gameStructure_tournament_contestCooldown", 2.0f)); }
		}
		public static TimeSpan TournamentCooldownDuration
		{
			get { return TimeSpan.FromHours(ParametersManager.Instance.getFloat("gameStructure_tournament_contestCooldown", 2.0f)); }
		}

		/// <summary>
		/// Random.Range with int bounds excludes the maximum, so candidates are codes 48 to 121.
		/// Each draw is repeated until the character is outside the listed punctuation, leaving
		/// digits and letters.
		/// </summary>
		public static string GenerateRandomString(int length)
		{
			var builder = new StringBuilder();

			char ch;
			for (int i = 0; i < length; i++)
			{
				ch = '!';
				// Starting ch at '!' forces at least one draw, because '!' is in the rejected set.
				while ("!:;<=>?@[\\]^_`".Contains(ch))
					ch = (char)UnityEngine.Random.Range(48, 122);

				builder.Append(ch);
			}

			return builder.ToString();
		}

        /// <summary>
        /// Each digit comes from Range(0, 10), which is 0 to 9, so leading zeros can occur. A
        /// length of 0 or less gives an empty string.
        /// </summary>
        public static string GenerateRandomNumericString(int length)
        {
            var builder = new StringBuilder();

            int ch;
            for (int i = 0; i < length; i++)
            {
                ch = UnityEngine.Random.Range(0, 10);
                builder.Append(ch);
            }

            return builder.ToString();
        }

		/// <summary>
		/// Shows the interstitial at most once per run. It does nothing in the tutorial or after
		/// the ad was clicked.
		/// </summary>
		public static void ShowAd()
		{
			// Interstitial CYMERO Ad, only shown once in between client launch, disabled in Tutorial mode or when pressed
			if (doShowAd && !isTutorial && !isAdPressed)
			{
				// Cleared before the asynchronous request, so later calls return early while the
				// request is still pending.
				doShowAd = false;

                if (isGameJustLaunched)
				{	
					PopupManager.Instance.ShowPopup<LoadingPopup>(null);
					NetworkManager.Instance.GetCymeroMobileAd((texture, adURL, clickStat1, clickStat2) =>
                	{
						// If the end-of-tournament popup is up when the ad arrives, the ad is
						// dropped and only the loading popup is hidden.
						if (PopupManager.Instance.IsPopupVisible<EndTournamentPopup>())
						{
							PopupManager.Instance.GetPopup<LoadingPopup>().Hide();
							return;
						}

						// The ad popup opens only when the main menu scene is loaded at callback
						// time.
						if (Application.loadedLevelName == "MenuMain")
						{	
                            timeToDisplayAdPassed = 0f;
		                    PopupManager.Instance.GetPopup<LoadingPopup>().Hide();
                    		// FillUp receives the texture, an action that sends the first stat
                    		// request, and a click action that marks the ad pressed, opens its URL
                    		// and sends the second stat request.
                    		PopupManager.Instance.ShowPopup<AdvertisingPopup>(null).FillUp(texture, () => ServiceManager.Instance.ProcessRequest(clickStat1, null), () =>
                        	{
								isAdPressed = true; 
                                AndroidExternal.OpenUrl(adURL);
                            	ServiceManager.Instance.ProcessRequest(clickStat2, null);
                        	});
                		}
                	}, 
                		delegate
                		{
								// The failure callback only hides the loading popup; doShowAd
								// stays false, so no retry happens in this run.
								PopupManager.Instance.GetPopup<LoadingPopup>().Hide();
							});

					// Set right after the request is issued, not inside the callbacks.
					isGameJustLaunched = false;	
				}
            }
        }		


        /// Android Tablett Detection
		private static int ORIENTATION_UNDEFINED = 0;
		private static int ORIENTATION_PORTRAIT = 1;
		private static int ORIENTATION_LANDSCAPE = 2;
		/// <summary>
		/// These ROTATION values match Android's Surface rotation constants, and the ORIENTATION
		/// values match Configuration orientation constants.
		/// </summary>
		private static int ROTATION_0 = 0;
		private static int ROTATION_180 = 2;
		private static int ROTATION_270 = 3;
		private static int ROTATION_90 = 1;
		private static int PORTRAIT = 0;
		private static int PORTRAIT_UPSIDEDOWN = 1;
		private static int LANDSCAPE = 2;
		private static int LANDSCAPE_LEFT = 3;
		/// <summary>
		/// Both Java objects are fetched on the first IsAndroidTablet call and kept for later
		/// calls.
		/// </summary>
		private static AndroidJavaObject mConfig;
		private static AndroidJavaObject mWindowManager;

		/// <summary>
		/// A device counts as a tablet when its natural orientation is landscape. It reports
		/// landscape at rotation 0 or 180, or portrait at rotation 90 or 270.
		/// </summary>
		public static bool IsAndroidTablet()
		{
			if (mWindowManager == null || mConfig == null)
			{
				// The activity wrapper is disposed by using and the resources object explicitly;
				// only the window manager and the configuration stay alive in the static fields.
				using(AndroidJavaObject jo_activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity"))
				{
					AndroidJavaObject resources = jo_activity.Call<AndroidJavaObject>("getResources");
					mWindowManager = jo_activity.Call<AndroidJavaObject>("getSystemService", "window");
					mConfig = resources.Call<AndroidJavaObject>("getConfiguration");
					resources.Dispose();
				}
			}

			AndroidJavaObject defaultDisplay = mWindowManager.Call<AndroidJavaObject>("getDefaultDisplay");
			int rotation = defaultDisplay.Call<int>("getRotation");
			defaultDisplay.Dispose();
			int orientation = mConfig.Get<int>("orientation");
			// For example, rotation 1 (90°) with orientation 1 (portrait) means the device is
			// landscape when upright, so this returns true.
			if ((rotation == ROTATION_0 || rotation == ROTATION_180) && (orientation == ORIENTATION_LANDSCAPE) || (rotation == ROTATION_90 || rotation == ROTATION_270) && (orientation == ORIENTATION_PORTRAIT))
				return(true);

			return(false);
		}

		// Cached textures
		public static Texture GetSetCachedPicture(string name, Texture texture = null)
		{
			// Returns the cached texture when the name exists, ignoring any texture passed in.
			// Otherwise it stores and returns the given texture, or returns null when none was
			// given.
			if(cachedTextures.ContainsKey(name))
			{
				return cachedTextures[name];
			}
			else if(texture != null)
			{
				cachedTextures.Add(name, texture);
				return texture;
			}
			else
			{
				return null;
			}
		}


		/// Check last usage of WHEEL PER DEVICE
		public static bool PerDeviceBlockerWheelAllowed()
		{
			Debug.Log("CHECKING IF WHEEL OF FORTUNE ALLOWED!");
			// Allows the wheel once per local calendar day per device. A call that returns true
			// also saves today's date, so the check itself uses up the day's allowance.
			bool isAllowed = true;


			// Check
			if (ES.Exists ( "PER_DEVICE_WHEEL_BLOCK" ))
			{
				Debug.Log("THERE IS PREVIOUS LOG ITEM");
				string storedValue = ES.Load<string> ( "PER_DEVICE_WHEEL_BLOCK", string.Empty);
				Debug.Log (string.Format ("TIME DIFFERENCE: now {0} : previous {1}", DateTime.Now.ToShortDateString(), storedValue));
				// Dates are compared as ToShortDateString text, so the result depends on the
				// device culture's short date format.
				isAllowed = DateTime.Now.ToShortDateString() != storedValue;
			}


			// Save
			if (isAllowed) ES.Save ( "PER_DEVICE_WHEEL_BLOCK", DateTime.Now.ToShortDateString());

			return isAllowed;
		}

		public static string CutPrice(string _price) {
			// Cut all required to display price correctly
			int index = _price.IndexOf(' ');
			_price = _price.Substring(0, (_price.Length+1) - index);
			return(_price);
		}



		/// <summary>
		/// The per-account index is a ';'-joined list of full entry keys. This deletes the entry's
		/// own key, then drops its key and any blank items from the index and saves the index back.
		/// </summary>
		public static void RemoveTournamentFromUnclaimedList(string ID)
		{
			List<string> ids = ES.Load<string> ("TOURNAMENT_UNCLAIMED_INDEX_" + ProfileManager.Instance.GetAccountID, string.Empty).Split (';').ToList ();
			ES.Delete ("TOURNAMENT_UNCLAIMED_" + ID);
			// Removing empty and single-space items also cleans up the blank item that Split
			// returns for an empty stored index.
			ids.RemoveAll (x => x == null || x == "TOURNAMENT_UNCLAIMED_" + ID || x == string.Empty || x == " ");
			ES.Save ("TOURNAMENT_UNCLAIMED_INDEX_" + ProfileManager.Instance.GetAccountID, string.Join (";", ids.ToArray ()));
		}


        /// <summary>
        /// Maps a payment method code to the enum; any unknown or null code maps to SMS.
        /// </summary>
        public static AllopassType StringToAllopassType(string _string)
        {
            switch (_string)
            {
                case "premium-calling":    return AllopassType.Audiotel;
                case "premium-sms":     return AllopassType.SMS;
                case "credit-card":    return AllopassType.CreditCard;
                case "internet-plus":    return AllopassType.InternetPlus;
                case "neosurf":         return AllopassType.Neosurf;
                case "hipay":       return AllopassType.Hipay;
                case "paysafecard":       return AllopassType.Paysafecard;
                case "mpme":         return AllopassType.InternetBox;
                default: return AllopassType.SMS;
            }
        }

        /// Save the EvmeRia UserID in the PlayerPrefs. Used for UserSynchro, AvatarHash and Collections management
        public static void SetEvmeRiaUserID(string userID)
        {
            string lastUserID = PlayerPrefs.GetString("evmeria_last_user_id");

            // The same ID goes under both keys, so after this call they always match.
            PlayerPrefs.SetString("evmeria_user_id", userID);
            PlayerPrefs.SetString("evmeria_last_user_id", userID);

            // Logged at error level, so it shows up even where only errors are logged.
            Debug.LogError("EvmeRia userID = " + userID + "");
        }
	}
}
