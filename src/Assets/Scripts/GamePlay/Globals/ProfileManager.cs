/*
 * Keeps the player's profile as a Hashtable read from a local file, adds false entries for any
 * missing rank-unlock and initialisation keys, and writes it back, stamping the session's
 * AccountID when connected. A separate path builds GameGlobals.playerProfile from a
 * ProfileDataEntity, either passed in or rebuilt from the same file. Earned experience is banked
 * per account in PlayerPrefs and sent to the server together with banked tokens. Two in-flight
 * counters stop overlapping sends from carrying the same amount twice, and the bank shrinks only
 * when the server accepts a send. Rank comes from ParametersManager's level thresholds applied to
 * server experience plus the banked part.
 */
using System.Collections;
using System.IO;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay.Avatars;
using Assets.Scripts.Network.Entities;

namespace Assets.Scripts.GamePlay.Globals
{
    using System;

    using UnityEngine;

    public class ProfileManager
    {
        /// <summary>
        /// Null until LoadProfileConfigFromLocal assigns it; the key-value update methods index it
        /// directly, so that load must come first.
        /// </summary>
        public Hashtable ProfileHashtable;

        private static ProfileManager _instance;

        public ProfileManager()
        {

        }

        public static ProfileManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ProfileManager();
                }
                return _instance;
            }
        }

        public void ReloadProfileConfigFile(ProfileDataEntity entity)
        {
            LoadProfile(entity);
        }

        public void LoadProfileConfigFromLocal()
        {
            ProfileHashtable = GameGlobals.LoadLocalFileInHashtable(GameGlobals.ProfileConfigSavePath, GameGlobals.ProfileConfigFileName);
            // Добавляем наличие ранков в таблицу
            for (int gameTypeId = 0; gameTypeId <= 3; gameTypeId++)
            {
                for (int diffID = 0; diffID <= 2; diffID++)
                {
                    string key = "unlockRank_" + ((Difficulty)diffID).ToString().ToLower() + "_" + ((GameplayType)gameTypeId).ToString().ToLower();
                    if (!ProfileHashtable.ContainsKey(key)) ProfileHashtable.Add(key, false);
                }
            }

            for (int diffID = 0; diffID <= 2; diffID++)
            {
                // Three more keys for the TV rank, one per difficulty; the TV part of the prefix
                // stays uppercase.
                string key = "unlockRank_TV_" + ((Difficulty)diffID).ToString().ToLower();
                if (!ProfileHashtable.ContainsKey(key)) ProfileHashtable.Add(key, false);
            }

            // Добавляем инициализацию ключей для показа плашек и показа реворда в таблицу
            foreach (var keyInit in GameGlobals.keysInitialising)
            {
                // Same rule for the initialisation flags: only absent keys are added, as false.
                if (!ProfileHashtable.ContainsKey(keyInit)) ProfileHashtable.Add(keyInit, false);
            }
        }

        /// <summary>
        /// Writes the in-memory ProfileHashtable, including the keys added during loading.
        /// </summary>
        public void SaveProfileConfigWithAdditionalSections()
        {
            SaveProfile(ProfileHashtable);
        }

        public bool ReloadProfileConfigFileFromLocal()
        {
            // The check is on GameConfigSavePath, while the file is read from
            // ProfileConfigSavePath; false also comes back when no hashtable can be read.
            if (!Directory.Exists(GameGlobals.GameConfigSavePath))
            {
                return false;
            }
            return LoadProfile();
        }

        public void SaveProfile(Hashtable _parameters)
        {
            // The passed table is changed in place, so the caller's own table also gets the
            // current session's AccountID.
            if(NetworkManager.Instance.IsConnectedToPlaylive)
            {
                if (_parameters.ContainsKey("AccountID"))
                {
                    _parameters["AccountID"] = ServiceManager.Instance.CurrentSession.AccountID;
                }
                else
                {
                    _parameters.Add("AccountID", ServiceManager.Instance.CurrentSession.AccountID);


                }
            }


            GameGlobals.SaveLocalFile(GameGlobals.ProfileConfigSavePath, GameGlobals.ProfileConfigFileName, _parameters);
        }

        private bool LoadProfile()
        {
            Hashtable hash = GameGlobals.LoadLocalFileInHashtable(GameGlobals.ProfileConfigSavePath, GameGlobals.ProfileConfigFileName);
            if (hash != null)
            {
                LoadProfile(ProfileDataEntity.CreateProfileDataEntity(hash));

                return true;
            }
            return false;
        }

        private void LoadProfile(ProfileDataEntity entity)
        {
            // Replaces the global profile object; this path leaves ProfileHashtable untouched.
            GameGlobals.playerProfile = PlayerProfile.MakePlayerProfile(entity);
        }



        /// <summary>
        /// Banked experience and tokens sent and not answered yet, so a send meanwhile leaves them out.
        /// </summary>
        private int _expSending, _tokensSending;

        public void AddExp(int XP, Action<bool> callback = null)
        {
            // The XP is banked first, under a key suffixed with the account ID, so it is kept
            // whether or not a send happens now.
            int bankedExp = PlayerPrefs.GetInt("offline_experience" + Instance.GetAccountID, 0);
            bankedExp += XP;
            PlayerPrefs.SetInt("offline_experience" + Instance.GetAccountID, bankedExp);

            if (NetworkManager.Instance.IsReadyToSendRewardRequest)
            {
                // The whole banked amount is sent, plus banked tokens, not just the XP from this
                // call; less what a request still unanswered carries.
                int sentExp = PlayerPrefs.GetInt("offline_experience" + Instance.GetAccountID, 0) - _expSending;
                int sentTokens = PlayerPrefs.GetInt("offline_tokens" + Instance.GetAccountID, 0) - _tokensSending;
                // Example: a bank of 80 with 50 still in flight gives sentExp 30 and _expSending
                // 80. When that 30 succeeds, the bank drops by 30 from whatever it holds then.
                _expSending += sentExp;
                _tokensSending += sentTokens;
                // The first callback runs on success and the second on failure; both release the
                // in-flight amounts before doing anything else.
                NetworkManager.Instance.AddRewardToProfile(sentExp, sentTokens, profileData =>
                {
                    _expSending -= sentExp;
                    _tokensSending -= sentTokens;
                    // The sent amounts leave the bank only after the server accepts them; on failure
                    // both stay banked for the next send, and what was banked meanwhile stays too.
                    PlayerPrefs.SetInt("offline_experience" + Instance.GetAccountID, PlayerPrefs.GetInt("offline_experience" + Instance.GetAccountID, 0) - sentExp);
                    PlayerPrefs.SetInt("offline_tokens" + Instance.GetAccountID, PlayerPrefs.GetInt("offline_tokens" + Instance.GetAccountID, 0) - sentTokens);

                    // The profile data returned by the server is handed to TokenManager.
                    TokenManager.Instance.HandleProfileData(profileData);


                    if (callback != null)
                    {
                        callback(true);
                    }
                }, () =>
                {
                    // On failure only the in-flight counters change, so the next send carries the
                    // whole bank again.
                    _expSending -= sentExp;
                    _tokensSending -= sentTokens;
                    if (callback != null)
                    {
                        callback(false);
                    }
                });
            }
            else
            {
                // Without a send the XP stays banked and only the widgets refresh; callback is not
                // invoked on this branch.
                TokenManager.Instance.UpdateWidgets(true);
            }

        }

        public void UpdateProfilePictureOnWidget()
        {
            TokenManager.Instance.UpdateProfilePictureWidget();
        }

        public void UpdateProfilePicture(string picture, Action<bool> callback = null)
        {
            KeyValue value = new KeyValue("Picture", picture);
            UpdateProfileKeyValue(value, callback);
        }

        public void UpdateProfileKeyValue(KeyValue keyValue, Action<bool> callback = null)
        {
            KeyValue[] obj = new KeyValue[] { keyValue };


            UpdateProfileKeyValues(obj, callback);
        }

        public void UpdateProfileKeyValues(KeyValue[] values, Action<bool> callback = null)
        {
            // The server update gets no callback. The local table and file are updated regardless,
            // and callback reports true without waiting for the server.
            if (NetworkManager.Instance.IsConnectedToPlaylive)                
            { 
                NetworkManager.Instance.UpdateHarryProfile(values, null);
            }

            foreach (var val in values)
            {
                Debug.LogWarning("@@@ " + val.Key + " " + val.Value);
                ProfileManager.Instance.ProfileHashtable[val.Key] = val.Value;
            }

            SaveProfileConfigWithAdditionalSections();

            if (callback != null)
            {
                callback(true);
            }
        }

        /// <summary>
        /// Local-only counterpart: no server call, just the table and the saved file.
        /// </summary>
        public void UpdateProfileKeyValueLocally(KeyValue keyValue, Action<bool> callback = null)
        {
            ProfileManager.Instance.ProfileHashtable[keyValue.Key] = keyValue.Value;

            SaveProfileConfigWithAdditionalSections();

            if (callback != null)
            {
                callback(true);
            }
        }

        public void UpdateProfileKeyValuesLocally(KeyValue[] values, Action<bool> callback = null)
        {
            foreach (var val in values)
            {
                ProfileManager.Instance.ProfileHashtable[val.Key] = val.Value;
            }

            SaveProfileConfigWithAdditionalSections();

            if (callback != null)
            {
                callback(true);
            }
        }



        /// <summary>
        /// Gives -1 for levels missing from the threshold table.
        /// </summary>
        public int GetExpRequiredOnLevel(int level)
        {

            return ParametersManager.Instance.getExperienceRequiredOnLevel(level);
        }

        public int GetRank
        {
            get
            {
                // Example with thresholds {1:0, 2:100, 3:250}: 90 server experience plus 40 banked
                // is 130, which gives rank 2.
                return ParametersManager.Instance.getLevelBasedOnExperience(GetExp);
            }
        }
        /// <summary>
        /// Adds banked experience that the server has not yet accepted on top of the profile's
        /// value; needs GameGlobals.playerProfile to be set.
        /// </summary>
        public int GetExp
        { get { return GameGlobals.playerProfile.Exp + PlayerPrefs.GetInt("offline_experience" + Instance.GetAccountID, 0); } }

        public string GetAccountID
        { get { return GameGlobals.playerProfile.AccountID; } }

        public string GetPictureName()
        {
            // The Picture entry is decoded twice, once for the log and once for the return value.
            Debug.Log("Getting avatar name:" + ServiceManager.Instance.DecodeString(Instance.ProfileHashtable, "Picture"));
            return ServiceManager.Instance.DecodeString(Instance.ProfileHashtable, "Picture");
        }
    }
}
