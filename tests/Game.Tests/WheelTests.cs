/*
 * Runs the game three times against the test server and checks which scene each launch enters. The
 * fact reuses one data folder and moves the server clock on a day between launches. It expects the
 * menu first, then the wheel, then the menu again. LaunchAndSpin works through the wheel only when
 * a launch lands on it, and calls Spin twice. It checks that the tokens, both local and on the
 * server, grow by exactly the two landed pieces.
 */
using System;
using System.Linq;
using Assets.Scripts.GamePlay.Globals;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WheelTests : IClassFixture<Server>
    {
        private readonly Server _server;

        public WheelTests(Server server)
        {
            _server = server;
        }

        /// <summary>Spins the wheel, taps the reward popup (its title shows the win) and waits for the tokens; answers the landed piece's tokens.</summary>
        private static int Spin(WheelOfFortuneManager manager)
        {
            manager.wheelController.SendMessage("Spin");
            Assert.True(Engine.RunUntil(() => PopupManager.Instance.IsPopupVisible<WheelFortunePopup>(), 30f));
            // Single throws unless exactly one piece shows the selected sprite, so the spin must
            // leave one piece highlighted.
            int landed = manager.wheelController.GetComponentsInChildren<PieceWheel>().Single(p => p.body.spriteName == "wof_partofwhellSelected").tokenValue;
            Assert.Equal("Tu gagnes " + landed + " jetons !", PopupManager.Instance.GetPopup<WheelFortunePopup>().Title.text);
            // A press followed by a release makes one tap on the popup.
            PopupManager.Instance.GetPopup<WheelFortunePopup>().SendMessage("OnPress", true);
            PopupManager.Instance.GetPopup<WheelFortunePopup>().SendMessage("OnPress", false);
            // The continue and replay buttons showing marks the reward as handed out.
            Assert.True(Engine.RunUntil(() => manager.ButtonsContinueReplay.activeSelf, 10f));
            return landed;
        }

        /// <summary>
        /// One launch; on the wheel: still animating 0.2 s into its 0.5 s slide-in, closes the first-time help, spins, tries to buy a spin (unpaid), buys one
        /// (paid by the test), spins again and continues to the menu. Answers the level the launch entered.
        /// </summary>
        public static string LaunchAndSpin(int port, string dataPath, Func<string, int> serverTokens)
        {
            Launch.Prepare(port, dataPath);
            Assert.True(Launch.Start());
            string level = Application.loadedLevelName;
            // Other scenes skip the wheel steps and are only checked for exceptions.
            if (level == "WheelFortune")
            {
                Engine.RunFrames(2);
                // The condition is never true, so this just lets 0.2 s of game time pass.
                Engine.RunUntil(() => false, 0.2f);
                Assert.True(IntroOutroAnimation.AnimationBeingPlayed);
                var manager = UnityEngine.Object.FindObjectOfType<WheelOfFortuneManager>();
                Assert.True(Engine.RunUntil(() => PopupManager.Instance.IsPopupVisible<HelpPopup>(), 10f));
                PopupManager.Instance.GetPopup<HelpPopup>().Ok();
                int start = TokenManager.Instance.GetTokens, won = Spin(manager);
                Assert.Equal(start + won, TokenManager.Instance.GetTokens);
                // Without an approved purchase, unlocking must leave the spin button hidden. After
                // ApproveNextPurchase the same call shows it.
                manager.UnlockSpin();
                Assert.False(manager.ButtonSpin.activeSelf);
                GoogleIAB.ApproveNextPurchase();
                manager.UnlockSpin();
                Assert.True(manager.ButtonSpin.activeSelf);
                won += Spin(manager);
                // The frames give the token change time to settle before local and server totals
                // are compared.
                Engine.RunFrames(60);
                Assert.Equal(start + won, TokenManager.Instance.GetTokens);
                Assert.Equal(start + won, serverTokens(ProfileManager.Instance.GetAccountID));
                manager.ContinueButton();
                Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MenuMain", 10f));
            }
            Assert.Empty(Engine.Exceptions);
            return level;
        }

        [Fact]
        public void TheDayMessageBringsTheWheelOncePerDeviceADayAndASpinPaysTheLandedPiece()
        {
            string data = Launch.TempFolder();
            // Reads the token count for an account id straight from the fixture's server state.
            Func<string, int> serverTokens = id => _server.State.GetAccount(id).Tokens;
            Assert.Equal("MenuMain", Isolated.Run(GetType(), nameof(LaunchAndSpin), _server.Port, data, serverTokens));
            _server.State.Clock.Advance(TimeSpan.FromDays(1));
            Assert.Equal("WheelFortune", Isolated.Run(GetType(), nameof(LaunchAndSpin), _server.Port, data, serverTokens));
            _server.State.Clock.Advance(TimeSpan.FromDays(1));
            Assert.Equal("MenuMain", Isolated.Run(GetType(), nameof(LaunchAndSpin), _server.Port, data, serverTokens));
        }
    }
}
