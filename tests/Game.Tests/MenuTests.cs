/*
 * Runs a first launch of the game in a fresh load against the server fixture, presses Escape twice
 * in the main menu, answers Yes to the popup that follows, and checks the popups seen, the
 * tournament countdown and the quit request.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MenuTests : IClassFixture<Server>
    {
        private readonly Server _server;

        public MenuTests(Server server)
        {
            _server = server;
        }

        /// <summary>
        /// A first launch into the main menu, then Escape twice and Yes: answers the popups seen, the
        /// tournament countdown and whether the game quit.
        /// </summary>
        public static string FirstMenu(int port, string dataPath)
        {
            Launch.Prepare(port, dataPath);
            Assert.True(Launch.Start());
            // The menu runs for sixty frames before its popups and countdown label are read.
            Engine.RunFrames(60);
            bool tutorial = PopupManager.Instance.IsPopupVisible<TutorialPopup>();
            string countdown = Object.FindObjectOfType<MainMenuScreen>().timeLeftToTournament_label.text;
            // The first Escape is expected to close the tutorial popup, which the `closed` check
            // then confirms.
            Input.PressKey(KeyCode.Escape);
            Engine.RunFrames(2);
            bool closed = !PopupManager.Instance.HasActivePopups();
            Input.PressKey(KeyCode.Escape);
            Engine.RunFrames(2);
            bool asked = PopupManager.Instance.IsPopupVisible<InformPopup>();
            PopupManager.Instance.GetPopup<InformPopup>().Yes();
            Engine.RunFrames(10);
            Assert.Empty(Engine.Exceptions);
            return string.Join("|", tutorial, countdown, closed, asked, Engine.QuitRequested);
        }

        [Fact]
        public void TheFirstMenuOpensTheTutorialCountsDownTheTournamentAndAsksBeforeQuitting()
        {
            // A new temporary folder is passed as the data path, so the launch starts with no
            // saved data, as a first install would.
            string[] result = ((string)Isolated.Run(GetType(), nameof(FirstMenu), _server.Port, Launch.TempFolder())).Split('|');
            Assert.Equal("True", result[0]);
            // A countdown such as "45h 3m 9s" passes: the hours must be two digits beginning with
            // 4, so the tournament is 40 to 49 hours away.
            Assert.Matches(@"^4\dh \d+m \d+s$", result[1]);
            // result[2..] holds closed, asked and QuitRequested, and each must be "True".
            Assert.Equal(new[] { "True", "True", "True" }, result[2..]);
        }
    }
}
