using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MenuTests : IClassFixture<Server>
    {
        private readonly Server _server;

        public MenuTests(Server server)
        {
            _server = server;
        }

        /// <summary>A first launch into the main menu; answers the popup the menu opened.</summary>
        public static string FirstMenu(int port, string dataPath)
        {
            Launch.Prepare(port, dataPath);
            Assert.True(Launch.Start());
            Engine.RunFrames(60);
            Assert.Empty(Engine.Exceptions);
            return PopupManager.Instance.IsPopupVisible<TutorialPopup>() ? "tutorial" : "none";
        }

        [Fact]
        public void TheFirstMenuOpensTheTutorial()
        {
            Assert.Equal("tutorial", Isolated.Run(GetType(), nameof(FirstMenu), _server.Port, Launch.TempFolder()));
        }
    }
}
