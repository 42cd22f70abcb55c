/*
 * Walks through the token store in one isolated launch: the out-of-coins offer, then the store
 * screen, with a pack bought first unpaid and then paid. The fact passes in a delegate that reads
 * an account's tokens from the fixture, so the scenario inside the game can compare the server's
 * balance with the local one.
 */
using System;
using System.Linq;
using Assets.Scripts.GamePlay.Globals;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StoreTests : IClassFixture<Server>
    {
        private readonly Server _server;

        public StoreTests(Server server)
        {
            _server = server;
        }

        /// <summary>
        /// The out-of-coins popup for a cost 100 above the balance offers pack 2 (132 tokens), whose purchase goes
        /// unpaid; the store, opened from the token widget, shows packs 1-6; pack 3 goes unpaid, then is paid; Escape leaves the store.
        /// </summary>
        public static void BuyPacks(int port, string dataPath, Func<string, int> serverTokens)
        {
            Launch.Prepare(port, dataPath);
            Assert.True(Launch.Start());
            Engine.RunFrames(2);
            OutOfCoinsPopup offer = PopupManager.Instance.GetPopup<OutOfCoinsPopup>();
            // 450 is 100 over the 350 balance, and the offer's button shows "2,99 EUR".
            offer.FillPopup(450);
            PopupManager.Instance.ShowPopup<OutOfCoinsPopup>();
            Assert.Equal("2,99 EUR", offer.costLabelButton.text);
            // Accepting with no approved purchase closes the popup and leaves the balance at 350.
            offer.Yes();
            Assert.False(PopupManager.Instance.IsPopupVisible<OutOfCoinsPopup>());
            Assert.Equal(350, TokenManager.Instance.GetTokens);

            TopHUD.Instance.tokenWidget.BuyMoreClicked();
            Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Store", 10f));
            Engine.RunFrames(2);
            StoreScreen store = UnityEngine.Object.FindObjectOfType<StoreScreen>();
            // Each shop button reads as its Cost, BonusValue and TokenGain labels joined by
            // spaces. Pack 1's empty bonus gives two spaces in a row.
            Assert.Equal("1.99 EUR  +60,2.99 EUR 10% +132,3.99 EUR 15% +287,4.99 EUR 20% +600,5.99 EUR 25% +1250,6.99 EUR 30% +2600",
                string.Join(",", store.ShopButtons.Select(b => string.Join(" ", new[] { "Cost", "BonusValue", "TokenGain" }.Select(n => b.transform.FindChild(n).GetComponent<UILabel>().text)))));
            // SendMessage calls BuyPack3 by name. Without approval it adds nothing and leaves no
            // loading popup.
            store.SendMessage("BuyPack3");
            Assert.Equal(350, TokenManager.Instance.GetTokens);
            Assert.False(PopupManager.Instance.IsPopupVisible<LoadingPopup>());
            // Only the next purchase is approved, so the second BuyPack3 pays: 350 + 287 = 637,
            // both locally and on the server after 60 frames.
            GoogleIAB.ApproveNextPurchase();
            store.SendMessage("BuyPack3");
            Engine.RunFrames(60);
            Assert.Equal(637, TokenManager.Instance.GetTokens);
            Assert.Equal(637, serverTokens(ProfileManager.Instance.GetAccountID));
            Input.PressKey(KeyCode.Escape);
            Assert.True(Engine.RunUntil(() => Application.loadedLevelName != "Store", 10f));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void PacksComeFromTheServerAndBillingAndOnlyAPaidOneAddsTokens()
        {
            Isolated.Run(GetType(), nameof(BuyPacks), _server.Port, Launch.TempFolder(), (Func<string, int>)(id => _server.State.GetAccount(id).Tokens));
        }
    }
}
