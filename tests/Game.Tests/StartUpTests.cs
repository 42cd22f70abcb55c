/*
 * Checks start-up: a first install and relaunch, comma decimals, pack downloads, a stale
 * broadcaster token, an unanswered ping and no server at all. Most facts run the static Launch
 * scenario in an isolated process. Some run it twice on one data folder, so the second run sees
 * what the first stored. They compare its '|'-joined answer with the fixture's state and resource
 * files. Tests that edit a server pack write its shipped text back in a finally block.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Assets.Scripts.GamePlay;
using Xunit;
using UnityEngine;

namespace Game.Tests
{
    public class StartUpTests : IClassFixture<Server>
    {
        private readonly Server _server;

        public StartUpTests(Server server)
        {
            _server = server;
        }

        /// <summary>One launch; answers "level|guest e-mail|tokens|stored Classic_Easy MD5|packs downloaded".</summary>
        public static string Launch(int port, string dataPath)
        {
            // Inside this class, Launch means the method, so the helper type is named in full.
            Game.Tests.Launch.Prepare(port, dataPath);
            // Start's result is not asserted here, unlike in the other scenarios; the no-server
            // fact runs this method with port 0.
            Game.Tests.Launch.Start();
            // Counts log lines of the form "Pack … updated", which the facts use as the number of
            // packs downloaded.
            int downloads = Engine.LogLines.Count(l => l.StartsWith("Pack ") && l.EndsWith(" updated"));
            Assert.Empty(Engine.Exceptions);
            // Fails if any logged URL uses plain http.
            Assert.DoesNotContain(Engine.LogLines, l => l.Contains("URL: http://"));
            return string.Join("|", Application.loadedLevelName, PlayerPrefs.GetString("emailAddress"),
                TokenManager.Instance.GetTokens, PlayerPrefs.GetString("Classic_EasyMD5"), downloads);
        }

        /// <summary>
        /// Hashes the file's text with the game's own Utils.Md5Sum, to compare with the hash the
        /// game stored for that pack.
        /// </summary>
        private static string Md5(string file)
        {
            return Assets.Scripts.Tools.Utils.Md5Sum(File.ReadAllText(file));
        }

        [Fact]
        public void NewInstallRegistersAGuestAndEntersTheMenuThenLogsInAgain()
        {
            string data = Game.Tests.Launch.TempFolder();
            string[] first = ((string)Isolated.Run(GetType(), nameof(Launch), _server.Port, data)).Split('|');
            Assert.Equal("MenuMain", first[0]);
            var account = _server.State.GetAccountByEmail(first[1]);
            Assert.NotNull(account);
            // 350 is the starting balance; the no-server fact expects the same.
            Assert.Equal("350", first[2]);
            Assert.Equal(Md5(Path.Combine(_server.Resources, "Question/Normal/Classic_Easy.qes")), first[3]);
            // By the log count, a new install downloads no packs, yet Picture_Hard is in the data
            // folder afterwards.
            Assert.Equal("0", first[4]);
            Assert.True(File.Exists(Path.Combine(data, "Question/Normal/Picture_Hard.qes")));

            // Uses the same data folder: the relaunch keeps the stored guest, and the server still
            // holds exactly one account with that e-mail.
            string[] second = ((string)Isolated.Run(GetType(), nameof(Launch), _server.Port, data)).Split('|');
            Assert.Equal("MenuMain", second[0]);
            Assert.Equal(first[1], second[1]);
            Assert.Equal(1, _server.State.GetAccounts().Count(a => a.Email == first[1]));
        }

        /// <summary>A launch on a device that writes decimals with a comma; answers the loaded profile's account.</summary>
        public static string LaunchWithCommaDecimals(int port, string dataPath)
        {
            // Switches to fr-FR for the launch and restores the previous culture in finally, even
            // if the launch fails.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("fr-FR");
            try
            {
                Launch(port, dataPath);
                return GameGlobals.playerProfile.AccountID;
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TheProfileAndAPackWithDecimalsLoadOnADeviceThatWritesAComma()
        {
            string data = Game.Tests.Launch.TempFolder();
            string account = (string)Isolated.Run(GetType(), nameof(LaunchWithCommaDecimals), _server.Port, data);
            // A match for the account, with round 1 scoring 3 in 1500 ms, is put on the server
            // before the second launch loads the profile.
            var match = new GameServer.Match { Id = 9001, AccountId = account };
            match.Rounds[1] = new GameServer.RoundStat { Score = 3, TimeMs = 1500 };
            _server.State.Matches[match.Id] = match;
            string pack = Path.Combine(_server.Resources, "Question/Normal/Intruder_Easy.qes");
            string shipped = File.ReadAllText(pack);
            // Appends a question whose fourth ';' field is 10.5, a decimal the fr-FR launch has to
            // read.
            File.AppendAllText(pack, "\nzz01;1;CHA|?ZO|PEAU#;10.5;Habit;Se porte sur la tete");
            try
            {
                // The second launch must still load the same account's profile.
                Assert.Equal(account, Isolated.Run(GetType(), nameof(LaunchWithCommaDecimals), _server.Port, data));
            }
            finally
            {
                File.WriteAllText(pack, shipped);
            }
        }

        [Fact]
        public void APackChangedOnTheServerIsDownloaded()
        {
            string data = Game.Tests.Launch.TempFolder();
            Isolated.Run(GetType(), nameof(Launch), _server.Port, data);
            string pack = Path.Combine(_server.Resources, "Question/Normal/Intruder_Easy.qes");
            string shipped = File.ReadAllText(pack);
            // Changes the server's copy after the first launch stored its packs.
            File.AppendAllText(pack, "\nzz01;1;CHA|?ZO|PEAU#;10;Habit;Se porte sur la tete");
            try
            {
                string[] next = ((string)Isolated.Run(GetType(), nameof(Launch), _server.Port, data)).Split('|');
                // Exactly one pack is downloaded, and the local copy must then equal the changed
                // server file.
                Assert.Equal("1", next[4]);
                Assert.Equal(File.ReadAllText(pack), File.ReadAllText(Path.Combine(data, "Question/Normal/Intruder_Easy.qes")));
            }
            finally
            {
                File.WriteAllText(pack, shipped);
            }
        }

        /// <summary>A launch with a stored broadcaster token; answers whether the expiry popup showed, then the level and stored credentials after it is closed.</summary>
        public static string LaunchWithStoredToken(int port, string dataPath)
        {
            Game.Tests.Launch.Prepare(port, dataPath);
            // Stores a token and user id before the level loads. The popup wait allows up to 30
            // and the menu wait up to 60.
            PlayerPrefs.SetString("evmeria_access_token", "token-from-last-month");
            PlayerPrefs.SetString("evmeria_user_id", "viewer-7");
            Application.LoadLevel("Initialiser");
            bool popup = Engine.RunUntil(() => PopupManager.Instance != null && PopupManager.Instance.IsPopupVisible<InformPopup>(), 30f);
            // Closes the popup without checking the earlier wait; the answer's first field records
            // whether the popup showed.
            PopupManager.Instance.GetPopup<InformPopup>().Ok();
            Engine.RunUntil(() => Application.loadedLevelName == "MenuMain", 60f);
            // Expected: True, MenuMain, an empty token, and a guest e-mail the server knows.
            return string.Join("|", popup, Application.loadedLevelName, PlayerPrefs.GetString("evmeria_access_token"), PlayerPrefs.GetString("emailAddress"));
        }

        [Fact]
        public void AnExpiredBroadcasterTokenIsClearedAndTheGameStartsAgainAsAGuest()
        {
            string[] result = ((string)Isolated.Run(GetType(), nameof(LaunchWithStoredToken), _server.Port, Game.Tests.Launch.TempFolder())).Split('|');
            Assert.Equal("True", result[0]);
            Assert.Equal("MenuMain", result[1]);
            Assert.Equal(string.Empty, result[2]);
            Assert.NotNull(_server.State.GetAccountByEmail(result[3]));
        }

        /// <summary>A launch whose ping goes unanswered while the server answers; answers how often the game was entered.</summary>
        public static int LaunchWithoutPing(int port, string dataPath)
        {
            Game.Tests.Launch.Prepare(port, dataPath);
            EngineSettings.HostMap.Remove("8.8.8.8");
            Assert.True(Game.Tests.Launch.Start());
            Engine.RunFrames(300);
            // Counts "GAME IS STARTING" over 300 frames; the fact expects exactly 1.
            return Engine.LogLines.Count(l => l == "GAME IS STARTING");
        }

        [Fact]
        public void AnUnansweredPingEntersTheGameOfflineOnce()
        {
            Assert.Equal(1, Isolated.Run(GetType(), nameof(LaunchWithoutPing), _server.Port, Game.Tests.Launch.TempFolder()));
        }

        [Fact]
        public void WithNoServerTheGameEntersOfflineWithTheStartingTokens()
        {
            // Port 0 means no server. Because Launch doesn't assert Start, it still returns the
            // level and the balance.
            string[] result = ((string)Isolated.Run(GetType(), nameof(Launch), 0, Game.Tests.Launch.TempFolder())).Split('|');
            Assert.Equal("MenuMain", result[0]);
            Assert.Equal("350", result[2]);
        }
    }
}
