/*
 * Builds the main menu scene: the top bar, six popups and the main menu screen. The tutorial popup
 * builder is public and is passed to Scenes.Popups like the inline builders. The screen root is
 * wired while inactive, its connect widget is moved under a network button, and the root is
 * activated last.
 */
using Example;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>The menu levels' scenes.</summary>
    public static class MenuScenes
    {
        /// <summary>The tutorial popup with the pages of its two sections ("1Step", "2Step").</summary>
        public static void TutorialPopup(Transform anchor)
        {
            var popup = Kit.Popup<TutorialPopup>(anchor);
            Scenes.Add<UILabel>(popup.NextButton.transform, "Label");
            // There are two sections of three pages each, "1Step/Page1" to "2Step/Page3", and all
            // six pages start hidden.
            for (int section = 1; section <= 2; section++)
            {
                for (int page = 1; page <= 3; page++)
                    Scenes.Add<TutorialPopupPage>(popup.transform, section + "Step/Page" + page).gameObject.SetActive(false);
            }
        }

        [Scene("MenuMain")]
        public static void MenuMain()
        {
            Kit.TopHud();
            Scenes.Popups(TutorialPopup,
                a => Kit.Popup<EvmeRiaPopup>(a),
                a =>
                {
                    EndTournamentPopup end = Kit.Popup<EndTournamentPopup>(a);
                    Scenes.Child(end.transform, "ButtonFB");
                    // TokensGained_label comes from Kit.Popup's wiring and is moved under the
                    // "TokensGained" child.
                    end.TokensGained_label.transform.parent = Scenes.Child(end.transform, "TokensGained").transform;
                },
                a => Kit.Popup<AdvertisingPopup>(a),
                a => Kit.Popup<OutOfCoinsPopup>(a),
                a => Kit.Popup<HelpPopup>(a));
            var screen = new GameObject("MainMenuScreen");
            screen.SetActive(false);
            MainMenuScreen menu = Kit.Wire(screen.AddComponent<MainMenuScreen>());
            // connectCYMERO exists only after the Wire call above. It is moved under the
            // "ButtonConnect" network button, which then gets a UIButton.
            menu.connectCYMERO.transform.parent = Scenes.Add<NetworkButton>(screen.transform, "ButtonConnect").transform;
            menu.connectCYMERO.transform.parent.gameObject.AddComponent<UIButton>();
            screen.SetActive(true);
        }
    }
}
