using Example;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>The tournament levels' scenes: the rounds menu and the tournament leaderboard.</summary>
    public static class TournamentScenes
    {
        /// <summary>A round button: its sprite, "Play" label and "Points/Number" label, sending ButtonM&lt;n&gt;.</summary>
        private static ButtonTournamentMenu Round(TournamentScreenManager screen, int n)
        {
            GameObject button = GameScenes.Click(screen.transform, "M" + n, screen.gameObject, "ButtonM" + n).gameObject;
            Scenes.Add<UISprite>(button.transform, "Sprite");
            Scenes.Add<UILabel>(button.transform, "Play");
            Scenes.Add<UILabel>(button.transform, "Points/Number");
            return button.AddComponent<ButtonTournamentMenu>();
        }

        /// <summary>The help popup, with the label of its Ok button.</summary>
        public static void HelpPopup(Transform anchor)
        {
            Scenes.Add<UILabel>(Kit.Popup<HelpPopup>(anchor).okButton.transform, "Label");
        }

        /// <summary>
        /// The rounds menu: the four round buttons, the two cost panels, the progress slider, the
        /// rank, score and time panels (sliding in), the "tournament over" band, and its popups.
        /// </summary>
        [Scene("MenuTournament")]
        public static void MenuTournament()
        {
            Kit.TopHud();
            Scenes.Popups(HelpPopup, a => Kit.Popup<EndTournamentRoundPopup>(a), a => Kit.Popup<OutOfCoinsPopup>(a));
            var go = new GameObject("TournamentScreenManager");
            go.SetActive(false);
            TournamentScreenManager screen = go.AddComponent<TournamentScreenManager>();
            screen.M1 = Round(screen, 1);
            screen.M2 = Round(screen, 2);
            screen.M3 = Round(screen, 3);
            screen.M4 = Round(screen, 4);
            Scenes.Add<UILabel>(go.transform, "UnlockPanelWidget_1/Cost");
            Scenes.Add<UILabel>(go.transform, "UnlockPanelWidget_2/Cost");
            foreach (string label in new[] { "InfoPanel_Ranking/Number", "InfoPanel_Ranking/th", "InfoPanel_Score/Number", "InfoPanel_Score/pts", "InfoPanel_Time/Number" })
                Scenes.Add<UILabel>(go.transform, label);
            Scenes.Add<UILocalize>(go.transform, "InfoPanel_Score/pts");
            Scenes.Add<UISprite>(go.transform, "InfoPanel_Ranking/Indicator");
            Scenes.Add<IntroOutroAnimationEntry>(go.transform, "InfoPanel_Ranking").duration = 0.3f;
            screen.blackBandLabel = Scenes.Add<UILabel>(go.transform, "BlackBand/Label");
            screen.blackBandLabel.transform.parent.gameObject.AddComponent<IntroOutroAnimationEntry>();
            Kit.Wire(screen);
            go.SetActive(true);
        }

        /// <summary>
        /// The tournament leaderboard: the row prefab, the scrolled panel of rows, the global and
        /// friends tabs, the "no friends" label and the Facebook button.
        /// </summary>
        [Scene("MenuLeaderboardsTournament")]
        public static void MenuLeaderboardsTournament()
        {
            Kit.TopHud();
            Scenes.Popups();
            var go = new GameObject("TournamentLeaderboardsController");
            go.SetActive(false);
            TournamentLeaderboardsController board = go.AddComponent<TournamentLeaderboardsController>();
            board.entryPrefab = Kit.Wire(Engine.Prefab("LeaderboardEntry").AddComponent<LeaderboardEntry>());
            board.entriesRoot = Scenes.Add<UIPanel>(go.transform, "Entries");
            board.entriesRoot.gameObject.AddComponent<SpringPanel>().enabled = false;
            board.entriesRoot.gameObject.AddComponent<UIDraggablePanel>();
            Kit.Wire(board);
            go.SetActive(true);
        }
    }
}
