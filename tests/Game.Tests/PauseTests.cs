using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay.IngameManagement;
using Assets.Scripts.GamePlay.Scoring;
using Assets.Scripts.Menus.Popups;
using Neolane;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PauseTests : IClassFixture<Server>
    {
        private readonly Server _server;

        public PauseTests(Server server)
        {
            _server = server;
        }

        private static bool Paused
        {
            get { return PopupManager.Instance.IsPopupVisible<PausePopup>(); }
        }

        /// <summary>
        /// A quick game sent to the background: the pause popup shows and the game stands still
        /// until it comes back; then on the next word the popup's No resumes it and its Yes leaves
        /// for the main menu.
        /// </summary>
        public static void PauseAndResume(int port, string dataPath)
        {
            QuickPlayTests.Menu(port, dataPath);
            QuickPlayTests.StartQuickGame(m => m.buttonClassic, m => m.buttonEasy);
            Assert.True(Engine.RunUntil(() => GameManager.Instance != null && GameManager.Instance.IsGameReady, 30f));
            Engine.RunUntil(() => false, 2f);
            // A resume with no pause before it, as the engine sends when an object starts, takes no time.
            Engine.ApplicationPause(false);
            Engine.Frame();
            Assert.Equal(0, GameManager.Instance.actualQuestion);
            Assert.InRange(ScoreManager.Instance.RoundTime, 2f, 3f);
            float time = ScoreManager.Instance.RoundTime;
            Engine.ApplicationPause(true);
            Assert.True(Paused);
            Engine.RunFrames(90);
            Assert.Equal(time, ScoreManager.Instance.RoundTime);
            Assert.True(CircleManager.Instance.IsSelectBlock);
            Engine.ApplicationPause(false);
            Assert.False(Paused);
            Assert.True(QuickPlayTests.Play(0, 1f, true)[1] > time);

            Assert.True(Engine.RunUntil(() => GameManager.Instance.IsGameReady && GameManager.Instance.actualQuestion == 1, 30f));
            Engine.ApplicationPause(true);
            PopupManager.Instance.GetPopup<PausePopup>().SendMessage("No");
            Assert.False(Paused);
            Assert.False(CircleManager.Instance.IsSelectBlock || ScoreManager.Instance.TimerStopped);
            Engine.ApplicationPause(false);
            Engine.ApplicationPause(true);
            PopupManager.Instance.GetPopup<PausePopup>().SendMessage("Yes");
            Engine.ApplicationPause(false);
            QuickPlayTests.Load("MenuMain");
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void APausedGameWaitsUnderItsPopupThenResumesOrLeavesForTheMenu()
        {
            Isolated.Run(GetType(), nameof(PauseAndResume), _server.Port, Launch.TempFolder());
        }

        /// <summary>
        /// In the menu, 15 tokens short of the tournament's bonus round (as the tournament screen
        /// flags it): going to the background schedules one local notification for when the refill
        /// (360 s a token) covers them, and only once. A short time away changes nothing; after an
        /// hour away the game starts again from the Initialiser back to the menu.
        /// </summary>
        public static void TimeAway(int port, string dataPath)
        {
            QuickPlayTests.Menu(port, dataPath);
            var levels = new List<string>();
            Engine.SceneLoaded += levels.Add;
            string account = ProfileManager.Instance.GetAccountID;
            TokenManager.Instance.AddTokens(-340);
            NetworkManager.Instance.SendNotificationIfGameIsPaused = true;
            DateTime before = DateTime.Now;
            Engine.ApplicationPause(true);
            LocalNotification note = Assert.Single(NeolaneSDK.ScheduledLocalNotifications);
            Assert.Equal("IDS_TXT_PUSH_BONUS_ROUND", note.Message);
            Assert.InRange(note.FireDate, before.AddSeconds(15 * 360), DateTime.Now.AddSeconds(15 * 360));
            Engine.ApplicationPause(false);
            Engine.RunFrames(60);
            Assert.Empty(levels);

            Engine.ApplicationPause(true);
            Assert.Single(NeolaneSDK.ScheduledLocalNotifications);
            // The device clock moves an hour while away (DateTime.Now is real): the time the game
            // noted at the pause is set an hour back.
            typeof(NetworkManager).GetField("timeOfPause", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(NetworkManager.Instance, DateTime.Now.AddHours(-1));
            Engine.ApplicationPause(false);
            Assert.True(Engine.RunUntil(() => levels.Contains("Initialiser") && Application.loadedLevelName == "MenuMain", 60f));
            Assert.Equal(account, ProfileManager.Instance.GetAccountID);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TimeAwayBringsTheBonusRoundNotificationOnceAndAfterAnHourAFreshStart()
        {
            Isolated.Run(GetType(), nameof(TimeAway), _server.Port, Launch.TempFolder());
        }

        private static void Tournament()
        {
            UnityEngine.Object.FindObjectOfType<MainMenuScreen>().SendMessage("GameTournament");
        }

        private static void CloseAll()
        {
            while (PopupManager.Instance.HasActivePopups())
                PopupManager.Instance.HideCurrentPopup();
        }

        /// <summary>
        /// A broadcaster viewer's first tournament round: one word right, then the game goes to the
        /// background and is not brought back. Answers the round the device kept.
        /// </summary>
        public static string RoundLeftInTheBackground(int port, string dataPath)
        {
            QuickPlayTests.Menu(port, dataPath);
            AndroidExternal.SignInBroadcasterUser("viewer-pause");
            Tournament();
            Engine.RunFrames(5);
            PopupManager.Instance.GetPopup<EvmeRiaPopup>().Ok();
            Assert.True(Engine.RunUntil(() => NetworkManager.Instance.HaveEvmeRiaToken && !PopupManager.Instance.HasActivePopups(), 10f));
            Tournament();
            QuickPlayTests.Load("MenuTournament");
            CloseAll();
            UnityEngine.Object.FindObjectOfType<TournamentScreenManager>().M1.GetComponent<UIButtonMessage>().OnClick();
            Engine.RunFrames(2);
            CloseAll();
            QuickPlayTests.Load("GamePlay");
            QuickPlayTests.Play(0, 2f, true);
            Engine.RunFrames(10);
            Engine.ApplicationPause(true);
            Assert.Empty(Engine.Exceptions);
            return ES.Load<string>(TournamentManager.GetActualESTournamentName(), null);
        }

        /// <summary>The next launch enters the tournament: the kept round is sent first. Answers the account.</summary>
        public static string NextLaunch(int port, string dataPath)
        {
            QuickPlayTests.Menu(port, dataPath);
            Tournament();
            QuickPlayTests.Load("MenuTournament");
            Assert.False(ES.Exists(TournamentManager.GetActualESTournamentName()));
            Assert.Equal(1, NetworkManager.Instance.CurrentlyRunningTournamentProgress.CurrentRound);
            Assert.Empty(Engine.Exceptions);
            return ProfileManager.Instance.GetAccountID;
        }

        [Fact]
        public void ATournamentRoundLeftInTheBackgroundIsKeptAndSentAtTheNextEntry()
        {
            string data = Launch.TempFolder();
            string[] kept = ((string)Isolated.Run(GetType(), nameof(RoundLeftInTheBackground), _server.Port, data)).Split('|');
            int score = int.Parse(kept[0]), time = int.Parse(kept[1]);
            Assert.True(score > 0);
            string account = (string)Isolated.Run(GetType(), nameof(NextLaunch), _server.Port, data);
            GameServer.RoundStat round = Assert.Single(Assert.Single(_server.State.Matches.Values, m => m.AccountId == account).Rounds).Value;
            Assert.Equal(new[] { score, time }, new[] { round.Score, round.TimeMs });
            Assert.Equal(score * 100000 + 99999 - time / 10, Assert.Single(_server.State.Leaderboards).Value[account].Value);
        }
    }
}
