using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Menus.Popups;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Achievements, levels, options, help and language.</summary>
    public class ProgressTests : IClassFixture<Server>
    {
        private readonly Server _server;

        public ProgressTests(Server server)
        {
            _server = server;
        }

        private static string Texts(Component root, string name)
        {
            return string.Join(",", root.GetComponentsInChildren<UILabel>(true).Where(l => l.name == name).Select(l => l.text));
        }

        private static T Open<T>(Component from, string message, string level) where T : Component
        {
            from.SendMessage(message);
            QuickPlayTests.Load(level);
            return Object.FindObjectOfType<T>();
        }

        /// <summary>
        /// A quick Classic game of five right answers, its result screen, then the achievements
        /// screen through the top bar. Answers the result's list of new achievements | the
        /// new-achievement flag there | the screen's count | its unlocked rows (title, text, new)
        /// | the flag once the screen is seen.
        /// </summary>
        public static string Achieve(int port, string dataPath)
        {
            QuickPlayTests.Menu(port, dataPath);
            QuickPlayTests.StartQuickGame(m => m.buttonClassic, m => m.buttonEasy);
            for (int k = 0; k < 5; k++)
                QuickPlayTests.Play(k, 3f, true);
            QuickPlayTests.Result();
            string listed = Texts(Object.FindObjectOfType<ResultScreenManager>().achievementList.transform, "Label");
            bool flag = TopHUD.Instance.newAchievementNotification.activeSelf;
            var screen = Open<AchievementsController>(TopHUD.Instance, "AchievementClick", "MenuAchievements");
            var rows = screen.draggablePanel.GetComponentsInChildren<AchievementsRow>().Where(r => r.tokenFace.gameObject.activeSelf);
            bool copied = false;
            SocialClass.Instance.CopyBelviniaAchievementsToGameCenter(new UnityEngine.SocialPlatforms.IAchievement[0], () => copied = true);
            Assert.True(copied);
            Assert.Empty(Engine.Exceptions);
            return string.Join("|", listed, flag, screen.achievementsCountLabel.text,
                string.Join(";", rows.Select(r => r.title.text + "," + r.description1.text + "," + r.newUnviewed.gameObject.activeSelf)),
                TopHUD.Instance.newAchievementNotification.activeSelf, PlayerPrefs.GetString("emailAddress"));
        }

        [Fact]
        public void AnAchievementUnlockedByPlayReachesTheServerAndTheScreenOrOfflineTheShippedList()
        {
            string data = Launch.TempFolder();
            string[] r = ((string)Isolated.Run(GetType(), nameof(Achieve), _server.Port, data)).Split('|');
            Assert.Equal("Sans faute classique|True|1/32|Sans faute classique,Classique sans erreur,True|False", string.Join("|", r.Take(5)));
            Assert.Equal(new[] { "HARRY_ACHI_14" }, _server.State.FindAccountByEmail(r[5]).UnlockedAchievements);
            // Offline: the tenth word found over both launches unlocks HARRY_ACHI_01, and the two
            // games' experience reaches level 2, whose new content unlocks HARRY_ACHI_11 after the
            // result's list is made.
            Assert.Equal("Premiers mots|True|3/32|Premiers mots,10 mots trouves,True;Nouveau contenu,Contenu debloque par le niveau,True;"
                + "Sans faute classique,Classique sans erreur,False|False|" + r[5], Isolated.Run(GetType(), nameof(Achieve), 0, data));
        }

        /// <summary>
        /// A quick game answered fast enough to pass two levels. Answers the result's levels |
        /// the popup's title | its reward | tokens won | what it shows unlocked | the menu's profile widget
        /// (level, experience, bar) | the experience the game gave | the e-mail.
        /// </summary>
        public static string LevelUp(int port, string dataPath)
        {
            QuickPlayTests.Menu(port, dataPath);
            int tokens = TokenManager.Instance.GetTokens;
            QuickPlayTests.StartQuickGame(m => m.buttonClassic, m => m.buttonEasy);
            float averages = 0, times = 0;
            for (int k = 0; k < 5; k++)
            {
                float[] word = QuickPlayTests.Play(k, 0.1f, true);
                averages += word[0];
                times += word[1];
            }
            ResultScreenModeQuick quick = QuickPlayTests.Result();
            Assert.True(PopupManager.Instance.IsPopupVisible<LvlUpPopup>());
            var popup = PopupManager.Instance.GetPopup<LvlUpPopup>();
            var main = Object.FindObjectOfType<ResultScreen>();
            string r = string.Join("|", Texts(main, "Level-Actual") + "-" + Texts(main, "Level-Next"), popup.title.text, popup.tokenCountTop.text, TokenManager.Instance.GetTokens - tokens,
                popup.UnlockScreen.activeSelf + ":" + Texts(popup.UnlockScreen.transform, "Unlockstuff_desc") + ":" + Texts(popup.UnlockScreen.transform, "Unlockstuff"));
            PopupManager.Instance.HideCurrentPopup();
            ProfileWidget widget = Open<TopHUD>(quick.transform.FindChild("Buttons/Button-END").GetComponent<UIButtonMessage>(), "OnClick", "MenuMain").profileWidget;
            Assert.Empty(Engine.Exceptions);
            return string.Join("|", r, widget.PlayerLevel.text + " " + widget.PlayerExperience.Single().text + " " + widget.Progress.fillAmount,
                5 * 10 + (int)System.Math.Ceiling(averages / times * 5), PlayerPrefs.GetString("emailAddress"));
        }

        [Fact]
        public void SeveralLevelsAtOnceShowTheLastWithItsRewardAndWhatItUnlocks()
        {
            string data = Launch.TempFolder();
            string email = (string)Isolated.Run(typeof(QuickPlayTests), nameof(QuickPlayTests.Registered), _server.Port, data);
            _server.State.FindAccountByEmail(email).Experience = 240;
            string[] r = ((string)Isolated.Run(GetType(), nameof(LevelUp), _server.Port, data)).Split('|');
            int xp = 240 + int.Parse(r[6]);
            Assert.InRange(xp, 450, 699);
            // Level 2 to 4: the popup pays level 4's reward (less the game's 25) and shows the
            // first content of rank 4.
            Assert.Equal(new[] { "4-5", "Niveau 4 !", "40", "15", "True:Niveau atteint, tu debloques ::IDS_TXT_GAMPELAY_TYPE_CLASSIC IDS_TXT_DIFFICULTY_HARD" }, r.Take(5));
            Assert.Equal("4 " + xp + "/700 " + (xp - 450) / 250f, r[5]);
            Assert.Equal(xp, _server.State.FindAccountByEmail(email).Experience);
        }

        private static string Toggles(OptionsMenuScreen options)
        {
            return string.Join(",", options.buttonSound.GetComponent<UIImageButton>().target.spriteName, options.buttonMusic.GetComponent<UIImageButton>().target.spriteName,
                SoundsManager.Instance.isSoundOn, SoundsManager.Instance.isMusicOn, MusicBackground.Instance.GetComponent<AudioSource>().mute);
        }

        /// <summary>
        /// The options screen: sound and music turned off, the Facebook button pressed with nobody
        /// signing in, then with the test's user (login), then again (logout); then the credits.
        /// Answers the toggles before and after | the Facebook label before and after each press.
        /// </summary>
        public static string SetOptions(int port, string dataPath)
        {
            QuickPlayTests.Menu(port, dataPath);
            var options = Open<OptionsMenuScreen>(Object.FindObjectOfType<MainMenuScreen>(), "Settings", "MenuOptions");
            string before = Toggles(options);
            options.SendMessage("Sound");
            options.SendMessage("Music");
            var labels = new List<string> { Texts(options.buttonFacebook.transform, "Label") };
            options.SendMessage("Facebook");
            labels.Add(Texts(options.buttonFacebook.transform, "Label"));
            FacebookAndroid.SetTestUser("fb-3", "Zoe", new List<KeyValuePair<string, string>>());
            for (int i = 0; i < 2; i++)
            {
                options.SendMessage("Facebook");
                Engine.RunFrames(5);
                labels.Add(Texts(options.buttonFacebook.transform, "Label"));
            }
            string after = Toggles(options);
            Open<Transform>(options, "Credits", "MenuCredits");
            Assert.Empty(Engine.Exceptions);
            return string.Join("|", before, after, string.Join(",", labels));
        }

        /// <summary>The options screen of a later launch, then the profile. Answers the toggles.</summary>
        public static string ReadOptions(int port, string dataPath)
        {
            QuickPlayTests.Menu(port, dataPath);
            var options = Open<OptionsMenuScreen>(Object.FindObjectOfType<MainMenuScreen>(), "Settings", "MenuOptions");
            string toggles = Toggles(options);
            Open<Transform>(options, "Profil", "MenuAvatar");
            Assert.Empty(Engine.Exceptions);
            return toggles;
        }

        [Fact]
        public void SoundAndMusicStayOffAcrossLaunchesAndFacebookSignsInAndOut()
        {
            string data = Launch.TempFolder();
            string[] r = ((string)Isolated.Run(GetType(), nameof(SetOptions), _server.Port, data)).Split('|');
            Assert.Equal("sound_on,music_on,True,True,False", r[0]);
            Assert.Equal("sound_off,music_off,False,False,True", r[1]);
            Assert.Equal("Connexion Facebook,Connexion Facebook,IDS_BTN_OPTIONS_DISCONNECT,Connexion Facebook", r[2]);
            Assert.Equal(r[1], Isolated.Run(GetType(), nameof(ReadOptions), _server.Port, data));
        }

        private static string Page(HelpPopup help)
        {
            return help.Title.text + " " + help.pageCounter.text;
        }

        /// <summary>
        /// The top bar's help on the main menu, paged to the end and closed with Escape, then on
        /// the options screen. Answers each page shown.
        /// </summary>
        public static string Help(int port, string dataPath)
        {
            QuickPlayTests.Menu(port, dataPath);
            TopHUD.Instance.helpButton.OnClick();
            HelpPopup help = PopupManager.Instance.GetPopup<HelpPopup>();
            var pages = new List<string> { Page(help) };
            for (int i = 0; i < 3; i++)
            {
                help.SendMessage("NextPage");
                pages.Add(Page(help));
            }
            pages.Add(help.NextButton.activeSelf + " " + help.PreviousButton.activeSelf);
            Input.PressKey(KeyCode.Escape);
            Engine.RunFrames(30);
            pages.Add(PopupManager.Instance.IsPopupVisible<HelpPopup>().ToString());
            Open<OptionsMenuScreen>(Object.FindObjectOfType<MainMenuScreen>(), "Settings", "MenuOptions");
            TopHUD.Instance.helpButton.OnClick();
            help = PopupManager.Instance.GetPopup<HelpPopup>();
            pages.Add(help.Title.text + " " + help.navigateButton.activeSelf + " " + PopupManager.Instance.IsPopupVisible<HelpPopup>());
            Assert.Empty(Engine.Exceptions);
            return string.Join("|", pages);
        }

        [Fact]
        public void HelpShowsThePagesOfTheScreen()
        {
            Assert.Equal("IDS_TXT_POPUP_HELP_MAIN_1_TITLE 1 / 4|IDS_TXT_POPUP_HELP_MAIN_2_TITLE 2 / 4|IDS_TXT_POPUP_HELP_MAIN_3_TITLE 3 / 4|"
                + "IDS_TXT_POPUP_HELP_MAIN_4_TITLE 4 / 4|False True|False|IDS_TXT_POPUP_HELP_OPTIONS_1_TITLE False True",
                Isolated.Run(GetType(), nameof(Help), _server.Port, Launch.TempFolder()));
        }

        /// <summary>
        /// The main menu's English button, then its French one, each followed by the options
        /// screen (a self-localising title and a label the screen sets) and back with Escape. Answers the
        /// language, what the screen showed after each and its number of music sources.
        /// </summary>
        public static string Languages(int port, string dataPath)
        {
            QuickPlayTests.Menu(port, dataPath);
            var shown = new List<string>();
            foreach (string button in new[] { "LangEnglish", "LangFrench" })
            {
                var menu = Object.FindObjectOfType<MainMenuScreen>();
                menu.SendMessage(button);
                var options = Open<OptionsMenuScreen>(menu, "Settings", "MenuOptions");
                shown.Add(Localization.instance.currentLanguage + ":" + Texts(options, "Title") + "," + Texts(options.buttonFacebook.transform, "Label")
                    + "," + Object.FindObjectsOfType<AudioSource>().Length);
                Input.PressKey(KeyCode.Escape);
                QuickPlayTests.Load("MenuMain");
            }
            Assert.Empty(Engine.Exceptions);
            return string.Join("|", shown);
        }

        [Fact]
        public void TheMenuSwitchesTheLanguage()
        {
            Assert.Equal("English:Settings,Facebook login,1|French:Reglages,Connexion Facebook,1",
                Isolated.Run(GetType(), nameof(Languages), _server.Port, Launch.TempFolder()));
        }
    }
}
