/*
 * Holds game configuration: a string-keyed parameter table plus per-level experience thresholds
 * and token rewards. These are filled from a GameDataEntity passed in, or rebuilt from a hashtable
 * saved on disk. Every load ends by giving TokenManager the token interval and the time left to
 * the next token, using a saved timestamp when one exists. Typed getters convert stored values on
 * each read and fall back to the caller's default when a key is missing.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.GamePlay;
using Assets.Scripts.Network.Entities;
using UnityEngine;

namespace Assets.Scripts.Common
{
    public class ParametersManager
    {
        #region Fields

        /// <summary>
        /// Created on the first Instance read; the public constructor still allows separate
        /// instances that don't share these tables.
        /// </summary>
        private static ParametersManager _instance;
        /// <summary>
        /// Values are kept as loaded and converted by the getters through ToString, so one entry
        /// can be read as int, float or string.
        /// </summary>
        private Dictionary<string, object> parameters = new Dictionary<string, object>();
        private Dictionary<int, int> expRequiredOnLevel = new Dictionary<int, int>();
        private Dictionary<int, int> rewardTokensOnLevel = new Dictionary<int, int>();

        #endregion Fields

        #region Constructor

        public ParametersManager()
        {

        }

        #endregion Constructor

        #region Properties

        public static ParametersManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ParametersManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Both load paths set this to true and nothing here sets it back to false, so it only
        /// marks that at least one load has completed.
        /// </summary>
        public bool IsUpdateFinished
        {
            get; private set;
        }

        #endregion Properties

        #region Methods

        public void ReloadConfigFile(GameDataEntity entity, bool clearOld = false)
        {
            LoadParameters(entity, clearOld);
            IsUpdateFinished = true;
        }

        /// <summary>
        /// False when the save directory is missing or when no hashtable can be read from the
        /// config file; true once that file has been loaded.
        /// </summary>
        public bool ReloadConfigFileFromLocal(bool clearOld = false)
        {
            if (!Directory.Exists(GameGlobals.GameConfigSavePath))
            {
                return false;
            }
            return LoadParameters(clearOld);
        }

        public void SaveParameters(Hashtable _parameters)
        {
            GameGlobals.SaveLocalFile(GameGlobals.GameConfigSavePath, GameGlobals.GameConfigFileName, _parameters);
        }

        /// <summary>
        /// Clearing happens here; the nested call runs with clearOld false, so the tables are not
        /// cleared a second time.
        /// </summary>
        private bool LoadParameters(bool clearOld=false)
        {
            if (clearOld)
            {
                parameters.Clear();
                expRequiredOnLevel.Clear();
                rewardTokensOnLevel.Clear();
            }

            Hashtable hash = GameGlobals.LoadLocalFileInHashtable(GameGlobals.GameConfigSavePath, GameGlobals.GameConfigFileName);
            if (hash != null)
            {

                LoadParameters(GameDataEntity.CreateGameDataEntity(hash));

                return true;
            }
            return false;
        }

        private void LoadParameters(GameDataEntity entity, bool clearOld = false)
        {
            if (clearOld)
            {
                parameters.Clear();
                expRequiredOnLevel.Clear();
                rewardTokensOnLevel.Clear();
            }

            // A repeated parameter key keeps its first value and is logged and skipped. The level
            // tables use Add, which throws ArgumentException for a level already present, so
            // reloading into filled tables needs clearOld.
            foreach (KeyValuePair<string, object> param in entity.Parameters)
            {
                if (parameters.ContainsKey(param.Key))
                {
                    Debug.Log("DUPLICATE VALUE!!!!!: " + param.Key);
                    continue;
                }
                parameters.Add(param.Key, param.Value);
            }

            foreach (KeyValuePair<int, int> levelParam in entity.LevelExpRequired)
            {
                expRequiredOnLevel.Add(levelParam.Key, levelParam.Value);
            }

            foreach (KeyValuePair<int, int> levelParam in entity.LevelRewardTokens)
            {
                rewardTokensOnLevel.Add(levelParam.Key, levelParam.Value);
            }

            // The interval defaults to 360 seconds when the parameter is missing.
            TokenManager.Instance.SetMaxTimeToToken(getInt("MoneyIncrementationIntervalSeconds", 360));
            int timeOfToken = getInt("MoneyIncrementationIntervalSeconds", 360);

            if (ES.Exists("SavedTokenTime"))
            {
                System.DateTime savedTime = System.DateTime.Parse(ES.Load<string>("SavedTokenTime"));

                System.TimeSpan passedTime = System.DateTime.Now - savedTime;
                float passedSec = (float)passedTime.TotalSeconds;
                // The cast binds to passedSec, so this is integer division. With a 360 s interval
                // and 1000 s since the save, 2 tokens fit and 280 s of the third have passed, so
                // the next token is set 80 s away. An interval of 0 throws DivideByZeroException.
                int tokensShouldGenerated = (int)passedSec / timeOfToken;
                TokenManager.Instance.SetTimeToNextToken(timeOfToken - (passedSec - timeOfToken * tokensShouldGenerated));

                Debug.Log("Loaded saved time");
            }
            else
            {
                TokenManager.Instance.SetTimeToNextToken(getInt("MoneyIncrementationIntervalSeconds", 360));
                Debug.Log("Loaded auto time");
            }

            IsUpdateFinished = true;
        }

        /// <summary>
        /// A missing key gives the default; a stored value whose text doesn't parse throws
        /// FormatException, and getInt behaves the same way.
        /// </summary>
        public float getFloat(string name, float defaultValue)
        {
            if (!parameters.ContainsKey(name))
            {
                return defaultValue;
            }
            return float.Parse(parameters[name].ToString());
        }

        public int getInt(string name, int defaultValue)
        {
            if (!parameters.ContainsKey(name))
            {
                return defaultValue;
            }
            return int.Parse(parameters[name].ToString());
        }

        public string getString(string name, string defaultValue)
        {
            if (!parameters.ContainsKey(name))
            {
                return defaultValue;
            }
            return parameters[name].ToString();
        }

        /// <summary>
        /// Unknown levels give -1 here, while getRewardTokensOnLevel gives 0.
        /// </summary>
        public int getExperienceRequiredOnLevel(int level)
        {
            if (!expRequiredOnLevel.ContainsKey(level))
            {
                return -1;
            }
            return expRequiredOnLevel[level];
        }

        public int getRewardTokensOnLevel(int level)
        {
            if (!rewardTokensOnLevel.ContainsKey(level))
            {
                return 0;
            }
            return rewardTokensOnLevel[level];
        }

        /// <summary>
        /// Walks up from level 1 while the threshold exists and is met, then steps back one. With
        /// thresholds {1:0, 2:100, 3:250}, 120 experience passes 1 and 2, stops at 3 and returns 2.
        /// Experience past the last threshold returns the highest level, and a table without level
        /// 1 returns 0.
        /// </summary>
        public int getLevelBasedOnExperience(int experience)
        {
            int levelIndex = 1;
            while (expRequiredOnLevel.ContainsKey(levelIndex) && experience >= expRequiredOnLevel[levelIndex])
            {
                levelIndex++;
            }
            return --levelIndex;
        }

        #endregion Methods
    }
}
