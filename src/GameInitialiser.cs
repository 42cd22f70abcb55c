/*
 * Boots the game from the initial scene. Start prepares local storage, app settings, analytics,
 * the first-launch pack setup and the network state, starts pinging, and runs a coroutine that
 * waits up to six seconds for the ping to succeed. If the ping times out,
 * HandleEnterGameOnRequestFailed rebuilds state from local data and enters the game offline. If it
 * succeeds, the player logs in with a stored access token or with guest credentials, registering a
 * new guest when none are stored. LoginToGame then chains configuration, profile, unlock sections,
 * tournament data and pack information, and compares MD5 checksums to choose between syncing packs
 * and entering directly. Update polls every frame for a finished sync plus a loaded profile, while
 * _isEnteringGame lets only the first EnterGame call proceed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Avatars;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.Network.Entities;
using Assets.Scripts.Tools;
using UnityEngine;

/* In overall, it's like main(String[] args) that starts all services, connect, checks parameters initializes game and runs 
 * menus etc... 
 */
public class GameInitialiser : MonoBehaviour
{
    // index of the last pack whose stored checksum is verified
    private const int LastCheckedPackIndex = 13;

    /// <summary>
    /// Prefab handed to OpponentManager.avatar_prefab when the game is entered, in GoToGame and in
    /// the unread-message branch of EnterGame.
    /// </summary>
    public Avatar avatar_prefab_hax;
    /// <summary>
    /// Set true by the first EnterGame call so that later calls from Update or callbacks do
    /// nothing. The coroutine resets it to false before logging in.
    /// </summary>
    private bool _isEnteringGame;
    /// <summary>
    /// True only when Start saw is_first_launch at 0. It gates the offline starting gold and routes
    /// the unread-message branch of EnterGame, where it is cleared.
    /// </summary>
    private bool _isThisFirstLaunch;

    void Start()
    {
        /* sharedPreferences */
        ES.Init();

        // Record token save time
        if (string.IsNullOrEmpty(ES.Load<string>("SavedTokenTime", string.Empty)))
        {
            DateTime now = DateTime.Now;
            // Saved only when the key is missing or empty, so the first value is kept.
            // ToLongTimeString stores the time of day without a date.
            ES.Save("SavedTokenTime", now.ToLongTimeString());
        }

        Application.runInBackground = false; // Runinbackground destroy the initialiser script so if we do the popup to check first time install it's not reachable anymore.
        Localization.instance.currentLanguage = "French";
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // check sharedPreferences
        Flurry.Init();

        _isThisFirstLaunch = false;
        // Must be checked before MakeInitialMD5CalculationsAndPacksSetup, because that method sets
        // is_first_launch to 1.
        if (CheckIfFirstLaunch())
        {
            _isThisFirstLaunch = true;
            MakeInitialMD5CalculationsAndPacksSetup();
        }
        PrepareESKeys();
        AssetUpdate.Instance.ResetUpdatedPackagesCounter();
        NetworkManager.ConnectionState = NetworkManager.NetworkManagerState.NotConnected;
        // Starts empty; GetPackagesInformations replaces it with the server's pack list.
        NetworkManager.Instance.PacksInfoDictionary = new Dictionary<NetworkManager.PackType, PackInfoEntity>();
        NetworkManager.Instance.IsFirstLaunchFromInitialiser = _isThisFirstLaunch;
        // Pinging must start before the coroutine, because the coroutine polls IsPingReachable to
        // decide between online and offline start.
        ServiceManager.Instance.StartPinging(OpponentManager.Instance);
        StartCoroutine(AwaitConnectionAndInit());
	}

    private void PrepareESKeys()
    {
        if (!ES.Exists("PER_DEVICE_WHEEL_BLOCK"))
        {
            // The tick count is written only once per device, and an existing value is never
            // overwritten.
            ES.Save("PER_DEVICE_WHEEL_BLOCK", DateTime.Now.Ticks);
        }
    }

    IEnumerator AwaitConnectionAndInit()
    {
        // The time budget shrinks by each frame's deltaTime, with one frame per yield. At 60 fps
        // that is roughly 360 polls before giving up.
        float timeout = 6f;
        while (!ServiceManager.Instance.IsPingReachable)
        {
            timeout -= Time.deltaTime;
            if (timeout < 0)
            {
                Debug.Log("COULD NOT CONNECT!! STARTING OFFLINE MODE");
                // Grants 350 offline tokens once, and only on a first launch. The saved flag stops
                // a later offline first launch, after a reset of is_first_launch, from granting
                // them again.
                if (_isThisFirstLaunch && !ES.Exists("ONETIME_START_EXTRA_GOLD_CLAIMED_OFFLINE"))
                {
                    ES.Save("ONETIME_START_EXTRA_GOLD_CLAIMED_OFFLINE", true);
                    Debug.Log("ADDING FIRST TIME OFFLINE GOLD");
                    PlayerPrefs.SetInt("offline_tokens", 350);
                    TokenManager.Instance.UpdateTokensWidget();
                }

                // Enters the game offline, then breaks out of the loop. The local setup after the
                // loop still runs, and the check on timeout below stops the login.
                HandleEnterGameOnRequestFailed();
                // The local setup below still runs for the offline game; the login does not.
                break;
            }
            yield return null;
        }

        // Logs only whether a token exists, never the token itself.
        Debug.LogError("access_token = " + (string.IsNullOrEmpty(PlayerPrefs.GetString("evmeria_access_token", string.Empty)) ? "<none>" : "<hidden>"));
        Debug.LogError("user_id = " + PlayerPrefs.GetString("evmeria_user_id", string.Empty));

        ATInternet.Instance.HitTag("Lancement::Splashscreen");

        GameGlobals.LoadInitialPicturesList();
        ProfileManager.Instance.LoadProfileConfigFromLocal();
        // Timeout is below zero only when the loop ended by timing out. A successful ping exits
        // the loop with the last check having left it at zero or above.
        if (timeout < 0)
        {
            yield break;
        }
        _isEnteringGame = false;
        // Placeholder count so the update is not already seen as finished before pack information
        // arrives; GetPackagesInformations or SyncData sets the real count.
        AssetUpdate.Instance.SetAmountOfPackagesToDownload(1);

        string _accessToken = PlayerPrefs.GetString("evmeria_access_token", string.Empty);
        string _userID = PlayerPrefs.GetString("evmeria_user_id", string.Empty);

        // check logged in EvmeRia
        if (!string.IsNullOrEmpty(_accessToken))
        {
            LoginEvmeRiaToGame(_accessToken, _userID);
        }
        else // log in as a guest
        {
            LoginGuestToGameFlow(); // Login via email
        }
    }

    void LoginGuestToGameFlow()
    {
        // reading from player prefs
        string _email = PlayerPrefs.GetString("emailAddress", string.Empty);
        // An empty stored email means no guest account exists yet on this device.
        string _pass = PlayerPrefs.GetString("password", string.Empty);

        // generate random when the app is launched for the first time
        if (string.IsNullOrEmpty(_email))
        {
            // Random credentials are registered first. They are stored only inside the success
            // callback, so a failed registration leaves the email empty and the next launch tries
            // again.
            _email = Utils.GenerateLogin();
            _pass = Utils.GeneratePass();
            string name = Localization.instance.Get("IDS_BTN_MENU_MAIN_GUESTACCOUNTNAME");

            NetworkManager.Instance.RegisterGuest(name, _email, _pass, "male", false,
            (object sender, BooleanEventArgs e) =>
            {
                PlayerPrefs.SetString("emailAddress", _email); // save for logging in next time
                PlayerPrefs.SetString("password", _pass);
                LoginGuestToGame(_email, _pass, () =>
                {
                    // Runs after login succeeds, because LoginGuestToGame invokes the callback
                    // before LoginToGame. It copies the device-wide offline experience into the
                    // key for this account.
                    PlayerPrefs.SetInt("offline_experience" + ServiceManager.Instance.CurrentSession.AccountID, PlayerPrefs.GetInt("offline_experience"));
                    // One-time grant for guests. It is tracked separately from the EvmeRia-login
                    // grant and from the offline grant.
                    if (!ES.Exists("ONETIME_START_EXTRA GOLD_CLAIMED"))
                    {
                        ES.Save("ONETIME_START_EXTRA GOLD_CLAIMED", true);
                        // Copies the device's offline_tokens into the account-keyed key, using 350
                        // when none were ever set.
                        PlayerPrefs.SetInt("offline_tokens" + ServiceManager.Instance.CurrentSession.AccountID, PlayerPrefs.GetInt("offline_tokens", 350));
                    }
                });
            },
            (object sender, PlayLiveEventArgs e) =>
            {
                HandleEnterGameOnRequestFailed();
            });
        }
        else
        {
            LoginGuestToGame(_email, _pass);
        }
    }

    bool CheckIfFirstLaunch()
    {
        // A missing key reads as 0, so a fresh install counts as a first launch.
        // MakeInitialMD5CalculationsAndPacksSetup sets it to 1, and HandleTokenExpired sets it
        // back to 0.
        return (PlayerPrefs.GetInt("is_first_launch", 0) == 0);
    }

    void MakeInitialMD5CalculationsAndPacksSetup()
    {
        AssetUpdate.Instance.SaveInitialPacks();
        AssetUpdate.Instance.SaveInitialConfig();
        AssetUpdate.Instance.SaveInitialOpponentsAvatars();
        // A non-empty updateDate makes GetPackagesInformations compare checksums instead of
        // forcing a full sync.
        PlayerPrefs.SetString("updateDate", DateTime.Now.ToShortDateString());
        PlayerPrefs.SetInt("is_first_launch", 1);
    }

    void LoginToGame()
    {
        Debug.Log("LoginToGame");
        // Each step starts only inside the previous step's callback. A false result from
        // configuration or from the additional sections sends the flow to the offline entry. The
        // GetProfileData result is not branched on, so the chain continues whether the profile
        // came from the server or from local data.
        GetGameConfiguration((bool result) =>
        {
            if (result)
            {
                Debug.Log("GetGameConfiguration:true");
                GetProfileData((bool profileResult) =>
                {
                    Debug.Log("GetProfileData:true");
                    GetProfileAdditionalSections((bool _result) =>
                    {
                        if (_result)
                        {
                            Debug.Log("GetProfileAdditionalSections:true");
                            // In each of the branches shown, the tournament chain ends in
                            // GetPackagesInformations: no running tournament, a null progress, a
                            // failed progress request, or a null or non-null details response.
                            NetworkManager.Instance.GetTournament((TournamentEntity _runningTournament) =>
                            {
                                NetworkManager.Instance.CurrentlyRunningTournament = _runningTournament;
                                if (NetworkManager.Instance.CurrentlyRunningTournament != null)
                                {
                                    NetworkManager.Instance.GetMyTournamentRank((int _myRank) =>
                                    {
                                        // The rank is stored on the tournament object before its
                                        // progress is requested.
                                        NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardRank = _myRank;
                                        NetworkManager.Instance.GetTournamentProgress(NetworkManager.Instance.CurrentlyRunningTournament.TournamentID, (TournamentProgressEntity _tournamentProgress) =>
                                        {
                                            if (_tournamentProgress != null)
                                            {
                                                NetworkManager.Instance.GetTournamentProgressDetails(_tournamentProgress.MatchID, (TournamentProgressEntity __tournamentProgressDetails) =>
                                                {
                                                    if (__tournamentProgressDetails != null)
                                                    {
                                                        // Only non-null details replace the current
                                                        // tournament progress.
                                                        NetworkManager.Instance.CurrentlyRunningTournamentProgress = __tournamentProgressDetails;
                                                    }
                                                    GetPackagesInformations();
                                                });
                                            }
                                            else
                                            {
                                                GetPackagesInformations();
                                            }
                                        }, () =>
                                        {
                                            GetPackagesInformations();
                                        });
                                    });
                                }
                                else
                                {
                                    GetPackagesInformations();
                                }
                            });
                        }
                        else
                        {
                            Debug.Log("GetProfileAdditionalSections:false");
                            HandleEnterGameOnRequestFailed();
                        }
                    });
                });
            }
            else
            {
                Debug.Log("GetGameConfiguration:false");
                HandleEnterGameOnRequestFailed();
            }
        });

    }

    void LoginEvmeRiaToGame(string access_token, string userID, Action callback = null)
    {
        // On success the optional callback runs first, then the one-time web gold check, then the
        // LoginToGame chain.
        NetworkManager.Instance.LoginToEvmeRia(access_token, userID, 
        (object sender, SessionEventArgs e) =>
        {
            if (callback != null)
            {
                callback();
            }

            // A value of -1 means no offline token balance has been stored for this account yet.
            int offlineTokens = PlayerPrefs.GetInt("offline_tokens" + ServiceManager.Instance.CurrentSession.AccountID, -1);

            // The grant needs both a missing flag and an account with no stored balance. It copies
            // the device's offline_tokens, or 350 when none were set.
            if (!ES.Exists("ONETIME_START_EXTRA_WEB_GOLD_CLAIMED") && offlineTokens == -1)
            {
                ES.Save("ONETIME_START_EXTRA_WEB_GOLD_CLAIMED", true);
                PlayerPrefs.SetInt("offline_tokens" + ServiceManager.Instance.CurrentSession.AccountID, PlayerPrefs.GetInt("offline_tokens", 350));
            }
            LoginToGame();
        }, 
        (object sender, PlayLiveEventArgs e) =>
        {
            // handle logging failure
            Hashtable hash = MiniJSON.JsonDecode(e.Message) as Hashtable;
            // The failure message is parsed as JSON. A body carrying "code" whose response message
            // is "access_token_expired" leads to the session-lost popup; any other failure enters
            // the game offline.
            if (hash != null && hash.ContainsKey("code"))
            {
                int error_code = ServiceManager.Instance.DecodeInteger(hash, "code");
                Hashtable response = hash["response"] as Hashtable;
                if (ServiceManager.Instance.DecodeString(response, "message").Equals("access_token_expired"))
                {
                    HandleTokenExpired();
                }
                else
                {
                    HandleEnterGameOnRequestFailed();
                }
            }
            else
            {
                HandleEnterGameOnRequestFailed();
            }
        });
    }

    private void HandleTokenExpired()
    {
        // The popup's close action clears the stored credentials and resets is_first_launch to 0,
        // then reloads the Initialiser scene. Start then runs again, repeats the initial pack
        // setup and logs in as a new guest.
        PopupManager.Instance.GetPopup<InformPopup>()
            .FillUp(
                Helpers.LocalizePattern("IDS_TXT_POPUP_SESSION_LOST_TITLE"),
                Helpers.LocalizePattern("IDS_BTN_POPUP_TOKEN_EXPIRED"),
                Helpers.LocalizePattern("IDS_BTN_POPUP_TOURNAMENT_DEVICE_SECURITY_CLOSE"),
                string.Empty, true);
        PopupManager.Instance.ShowPopup<InformPopup>(delegate
        {
            Utils.LogError("Token expired");
            Utils.LogError("Log in as guest");
            // log in as guest
            PlayerPrefs.SetString("evmeria_access_token", string.Empty);
            PlayerPrefs.SetString("evmeria_user_id", string.Empty);
            PlayerPrefs.SetString("emailAddress", string.Empty);
            PlayerPrefs.SetString("password", string.Empty);

            // load first time looks
            PlayerPrefs.SetInt("is_first_launch", 0);

            // load initialiser again
            Application.LoadLevel("Initialiser");
        });
    }

    void LoginGuestToGame(string email, string pass, Action callback = null)
    {
        // On success the callback runs before LoginToGame, so the account-keyed values are written
        // before the data chain starts.
        NetworkManager.Instance.LoginAsGuest(email, pass, false,
            (object sender, SessionEventArgs e) =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                    LoginToGame();
                },
            (object sender, PlayLiveEventArgs e) =>
                {
                    HandleEnterGameOnRequestFailed();
                });
    }

    void GetGameConfiguration(Action<bool> callback)
    {
        // Server data reloads the configuration and reports true. On failure the local
        // configuration is loaded, and its success or failure is what gets reported.
        NetworkManager.Instance.GetGameData((GameDataEntity gameData) =>
            {
                ParametersManager.Instance.ReloadConfigFile(gameData, true);

                if (callback != null)
                {
                    callback(true);
                }
            },
        () =>
            {
                bool result = false;
                result = ParametersManager.Instance.ReloadConfigFileFromLocal();
                if (callback != null)
                {
                    callback(result);
                }
            });
    }

    void GetProfileAdditionalSections(Action<bool> callback)
    {
        NetworkManager.Instance.GetHarryProfile((Hashtable additionalSection) =>
            {
                List<KeyValue> keyValues = new List<KeyValue>();
                // Relies on Classic..Intruder and Easy..Hard being contiguous integer ranges, and
                // builds lower-cased keys. For example, Normal and Picture give
                // "unlockRank_normal_picture".
                for (int i = (int)GameplayType.Classic; i <= (int)GameplayType.Intruder; i++)
                {
                    for (int j = (int)Difficulty.Easy; j <= (int)Difficulty.Hard; j++)
                    {
                        string key = "unlockRank_" + ((Difficulty)j).ToString().ToLower() + "_" + ((GameplayType)i).ToString().ToLower();
                        CheckForUpdate(additionalSection, keyValues, key);
                    }
                }

                for (int j = (int)Difficulty.Easy; j <= (int)Difficulty.Hard; j++)
                {
                    // TV keys keep "TV" in upper case, for example "unlockRank_TV_hard".
                    string key = "unlockRank_TV_" + ((Difficulty)j).ToString().ToLower();
                    CheckForUpdate(additionalSection, keyValues, key);
                }

                foreach (string key in GameGlobals.keysInitialising)
                {
                    CheckForUpdate(additionalSection, keyValues, key);
                }

                // Saved after every key is merged, so values switched to true from the server are
                // stored locally before any upload.
                ProfileManager.Instance.SaveProfileConfigWithAdditionalSections();

                // Uploads only the keys gathered by CheckForUpdate and forwards the upload result.
                // With nothing to upload it reports true at once.
                if (keyValues.Count > 0)
                {
                    ProfileManager.Instance.UpdateProfileKeyValues(keyValues.ToArray(), (bool _result) =>
                        {
                            if (callback != null)
                            {
                                callback(_result);
                            }
                        });
                }
                else
                {
                    if (callback != null)
                    {
                        callback(true);
                    }
                }
            },
        () =>
            {
                // A failed request reports false, which sends LoginToGame to the offline entry.
                if (callback != null)
                {
                    callback(false);
                }
            });
    }

    /// <summary>
    /// Merges one unlock flag so that true on either side wins. If the server lacks the key or
    /// holds false while local holds true, the local value is queued for upload. If the server
    /// holds true, the local value is set to true. When both are false nothing changes. The key
    /// must exist in the local profile table whenever it is queued for upload.
    /// </summary>
    private void CheckForUpdate(Hashtable serverValues, List<KeyValue> listToUpdate, string key)
    {
        if (!serverValues.ContainsKey(key))
        {
            listToUpdate.Add(new KeyValue(key, ProfileManager.Instance.ProfileHashtable[key].ToString()));
            return;
        }

        if (!ServiceManager.Instance.DecodeBool(serverValues, key) && ServiceManager.Instance.DecodeBool(ProfileManager.Instance.ProfileHashtable, key))
        {
            listToUpdate.Add(new KeyValue(key, ProfileManager.Instance.ProfileHashtable[key].ToString()));
        }
        else if (ServiceManager.Instance.DecodeBool(serverValues, key))
        {
            ProfileManager.Instance.ProfileHashtable[key] = true;
        }
    }

    void GetProfileData(Action<bool> callback)
    {
        NetworkManager.Instance.GetProfileData((ProfileDataEntity profileData) =>
            {
                // Same pattern as GetGameConfiguration: server profile data reports true, and the
                // local fallback reports its own result.
                ProfileManager.Instance.ReloadProfileConfigFile(profileData);

                if (callback != null)
                {
                    callback(true);
                }
            },
        () =>
            {
                bool result = false;
                result = ProfileManager.Instance.ReloadProfileConfigFileFromLocal();
                if (callback != null)
                {
                    callback(result);
                }
            }, true);
    }

    void GetPackagesInformations()
    {   
        Debug.LogError("LOL");
        NetworkManager.Instance.GetPacksInformations((Dictionary<NetworkManager.PackType, PackInfoEntity> dictOfPacks) =>
            {
                NetworkManager.Instance.PacksInfoDictionary = dictOfPacks;

                // With no updateDate there is no local baseline, so every pack is marked for
                // download.
                if (string.IsNullOrEmpty(PlayerPrefs.GetString("updateDate")))
                {
                    SyncData(true);
                }
                else
                {
                    bool isSyncRequired = false;
                    int packagesInSyncCounter = 0;
                    foreach (KeyValuePair<NetworkManager.PackType, PackInfoEntity> pair in NetworkManager.Instance.PacksInfoDictionary)
                    {
                        // The pictures list is always refreshed and counted, without any checksum
                        // comparison.
                        if (pair.Key == NetworkManager.PackType.PicturesList)
                        {
                            pair.Value.IsUpdateRequired = true;
                            isSyncRequired = true;
                            packagesInSyncCounter++;
                            continue;
                        }

                        // The stored checksum for each pack type is kept under "<PackType>MD5".
                        string localMD5 = PlayerPrefs.GetString(pair.Key + "MD5", string.Empty);

                        // Only pack types 0 through LastCheckedPackIndex have their saved file
                        // re-hashed. Because && short-circuits, other types never load a file and
                        // are judged only by the server checksum.
                        bool FileCorrupted = ( // this preprocessor-ished piece of code means - just check the file checksum if this is a pack file
                            (int)pair.Key >= 0 &&
                             (int)pair.Key <= LastCheckedPackIndex
                            &&
                             // check if file is corrupted
                             Utils.Md5Sum(AssetUpdate.Instance.LoadSavedPack(NetworkManager.Instance.PackTypeToDescriptor(
                                    pair.Key))) != localMD5
                            );

                        // For example, stored "a", server "a" and saved file hashing to "b" still
                        // marks the pack for update.
                        if (localMD5 != pair.Value.MD5 || FileCorrupted)
                        {
                            pair.Value.IsUpdateRequired = true;
                            isSyncRequired = true;
                            packagesInSyncCounter++;
                        }
                    }
                    // Sets the real download count; SyncData(false) keeps the flags set in this
                    // loop.
                    AssetUpdate.Instance.SetAmountOfPackagesToDownload(packagesInSyncCounter);

                    if (isSyncRequired)
                    {
                        SyncData(false);
                    }
                    else
                    {
                        // Nothing differs from the server, so the game is entered without syncing.
                        EnterGame();
                    }
                }
            }, () =>
            {   
                HandleEnterGameOnRequestFailed();
            });
    }

    void CannotConnectToGame()
    {
        Utils.LogError("CANNOT CONNECT TO GAME POPUP");

        HandleEnterGameOnRequestFailed();
    }

    void EnterGame()
    {
        // Only the first call proceeds, because Update keeps calling EnterGame each frame once
        // data is ready.
        if (!_isEnteringGame)
        {
            Debug.Log("GAME IS STARTING");
            _isEnteringGame = true;
            // MOTD
            if (NetworkManager.ConnectionState == NetworkManager.NetworkManagerState.Connected)
            {
                // When connected, the first message decides the route; any request failure or
                // empty list goes straight to GoToGame.
                NetworkManager.Instance.GetMessages((List<MessageEntity> listOfMessages) =>
                    {
                        if (listOfMessages != null && listOfMessages.Count > 0)
                        {
                            // An already read first message goes straight to the game.
                            if (!listOfMessages[0].IsRead)
                            {
                                NetworkManager.Instance.ReadMessage(listOfMessages[0].ID.ToString(), () =>
                                    {
                                        // On a first launch the flag is cleared on both this
                                        // object and NetworkManager before entering.
                                        if (_isThisFirstLaunch)
                                        {
                                            _isThisFirstLaunch = false;
                                            NetworkManager.Instance.IsFirstLaunchFromInitialiser = _isThisFirstLaunch;
                                            GoToGame();
                                        }
                                        else
                                        {
                                            LoadAllPacksBeforeEnterGame();
                                            OpponentManager.Instance.avatar_prefab = avatar_prefab_hax;

                                            // Either shows the wheel of fortune, which is given
                                            // "MenuMain" as its target, or loads the menu
                                            // directly.
                                            if (GameGlobals.PerDeviceBlockerWheelAllowed())
                                            {
                                                WheelOfFortuneManager.InvokeWheelOfFortune("MenuMain");
                                            }
                                            else
                                            {
                                                ScreenFlowManager.LoadLevel("MenuMain");
                                            }
                                        }
                                    });
                            }
                            else
                            {
                                GoToGame();
                            }
                        }
                        else
                        {
                            GoToGame();
                        }
                    }, delegate { GoToGame(); });
            }
            else
            {
                GoToGame();
            }
        }
    }

    void LoadAllPacksBeforeEnterGame()
    {
        // Loads each type from Classic to Intruder with each difficulty from Easy to Hard, then
        // the Scud packs for Classic and Tournament.
        for (int i = (int)GameplayType.Classic; i <= (int)GameplayType.Intruder; i++)
        {
            for (int j = (int)Difficulty.Easy; j <= (int)Difficulty.Hard; j++)
            {
                WordRepository.Instance.LoadSavedPack((GameplayType)i, (Difficulty)j, false);
            }
        }
        WordRepository.Instance.LoadSavedPack(GameplayType.Classic, Difficulty.Scud, false); // random normal packs load
        WordRepository.Instance.LoadSavedPack(GameplayType.Tournament, Difficulty.Scud, false); // random normal packs load
    }

    void GoToGame() // enter game flow
    {
        // Packs are loaded before the update is marked finished and before the menu scene is
        // requested.
        LoadAllPacksBeforeEnterGame();
        AssetUpdate.Instance.FinishUpdate();
        ScreenFlowManager.LoadLevel("MenuMain");
        OpponentManager.Instance.avatar_prefab = avatar_prefab_hax;
    }

    void HandleEnterGameOnRequestFailed()
    {
        Debug.LogWarning("HandleEnterGameOnRequestFailed");
        // Checking if corruptions happened in packs saved on device:
        bool areStoredPacksValid = true;
        // Each pack type from 0 to LastCheckedPackIndex is re-hashed and compared with its stored
        // checksum; one mismatch sets the flag to false.
        for (var i = 0; i <= LastCheckedPackIndex; ++i)
        {
            if (Utils.Md5Sum(
                AssetUpdate.Instance.LoadSavedPack(
                NetworkManager.Instance.PackTypeToDescriptor(((NetworkManager.PackType)i)))) !=
                PlayerPrefs.GetString(((NetworkManager.PackType)i) + "MD5", string.Empty))
                areStoredPacksValid = false; // Found corrupted pack
        }

        // Trying to load Config and Profile data that we have
        bool isUpdateDateCheck = !string.IsNullOrEmpty(PlayerPrefs.GetString("updateDate"));
        // Falls back to the configuration and profile saved on the device, so the game can run
        // without a server response.
        bool isConfigReloaded = ParametersManager.Instance.ReloadConfigFileFromLocal(true);
        bool isProfileConfigReloaded = ProfileManager.Instance.ReloadProfileConfigFileFromLocal();

        // The token widget state is rebuilt from whatever profile GameGlobals now holds before
        // entering.
        TokenManager.Instance.HandleProfileData(GameGlobals.playerProfile);

        EnterGame();
    }

    void SyncData(bool updateAll = true)
    {

        if (updateAll)
        {
            // With updateAll every pack is marked and counted. Without it, the flags and count set
            // by GetPackagesInformations are kept.
            int packagesInSyncCounter = 0;

            foreach (KeyValuePair<NetworkManager.PackType, PackInfoEntity> pair in NetworkManager.Instance.PacksInfoDictionary)
            {
                pair.Value.IsUpdateRequired = true;
                packagesInSyncCounter++;
            }
            AssetUpdate.Instance.SetAmountOfPackagesToDownload(packagesInSyncCounter);
        }

        // Passes this object to the pack sync.
        AssetUpdate.Instance.SyncPacks(this);

    }

    void Update()
    {
        // Runs every frame, including during login. It fires once AssetUpdate reports finished and
        // a player profile is loaded, and the _isEnteringGame guard turns repeat calls into
        // no-ops.
        if (AllDataIsReady())
        {
            EnterGame();
        }
    }

    bool AllDataIsReady()
    {
        return AssetUpdate.Instance.IsUpdateFinished() && GameGlobals.playerProfile != null;
    }

    private void SetPlayerAccount(IDictionary json)
    {
        // Replaces the global player profile with one built from the given JSON dictionary.
        GameGlobals.playerProfile = PlayerProfile.MakePlayerProfile(json);
    }
}
