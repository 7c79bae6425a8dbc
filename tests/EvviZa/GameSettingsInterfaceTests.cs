using EvviZa;
using Xunit;

namespace Tests.EvviZa
{
    [Collection("EvviZa")]
    public class GameSettingsInterfaceTests
    {
        [Fact]
        public void Initialize_ListsTheSupportedGamesOfTheConfig()
        {
            Assert.True(GameSettingsInterface.Manager.Initialize());

            Assert.Equal(GameSettingsFixture.Games, GameSettingsInterface.Manager.GetSupportedGames());
        }
    }
}
