using Example;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>The achievements and options levels' scenes.</summary>
    public static class ProgressScenes
    {
        /// <summary>
        /// The achievements screen: the row prefab, the scrolled panel the rows go under, the
        /// "unlocked/total" label and the four scroll buttons (a sprite under a collider).
        /// </summary>
        [Scene("MenuAchievements")]
        public static void MenuAchievements()
        {
            Kit.TopHud();
            Scenes.Popups();
            var screen = new GameObject("AchievementsController");
            screen.SetActive(false);
            AchievementsController achievements = screen.AddComponent<AchievementsController>();
            achievements.achievementRow = Kit.Wire(Engine.Prefab("AchievementsRow").AddComponent<AchievementsRow>());
            achievements.draggablePanel = Scenes.Add<UIPanel>(screen.transform, "Rows");
            achievements.draggablePanel.gameObject.AddComponent<UIDraggablePanel>();
            achievements.draggablePanel.gameObject.AddComponent<SpringPanel>();
            UISprite Arrow(string name)
            {
                Scenes.Add<BoxCollider>(screen.transform, name);
                return Scenes.Add<UISprite>(screen.transform, name + "/Sprite");
            }
            achievements.TopButtonImage = Arrow("TopButton");
            achievements.UpButtonImage = Arrow("UpButton");
            achievements.DownButtonImage = Arrow("DownButton");
            achievements.BottomButtonImage = Arrow("BottomButton");
            Kit.Wire(achievements);
            screen.SetActive(true);
        }

        private static GameObject Toggle(OptionsMenuScreen screen, string name)
        {
            GameObject button = GameScenes.Click(screen.transform, "Button" + name, screen.gameObject, name).gameObject;
            button.AddComponent<UIButton>();
            UIImageButton image = button.AddComponent<UIImageButton>();
            image.target = Scenes.Add<UISprite>(button.transform, "Background");
            image.normalSprite = name.ToLower() + "_on";
            Scenes.Add<UILabel>(button.transform, "Label");
            return button;
        }

        /// <summary>
        /// The options screen: sound and music toggles, the profile button with the player's
        /// picture, the Facebook button with its label, the credits button, a title that
        /// localises itself, and the background music, which the first menu that holds it keeps.
        /// </summary>
        [Scene("MenuOptions")]
        public static void MenuOptions()
        {
            Kit.TopHud();
            Scenes.Popups(a => Kit.Popup<HelpPopup>(a));
            Scenes.Add<AudioSource>(null, "MusicBackground").gameObject.AddComponent<MusicBackground>();
            var screen = new GameObject("OptionsMenuScreen");
            screen.SetActive(false);
            OptionsMenuScreen options = screen.AddComponent<OptionsMenuScreen>();
            options.buttonSound = Toggle(options, "Sound");
            options.buttonMusic = Toggle(options, "Music");
            options.buttonProfil = GameScenes.Click(screen.transform, "ButtonProfil", screen, "Profil").gameObject;
            Scenes.Add<UITexture>(options.buttonProfil.transform, "TexturePlayer");
            options.buttonFacebook = GameScenes.Click(screen.transform, "ButtonFacebook", screen, "Facebook").gameObject;
            Scenes.Add<UILabel>(options.buttonFacebook.transform, "Label");
            options.buttonCredits = GameScenes.Click(screen.transform, "ButtonCredits", screen, "Credits").gameObject;
            Scenes.Add<UILabel>(screen.transform, "Title").gameObject.AddComponent<LocalisedLabel>().key = "IDS_TXT_OPTIONS_TITLE";
            screen.SetActive(true);
        }
    }
}
