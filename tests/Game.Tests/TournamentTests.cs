using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay.IngameManagement;
using Assets.Scripts.GamePlay.Questions;
using Assets.Scripts.GamePlay.Scoring;
using Assets.Scripts.Network.Entities;
using Assets.Scripts.Tools;
using GameServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TournamentTests : IClassFixture<Server>
    {
        private readonly Server _server;

        public TournamentTests(Server server)
        {
            _server = server;
        }

        private static GameManager Game
        {
            get { return GameManager.Instance; }
        }

        private static T Find<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        private static void Click(GameObject button)
        {
            button.GetComponent<UIButtonMessage>().OnClick();
        }

        private static void Load(string level)
        {
            Assert.True(Engine.RunUntil(() => Application.loadedLevelName == level, 30f), "no " + level + " but " + Application.loadedLevelName);
            Engine.RunFrames(30);
        }

        private static void CloseAll()
        {
            while (PopupManager.Instance.HasActivePopups())
                PopupManager.Instance.HideCurrentPopup();
        }

        private static string Label(Component screen, string path)
        {
            return screen.transform.Find(path).GetComponent<UILabel>().text;
        }

        private static void Connect(int port)
        {
            EngineSettings.MapHosts("127.0.0.1:" + port, "quiz-backend.example", "ads.example", "launch.example", "api.allopass.com", "8.8.8.8");
        }

        /// <summary>A launch of this device into the main menu, its first popups closed.</summary>
        private static void Menu(int port, string dataPath, string device)
        {
            Launch.Prepare(port, dataPath);
            EngineSettings.DeviceUniqueIdentifier = device;
            PlayerPrefs.SetInt("isTutorialAlreadyDisplayedOnDevice", 1);
            Assert.True(Launch.Start());
            Engine.RunFrames(30);
            CloseAll();
        }

        /// <summary>The menu's broadcaster button, the test's own sign-in answering it.</summary>
        private static void SignIn(string viewer)
        {
            AndroidExternal.SignInBroadcasterUser(viewer);
            Find<MainMenuScreen>().SendMessage("ConnectEvmeRia");
            Assert.True(Engine.RunUntil(() => NetworkManager.Instance.HaveEvmeRiaToken && !PopupManager.Instance.HasActivePopups(), 10f));
        }

        private static TournamentScreenManager Tournament()
        {
            Find<MainMenuScreen>().SendMessage("GameTournament");
            Load("MenuTournament");
            CloseAll();
            return Find<TournamentScreenManager>();
        }

        /// <summary>The "Play" mark of each round button and the points each shows.</summary>
        private static string Buttons(TournamentScreenManager screen)
        {
            return string.Join(" ", new[] { screen.M1, screen.M2, screen.M3, screen.M4 }.Select(m =>
                m.transform.Find("Play").gameObject.activeSelf ? "play" : m.transform.Find("Points").gameObject.activeSelf ? Label(m, "Points/Number") : "-"));
        }

        /// <summary>Waits for word k's rings, thinks, taps the pieces in answer order and confirms.</summary>
        private static void Answer(int k, float think = 3f)
        {
            Assert.True(Engine.RunUntil(() => Game != null && Game.IsGameReady && Game.actualQuestion == k, 30f), "word " + k);
            Engine.RunUntil(() => false, think);
            foreach (Circle piece in UnityEngine.Object.FindObjectsOfType<Circle>().Where(c => c.segmentContent.segmentType != QuestionSegmentType.Intruder).OrderBy(c => c.segmentContent.order))
                Click(piece.ButtonMessage.gameObject);
            Click(TextBoxManager.Instance.confirmMark.GetComponentInChildren<TextBoxButton>().gameObject);
        }

        private static int _round;
        private static string _board;

        /// <summary>
        /// While the round is on: the mini leaderboard's shown rows as "rank:name:points" (the
        /// player's marked *), kept from its last frame.
        /// </summary>
        private static bool RoundOver()
        {
            if (Application.loadedLevelName != "GamePlay" || TournamentManager.Instance.CurrentRound != _round)
                return true;
            _board = string.Join(";", UnityEngine.Object.FindObjectsOfType<MiniLeaderboardRow>().Where(r => r.opponentData != null)
                .OrderBy(r => int.Parse(r.rank.text)).Select(r => r.rank.text + ":" + r.playerName.text + ":" + r.points.text + (r.opponentData.isPlayer ? "*" : "")));
            return false;
        }

        /// <summary>Plays a round, every answer right, until the round is over.</summary>
        private static void Play()
        {
            Load("GamePlay");
            _round = TournamentManager.Instance.CurrentRound;
            int words = 0;
            while (Engine.RunUntil(() => RoundOver() || Game.IsGameReady && Game.actualQuestion == words, 30f) && !RoundOver())
                Answer(words++);
        }

        /// <summary>The tournament leaderboard's rows: "count:first rank-last rank:highlighted ranks".</summary>
        private static string Rows(TournamentLeaderboardsController board)
        {
            Engine.RunFrames(30);
            var rows = board.entriesRoot.GetComponentsInChildren<LeaderboardEntry>().Select(e => int.Parse(e.rank.text)).OrderBy(r => r).ToList();
            var mine = board.entriesRoot.GetComponentsInChildren<LeaderboardEntry>().Where(e => e.body.spriteName == "white_tran_icon_background").Select(e => e.rank.text);
            return rows.Count + ":" + rows.First() + "-" + rows.Last() + ":" + string.Join(",", mine);
        }

        /// <summary>
        /// The player's first launch, then rivals registered through the client's own services, each
        /// posting points×100000 + 97999 (20 s) on the running tournament's board; the first two
        /// get the Facebook ids fb-0 and fb-1 attached. Answers the player's e-mail.
        /// </summary>
        public static string Rivals(int port, string dataPath, string device, int[] points)
        {
            Menu(port, dataPath, device);
            string email = PlayerPrefs.GetString("emailAddress");
            string board = NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardID;
            for (int i = 0; i < points.Length; i++)
            {
                string mail = "rival-" + i + "-" + Guid.NewGuid().ToString("N") + "@test.example", facebook = "fb-" + i;
                int value = points[i] * 100000 + 97999, rival = i;
                bool done = false;
                AccountServices.Register((s, e) => AccountServices.Login((s2, e2) => LeaderboardServices.PostScore((s3, e3) =>
                {
                    if (rival < 2)
                        NetworkManager.Instance.AccountAttachProvider(facebook, "token-" + facebook, ok => done = ok);
                    else
                        done = true;
                }, null, board, value), null, mail, "pw"), null, "Rival " + i, mail, "pw", "standard");
                Assert.True(Engine.RunUntil(() => done, 5f), "rival " + i);
            }
            Assert.Empty(Engine.Exceptions);
            return email;
        }

        /// <summary>
        /// The broadcaster login from the menu, then the tournament: the rounds menu, the four rounds
        /// (the mini leaderboard of each, its result screen; the bonus bought after the third), the
        /// wheel, the end-of-rounds popup, the rounds menu again, the leaderboard's pages (around the
        /// player, the bottom then the top, the Facebook friends), back to the main menu; then the hours pass
        /// until the tournament is over and its end popup shows. Answers, one per line: each round's
        /// "board|rank|score|correct"; the end-of-rounds popup "score,rank"; the rounds menu
        /// "buttons|rank|score|time"; the three pages; the end popup "rank,points,tokens won".
        /// </summary>
        public static string Rounds(int port, string dataPath, string device)
        {
            var seen = new List<string>();
            Menu(port, dataPath, device);
            SignIn("viewer-" + device);
            TournamentScreenManager screen = Tournament();
            Assert.Equal("play - - -", Buttons(screen));
            Assert.True(screen.UnlockPanelWidget_1.activeSelf && !screen.UnlockPanelWidget_2.activeSelf);
            Assert.Equal(ParametersManager.Instance.getInt("cost_game_tournament", -1).ToString(), Label(screen, "UnlockPanelWidget_1/Cost"));
            Assert.Equal(new[] { "", "", "-" }, new[] { "InfoPanel_Ranking/Number", "InfoPanel_Score/Number", "InfoPanel_Time/Number" }.Select(l => Label(screen, l)));
            Click(screen.M1.gameObject);
            Engine.RunFrames(2);
            CloseAll();
            int tokens = 0;
            for (int round = 0; round < 4; round++)
            {
                Play();
                if (round == 3)
                    Assert.Equal(ParametersManager.Instance.getInt("cost_game_tournamentBonus", -1), tokens - TokenManager.Instance.GetTokens);
                Load("MenuResult");
                var result = Find<ResultScreenModeTournament>();
                GameObject next = result.transform.Find(round < 2 ? "ButtonRound_1_2" : round == 2 ? "ButtonRound_3" : "ButtonRound_4").gameObject;
                Assert.True(Engine.RunUntil(() => next.activeSelf, 30f), next.name);
                seen.Add(string.Join("|", _board, Label(result, "Rank"), Label(result, "Score"), Label(result, "Correct")));
                tokens = TokenManager.Instance.GetTokens;
                CloseAll();
                Click(next);
                Engine.RunFrames(2);
                CloseAll();
            }

            Load("WheelFortune");
            var wheel = Find<WheelOfFortuneManager>();
            Assert.True(Engine.RunUntil(() => PopupManager.Instance.IsPopupVisible<HelpPopup>(), 10f));
            PopupManager.Instance.GetPopup<HelpPopup>().Ok();
            wheel.wheelController.SendMessage("Spin");
            Assert.True(Engine.RunUntil(() => PopupManager.Instance.IsPopupVisible<WheelFortunePopup>(), 30f));
            PopupManager.Instance.GetPopup<WheelFortunePopup>().SendMessage("OnPress", true);
            Assert.True(Engine.RunUntil(() => wheel.ButtonsContinueReplay.activeSelf, 10f));
            wheel.ContinueButton();
            Load("MenuTournament");
            var done = PopupManager.Instance.GetPopup<EndTournamentRoundPopup>();
            Assert.True(PopupManager.Instance.IsPopupVisible<EndTournamentRoundPopup>());
            seen.Add(done.Score.text + "," + done.Rank.text);
            CloseAll();
            screen = Find<TournamentScreenManager>();
            seen.Add(string.Join("|", Buttons(screen), Label(screen, "InfoPanel_Ranking/Number"), Label(screen, "InfoPanel_Score/Number"), Label(screen, "InfoPanel_Time/Number")));

            screen.SendMessage("ButtonLeaderboards");
            Load("MenuLeaderboardsTournament");
            var board = Find<TournamentLeaderboardsController>();
            seen.Add(Rows(board));
            board.ScrollBottom();
            seen.Add(Rows(board));
            board.ScrollTop();
            seen[seen.Count - 1] += "|" + Rows(board);
            FacebookAndroid.SetTestUser("fb-me", "Moi", new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("fb-0", "Rival 0"), new KeyValuePair<string, string>("fb-1", "Rival 1") });
            board.LogIntoFacebook();
            seen.Add(Rows(board));

            board.BackButton();
            Load("MenuTournament");
            Input.PressKey(KeyCode.Escape);
            Load("MenuMain");
            CloseAll();
            int before = TokenManager.Instance.GetTokens;
            Engine.DeltaTime = 600f;
            Assert.True(Engine.RunUntil(() => PopupManager.Instance.IsPopupVisible<EndTournamentPopup>(), 3 * 86400f));
            Engine.DeltaTime = 1f / 30f;
            var end = PopupManager.Instance.GetPopup<EndTournamentPopup>();
            string ended = end.Rank_label.text + "," + end.Points_label.text;
            CloseAll();
            Engine.RunFrames(30);
            seen.Add(ended + "," + (TokenManager.Instance.GetTokens - before));
            Assert.Empty(Engine.Exceptions);
            return string.Join("\n", seen);
        }

        /// <summary>
        /// A later launch: the end popup of a past tournament, if one shows within 10 s, closed;
        /// answers "rank,points,tokens won|whether it showed again within 5 s|whether the ended
        /// board's unclaimed entry is still kept", or "none," and whether the ad showed instead.
        /// </summary>
        public static string Later(int port, string dataPath, string device, string ended)
        {
            Launch.Prepare(port, dataPath);
            EngineSettings.DeviceUniqueIdentifier = device;
            Assert.True(Launch.Start());
            int before = TokenManager.Instance.GetTokens;
            if (!Engine.RunUntil(() => PopupManager.Instance.IsPopupVisible<EndTournamentPopup>(), 10f))
                return "none," + PopupManager.Instance.IsPopupVisible<AdvertisingPopup>();
            var end = PopupManager.Instance.GetPopup<EndTournamentPopup>();
            string shown = end.Rank_label.text + "," + end.Points_label.text;
            CloseAll();
            Engine.RunFrames(30);
            shown += "," + (TokenManager.Instance.GetTokens - before);
            bool again = Engine.RunUntil(() => PopupManager.Instance.IsPopupVisible<EndTournamentPopup>(), 5f);
            string index = ES.Load<string>("TOURNAMENT_UNCLAIMED_INDEX_" + ProfileManager.Instance.GetAccountID, string.Empty);
            Assert.Empty(Engine.Exceptions);
            return shown + "|" + again + "|" + (index.Contains("TOURNAMENT_UNCLAIMED_" + ended) || ES.Exists("TOURNAMENT_UNCLAIMED_" + ended));
        }

        /// <summary>The leaderboard value: score×100000 + 99999 − time in 10 ms units (at most 99999).</summary>
        private static int Value(int score, int ms)
        {
            return score * 100000 + 99999 - Math.Min(99999, ms / 10);
        }

        /// <summary>
        /// 120 rivals: 59 above the player's final total, 58 between its second-round and
        /// third-round totals, 3 below its first round. The player plays the four rounds; each
        /// round's turn and score reach the server, the result screens and the mini leaderboard rank
        /// the player among the rivals by the leaderboard value, the menu and the leaderboard's pages
        /// show what was played; once the tournament is over its end popup pays the reward once.
        /// </summary>
        [Fact]
        public void ATournamentIsPlayedRoundByRoundAndRankedAmongRivals()
        {
            _server.State.StartNextTournament();
            int[] rivals = Enumerable.Range(200, 59).Concat(Enumerable.Range(0, 58).Select(i => 70 + i % 30)).Concat(new[] { 5, 10, 20 }).ToArray();
            string data = Launch.TempFolder();
            var account = _server.State.FindAccountByEmail((string)Isolated.Run(GetType(), nameof(Rivals), _server.Port, data, "device-a", rivals));
            // Past the last level, so no level-up popup comes between the rounds.
            account.Experience = 10450;
            string[] seen = ((string)Isolated.Run(GetType(), nameof(Rounds), _server.Port, data, "device-a")).Split('\n');

            Match match = _server.State.Matches.Values.Single(m => m.AccountId == account.Id);
            Assert.Equal(("device-a", 4), (match.DeviceId, match.CurrentTurnIndex));
            int[] scores = match.Rounds.Values.Select(r => r.Score).ToArray();
            int[] times = match.Rounds.Values.Select(r => r.TimeMs).ToArray();
            int[] ranks = Enumerable.Range(0, 4).Select(k => 1 + rivals.Count(p => p * 100000 + 97999 > Value(scores.Take(k + 1).Sum(), times.Take(k + 1).Sum()))).ToArray();
            string board = _server.State.Tournaments.Single(t => t.Id == match.TournamentId).LeaderboardId;
            Assert.Equal(Value(scores.Sum(), times.Sum()), _server.State.Leaderboards[board][account.Id].Value);
            for (int k = 0; k < 4; k++)
            {
                string[] result = seen[k].Split('|');
                Assert.Equal(new[] { ranks[k].ToString(), scores[k].ToString() }, result.Skip(1).Take(2));
                Assert.Equal(k == 2 ? "10/10" : k == 3 ? "5/5" : "6/6", result[3]);
            }
            // The first round's mini leaderboard: the player climbed past the three rivals below
            // its score; rows in rank order, the rivals with their points.
            string[][] rows = seen[0].Split('|')[0].Split(';').Select(r => r.Split(':')).ToArray();
            Assert.Equal(Enumerable.Range(int.Parse(rows[0][0]), rows.Length).Select(r => r.ToString()), rows.Select(r => r[0]));
            Assert.Equal(new[] { ranks[0].ToString(), scores[0] + "*" }, rows.Single(r => r[2].EndsWith("*")).Where((c, i) => i != 1));
            Assert.All(rows.Where(r => r[1].StartsWith("Rival ")), r => Assert.Equal(rivals[int.Parse(r[1].Substring(6))].ToString(), r[2]));

            int final = ranks[3];
            Assert.Equal(scores.Sum() + "," + final, seen[4]);
            Assert.Equal(string.Join("|", string.Join(" ", scores), final, scores.Sum(), Utils.StringToHarryTime(times.Sum())), seen[5]);
            Assert.Equal("50:" + (final - 24) + "-" + (final + 25) + ":" + final, seen[6]);
            Assert.Equal("50:51-100:" + final + "|50:1-50:", seen[7]);
            Assert.Equal("3:1-3:3", seen[8]);
            // Ranks 11 to 100 win the third prize.
            Assert.Equal(final + "," + scores.Sum() + ",150", seen[9]);

            _server.State.StartNextTournament();
            Assert.Equal("none,True", Isolated.Run(GetType(), nameof(Later), _server.Port, data, "device-a", board));
        }

        /// <summary>
        /// The first two rounds, every answer right, with one rival far ahead and one behind: the
        /// second starts with the player second. Answers its mini leaderboard's shown rows.
        /// </summary>
        public static string SecondPlace(int port, string dataPath, string device)
        {
            Menu(port, dataPath, device);
            SignIn("viewer-" + device);
            Click(Tournament().M1.gameObject);
            Engine.RunFrames(2);
            CloseAll();
            Play();
            Load("MenuResult");
            GameObject next = Find<ResultScreenModeTournament>().transform.Find("ButtonRound_1_2").gameObject;
            Assert.True(Engine.RunUntil(() => next.activeSelf, 30f));
            CloseAll();
            Click(next);
            Engine.RunFrames(2);
            CloseAll();
            Play();
            Assert.Empty(Engine.Exceptions);
            return _board;
        }

        [Fact]
        public void NearTheTopTheMiniLeaderboardAlsoShowsTheRivalsBehind()
        {
            _server.State.StartNextTournament();
            string data = Launch.TempFolder();
            var account = _server.State.FindAccountByEmail((string)Isolated.Run(GetType(), nameof(Rivals), _server.Port, data, "device-s", new[] { 1000, 5 }));
            account.Experience = 10450;
            string board = (string)Isolated.Run(GetType(), nameof(SecondPlace), _server.Port, data, "device-s");
            Assert.Equal(new[] { "1:Rival 0:1000", "2", "3:Rival 1:5" }, board.Split(';').Select(r => r.EndsWith("*") ? r.Split(':')[0] : r));
            // Its rivals' Facebook ids are dropped, so that no other test takes them for its friends.
            foreach (string id in _server.State.Leaderboards[_server.State.Tournaments.Last().LeaderboardId].Keys)
                _server.State.GetAccount(id).Providers.Remove("facebook");
        }

        /// <summary>
        /// The first tournament entry asks for the broadcaster login; a round whose connection is
        /// lost before its end is kept, and sent when the tournament is entered again once
        /// connected. Answers the e-mail and the kept record "score|ms|value|key".
        /// </summary>
        public static string Queued(int port, string dataPath, string device)
        {
            Menu(port, dataPath, device);
            Find<MainMenuScreen>().SendMessage("GameTournament");
            Engine.RunFrames(2);
            Assert.True(PopupManager.Instance.IsPopupVisible<EvmeRiaPopup>());
            AndroidExternal.SignInBroadcasterUser("viewer-" + device);
            PopupManager.Instance.GetPopup<EvmeRiaPopup>().Ok();
            Assert.True(Engine.RunUntil(() => NetworkManager.Instance.HaveEvmeRiaToken && !PopupManager.Instance.HasActivePopups(), 10f));
            Click(Tournament().M1.gameObject);
            Engine.RunFrames(2);
            CloseAll();
            Load("GamePlay");
            for (int k = 0; k < 5; k++)
                Answer(k);
            EngineSettings.HostMap.Clear();
            Answer(5, 12f);
            Assert.True(Engine.RunUntil(() => PopupManager.Instance.IsPopupVisible<InformPopup>(), 30f));
            Assert.Equal(Helpers.LocalizePattern("IDS_TXT_POPUP_TOURNAMENT_DISCONNECTED_TITLE"), PopupManager.Instance.GetPopup<InformPopup>().title.text);
            string kept = ES.Load<string>(TournamentManager.GetActualESTournamentName(), null);
            CloseAll();
            Load("MenuMain");

            Connect(port);
            Assert.True(Engine.RunUntil(() => NetworkManager.Instance.IsConnectedToEvmeRia, 30f));
            Engine.RunFrames(30);
            CloseAll();
            TournamentScreenManager screen = Tournament();
            Assert.False(ES.Exists(TournamentManager.GetActualESTournamentName()));
            // A second send finds nothing to resend.
            TournamentManager.Instance.SendQueuedFinishedRound();
            Assert.Equal(kept.Split('|')[0] + " play - -", Buttons(screen));
            Assert.Empty(Engine.Exceptions);
            return PlayerPrefs.GetString("emailAddress") + "|" + kept;
        }

        /// <summary>Another account on the same device: the tournament is refused with the device popup. Answers the account.</summary>
        public static string Refused(int port, string dataPath, string device)
        {
            Menu(port, dataPath, device);
            SignIn("viewer-other-" + device);
            Find<MainMenuScreen>().SendMessage("GameTournament");
            Engine.RunFrames(60);
            Assert.Equal("MenuMain", Application.loadedLevelName);
            Assert.True(PopupManager.Instance.IsPopupVisible<InformPopup>());
            Assert.Equal(Helpers.LocalizePattern("IDS_TXT_POPUP_TOURNAMENT_DEVICE_SECURITY_TITLE"), PopupManager.Instance.GetPopup<InformPopup>().title.text);
            Assert.Empty(Engine.Exceptions);
            return ServiceManager.Instance.CurrentSession.AccountID;
        }

        /// <summary>
        /// A round cut off by a lost connection reaches the server later; a second account on the
        /// device is refused; once the tournament has ended, the next launch shows its result once.
        /// </summary>
        [Fact]
        public void ALostRoundIsSentLaterAndTheDevicePlaysOnce()
        {
            _server.State.StartNextTournament();
            string data = Launch.TempFolder();
            string[] queued = ((string)Isolated.Run(GetType(), nameof(Queued), _server.Port, data, "device-q")).Split('|');
            var account = _server.State.FindAccountByEmail(queued[0]);
            Match match = _server.State.Matches.Values.Single(m => m.AccountId == account.Id);
            RoundStat round = match.Rounds.Values.Single();
            Assert.Equal(new[] { round.Score, round.TimeMs, Value(round.Score, round.TimeMs) }, queued.Skip(1).Take(3).Select(int.Parse));
            string board = _server.State.Tournaments.Single(t => t.Id == match.TournamentId).LeaderboardId;
            Assert.Equal(Value(round.Score, round.TimeMs), _server.State.Leaderboards[board][account.Id].Value);

            string other = (string)Isolated.Run(GetType(), nameof(Refused), _server.Port, Launch.TempFolder(), "device-q");
            Assert.DoesNotContain(_server.State.Matches.Values, m => m.AccountId == other);

            // Alone on its tournament's board: rank 1, the first prize.
            _server.State.StartNextTournament();
            Assert.Equal("1," + round.Score + ",250|False|False", Isolated.Run(GetType(), nameof(Later), _server.Port, data, "device-q", board));
        }

        /// <summary>A first launch whose account has the given ended boards' results unclaimed, as finished rounds leave them. Answers the account.</summary>
        public static string Unclaimed(int port, string dataPath, string[] boards)
        {
            Menu(port, dataPath, "device-u");
            string account = ProfileManager.Instance.GetAccountID;
            ES.Save("TOURNAMENT_UNCLAIMED_INDEX_" + account, string.Join(";", boards.Select(b => "TOURNAMENT_UNCLAIMED_" + b)));
            foreach (string board in boards)
                ES.Save("TOURNAMENT_UNCLAIMED_" + board, "01/12/2026");
            return account;
        }

        /// <summary>
        /// The next launch, its first popups closed: each end popup that shows, shared on Facebook and closed. Answers its
        /// "rank,points,reward (- when hidden),share button shown", one after another | the tokens won | what is left unclaimed | how often the past boards' results were asked.
        /// </summary>
        public static string Claim(int port, string dataPath)
        {
            Menu(port, dataPath, "device-u");
            FacebookAndroid.SetTestUser("fb-u", "Moi", new List<KeyValuePair<string, string>>());
            int before = TokenManager.Instance.GetTokens;
            var shown = new List<string>();
            while (Engine.RunUntil(() => PopupManager.Instance.IsPopupVisible<EndTournamentPopup>(), 10f))
            {
                var end = PopupManager.Instance.GetPopup<EndTournamentPopup>();
                shown.Add(end.Rank_label.text + "," + end.Points_label.text + "," + (end.TokensGained_label.transform.parent.gameObject.activeSelf ? end.TokensGained_label.text : "-")
                    + "," + end.transform.FindChild("ButtonFB").gameObject.activeSelf);
                end.Yes();
                CloseAll();
            }
            Assert.Empty(Engine.Exceptions);
            return string.Join(";", shown) + "|" + (TokenManager.Instance.GetTokens - before) + "|" + ES.Load<string>("TOURNAMENT_UNCLAIMED_INDEX_" + ProfileManager.Instance.GetAccountID, string.Empty)
                + "|" + Engine.LogLines.Count(l => l.Contains("leaderboard_id=past-") && l.Contains("filter=me"));
        }

        /// <summary>A past board: the player's points in 20 s, below the given number of rivals.</summary>
        private void Board(string id, string account, int points, int above)
        {
            var board = Enumerable.Range(0, above).ToDictionary(i => "rival-" + i, i => new GameServer.LeaderboardEntry { AccountId = "rival-" + i, Value = Value(points + 1, 0) });
            board[account] = new GameServer.LeaderboardEntry { AccountId = account, Value = Value(points, 20000) };
            _server.State.Leaderboards[id] = board;
        }

        /// <summary>
        /// Two ended tournaments' results show one after another, each with its own rank, points and
        /// reward; a third with no result of the player's is kept, and asked again only after each close.
        /// </summary>
        [Fact]
        public void EndedTournamentsShowTheirResultsInTurnEachWithItsReward()
        {
            string data = Launch.TempFolder();
            string account = (string)Isolated.Run(GetType(), nameof(Unclaimed), _server.Port, data, new[] { "past-a", "past-c", "past-b" });
            Board("past-a", account, 42, 3);
            Board("past-b", account, 30, 110);
            // Rank 4 wins the second prize; rank 111 none.
            Assert.Equal("4,42,200,True;111,30,-,True|200|TOURNAMENT_UNCLAIMED_past-c|4", Isolated.Run(GetType(), nameof(Claim), _server.Port, data));
        }

        /// <summary>
        /// The leaderboard of a tournament nobody has played yet, then the friends' board, asked again
        /// with the connection lost. Answers the pages asked, the rows shown and whether the loading popup
        /// stays.
        /// </summary>
        public static string EmptyBoard(int port, string dataPath)
        {
            Menu(port, dataPath, "device-e");
            SignIn("viewer-e");
            Tournament().SendMessage("ButtonLeaderboards");
            Load("MenuLeaderboardsTournament");
            var board = Find<TournamentLeaderboardsController>();
            FacebookAndroid.SetTestUser("fb-e", "Moi", new List<KeyValuePair<string, string>>());
            board.LogIntoFacebook();
            Engine.RunFrames(30);
            EngineSettings.HostMap.Clear();
            board.LoadFriends();
            Engine.RunFrames(30);
            Assert.Empty(Engine.Exceptions);
            return Engine.LogLines.Count(l => l.StartsWith("STARTING RELOAD")) + "," + board.GetComponentsInChildren<LeaderboardEntry>().Length + "," + PopupManager.Instance.IsPopupVisible<LoadingPopup>();
        }

        [Fact]
        public void AnEmptyLeaderboardIsAskedOnceAndALostConnectionEndsItsLoading()
        {
            _server.State.StartNextTournament();
            Assert.Equal("3,0,False", Isolated.Run(GetType(), nameof(EmptyBoard), _server.Port, Launch.TempFolder()));
        }

        /// <summary>
        /// Round 2's end, kept as if the connection were lost: two words of 12 s average answered in
        /// 4 and 6.5 s, after a first round of 30 points in each of the given times. Answers the
        /// records "score|ms|value|key", one per line.
        /// </summary>
        public static string SecondRoundEnds(int port, string dataPath, int[] firstRoundMs)
        {
            Launch.Prepare(port, dataPath);
            Assert.True(Launch.Start());
            NetworkManager.Instance.CurrentlyRunningTournament = new TournamentEntity { LeaderboardID = "tournament_9", StartTime = DateTime.Now, EndTime = DateTime.Now.AddDays(1) };
            var records = new List<string>();
            foreach (int ms in firstRoundMs)
            {
                NetworkManager.Instance.CurrentlyRunningTournamentProgress = TournamentProgressEntity.CreateTournamentProgressEntity((Hashtable)MiniJSON.JsonDecode(
                    "{\"CurrentTurnIndex\":1,\"GameSpecificData\":{\"round_stats\":{\"round_0\":{\"score\":\"30\",\"time_ms\":\"" + ms + "\"}}}}"));
                StatsManager.Instance.Clear();
                StatsManager.Instance.PlayerAnswered(1, 12f, 4f, true, 1);
                StatsManager.Instance.PlayerAnswered(1, 12f, 6.5f, true, 1);
                TournamentManager.Instance.FinishedRound(false, true, false);
                records.Add(ES.Load<string>(TournamentManager.GetActualESTournamentName(), null));
            }
            Assert.Empty(Engine.Exceptions);
            return string.Join("\n", records);
        }

        [Fact]
        public void TheLeaderboardValuePutsTheTotalScoreBeforeTheTotalTime()
        {
            string[][] records = ((string)Isolated.Run(GetType(), nameof(SecondRoundEnds), 0, Launch.TempFolder(), new[] { 18160, 999000 })).Split('\n').Select(r => r.Split('|')).ToArray();
            // The round: 2 words + 3 and 2 speed points = 7 in 10500 ms. Totals 37 points and
            // 28660 ms (2866 units): 37×100000 + 99999 − 2866; past 999990 ms the time counts 99999.
            Assert.All(records, r => Assert.Equal(new[] { "7", "10500" }, r.Take(2)));
            Assert.Equal(new[] { 3797133, 3700000 }, records.Select(r => int.Parse(r[2])));
        }
    }
}
