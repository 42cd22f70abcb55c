/*
 * Drives the level-up share and the menu ad in isolated game launches against the shared Server
 * fixture. Each static scenario starts the game, works a popup directly and returns a '|'-joined
 * string. Its fact splits that string and checks it against the fixture's state, namely the
 * Facebook provider stored on the account and the single recorded ad impression.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Menus.Popups;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SocialTests : IClassFixture<Server>
    {
        private readonly Server _server;

        public SocialTests(Server server)
        {
            _server = server;
        }

        /// <summary>
        /// The level-up popup's share button (the popup as the result screen holds it, with what the share touches),
        /// first with nobody signed in, then after the test signs a Facebook user in. Answers "session,tokens won" for each | friends | share button shown | account.
        /// </summary>
        public static string ShareLevelUp(int port, string dataPath)
        {
            Launch.Prepare(port, dataPath);
            Assert.True(Launch.Start());
            // Builds the popup from the "LevelUpPopup" name under the popup manager's "Anchor"
            // child.
            LvlUpPopup popup = Scenes.Popup<LvlUpPopup>(PopupManager.Instance.transform.FindChild("Anchor"), "LevelUpPopup");
            // Puts the ButtonFB child into FacebookFB, as the result screen holds it, and keeps
            // the object to read later whether it is still shown.
            GameObject button = popup.FacebookFB = Scenes.Child(popup.transform, "ButtonFB");
            // Tokens before either share; both reported gains are measured from here, for example
            // 5 after the signed-in share.
            int tokens = TokenManager.Instance.GetTokens;
            // With nobody signed in, the share is expected to leave the session invalid and pay
            // nothing, giving "False,0".
            popup.Yes();
            string anonymous = FacebookAndroid.isSessionValid() + "," + (TokenManager.Instance.GetTokens - tokens);
            // Signs in test user fb-7 with one friend, fb-8. The fact expects the friend list
            // "fb-8,fb-7" and the button hidden afterwards.
            FacebookAndroid.SetTestUser("fb-7", "Lea", new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("fb-8", "Max") });
            popup.Yes();
            // Two frames run before the results are read.
            Engine.RunFrames(2);
            Assert.Empty(Engine.Exceptions);
            return string.Join("|", anonymous, FacebookAndroid.isSessionValid() + "," + (TokenManager.Instance.GetTokens - tokens),
                string.Join(",", SocialFramework.Instance.friends.Select(f => f.id)), button.activeSelf, ServiceManager.Instance.CurrentSession.AccountID);
        }

        [Fact]
        public void AFacebookShareNeedsTheTestsSignInAndPaysItsReward()
        {
            string[] r = ((string)Isolated.Run(GetType(), nameof(ShareLevelUp), _server.Port, Launch.TempFolder())).Split('|');
            Assert.Equal("False,0", r[0]);
            Assert.Equal("True,5", r[1]);
            Assert.Equal("fb-8,fb-7", r[2]);
            Assert.Equal("False", r[3]);
            // The account that is current after the share carries fb-7 as its facebook provider.
            Assert.Equal("fb-7", _server.State.GetAccount(r[4]).Providers["facebook"]);
        }

        /// <summary>
        /// The menu's ad, clicked (the browser opens: the game pauses and resumes), then the menu entered again.
        /// Answers the URL opened | whether the ad showed again.
        /// </summary>
        public static string AdOnce(int port, string dataPath)
        {
            Launch.Prepare(port, dataPath);
            // Set before Start so that the launch reads it.
            PlayerPrefs.SetInt("isTutorialAlreadyDisplayedOnDevice", 1);
            Assert.True(Launch.Start());
            Assert.True(Engine.RunUntil(() => PopupManager.Instance.IsPopupVisible<AdvertisingPopup>(), 10f));
            AdvertisingPopup ad = PopupManager.Instance.GetPopup<AdvertisingPopup>();
            // The ad's image must be loaded before the click.
            Assert.NotNull(ad.texture.mainTexture);
            ad.AdClicked();
            // The pause and resume stand for the browser taking the foreground after the click.
            Engine.ApplicationPause(true);
            Engine.ApplicationPause(false);
            // Goes to MenuCredits and back to MenuMain, 30 frames each, so the menu is entered
            // again; the fact expects the ad not to show this time.
            ScreenFlowManager.LoadLevel("MenuCredits", true);
            Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MenuCredits", 5f));
            Engine.RunFrames(30);
            ScreenFlowManager.LoadLevel("MenuMain", true);
            Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MenuMain", 5f));
            Engine.RunFrames(30);
            Assert.Empty(Engine.Exceptions);
            return AndroidExternal.LastOpenedUrl + "|" + PopupManager.Instance.IsPopupVisible<AdvertisingPopup>();
        }

        [Fact]
        public void TheAdShowsOncePerLaunchAndItsClickOpensTheAdsPage()
        {
            string[] r = ((string)Isolated.Run(GetType(), nameof(AdOnce), _server.Port, Launch.TempFolder())).Split('|');
            var ad = _server.State.AdImpressions.Values.Single();
            // The click URL ends with the one impression's id, and that impression's Stats count
            // is 2.
            Assert.Equal("http://ads.example/ads/click/" + ad.Id, r[0]);
            Assert.Equal(2, ad.Stats);
            Assert.Equal("False", r[1]);
        }
    }
}
