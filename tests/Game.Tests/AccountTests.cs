using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AccountTests : IClassFixture<Server>
    {
        private readonly Server _server;

        public AccountTests(Server server)
        {
            _server = server;
        }

        /// <summary>A device past the tutorial enters the menu; the ad on top is closed, uncovering the broadcaster popup for a frame.</summary>
        private static void MenuAfterTutorial(int port, string dataPath)
        {
            Launch.Prepare(port, dataPath);
            PlayerPrefs.SetInt("isTutorialAlreadyDisplayedOnDevice", 1);
            Assert.True(Launch.Start());
            Assert.True(Engine.RunUntil(() => PopupManager.Instance.IsPopupVisible<AdvertisingPopup>(), 10f));
            PopupManager.Instance.HideCurrentPopup();
            Engine.RunFrames(1);
        }

        private static string Token()
        {
            return PlayerPrefs.GetString("evmeria_access_token");
        }

        private static string Account()
        {
            return ServiceManager.Instance.CurrentSession.AccountID + "," + TokenManager.Instance.GetTokens + "," + Token();
        }

        private static void LogInThroughThePopup()
        {
            PopupManager.Instance.GetPopup<EvmeRiaPopup>().Ok();
            Assert.True(Engine.RunUntil(() => NetworkManager.Instance.HaveEvmeRiaToken && !PopupManager.Instance.HasActivePopups(), 10f));
        }

        /// <summary>
        /// The broadcaster popup's login merges the guest (reward paid); the token is refreshed after 15 minutes
        /// and on resume; the menu button logs out (a new guest); the popup's login again finds the merged account.
        /// Answers "account,tokens,token" before login | after login | after the refreshes | after logout | after the second login.
        /// </summary>
        public static string LoginMergeRefreshLogout(int port, string dataPath)
        {
            MenuAfterTutorial(port, dataPath);
            string guest = Account();
            AndroidExternal.SignInBroadcasterUser("viewer-1");
            LogInThroughThePopup();
            string merged = Account(), token = Token();
            Engine.DeltaTime = 1f;
            Assert.True(Engine.RunUntil(() => Token() != token, 15 * 60 + 1));
            Engine.DeltaTime = 1f / 30f;
            token = Token();
            Engine.ApplicationPause(true);
            Engine.ApplicationPause(false);
            Assert.True(Engine.RunUntil(() => Token() != token, 1f));
            string refreshed = Account();
            GameObject.Find("MainMenuScreen").SendMessage("ConnectEvmeRia");
            Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Initialiser", 1f));
            Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MenuMain" && PopupManager.Instance.IsPopupVisible<EvmeRiaPopup>(), 60f));
            string newGuest = Account();
            LogInThroughThePopup();
            Assert.Empty(Engine.Exceptions);
            return string.Join("|", guest, merged, refreshed, newGuest, Account());
        }

        [Fact]
        public void ABroadcasterLoginMergesTheGuestOnceAndLogsOutOnTheSecondCall()
        {
            string[][] r = System.Array.ConvertAll(((string)Isolated.Run(GetType(), nameof(LoginMergeRefreshLogout), _server.Port, Launch.TempFolder())).Split('|'), s => s.Split(','));
            Assert.Equal(r[0][0], r[1][0]);
            Assert.Equal("viewer-1", _server.State.GetAccount(r[0][0]).Providers["evmeRia"]);
            Assert.Equal(int.Parse(r[0][1]) + 50, int.Parse(r[1][1]));
            Assert.NotEqual(r[1][2], r[2][2]);
            Assert.NotEqual(r[0][0], r[3][0]);
            Assert.Equal("", r[3][2]);
            Assert.Equal(r[0][0], r[4][0]);
            Assert.Equal(r[2][1], r[4][1]);
        }
    }
}
