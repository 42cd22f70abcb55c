using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Avatars;
using Assets.Scripts.GamePlay.IngameManagement;
using Assets.Scripts.Menus.Popups;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TvShowTests : IClassFixture<Server>
    {
        private readonly Server _server;

        public TvShowTests(Server server)
        {
            _server = server;
        }

        private static GameManager Game
        {
            get { return GameManager.Instance; }
        }

        private static void Click(GameObject button)
        {
            button.GetComponent<UIButtonMessage>().OnClick();
        }

        private static void Click(Component screen, string path)
        {
            Click(screen.transform.FindChild(path).gameObject);
        }

        private static string Label(Component screen, string name)
        {
            return screen.GetComponentsInChildren<UILabel>(true).First(l => l.name == name).text;
        }

        /// <summary>Menu, TV show button and a difficulty into the show's first round.</summary>
        private static void StartShow(int port, string dataPath, Func<DifficultyMenuScreen, GameObject> difficulty)
        {
            QuickPlayTests.Menu(port, dataPath);
            UnityEngine.Object.FindObjectOfType<MainMenuScreen>().SendMessage("GameClassic");
            QuickPlayTests.Load("MenuDifficultyChoose");
            Click(difficulty(UnityEngine.Object.FindObjectOfType<DifficultyMenuScreen>()));
            QuickPlayTests.Load("GamePlay");
        }

        private static void Round(bool right)
        {
            for (int k = 0; k < 5; k++)
                QuickPlayTests.Play(k, 0.5f, right);
        }

        /// <summary>
        /// The semi-final's five words: the player buzzes at once, types the word (or a wrong one)
        /// and confirms it.
        /// </summary>
        private static void SemiFinal(bool right)
        {
            for (int k = 0; k < 5; k++)
            {
                Assert.True(Engine.RunUntil(() => Game.IsGameReady && Game.actualQuestion == k, 60f), "semi-final word " + k);
                Engine.RunUntil(() => false, 0.5f);
                Click(BuzzManager.Instance.gameObject);
                BuzzManager.Instance.inputBox.text = right ? Game.question.expectedResult.ToLower() : "x";
                Engine.RunFrames(1);
                Click(TextBoxManager.Instance.confirmMark.GetComponentInChildren<TextBoxButton>().gameObject);
                Assert.Equal(right, Game.result.text.text == "IDS_TXT_HUD_ANSWERBOX_RIGHT");
            }
        }

        /// <summary>The round's result screen once its buttons show; answers the avatars' names and points, top first.</summary>
        private static ResultScreenModeTV Result(out string[] ranking)
        {
            QuickPlayTests.Load("MenuResult");
            var tv = UnityEngine.Object.FindObjectOfType<ResultScreenModeTV>();
            Assert.True(Engine.RunUntil(() => tv.transform.FindChild("NextRoundButtons").gameObject.activeSelf
                || tv.transform.FindChild("GameOverButtons").gameObject.activeSelf, 30f));
            ranking = tv.GetComponentsInChildren<Avatar>().Select(a => a.Player.Name + "=" + Label(a, "points")).ToArray();
            return tv;
        }

        private static LoosingPopup Lost()
        {
            Assert.True(Engine.RunUntil(() => PopupManager.Instance.IsPopupVisible<LoosingPopup>(), 120f), "no losing popup");
            return PopupManager.Instance.GetPopup<LoosingPopup>();
        }

        private static List<string> Players()
        {
            return OpponentManager.Instance.players.Select(p => p.Name).ToList();
        }

        /// <summary>Next round from a result screen the player passed; answers who plays it.</summary>
        private static List<string> Next(ResultScreenModeTV tv)
        {
            Assert.True(tv.transform.FindChild("NextRoundButtons").gameObject.activeSelf);
            Click(tv, "NextRoundButtons/Button-Next");
            QuickPlayTests.Load("GamePlay");
            return Players();
        }

        /// <summary>A registered player at the top level, so that no level-up comes between the rounds.</summary>
        private string TopPlayer()
        {
            string data = Launch.TempFolder();
            string email = (string)Isolated.Run(typeof(QuickPlayTests), nameof(QuickPlayTests.Registered), _server.Port, data);
            _server.State.FindAccountByEmail(email).Experience = 10450;
            return data;
        }

        /// <summary>
        /// A TV show on Easy from the main menu, every answer right and first: round 1 ends with the
        /// weakest opponent out, round 2 is a Picture, Intruder or Empty round, the semi-final is
        /// won at the buzzer by typing the words, and the final ladder climbs four steps (the words
        /// turn Normal), one more, falls four (back to Easy) and climbs one. Answers
        /// "e-mail|tokens".
        /// </summary>
        public static string Show(int port, string dataPath)
        {
            StartShow(port, dataPath, m => m.buttonEasy);
            Assert.Equal(250, TokenManager.Instance.GetTokens);
            string me = GameGlobals.playerProfile.PlayerInfo.Name;
            string[] ranking;
            Round(true);
            ResultScreenModeTV tv = Result(out ranking);
            Assert.Equal(me + "=30", ranking[0]);
            Assert.True(tv.transform.Find("Avatar3/cross").gameObject.activeSelf);
            string weakest = ranking[3].Split('=')[0];
            List<string> players = Next(tv);
            Assert.Equal(3, players.Count);
            Assert.DoesNotContain(weakest, players);
            Assert.Contains(GameGlobals.currentGameType, new[] { GameplayType.Picture, GameplayType.Intruder, GameplayType.Empty });

            Round(true);
            Assert.Equal(2, Next(Result(out ranking)).Count);

            Assert.Equal(GameplayType.SemiFinale, GameGlobals.currentGameType);
            SemiFinal(true);
            tv = Result(out ranking);
            Assert.Equal(me + "=5", ranking[0]);
            Assert.Equal(new[] { me }, Next(tv));

            bool[] answers = { true, true, true, true, true, false, false, false, false, true };
            string words = string.Empty;
            for (int k = 0; k < answers.Length; k++)
            {
                QuickPlayTests.Play(k, 0.5f, answers[k]);
                words += Game.question.id.Substring(0, 2) + " ";
            }
            Assert.Equal("CE CE CE CE CN CN CN CN CN CE", words.Trim());
            QuickPlayTests.Load("MenuResult");
            var final = UnityEngine.Object.FindObjectOfType<ResultScreenModeTVFinal>();
            Assert.True(Engine.RunUntil(() => final.transform.FindChild("Buttons").gameObject.activeSelf, 30f));
            Assert.Equal("2", Label(final, "LEVELREACHED"));
            Assert.Equal("10", Label(final, "GAINVALUETOKENS"));
            Assert.Equal(260, TokenManager.Instance.GetTokens);
            Assert.Empty(Engine.Exceptions);
            return PlayerPrefs.GetString("emailAddress") + "|" + TokenManager.Instance.GetTokens;
        }

        [Fact]
        public void ATvShowIsPlayedThroughItsRoundsToTheLadderReward()
        {
            string[] result = ((string)Isolated.Run(GetType(), nameof(Show), _server.Port, TopPlayer())).Split('|');
            Assert.Equal(int.Parse(result[1]), _server.State.GetAccountByEmail(result[0]).Tokens);
        }

        /// <summary>
        /// A TV show on Hard where the player, answering wrong, loses each round and pays the way
        /// back: round 1 restarted from the losing popup, left through its exit (counted once) and
        /// replayed from the result screen, then continued from the popup after its offer of tokens
        /// (an opponent goes out instead); round 2 left and continued from the result screen; the semi-final lost at the
        /// buzzer (wrong words, the opponent answering after) and continued. In the final every
        /// word runs out of time (the words fall to Normal, then Easy); the final's popup offers
        /// more time, billing leaves it unpaid, a paid purchase gives it and the last word climbs
        /// the ladder. Answers "e-mail|tokens".
        /// </summary>
        public static string Losses(int port, string dataPath)
        {
            StartShow(port, dataPath, m => m.buttonHard);
            string me = GameGlobals.playerProfile.PlayerInfo.Name;
            string[] ranking;
            Round(false);
            LoosingPopup popup = Lost();
            Assert.Equal("2 1", popup.continueCostLabel.text + " " + popup.restartCostLabel.text);
            popup.SendMessage("GAMEOVER_RestartGame");
            Round(false);
            Lost().SendMessage("GAMEOVER_Exit");
            ResultScreenModeTV tv = Result(out ranking);
            Assert.Equal(1, RoundsManager.Instance.CurrentRound);
            Assert.Equal(me + "=0", ranking[3]);
            Assert.Equal("2 1", Label(tv, "CostToken-Continue") + " " + Label(tv, "CostToken-Replay"));
            Click(tv, "GameOverButtons/Button-Replay");
            QuickPlayTests.Load("GamePlay");
            Assert.Equal(4, Players().Count);
            Round(false);
            // Short of tokens the popup offers more; with them back, Continue works again.
            int tokens = TokenManager.Instance.GetTokens;
            TokenManager.Instance.AddTokens(-tokens);
            Lost().SendMessage("GAMEOVER_ContinueGame");
            Assert.True(PopupManager.Instance.IsPopupVisible<OutOfCoinsPopup>());
            PopupManager.Instance.HideCurrentPopup();
            TokenManager.Instance.AddTokens(tokens);
            Lost().SendMessage("GAMEOVER_ContinueGame");
            List<string> players = Next(Result(out ranking));
            Assert.Equal(3, players.Count);
            Assert.Contains(me, players);
            Assert.Equal(246, TokenManager.Instance.GetTokens);

            Round(false);
            Lost().SendMessage("GAMEOVER_Exit");
            Click(Result(out ranking), "GameOverButtons/Button-Continue");
            QuickPlayTests.Load("GamePlay");
            Assert.Contains(me, Players());
            Assert.Equal(2, Players().Count);

            SemiFinal(false);
            Lost().SendMessage("GAMEOVER_ContinueGame");
            Assert.Equal(new[] { me }, Next(Result(out ranking)));
            Assert.Equal(236, TokenManager.Instance.GetTokens);

            string words = string.Empty;
            for (int k = 0; k < 10; k++)
            {
                Assert.True(Engine.RunUntil(() => Game.IsGameReady && Game.actualQuestion == k, 30f));
                words += Game.question.id.Substring(0, 2) + " ";
                Engine.RunUntil(() => !Game.IsGameReady, 30f);
            }
            popup = Lost();
            Assert.Equal("CH CH CH CH CN CN CN CN CE CE", words.Trim());
            Assert.Equal(9, Game.actualQuestion);
            Assert.Equal("0 0", popup.levelReachedInFinal.text + " " + popup.someTokenValue.text);
            popup.SendMessage("GAMEOVER_BuyTime");
            Engine.RunFrames(30);
            Assert.True(PopupManager.Instance.IsPopupVisible<LoosingPopup>());
            Assert.False(Game.IsGameReady);
            GoogleIAB.ApproveNextPurchase();
            popup.SendMessage("GAMEOVER_BuyTime");
            Assert.False(PopupManager.Instance.IsPopupVisible<LoosingPopup>());
            QuickPlayTests.Play(9, 0.5f, true);
            QuickPlayTests.Load("MenuResult");
            var final = UnityEngine.Object.FindObjectOfType<ResultScreenModeTVFinal>();
            Assert.Equal("1 5", Label(final, "LEVELREACHED") + " " + Label(final, "GAINVALUETOKENS"));
            Assert.Equal(241, TokenManager.Instance.GetTokens);
            Assert.Empty(Engine.Exceptions);
            return PlayerPrefs.GetString("emailAddress") + "|" + TokenManager.Instance.GetTokens;
        }

        [Fact]
        public void LostRoundsAreContinuedOrReplayedForTokensAndTheFinalBuysTime()
        {
            string[] result = ((string)Isolated.Run(GetType(), nameof(Losses), _server.Port, TopPlayer())).Split('|');
            Assert.Equal(int.Parse(result[1]), _server.State.GetAccountByEmail(result[0]).Tokens);
        }

        /// <summary>
        /// A final lost with tokens enough to buy more time: the popup's offer declined, the show
        /// ends on its final result.
        /// </summary>
        public static void FinalDeclined(int port, string dataPath)
        {
            QuickPlayTests.Menu(port, dataPath);
            RoundsManager.Instance.CheatStartRound(3);
            QuickPlayTests.Load("GamePlay");
            Lost().SendMessage("No");
            QuickPlayTests.Load("MenuResult");
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<ResultScreenModeTVFinal>());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ALostFinalWhoseOfferIsDeclinedEndsTheShow()
        {
            Isolated.Run(GetType(), nameof(FinalDeclined), _server.Port, Launch.TempFolder());
        }

        /// <summary>
        /// The final's difficulty swings draw its words again with no fresh start: eight draws of
        /// five from the 32 Easy words of the final, each taking words no draw before it gave while
        /// there are enough. Answers the words drawn.
        /// </summary>
        public static string[] Draws(int port, string dataPath)
        {
            Launch.Prepare(port, dataPath);
            Assert.True(Launch.Start());
            GameGlobals.currentGameMode = GameplayMode.TV;
            GameGlobals.currentGameType = GameplayType.Finale;
            GameGlobals.currentDifficulty = Difficulty.Easy;
            var words = new List<string>();
            Assert.True(Task.Run(() =>
            {
                for (int k = 0; k < 8; k++)
                    words.AddRange(WordRepository.Instance.GetPack(3, k == 0).Select(q => q.expectedResult));
            }).Wait(20000), "the draws never end");
            return words.ToArray();
        }

        [Fact]
        public void RedrawnFinalWordsAreNewWhileThePackHasEnough()
        {
            string[] words = (string[])Isolated.Run(GetType(), nameof(Draws), 0, Launch.TempFolder());
            Assert.Equal(40, words.Length);
            Assert.Equal(32, words.Take(32).Distinct().Count());
            Assert.All(words.Chunk(5), draw => Assert.Equal(5, draw.Distinct().Count()));
        }

        /// <summary>
        /// The weakest player out: the player ranks above opponents on the same points, so of the
        /// player and an opponent tied last the opponent goes out. Answers who stays, top first.
        /// </summary>
        public static string Tie(int port, string dataPath)
        {
            Launch.Prepare(port, dataPath);
            Assert.True(Launch.Start());
            GameGlobals.currentGameMode = GameplayMode.TV;
            PlayerInfo me = GameGlobals.playerProfile.PlayerInfo;
            OpponentManager opponents = OpponentManager.Instance;
            opponents.players = new List<PlayerInfo>
            {
                new PlayerInfo { Name = "A", Points = 2 }, new PlayerInfo { Name = "B" }, me, new PlayerInfo { Name = "C", Points = 5 }
            };
            opponents.KickWeakestPlayer();
            return string.Join(" ", opponents.players.Select(p => p == me ? "me" : p.Name));
        }

        [Fact]
        public void OnATieTheOpponentGoesOutNotThePlayer()
        {
            Assert.Equal("C A me", Isolated.Run(GetType(), nameof(Tie), 0, Launch.TempFolder()));
        }
    }
}
