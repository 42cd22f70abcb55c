/*
 * Builds the objects that each named level's scene would hold, for the game tests. Most [Scene]
 * methods create their screen root inactive, hang labels, sprites, disabled tweens and message
 * buttons under it, link the fields the screen reads, and activate the root last. Kit.Wire gives a
 * child only to inspector fields that are still empty. Any field set by hand must therefore be
 * assigned before the Wire call on its owner. Fields read after that call, such as outroOverlay,
 * Button_Buy and UnlockScreen, come from it. Click is also used by the other scene classes.
 */
using Assets.Scripts.Menus.Popups;
using Example;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// The levels of a game: the type and difficulty menus, the game itself ("GamePlay", for every
    /// mode) and the result screen ("MenuResult", with the panel of each mode).
    /// </summary>
    public static class GameScenes
    {
        /// <summary>A button under parent that sends functionName to target when clicked.</summary>
        public static UIButtonMessage Click(Transform parent, string path, GameObject target, string functionName)
        {
            // The returned message lets callers reach the button's GameObject or its parent.
            // Several callers hide that parent to hide a whole group of buttons.
            UIButtonMessage button = Scenes.Add<UIButtonMessage>(parent, path);
            button.target = target;
            button.functionName = functionName;
            return button;
        }

        private static void Labels(Transform parent, params string[] names)
        {
            // Each name gets its own label under the same parent, so several labels cost one call.
            foreach (string name in names)
                Scenes.Add<UILabel>(parent, name);
        }

        private static void MenuPopups()
        {
            // Every menu screen gets the top bar before its popups, just as the tournament and
            // store screens do.
            Kit.TopHud();
            Scenes.Popups(a => Kit.Popup<UnlockContentPopup>(a), a => Kit.Popup<OutOfCoinsPopup>(a), a => Kit.Popup<HelpPopup>(a));
        }

        /// <summary>
        /// A choice of a menu screen: a button sending "Game" + name, its rank label
        /// "Requirement/LabelValue" and its "Unlock" button sending "Unlock" + name.
        /// </summary>
        private static GameObject Choice(Component screen, string name)
        {
            // For example, Choice(menu, "Classic") makes "ButtonClassic" sending "GameClassic".
            // Its "Unlock" child is placed under that button, not under the screen, but still
            // sends "UnlockClassic" to the screen object.
            GameObject button = Click(screen.transform, "Button" + name, screen.gameObject, "Game" + name).gameObject;
            button.AddComponent<UIButton>();
            Scenes.Add<UILabel>(button.transform, "Requirement/LabelValue");
            Click(button.transform, "Unlock", screen.gameObject, "Unlock" + name);
            return button;
        }

        [Scene("MenuTypeChoose")]
        public static void MenuTypeChoose()
        {
            MenuPopups();
            // Kit.Wire is never called on this menu, so its only linked fields are the four choice
            // buttons assigned below.
            var menu = new GameObject("TypeMenuScreen").AddComponent<TypeMenuScreen>();
            menu.buttonClassic = Choice(menu, "Classic");
            menu.buttonImage = Choice(menu, "Image");
            menu.buttonIntrus = Choice(menu, "Intrus");
            menu.buttonEmpty = Choice(menu, "Empty");
        }

        [Scene("MenuDifficultyChoose")]
        public static void MenuDifficultyChoose()
        {
            MenuPopups();
            // As with the type menu, only the three assigned buttons are linked.
            var menu = new GameObject("DifficultyMenuScreen").AddComponent<DifficultyMenuScreen>();
            menu.buttonEasy = Choice(menu, "Easy");
            menu.buttonNormal = Choice(menu, "Normal");
            menu.buttonHard = Choice(menu, "Hard");
        }

        /// <summary>
        /// What an avatar holds: its rank sprite "Body", picture, "Name" and "points" labels,
        /// highlight, elimination "cross", the "+points" animation and the tween that moves it.
        /// </summary>
        public static Avatar Avatar(Transform t)
        {
            // The children are built before the Avatar component is added in the last step. When
            // this is called on the opponent prefab, the prefab already carries them before it is
            // used.
            Scenes.Add<UISprite>(t, "Body");
            Scenes.Add<UITexture>(t, "Picture");
            Labels(t, "Name", "points", "pointsAnim");
            Scenes.Child(t, "PlayerHighlight");
            // The elimination cross starts hidden.
            Scenes.Child(t, "cross").SetActive(false);
            // The three "+points" tweens and the move tween are disabled, so none of them runs
            // until the avatar enables it.
            Scenes.Add<TweenScale>(t, "pointsAnim").enabled = false;
            Scenes.Add<TweenAlpha>(t, "pointsAnim").enabled = false;
            Scenes.Add<TweenRotation>(t, "pointsAnim").enabled = false;
            (t.GetComponent<TweenPosition>() ?? t.gameObject.AddComponent<TweenPosition>()).enabled = false;
            // An Avatar or TweenPosition that is already present is reused, so calling this again
            // on the same object does not stack a second component.
            return t.GetComponent<Avatar>() ?? t.gameObject.AddComponent<Avatar>();
        }

        private static void LosingPopup(Transform anchor)
        {
            // Kit.Popup has wired the popup, so Button_Buy already exists here, and the cost label
            // can go under it.
            LoosingPopup popup = Kit.Popup<LoosingPopup>(anchor);
            Scenes.Add<UILabel>(popup.Button_Buy.transform, "Label-Cost");
            Scenes.Add<UISprite>(popup.transform, "TokenGainedBG");
            Scenes.Add<UISprite>(popup.transform, "LevelReachedBG");
        }

        private static GameObject Mark(TextBoxManager boxes, string name, string functionName)
        {
            // The mark's "Button" child carries three things: the TextBoxButton, the click message
            // to the text box manager, and the sprite. For example, deleteMark sends "Delete".
            GameObject mark = Scenes.Child(boxes.transform, name);
            TextBoxButton button = Scenes.Add<TextBoxButton>(mark.transform, "Button");
            button.message = Click(mark.transform, "Button", boxes.gameObject, functionName);
            button.sprite = button.gameObject.AddComponent<UISprite>();
            return mark;
        }

        /// <summary>
        /// The game: rings, answer slots, timers, hint, answer result, intro, opponents' panel,
        /// buzzer, finals ladder and mini leaderboard. The managers are woken together, GameManager
        /// last, once everything is linked. The opponent avatar prefab the start-up hands to
        /// OpponentManager is given what an avatar holds.
        /// </summary>
        [Scene("GamePlay")]
        public static void GamePlay()
        {
            // The prefab is filled only if OpponentManager has one.
            if (OpponentManager.Instance.avatar_prefab != null)
                Avatar(OpponentManager.Instance.avatar_prefab.transform);
            Scenes.Popups(a => Kit.Wire(Scenes.Popup<ExitPopup>(a, "ExitGamePopup")), LosingPopup,
                a => Kit.Popup<PausePopup>(a), a => Kit.Popup<OutOfCoinsPopup>(a));
            // The UI camera also needs a plain Camera component on the same object.
            Scenes.Add<UICamera>(null, "UI Root (2D)/Camera").gameObject.AddComponent<Camera>();
            Scenes.Child(null, "Avatars");
            Transform timers = Scenes.Add<UIPanel>(null, "TimerPanel").transform;
            var area = new GameObject("Game");
            // The game area stays inactive while it is built, so Unity wakes none of its managers
            // until everything is linked at the end.
            area.SetActive(false);

            GameObject ring = Engine.Prefab("Ring");
            // The collider of radius 50 gives each ring something to click.
            ring.AddComponent<SphereCollider>().radius = 50f;
            Circle circle = ring.AddComponent<Circle>();
            circle.Body = Scenes.Add<UISprite>(ring.transform, "Body");
            circle.Text = Scenes.Add<UILabel>(circle.Body.transform, "Text");
            circle.Picture = Scenes.Add<UITexture>(circle.Body.transform, "Picture");
            circle.ButtonMessage = Click(ring.transform, "Button", ring, "Click");
            CircleManager rings = Scenes.Add<CircleManager>(area.transform, "CircleManager");
            rings.PrefabCircle = circle;
            rings.CircleContent = Scenes.Child(rings.transform, "CircleContent").transform;
            // Kit.Wire runs after PrefabCircle and CircleContent are set, so it keeps them and
            // fills only CircleCamera. The background then goes under that camera.
            Scenes.Child(Kit.Wire(rings).CircleCamera.transform, "Background");
            rings.CircleCamera.gameObject.AddComponent<UICamera>();

            GameObject box = Engine.Prefab("FieldBox");
            Scenes.Add<UISprite>(box.transform, "Frame");
            TextBoxManager boxes = Scenes.Add<TextBoxManager>(area.transform, "TextBoxManager");
            // The FieldBox on the box prefab is wired first, so the prefab already holds its
            // children when the manager clones it.
            boxes.fieldBox_Prefab = Kit.Wire(box.AddComponent<FieldBox>());
            boxes.TextBox_NGUI = Scenes.Child(boxes.transform, "TextBox").transform;
            boxes.TextField = Scenes.Child(boxes.transform, "TextField").transform;
            boxes.deleteMark = Mark(boxes, "deleteMark", "Delete");
            boxes.confirmMark = Mark(boxes, "confirmMark", "Confirm");
            // This call comes after the two marks and the text transforms are set, so it fills
            // only the fields still left empty.
            Kit.Wire(boxes);

            BuzzManager buzz = Kit.Wire(Scenes.Add<BuzzManager>(area.transform, "BuzzManager"));
            // OpponentAnswering exists only after the Wire call above. It is disabled and gets a
            // label on its object.
            buzz.OpponentAnswering.enabled = false;
            buzz.OpponentAnswering.gameObject.AddComponent<UILabel>();
            Scenes.Add<UISprite>(buzz.transform, "Panel").gameObject.AddComponent<TweenColor>().enabled = false;
            // This click uses the same path as the buzz manager and sends "Interup" to it.
            Click(area.transform, "BuzzManager", buzz.gameObject, "Interup");

            AwardsPointsManager ladder = Scenes.Add<AwardsPointsManager>(area.transform, "AwardsPointsManager");
            // Ten ladder steps, Award0 to Award9, each with four sprites, four labels and a
            // disabled scale tween.
            for (int i = 0; i < 10; i++)
            {
                Award award = Scenes.Add<Award>(ladder.transform, "Award" + i);
                award.gameObject.AddComponent<TweenScale>().enabled = false;
                foreach (string sprite in new[] { "BodyMain", "BodyExtended", "BodyPoints", "Sprite" })
                    Scenes.Add<UISprite>(award.transform, sprite);
                Labels(award.transform, "LabelStep", "Label", "LabelPoints", "LabelPointsPTS");
            }

            GameObject row = Engine.Prefab("MiniLeaderboardRow");
            Scenes.Add<UILabel>(row.transform, "pointsAnim").gameObject.AddComponent<TweenScale>().enabled = false;
            // The row prefab is wired before the manager takes it.
            Scenes.Add<MiniLeaderboardsManager>(area.transform, "MiniLeaderboardsManager").Prefab_Row = Kit.Wire(row.AddComponent<MiniLeaderboardRow>());

            Kit.Wire(Scenes.Add<IntroAnimation>(area.transform, "IntroAnimation"));

            GameManager game = Scenes.Add<GameManager>(area.transform, "GameManager");
            game.gameObject.AddComponent<AudioSource>();
            game.hintPopup = Kit.Wire(Scenes.Add<HintPopup>(game.transform, "hintPopup"));
            Scenes.Add<TweenAlpha>(game.hintPopup.transform, "Hint").enabled = false;
            game.timeQuestion = Kit.Wire(Scenes.Add<BicolorComponent>(timers, "timeQuestion"));
            game.timerPanelStandard = Scenes.Child(timers, "timerPanelStandard");
            // The label sits at "timerPanelReverted/Timer". Its parent object is the reverted
            // timer panel.
            game.timerPanelReverted = Scenes.Add<UILabel>(timers, "timerPanelReverted/Timer").transform.parent.gameObject;
            game.result = Kit.Wire(Scenes.Add<AnswerResult>(game.transform, "result"));
            // The hint popup, timer, timer panels and result are set before this call, so it wires
            // only the fields still empty, such as the outro overlays read next.
            Kit.Wire(game);
            game.outroOverlay.enabled = game.outroOverlayLoading.enabled = false;
            // Activating the area wakes every manager built above at once.
            area.SetActive(true);
        }

        private static void LevelUpPopup(Transform anchor)
        {
            // This uses Scenes.Popup with an explicit name rather than Kit.Popup. FacebookFB is
            // then set before Kit.Wire, so Wire keeps it.
            LvlUpPopup popup = Scenes.Popup<LvlUpPopup>(anchor, "LevelUpPopup");
            popup.FacebookFB = Click(popup.transform, "ButtonFB", popup.gameObject, "Yes").gameObject;
            Scenes.Add<UISprite>(popup.FacebookFB.transform, "Sprite");
            Kit.Wire(popup);
            // UnlockScreen and ToUnlockScreen exist only after the Wire call above. Both get their
            // labels and are then hidden.
            Labels(popup.UnlockScreen.transform, "UnlockContent/Unlockstuff_desc", "UnlockContent/Unlockstuff");
            Labels(popup.ToUnlockScreen.transform, "UnlockContent/Unlockstuff");
            popup.UnlockScreen.SetActive(false);
            popup.ToUnlockScreen.SetActive(false);
        }

        private static T Panel<T>(ResultScreenManager manager, string name, params string[] labels) where T : MonoBehaviour
        {
            // Each panel starts inactive with its labels under it. MenuResult reactivates only
            // MainScreen.
            T panel = Scenes.Add<T>(manager.transform, name);
            panel.gameObject.SetActive(false);
            Labels(panel.transform, labels);
            return panel;
        }

        /// <summary>
        /// The result screen: the shared part (title, XP bar, level), the panel of each mode with
        /// its buttons, the list of new achievements, the result music, and the screen animation
        /// whose end starts the result animations.
        /// </summary>
        [Scene("MenuResult")]
        public static void MenuResult()
        {
            Kit.TopHud();
            Scenes.Popups(LevelUpPopup, a => Kit.Popup<OutOfCoinsPopup>(a), TournamentScenes.HelpPopup);
            Scenes.Add<AudioSource>(null, "MusicResultScreen").gameObject.AddComponent<MusicResultScreen>();
            var screen = new GameObject("ResultScreenManager");
            // The result root stays inactive until every panel, button and list is linked.
            screen.SetActive(false);
            ResultScreenManager manager = screen.AddComponent<ResultScreenManager>();

            manager.MainScreen = Panel<ResultScreen>(manager, "MainScreen", "Title", "SubTitle", "Level-Actual", "Level-Next", "XP/PointsExperience");
            manager.MainScreen.gameObject.AddComponent<AudioSource>();
            manager.MainScreen.gameObject.AddComponent<IntroOutroAnimationEntry>().duration = 0.3f;
            Scenes.Add<TweenScale>(manager.MainScreen.transform, "XP/PointsExperience").enabled = false;
            Kit.Wire(Scenes.Add<BicolorComponent>(manager.MainScreen.transform, "XP/Bar"));
            manager.MainScreen.gameObject.SetActive(true);

            manager.QuickScreen = Panel<ResultScreenModeQuick>(manager, "QuickScreen", "Score", "Correct", "Time", "MergeTimeToOthers", "MergeProgreesToOthers");
            manager.QuickScreen.resultScreenManager = manager;
            // The END button sends "Finish" to the root object rather than to the panel, and its
            // parent group starts hidden.
            Click(manager.QuickScreen.transform, "Buttons/Button-END", screen, "Finish").transform.parent.gameObject.SetActive(false);
            Click(manager.QuickScreen.transform, "Buttons/Button-Replay", manager.QuickScreen.gameObject, "ReplayGameClicked");

            manager.TVScreen = Panel<ResultScreenModeTV>(manager, "TVScreen", "CostToken-Continue", "CostToken-Replay");
            manager.TVScreen.resultScreenManager = manager;
            // The TV panel holds four avatars, Avatar0 to Avatar3, each filled like the opponent
            // prefab.
            for (int i = 0; i < 4; i++)
                Avatar(Scenes.Child(manager.TVScreen.transform, "Avatar" + i).transform);
            Click(manager.TVScreen.transform, "GameOverButtons/Button-Replay", manager.TVScreen.gameObject, "GAMEOVER_ReplayGame").transform.parent.gameObject.SetActive(false);
            Click(manager.TVScreen.transform, "GameOverButtons/Button-Continue", manager.TVScreen.gameObject, "GAMEOVER_ContinueGame");
            Click(manager.TVScreen.transform, "NextRoundButtons/Button-Next", screen, "NextRound").transform.parent.gameObject.SetActive(false);

            manager.TVFinalScreen = Panel<ResultScreenModeTVFinal>(manager, "TVFinalScreen", "LEVELREACHED", "GAINVALUETOKENS");
            manager.TVFinalScreen.resultScreenManager = manager;
            Scenes.Add<UISprite>(manager.TVFinalScreen.transform, "TokenGainedBG");
            Scenes.Add<UISprite>(manager.TVFinalScreen.transform, "LevelReachedBG");
            Click(manager.TVFinalScreen.transform, "Buttons/ButtonFacebook", manager.TVFinalScreen.gameObject, "Facebook").transform.parent.gameObject.SetActive(false);
            Click(manager.TVFinalScreen.transform, "Buttons/Button-Replay", manager.TVFinalScreen.gameObject, "ReplayGameClicked");
            Click(manager.TVFinalScreen.transform, "Buttons/Button-END", screen, "Finish");

            manager.TournamentScreen = Panel<ResultScreenModeTournament>(manager, "TournamentScreen", "Rank", "th", "Score", "Correct", "Correct_string", "Time", "CostToken-Replay");
            manager.TournamentScreen.resultScreenManager = manager;
            Scenes.Add<UISprite>(manager.TournamentScreen.transform, "arrow_rank");
            // Unlike the other panels, the tournament buttons hide themselves rather than their
            // parent. Two of them target the root object, and BonusStage targets the panel.
            Click(manager.TournamentScreen.transform, "ButtonRound_1_2", screen, "NextRound").gameObject.SetActive(false);
            Click(manager.TournamentScreen.transform, "ButtonRound_3", manager.TournamentScreen.gameObject, "BonusStage").gameObject.SetActive(false);
            Click(manager.TournamentScreen.transform, "ButtonRound_4", screen, "Finish").gameObject.SetActive(false);

            manager.AchievementItem = Engine.Prefab("AchievementItem");
            Scenes.Add<UILabel>(manager.AchievementItem.transform, "Label");
            // Wire runs after all four panels and the item prefab are set, so it fills only what
            // remains, such as achievementList, under which "Grid" is placed.
            Scenes.Child(Kit.Wire(manager).achievementList.transform, "Grid");
            new GameObject("IntroOutroAnimation").AddComponent<IntroOutroAnimation>().introCallback = screen;
            screen.SetActive(true);
        }
    }
}
