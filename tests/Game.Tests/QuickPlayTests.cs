/*
 * Drives the game end to end through Engine, inside runs started by Isolated.Run against the
 * shared Server fixture. Each scenario builds on the same helpers in order: Menu launches into the
 * main menu, StartQuickGame walks the menu scenes into GamePlay, Play answers the words one by
 * one, and Result waits for the result screen. Scenarios return '|'-joined strings, and the Fact
 * methods split these and check them against the accounts in the fixture's state, sometimes
 * editing an account between two runs that share one data folder. Some tests call WordCutter,
 * Helpers and the config directly instead.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay.Questions;
using Assets.Scripts.GamePlay.Scoring;
using Assets.Scripts.Menus.Popups;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// IClassFixture gives every test of the class the same Server, whose port goes to the isolated
    /// runs and whose State holds the accounts they reach.
    /// </summary>
    public class QuickPlayTests : IClassFixture<Server>
    {
        private readonly Server _server;

        public QuickPlayTests(Server server)
        {
            _server = server;
        }

        /// <summary>
        /// Read on each access, because the instance can be missing between scenes; Play checks it
        /// for null before using it.
        /// </summary>
        private static GameManager Game
        {
            get { return GameManager.Instance; }
        }

        /// <summary>
        /// Calls OnClick on the object's UIButtonMessage directly, with no input events, so the
        /// object must carry that component.
        /// </summary>
        private static void Click(GameObject button)
        {
            button.GetComponent<UIButtonMessage>().OnClick();
        }

        /// <summary>
        /// Fails after 30 seconds of engine time, naming the scene actually loaded, then lets 30
        /// more frames pass before callers look for the new scene's objects.
        /// </summary>
        internal static void Load(string level)
        {
            Assert.True(Engine.RunUntil(() => Application.loadedLevelName == level, 30f), "no " + level + " but " + Application.loadedLevelName);
            Engine.RunFrames(30);
        }

        /// <summary>A launch into the main menu with its first popup closed, the tutorial already seen on this device.</summary>
        internal static void Menu(int port, string dataPath)
        {
            Launch.Prepare(port, dataPath);
            // Set before Start so that this launch opens no tutorial popup; Tutorial leaves it
            // unset and gets the TutorialPopup.
            PlayerPrefs.SetInt("isTutorialAlreadyDisplayedOnDevice", 1);
            Assert.True(Launch.Start());
            Engine.RunFrames(30);
            // Closes every popup still open, so that later messages and clicks reach the menu
            // itself.
            while (PopupManager.Instance.HasActivePopups())
                PopupManager.Instance.HideCurrentPopup();
        }

        /// <summary>Menu, type and difficulty buttons into a quick game.</summary>
        internal static void StartQuickGame(Func<TypeMenuScreen, GameObject> type, Func<DifficultyMenuScreen, GameObject> difficulty)
        {
            // Each Load waits for the next scene before its screen is searched for, since
            // FindObjectOfType finds only objects of the loaded scene.
            UnityEngine.Object.FindObjectOfType<MainMenuScreen>().SendMessage("GameQuick");
            Load("MenuTypeChoose");
            Click(type(UnityEngine.Object.FindObjectOfType<TypeMenuScreen>()));
            Load("MenuDifficultyChoose");
            Click(difficulty(UnityEngine.Object.FindObjectOfType<DifficultyMenuScreen>()));
            Load("GamePlay");
        }

        /// <summary>
        /// Waits for word k's rings, thinks for the given seconds, then taps the pieces in answer
        /// order (reversed for a wrong answer; reversed, deleted and tapped again for a retry) and
        /// confirms, or lets the time run out; answers the word's average time and the time taken.
        /// </summary>
        internal static float[] Play(int k, float think, bool? right, bool retry = false)
        {
            // Waits for word k, so within one game callers must pass k in order from 0.
            Assert.True(Engine.RunUntil(() => Game != null && Game.IsGameReady && Game.actualQuestion == k, 30f), "word " + k);
            // A condition that is never true makes RunUntil just run the engine for the given
            // seconds.
            Engine.RunUntil(() => false, think);
            // Read before any tap, so the time returned is the thinking time on the round clock.
            float time = ScoreManager.Instance.RoundTime;
            if (right == null)
            {
                // With no answer nothing is tapped; the round must end by itself with the hint
                // popup shown, and the full display time is returned as the time taken.
                Assert.True(Engine.RunUntil(() => !Game.IsGameReady, 30f));
                Assert.True(Game.hintPopup.IsVisible);
                return new[] { Game.question.averageTime, GameGlobals.WordDisplayTime };
            }
            // Intruder pieces are never part of the answer; sorting the rest by their order field
            // gives the order of the word.
            var pieces = UnityEngine.Object.FindObjectsOfType<Circle>().Where(c => c.segmentContent.segmentType != QuestionSegmentType.Intruder)
                .OrderBy(c => c.segmentContent.order).ToList();
            TextBoxButton confirm = TextBoxManager.Instance.confirmMark.GetComponentInChildren<TextBoxButton>();
            if (right == false || retry)
                pieces.Reverse();
            foreach (Circle piece in pieces)
                Click(piece.ButtonMessage.gameObject);
            if (retry)
            {
                // Confirm is active once all pieces are in; the delete mark clears them and turns
                // it off again, and the second pass taps them back in the right order.
                Assert.True(confirm.isActivate);
                Click(TextBoxManager.Instance.deleteMark.transform.GetChild(0).gameObject);
                Assert.False(confirm.isActivate);
                pieces.Reverse();
                foreach (Circle piece in pieces)
                    Click(piece.ButtonMessage.gameObject);
            }
            Click(confirm.gameObject);
            // For true the answer box must read RIGHT; for false it must read anything else.
            Assert.Equal(right, Game.result.text.text == "IDS_TXT_HUD_ANSWERBOX_RIGHT");
            return new[] { Game.question.averageTime, time };
        }

        private static string Label(Component screen, string name)
        {
            // Searches inactive labels too, and throws if no label has the name.
            return screen.GetComponentsInChildren<UILabel>(true).First(l => l.name == name).text;
        }

        /// <summary>The result screen, once its buttons show.</summary>
        internal static ResultScreenModeQuick Result()
        {
            Load("MenuResult");
            var quick = UnityEngine.Object.FindObjectOfType<ResultScreenModeQuick>();
            // The result scene is loaded before its Buttons child shows, so the caller waits up to
            // 30 seconds for it.
            Assert.True(Engine.RunUntil(() => quick.transform.FindChild("Buttons").gameObject.activeSelf, 30f));
            return quick;
        }

        /// <summary>
        /// A quick Classic game from the main menu: right (after a delete), wrong, timed-out, right
        /// and right answers, its result screen, then a paid replay that plays. Answers
        /// "e-mail|XP the game should give".
        /// </summary>
        public static string QuickGame(int port, string dataPath)
        {
            Menu(port, dataPath);
            // A new account starts with 350 tokens and the quick game costs 25 of them.
            Assert.Equal(350, TokenManager.Instance.GetTokens);
            StartQuickGame(m => m.buttonClassic, m => m.buttonEasy);
            Assert.Equal(325, TokenManager.Instance.GetTokens);

            // Right (with a retry on word 0), wrong, timed out, right, right: 3 right out of 5.
            bool?[] answers = { true, false, null, true, true };
            float averages = 0, times = 0;
            int score = 0;
            for (int k = 0; k < answers.Length; k++)
            {
                float[] word = Play(k, 3f, answers[k], k == 0);
                if (answers[k] == true)
                {
                    averages += word[0];
                    times += word[1];
                    // Only right answers score: one point plus Mathf.RoundToInt((20 - t) / 20),
                    // doubled on the last word. With t = 3, 17 / 20 = 0.85 rounds to 1, so 2
                    // points, or 4 on word 4; three such answers give 8.
                    score += (1 + Mathf.RoundToInt((20 - word[1]) / 20)) * (k == 4 ? 2 : 1);
                }
            }
            ResultScreenModeQuick quick = Result();
            Engine.RunFrames(60);
            Assert.Equal(score.ToString(), Label(quick, "Score"));
            Assert.Equal("3/5", Label(quick, "Correct"));
            // The time shown sums only the right answers' times, the same sum as times here.
            Assert.Equal(GameGlobals.TimeToString(times), Label(quick, "Time"));
            Assert.Empty(Engine.Exceptions);
            // 10 per right answer plus ceil of the averages over the times taken, times 5. With
            // averages 12 and times 9, 12 / 9 x 5 = 6.67 rounds up to 7, so 37 XP.
            int xp = 3 * 10 + (int)Math.Ceiling(averages / times * 5);

            // Replay goes straight back to GamePlay and charges a second 25 tokens, leaving 300;
            // one word is played to show the game runs.
            Click(quick.transform.FindChild("Buttons/Button-Replay").gameObject);
            Load("GamePlay");
            Play(0, 3f, true);
            Assert.Equal(300, TokenManager.Instance.GetTokens);
            Assert.Empty(Engine.Exceptions);
            return PlayerPrefs.GetString("emailAddress") + "|" + xp;
        }

        [Fact]
        public void AQuickGameIsPlayedToItsResultAndReplayed()
        {
            string[] result = ((string)Isolated.Run(GetType(), nameof(QuickGame), _server.Port, Launch.TempFolder())).Split('|');
            var account = _server.State.GetAccountByEmail(result[0]);
            // The server must hold the experience worked out in the run and both charges.
            Assert.Equal(int.Parse(result[1]), account.Experience);
            Assert.Equal(300, account.Tokens);
        }

        private static bool Enabled(GameObject button)
        {
            return button.GetComponent<UIButton>().isEnabled;
        }

        /// <summary>The button's unlock, confirmed; answers what the popup asked.</summary>
        private static string Unlock(GameObject button)
        {
            Click(button.transform.Find("Unlock").gameObject);
            UnlockContentPopup popup = PopupManager.Instance.GetPopup<UnlockContentPopup>();
            string asked = popup.Description.text;
            popup.Yes();
            Engine.RunFrames(30);
            return asked;
        }

        private static void ShortOfTokens()
        {
            // Fails unless the out-of-coins popup shows, then closes all popups so the screen
            // takes clicks again.
            Assert.True(PopupManager.Instance.IsPopupVisible<OutOfCoinsPopup>(), "no out-of-coins popup");
            while (PopupManager.Instance.HasActivePopups())
                PopupManager.Instance.HideCurrentPopup();
        }

        /// <summary>
        /// At rank 1 only Classic Easy is open: Picture and Intruder, then Picture's Normal and Hard,
        /// are unlocked for tokens until none are left; then a game and the Empty unlock are refused
        /// for want of tokens. The popup asks the rank and the cost. Each unlock comes as the one before
        /// is being sent to the server; a second later nothing is left unsent. Answers "e-mail|tokens
        /// not yet sent".
        /// </summary>
        public static string Unlocks(int port, string dataPath)
        {
            Menu(port, dataPath);
            UnityEngine.Object.FindObjectOfType<MainMenuScreen>().SendMessage("GameQuick");
            Load("MenuTypeChoose");
            var types = UnityEngine.Object.FindObjectOfType<TypeMenuScreen>();
            // At rank 1 these three stay disabled; their labels give the ranks 2, 3 and 4 that
            // open them.
            GameObject[] locked = { types.buttonIntrus, types.buttonEmpty, types.buttonImage };
            Assert.True(Enabled(types.buttonClassic));
            Assert.DoesNotContain(locked, Enabled);
            Assert.Equal("2 3 4", string.Join(" ", locked.Select(b => Label(b.transform, "LabelValue"))));
            Click(types.buttonImage);
            Assert.Equal("Le niveau 2 ouvre IDS_TXT_RESULTS_TRAINING_SUBTITLE_M3 IDS_TXT_DIFFICULTY_EASY. Le debloquer pour ~5~0 jetons ?", Unlock(types.buttonIntrus));
            Unlock(types.buttonImage);
            // The two type unlocks take 100 of the 350 tokens.
            Assert.Equal(250, TokenManager.Instance.GetTokens);
            Assert.True(Enabled(types.buttonIntrus) && Enabled(types.buttonImage) && !Enabled(types.buttonEmpty));

            Click(types.buttonImage);
            Load("MenuDifficultyChoose");
            var levels = UnityEngine.Object.FindObjectOfType<DifficultyMenuScreen>();
            Assert.Equal(new[] { true, false, false }, new[] { levels.buttonEasy, levels.buttonNormal, levels.buttonHard }.Select(Enabled));
            Unlock(levels.buttonNormal);
            Unlock(levels.buttonHard);
            // The two difficulty unlocks take the last 250, leaving nothing for a game.
            Assert.Equal(0, TokenManager.Instance.GetTokens);
            Assert.True(Enabled(levels.buttonHard));
            Click(levels.buttonHard);
            Engine.RunFrames(30);
            // Hard is open now, but with 0 tokens the game is refused: the scene stays and the
            // out-of-coins popup shows.
            Assert.Equal("MenuDifficultyChoose", Application.loadedLevelName);
            ShortOfTokens();

            Input.PressKey(KeyCode.Escape);
            Load("MenuTypeChoose");
            // Fetched again, because the old screen belonged to the unloaded scene.
            types = UnityEngine.Object.FindObjectOfType<TypeMenuScreen>();
            Click(types.buttonEmpty.transform.Find("Unlock").gameObject);
            PopupManager.Instance.GetPopup<UnlockContentPopup>().Yes();
            // Confirming the Empty unlock with no tokens is also refused, and the button stays
            // disabled.
            ShortOfTokens();
            Assert.False(Enabled(types.buttonEmpty));
            // The 60 frames give the unlock sends time to end, so the tokens stored as not yet
            // sent should read 0.
            Engine.RunFrames(60);
            Assert.Empty(Engine.Exceptions);
            return PlayerPrefs.GetString("emailAddress") + "|" + PlayerPrefs.GetInt("offline_tokens" + ProfileManager.Instance.GetAccountID);
        }

        [Fact]
        public void ContentLockedByRankIsUnlockedForTokensAndTheFlagGoesToTheServer()
        {
            string[] result = ((string)Isolated.Run(GetType(), nameof(Unlocks), _server.Port, Launch.TempFolder())).Split('|');
            string email = result[0];
            Assert.Equal("0", result[1]);
            Assert.Equal(0, _server.State.GetAccountByEmail(email).Tokens);
            // The unlocks reach the server as unlockRank_ flags in the profile section, one per
            // difficulty and type.
            var flags = _server.State.FindAccountByEmail(email).Sections["local.harry_profile"];
            Assert.All(new[] { "easy_intruder", "easy_picture", "normal_picture", "hard_picture" }, k => Assert.Equal("True", flags["unlockRank_" + k]));
            // Passes whether the refused Empty flag is missing or set to anything but True.
            Assert.False(flags.ContainsKey("unlockRank_easy_empty") && flags["unlockRank_easy_empty"] == "True");
        }

        /// <summary>
        /// Launches once only to register an account and answer its e-mail, so the test can edit it
        /// on the server before the next launch on the same data folder.
        /// </summary>
        public static string Registered(int port, string dataPath)
        {
            Menu(port, dataPath);
            return PlayerPrefs.GetString("emailAddress");
        }

        /// <summary>
        /// At the rank the server gives (8: everything open), a quick game of each type across the
        /// three difficulties, all answers right; the first passes level 9 and shows the level-up
        /// popup with its tokens. Answers the correct counts.
        /// </summary>
        public static string EveryType(int port, string dataPath)
        {
            Menu(port, dataPath);
            var games = new (Func<TypeMenuScreen, GameObject>, Func<DifficultyMenuScreen, GameObject>)[]
            {
                (m => m.buttonImage, m => m.buttonEasy), (m => m.buttonIntrus, m => m.buttonNormal),
                (m => m.buttonEmpty, m => m.buttonHard), (m => m.buttonClassic, m => m.buttonNormal)
            };
            string correct = string.Empty;
            foreach (var game in games)
            {
                int tokens = TokenManager.Instance.GetTokens;
                StartQuickGame(game.Item1, game.Item2);
                for (int k = 0; k < 5; k++)
                    Play(k, 3f, true);
                ResultScreenModeQuick quick = Result();
                correct += Label(quick, "Correct") + " ";
                // Only the first entry passes a level; the tuple comparison matches the same
                // delegates read back from the array.
                if (game == games[0])
                {
                    Assert.True(PopupManager.Instance.IsPopupVisible<LvlUpPopup>());
                    // The game's 25 tokens are taken and the level's 90 are added.
                    Assert.Equal(tokens - 25 + 90, TokenManager.Instance.GetTokens);
                    PopupManager.Instance.HideCurrentPopup();
                }
                Click(quick.transform.FindChild("Buttons/Button-END").gameObject);
                Load("MenuMain");
                // Closes what the menu opens on return, before the next game's buttons are
                // clicked.
                while (PopupManager.Instance.HasActivePopups())
                    PopupManager.Instance.HideCurrentPopup();
            }
            Assert.Empty(Engine.Exceptions);
            return correct.Trim();
        }

        [Fact]
        public void AGameOfEachTypeAndDifficultyIsPlayedToItsResult()
        {
            string data = Launch.TempFolder();
            string email = (string)Isolated.Run(GetType(), nameof(Registered), _server.Port, data);
            // 2190 experience sets the rank the scenario expects, with everything open.
            _server.State.FindAccountByEmail(email).Experience = 2190;
            Assert.Equal("5/5 5/5 5/5 5/5", Isolated.Run(GetType(), nameof(EveryType), _server.Port, data));
        }

        /// <summary>
        /// The first launch's tutorial: its last page starts a free game of words of at most three
        /// pieces, whose result has no replay. Answers the e-mail.
        /// </summary>
        public static string Tutorial(int port, string dataPath)
        {
            Launch.Prepare(port, dataPath);
            Assert.True(Launch.Start());
            Engine.RunFrames(30);
            var tutorial = PopupManager.Instance.GetPopup<TutorialPopup>();
            // Without the tutorial preference the first launch opens the tutorial; three NextPage
            // messages reach its last page, which starts the game.
            for (int page = 0; page < 3; page++)
                tutorial.SendMessage("NextPage");
            Load("GamePlay");
            for (int k = 0; k < 5; k++)
            {
                Play(k, 3f, true);
                Assert.InRange(Game.question.segments.Length, 1, 3);
            }
            ResultScreenModeQuick quick = Result();
            Assert.Equal("5/5", Label(quick, "Correct"));
            Assert.False(quick.transform.FindChild("Buttons/Button-Replay").gameObject.activeSelf);
            // Still 350, so the tutorial game cost nothing.
            Assert.Equal(350, TokenManager.Instance.GetTokens);
            Assert.Empty(Engine.Exceptions);
            return PlayerPrefs.GetString("emailAddress");
        }

        [Fact]
        public void TheFirstRunTutorialGameIsFreeWithShortWords()
        {
            string email = (string)Isolated.Run(GetType(), nameof(Tutorial), _server.Port, Launch.TempFolder());
            Assert.Equal("True", _server.State.FindAccountByEmail(email).Sections["local.harry_profile"]["displayTutorialFirstTime"]);
        }

        [Fact]
        public void PiecesKeepAFixedOrderAndTheirFocusMark()
        {
            QuestionSegment[] cut = WordCutter.Cut("!201!MAI|SON#|NETTE", GameplayType.Classic);
            // The pieces come back in a fixed order for this input, while each one's order field
            // keeps its place in the word, and the # after SON marks it focused.
            Assert.Equal("SON NETTE MAI", string.Join(" ", cut.Select(s => s.value)));
            Assert.Equal(new[] { 1, 2, 0 }, cut.Select(s => s.order));
            Assert.Equal(new[] { true, false, false }, cut.Select(s => s.focused));
        }

        [Theory]
        [InlineData(GameplayType.Classic, QuestionSegmentType.Normal)]
        [InlineData(GameplayType.Intruder, QuestionSegmentType.Intruder)]
        [InlineData(GameplayType.Empty, QuestionSegmentType.Empty)]
        [InlineData(GameplayType.Picture, QuestionSegmentType.Picture)]
        public void TheMarkedPieceTakesThePackType(GameplayType type, QuestionSegmentType special)
        {
            // The ? before ZO marks the piece given the pack's special type, and the # after RA
            // marks the focus; sorting by order compares in word order.
            QuestionSegment[] cut = WordCutter.Cut("PA|?ZO|RA#|PLUIE", type).OrderBy(s => s.order).ToArray();
            Assert.Equal("PA ZO RA PLUIE", string.Join(" ", cut.Select(s => s.value)));
            Assert.Equal(new[] { QuestionSegmentType.Normal, special, QuestionSegmentType.Normal, QuestionSegmentType.Normal }, cut.Select(s => s.segmentType));
            Assert.Equal(new[] { false, false, true, false }, cut.Select(s => s.focused));
        }

        [Fact]
        public void NamedPlaceholdersTakeTheValuesInOrder()
        {
            // The values fill the placeholders by position, whatever their names; a pattern with
            // none comes back unchanged despite the extra value.
            Assert.Equal("Niveau 3 : 40 jetons", Helpers.LocalizePattern("Niveau {level} : {tokens} jetons", 3, 40));
            Assert.Equal("Sans valeur", Helpers.LocalizePattern("Sans valeur", 7));
        }

        /// <summary>
        /// The shipped level table, and the result figures of a round of two right answers, one timed
        /// out and one wrong, and of rounds with no spread to compare with.
        /// </summary>
        public static void LevelsAndFigures(int port, string dataPath)
        {
            Launch.Prepare(port, dataPath);
            Assert.True(Launch.Start());
            ParametersManager config = ParametersManager.Instance;
            // 0 and 99 experience are level 1, 100 is level 2, 10449 is level 19, and from 10450
            // on it stays 20.
            Assert.Equal(new[] { 1, 1, 2, 19, 20, 20 }, new[] { 0, 99, 100, 10449, 10450, 99999 }.Select(config.getLevelBasedOnExperience));
            // Level 21 has no experience threshold and answers -1.
            Assert.Equal(-1, config.getExperienceRequiredOnLevel(21));
            Assert.Equal(20, config.getRewardTokensOnLevel(2));
            StatsManager stats = StatsManager.Instance;
            // Clears what the launch recorded, so the sums below count only these four answers.
            stats.Clear();
            stats.PlayerAnswered(0, 8f, 2f, true, 2);
            stats.PlayerAnswered(0, 6f, 4f, true, 1);
            // The timed-out answer (null) counts neither as correct nor in the times: the times
            // sum to 2 + 4 = 6, without its 20.
            stats.PlayerAnswered(0, 7f, 20f, null, 0);
            // The wrong answer adds no points and no time either, so the points stay 2 + 1 = 3.
            stats.PlayerAnswered(0, 5f, 3f, false, 0);
            Assert.Equal(2, stats.CorrectCount(0));
            Assert.Equal(3, stats.SumTotalPoints(0));
            Assert.Equal(6f, stats.SumUserTimes(0));
            // 2 x 10 + ceil(14 / 6 x 5) in quick play, 2 x 15 + (int)(14 / 6 x 5) in the TV show.
            Assert.Equal(32, stats.CalculateXPGain(0, GameplayMode.Quick));
            Assert.Equal(41, stats.CalculateXPGain(0, GameplayMode.TV));
            // 1 + 1 + 1 + 3 (the last word counts double); 3 points against 6 is better than 14 %.
            Assert.Equal(6f, stats.CommunityAverageScore(0));
            Assert.Equal(14, stats.BetterThanOpponentsPercentage(0));
            // No answers, then an answer whose community average rounds to 0 (2 x 2 x 1 / 20).
            Assert.Equal(50, stats.BetterThanOpponentsPercentage(1));
            stats.PlayerAnswered(1, 19f, 2f, true, 2);
            Assert.Equal(98, stats.BetterThanOpponentsPercentage(1));
        }

        [Fact]
        public void TheLevelTableAndTheResultFiguresFollowTheConfig()
        {
            Isolated.Run(GetType(), nameof(LevelsAndFigures), 0, Launch.TempFolder());
        }
    }
}
