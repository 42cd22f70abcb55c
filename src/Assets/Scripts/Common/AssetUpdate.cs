using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Questions;
using Assets.Scripts.Network.Entities;
using Assets.Scripts.Tools;
using UnityEngine;

namespace Assets.Scripts.Common
{
    /// <summary>
    /// Keeps the question packs and the config saved on the device: the shipped ones are copied on
    /// first launch, and the packs the server lists as changed are downloaded over them. Each saved
    /// pack's checksum is kept in PlayerPrefs under "&lt;PackType&gt;MD5", which GameInitialiser
    /// compares with the server's list and with the file on disk.
    /// </summary>
    public class AssetUpdate
    {
        private static AssetUpdate _instance;

        /// <summary>
        /// Packs still to download; the update is finished when this reaches 0.
        /// </summary>
        private int _packagesToDownload;

        public static AssetUpdate Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AssetUpdate();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Copies every shipped pack (Resources/Question/Normal/&lt;Type&gt;_&lt;Difficulty&gt;) to the
        /// save folder and stores its checksum.
        /// </summary>
        public void SaveInitialPacks()
        {
            for (int i = (int)NetworkManager.PackType.Classic_Easy; i <= (int)NetworkManager.PackType.Intruder_Hard; i++)
            {
                NetworkManager.PackType packType = (NetworkManager.PackType)i;
                QuestionDescriptor descriptor = NetworkManager.Instance.PackTypeToDescriptor(packType);
                TextAsset pack = Resources.Load("Question/Normal/" + descriptor) as TextAsset;
                if (pack == null)
                {
                    Utils.LogError("No shipped pack " + descriptor);
                    continue;
                }

                SavePack(descriptor, pack.text);
                // The checksum is taken from the saved file, as the start-up check reads it.
                PlayerPrefs.SetString(packType + "MD5", Utils.Md5Sum(LoadSavedPack(descriptor)));
            }
        }

        /// <summary>
        /// Copies the shipped game and profile configs to the files ParametersManager and
        /// ProfileManager load.
        /// </summary>
        public void SaveInitialConfig()
        {
            SaveConfig("Config/gameconfig", GameGlobals.GameConfigSavePath, GameGlobals.GameConfigFileName);
            SaveConfig("Config/profileconfig", GameGlobals.ProfileConfigSavePath, GameGlobals.ProfileConfigFileName);
        }

        /// <summary>
        /// Copies the shipped opponent pictures (Resources/Avatars/Opponent&lt;Difficulty&gt;&lt;n&gt;) to the
        /// avatars folder as the "&lt;name&gt;.png" files Avatar loads.
        /// </summary>
        public void SaveInitialOpponentsAvatars()
        {
            for (int i = (int)NetworkManager.PackType.OpponentEasy1Avatar; i <= (int)NetworkManager.PackType.OpponentHard3Avatar; i++)
            {
                string name = ((NetworkManager.PackType)i).ToString().Replace("Avatar", string.Empty);
                Texture2D picture = Resources.Load("Avatars/" + name) as Texture2D;
                if (picture != null)
                    GameGlobals.SaveLocalFile(GameGlobals.AvatarsSavePath, name + ".png", picture.EncodeToPNG());
            }
        }

        /// <summary>
        /// Text of the pack saved for the descriptor, or empty when no file is saved.
        /// </summary>
        public string LoadSavedPack(QuestionDescriptor descriptor)
        {
            string path = PackPath(descriptor);
            if (!File.Exists(path))
            {
                return string.Empty;
            }
            return File.ReadAllText(path);
        }

        public void ResetUpdatedPackagesCounter()
        {
            _packagesToDownload = 0;
        }

        public void SetAmountOfPackagesToDownload(int amount)
        {
            _packagesToDownload = amount;
        }

        public bool IsUpdateFinished()
        {
            return _packagesToDownload <= 0;
        }

        /// <summary>
        /// Downloads, on the host, every pack of NetworkManager.PacksInfoDictionary flagged
        /// IsUpdateRequired; each one counts down once, whether it succeeds or not.
        /// </summary>
        public void SyncPacks(MonoBehaviour host)
        {
            host.StartCoroutine(DownloadPacks(NetworkManager.Instance.PacksInfoDictionary.Where(x => x.Value.IsUpdateRequired).ToList()));
        }

        public void FinishUpdate()
        {
            _packagesToDownload = 0;
            Utils.Log("Packs update finished");
        }

        private IEnumerator DownloadPacks(List<KeyValuePair<NetworkManager.PackType, PackInfoEntity>> packs)
        {
            foreach (KeyValuePair<NetworkManager.PackType, PackInfoEntity> pair in packs)
            {
                // Only question packs are kept; pictures and avatars come from Resources when no
                // saved file exists.
                if (!IsQuestionPack(pair.Key))
                {
                    Utils.Log("Skipping " + pair.Key);
                    PackageUpdated();
                    continue;
                }

                WWW loader = new WWW(pair.Value.URL);
                yield return loader;

                if (string.IsNullOrEmpty(loader.error))
                {
                    StoreDownloadedPack(pair.Key, pair.Value, loader.text);
                }
                else
                {
                    Utils.LogError("Pack " + pair.Key + " download failed: " + loader.error);
                }
                PackageUpdated();
            }
        }

        private void StoreDownloadedPack(NetworkManager.PackType packType, PackInfoEntity info, string text)
        {
            QuestionDescriptor descriptor = NetworkManager.Instance.PackTypeToDescriptor(packType);
            WordRepository.Instance.SynchronisePacks(descriptor, text);
            SavePack(descriptor, text);
            PlayerPrefs.SetString(packType + "MD5", info.MD5);
            Utils.Log("Pack " + packType + " updated");
        }

        private void PackageUpdated()
        {
            if (_packagesToDownload > 0)
            {
                _packagesToDownload--;
            }
        }

        private static bool IsQuestionPack(NetworkManager.PackType packType)
        {
            return packType >= NetworkManager.PackType.Classic_Easy && packType <= NetworkManager.PackType.Intruder_Hard;
        }

        private static string PackPath(QuestionDescriptor descriptor)
        {
            return GameGlobals.NormalSavePath + "/" + descriptor + GameGlobals.questionExtension;
        }

        private static void SavePack(QuestionDescriptor descriptor, string text)
        {
            GameGlobals.SaveLocalFile(GameGlobals.NormalSavePath, descriptor + GameGlobals.questionExtension, text);
        }

        private static void SaveConfig(string resource, string path, string fileName)
        {
            TextAsset config = Resources.Load(resource) as TextAsset;
            if (config == null)
            {
                Utils.LogError("No shipped config " + resource);
                return;
            }
            GameGlobals.SaveLocalFile(path, fileName, config.text);
        }
    }
}
