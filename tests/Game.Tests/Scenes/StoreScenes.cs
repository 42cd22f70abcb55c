using Example;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>The store and the wheel of fortune levels' scenes.</summary>
    public static class StoreScenes
    {
        /// <summary>The store: six pack buttons (price, bonus and tokens labels) in the buttons panel.</summary>
        [Scene("Store")]
        public static void Store()
        {
            Kit.TopHud();
            Scenes.Popups();
            var screen = new GameObject("StoreScreen");
            screen.SetActive(false);
            StoreScreen store = screen.AddComponent<StoreScreen>();
            store.ShopButtons = new GameObject[6];
            for (int i = 0; i < 6; i++)
            {
                store.ShopButtons[i] = Scenes.Child(screen.transform, "ButtonsPanel/Pack" + (i + 1));
                foreach (string label in new[] { "Cost", "BonusValue", "TokenGain" })
                    Scenes.Add<UILabel>(store.ShopButtons[i].transform, label);
            }
            Kit.Wire(store);
            screen.SetActive(true);
        }

        /// <summary>
        /// The wheel: 16 pieces (body and label) under WheelMainPart/Wheel, the indicator piece, the spin,
        /// continue (hidden until a reward is paid) and buy-a-spin buttons, the reward and help popups, and
        /// the intro whose end unblocks the wheel.
        /// </summary>
        [Scene("WheelFortune")]
        public static void WheelFortune()
        {
            Kit.TopHud();
            Scenes.Popups(a => Kit.Popup<WheelFortunePopup>(a), a => Kit.Popup<HelpPopup>(a));
            var screen = new GameObject("WheelOfFortuneManager");
            screen.SetActive(false);
            WheelOfFortuneManager manager = screen.AddComponent<WheelOfFortuneManager>();
            manager.wheelController = Scenes.Add<FortuneWheelController>(screen.transform, "Wheel");
            Scenes.Add<UISprite>(manager.wheelController.transform, "WheelMainPart/SelectedPiece/Body").transform.parent.gameObject.AddComponent<PieceWheel>();
            for (int i = 0; i < 16; i++)
            {
                PieceWheel piece = Scenes.Add<PieceWheel>(manager.wheelController.transform, "WheelMainPart/Wheel/Piece" + i);
                Scenes.Add<UISprite>(piece.transform, "Body");
                Scenes.Add<UILabel>(piece.transform, "Label");
            }
            manager.introAnimation = Kit.Wire(Scenes.Add<IntroAnimation>(screen.transform, "Intro"));
            Kit.Wire(manager);
            Scenes.Add<UILabel>(manager.Button_BuyMore.transform, "Label-Cost");
            manager.ButtonsContinueReplay.SetActive(false);
            var intro = screen.AddComponent<IntroOutroAnimation>();
            intro.introCallback = screen;
            Scenes.Add<IntroOutroAnimationEntry>(manager.wheelController.transform, "WheelMainPart").duration = 0.5f;
            screen.SetActive(true);
        }
    }
}
