using System;
using Assets.Scripts.GamePlay.Globals;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TokenTests : IClassFixture<Server>
    {
        private readonly Server _server;

        public TokenTests(Server server)
        {
            _server = server;
        }

        private static string Account
        {
            get { return ProfileManager.Instance.GetAccountID; }
        }

        /// <summary>Spends 25, earns 40, then spends more than is left; the server gets each change at the next sync. Then two animated gains.</summary>
        public static void SpendAndEarn(int port, string dataPath, Func<string, int> serverTokens)
        {
            Launch.Prepare(port, dataPath);
            Assert.True(Launch.Start());
            int[] amounts = { -25, 40, -1000 }, balances = { 325, 365, 0 };
            for (int i = 0; i < amounts.Length; i++)
            {
                TokenManager.Instance.AddTokens(amounts[i]);
                Assert.Equal(balances[i], TokenManager.Instance.GetTokens);
                Assert.Equal(balances[i], serverTokens(Account) + PlayerPrefs.GetInt("offline_tokens" + Account));
                Engine.RunFrames(60);
                Assert.Equal(balances[i], serverTokens(Account));
                Assert.Equal(balances[i] + "/150", TopHUD.Instance.tokenWidget.CountToken.text);
            }
            // A widget that slides down to count (from y 100 to 0): a second gain slides it down
            // as the first did, and each caller hears once.
            TokenWidget widget = TopHUD.Instance.tokenWidget;
            widget.isSlidingDown = true;
            TweenPosition slide = widget.gameObject.AddComponent<TweenPosition>();
            slide.from = new Vector3(0f, 100f, 0f);
            slide.duration = 0.3f;
            string heard = "";
            TokenManager.Instance.AddTokens(5, null, () => heard += "first ");
            Assert.True(Engine.RunUntil(() => heard != "", 20f));
            TokenManager.Instance.AddTokens(5, null, () => heard += "second");
            Engine.RunUntil(() => false, 0.5f);
            Assert.Equal(Vector3.zero, widget.transform.localPosition);
            Engine.RunUntil(() => false, 20f);
            Assert.Equal("first second", heard);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void SpendingAndEarningReachTheServerAndTheBalanceNeverGoesBelowZero()
        {
            Isolated.Run(GetType(), nameof(SpendAndEarn), _server.Port, Launch.TempFolder(), (Func<string, int>)(id => _server.State.GetAccount(id).Tokens));
        }

        /// <summary>
        /// With one-second frames a reward request is answered a second after it is sent: experience
        /// banked meanwhile is sent on its own, so each amount reaches the server once and nothing
        /// stays banked.
        /// </summary>
        public static void BankedWhileSending(int port, string dataPath, Func<string, int> serverExperience)
        {
            Launch.Prepare(port, dataPath);
            Assert.True(Launch.Start());
            Engine.RunFrames(60);
            int before = serverExperience(Account);
            Engine.DeltaTime = 1f;
            ProfileManager.Instance.AddExp(10);
            Engine.Frame();
            ProfileManager.Instance.AddExp(5);
            Engine.RunFrames(5);
            Assert.Equal(before + 15, serverExperience(Account));
            Assert.Equal(0, PlayerPrefs.GetInt("offline_experience" + Account));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ExperienceBankedWhileARewardIsSentReachesTheServerOnce()
        {
            Isolated.Run(GetType(), nameof(BankedWhileSending), _server.Port, Launch.TempFolder(), (Func<string, int>)(id => _server.State.GetAccount(id).Experience));
        }

        /// <summary>
        /// A refill interval at 350 (above the cap of 150) adds nothing, one at 100 adds a token. Then the
        /// game is paused for 33 minutes (real time, which the game adds to the server time it was given)
        /// while the device clock moves an hour: 5 tokens come back, not 10.
        /// </summary>
        public static void RefillAndTimeAway(int port, string dataPath, Func<string, int> serverTokens)
        {
            Launch.Prepare(port, dataPath);
            Assert.True(Launch.Start());
            TokenWidget widget = TopHUD.Instance.tokenWidget;
            Engine.DeltaTime = 1f;
            Engine.RunFrames(361);
            Assert.Equal(350, TokenManager.Instance.GetTokens);
            Assert.False(widget.TimerToken.gameObject.activeSelf);
            TokenManager.Instance.AddTokens(-250);
            Engine.RunFrames(361);
            Assert.Equal("101/150", widget.CountToken.text);
            Assert.True(widget.TimerToken.gameObject.activeSelf);
            Assert.Equal(101, serverTokens(Account));

            Engine.ApplicationPause(true);
            // 33 minutes of real time in the background, with no game time.
            Time.timeScale = 0f;
            Engine.DeltaTime = 33 * 60;
            Engine.Frame();
            Time.timeScale = Engine.DeltaTime = 1f;
            PlayerPrefs.SetString("lastTimeOfOfflineRefillToken" + Account, DateTime.Now.AddHours(-1).ToString());
            Engine.ApplicationPause(false);
            Engine.RunFrames(3);
            Assert.Equal(106, TokenManager.Instance.GetTokens);
            Assert.Equal(106, serverTokens(Account));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TokensRefillOverTimeUpToTheCapAndAfterTimeAwayAsFarAsServerTimeAllows()
        {
            Isolated.Run(GetType(), nameof(RefillAndTimeAway), _server.Port, Launch.TempFolder(), (Func<string, int>)(id => _server.State.GetAccount(id).Tokens));
        }
    }
}
