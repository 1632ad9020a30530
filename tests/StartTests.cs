/*
 * Checks the startup splash timing: Host.Start gives a game that stays in no state for under three
 * seconds, then enters Instructions, loads that scene and sets the camera far distance.
 */
using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;
using Xunit;

namespace RaceToLand.Tests
{
    public class StartTests
    {
        [Fact]
        public void SplashLastsThreeSecondsThenInstructionsSceneLoads()
        {
            Game game = Host.Start();
            bool loaded = false;
            // Replaces the Instructions scene content with a flag setter so the test can see when
            // the scene loads.
            game.SceneLoader.SceneContent[Host.Instructions] = () => loaded = true;

            game.Step(2.9f);
            Assert.Equal(Game.GameStates.None, game.GameState);
            Assert.False(loaded);

            // 2.9 + 0.2 = 3.1 seconds in total, just past the three-second splash.
            game.Step(0.2f);
            Assert.Equal(Game.GameStates.Instructions, game.GameState);
            Assert.True(loaded);
            Assert.Equal(5000, TorqueObjectDatabase.Instance.FindObject<T2DSceneCamera>().FarDistance);
        }
    }
}
