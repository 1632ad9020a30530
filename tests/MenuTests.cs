/*
 * Walks the menu screens from instructions to the level chooser with keyboard and pad presses
 * through Host. After each step it asserts the game state, the chosen difficulty and players, and
 * what the screens show. Each test begins from a freshly built game.
 */
using System.Linq;
using System.Reflection;
using GarageGames.Torque.GUI;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RaceToLand.Tests
{
    public class MenuTests
    {
        [Fact]
        public void InstructionsPadAChoosesStorageAndBExitsToPurchase()
        {
            Game game = Host.AtInstructions();

            // The keyboard is not bound on this screen, and a held A does nothing until released.
            game.Press(Keys.A);
            // Pad index 1 holds A for one tick without releasing it, and the state must stay on
            // Instructions until the next tick lets it go.
            GamePad.SetState(Microsoft.Xna.Framework.PlayerIndex.Two, new GamePadState { Buttons = (int)GamePadActions.A });
            game.Tick();
            Assert.Equal(Game.GameStates.Instructions, game.GameState);
            GamePad.SetState(Microsoft.Xna.Framework.PlayerIndex.Two, new GamePadState());
            game.Tick();
            Assert.Equal(Game.GameStates.Difficulty, game.GameState);
            // Choosing with A leaves a storage device in the private _storageDevice field.
            Assert.NotNull(typeof(Game).GetField("_storageDevice", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game));

            game = Host.AtInstructions();
            // In trial mode, B enters Exiting with the purchase nag up while IsExiting stays
            // false; ResultsTests shows a bought game exiting outright.
            game.Press(0, GamePadActions.B);
            Assert.Equal(Game.GameStates.Exiting, game.GameState);
            Assert.NotNull(game.TrialNag);
            Assert.False(game.IsExiting);
        }

        [Fact]
        public void DifficultyButtonsAndKeysChooseAndEscapeGoesBack()
        {
            Game game = Host.AtInstructions();
            game.Press(0, GamePadActions.A);

            // Keys.A picks Easy, while pad Y and pad B pick Medium and Hard from pads 2 and 3, so
            // any pad can choose.
            game.Press(Keys.A);
            Assert.Equal(Game.GameStates.PlayerJoin, game.GameState);
            Assert.Equal(Game.Difficulty.Easy, game.GameDifficulty);

            game.Press(Keys.Escape);
            Assert.Equal(Game.GameStates.Difficulty, game.GameState);
            game.Press(2, GamePadActions.Y);
            Assert.Equal(Game.Difficulty.Medium, game.GameDifficulty);

            game.Press(Keys.Escape);
            game.Press(3, GamePadActions.B);
            Assert.Equal(Game.Difficulty.Hard, game.GameDifficulty);
            Assert.Equal(Game.GameStates.PlayerJoin, game.GameState);

            // Escape from player join returns to Difficulty, and Start there goes back to
            // Instructions.
            game.Press(Keys.Escape);
            game.Press(0, GamePadActions.Start);
            Assert.Equal(Game.GameStates.Instructions, game.GameState);
        }

        [Fact]
        public void PlayerJoinSlotsJoinLeaveAndStart()
        {
            Game game = Host.AtPlayerJoin();

            // Enter does nothing while no slot has joined.
            game.Press(Keys.Enter);
            Assert.Equal(Game.GameStates.PlayerJoin, game.GameState);

            game.Press(0, GamePadActions.A);
            Assert.Equal("P1", game.GetPlayerName(0));
            Assert.Equal("", game.GetPlayerName(1));
            Assert.Contains(Host.Texts(), t => t.Text == "P1");
            game.Press(0, GamePadActions.B);
            Assert.Equal("", game.GetPlayerName(0));

            // Keys.A fills all four slots at once with P1 to P4.
            game.Press(Keys.A);
            Assert.Equal(new[] { "P1", "P2", "P3", "P4" }, Enumerable.Range(0, 4).Select(game.GetPlayerName));
            // The view is captured before leaving, to check that the old scene's controls are
            // removed.
            GUISceneview view = GUICanvas.Instance.FindObject<GUISceneview>(true);
            game.Press(Keys.Enter);
            Assert.Equal(Game.GameStates.LevelChoose, game.GameState);
            Assert.Empty(view.Children);

            // Going back clears the joined names.
            game.Press(Keys.Escape);
            Assert.Equal(Game.GameStates.PlayerJoin, game.GameState);
            Assert.Equal("", game.GetPlayerName(0));
            game.Press(0, GamePadActions.Back);
            Assert.Equal(Game.GameStates.Difficulty, game.GameState);
        }

        [Fact]
        public void LevelChooserStepsWithWrapAndStartsOnlyTrialLevels()
        {
            Game game = Host.AtPlayerJoin();
            game.Press(0, GamePadActions.A);
            game.Press(Keys.Enter);
            T2DStaticSprite chooser = (T2DStaticSprite)Host.Find<LevelChooserComponent>().Owner;

            // Left from level 1 wraps to 16, and RightShoulder from 16 wraps to 1. The label and
            // the sprite's material follow the level, with two-digit numbers.
            game.Press(Keys.Left);
            Assert.Equal(16, game.CurrentLevel);
            Assert.Contains(Host.Texts(), t => t.Text == "Level: 16");
            Assert.Equal("level16Material", chooser.Material.Name);
            game.Press(0, GamePadActions.RightShoulder);
            Assert.Equal(1, game.CurrentLevel);
            Assert.Contains(Host.Texts(), t => t.Text == "Level: 01");

            game.Press(0, GamePadActions.DPadRight);
            // A left stick pushed right for one tick counts as a step, like DPadRight and Right,
            // taking the level from 1 to 4.
            GamePad.SetState(Microsoft.Xna.Framework.PlayerIndex.One, new GamePadState { LeftStick = new Vector2(1f, 0f) });
            game.Tick();
            GamePad.SetState(Microsoft.Xna.Framework.PlayerIndex.One, new GamePadState());
            game.Press(Keys.Right);
            Assert.Equal(4, game.CurrentLevel);
            Microsoft.Xna.Framework.Audio.Cue bonk = game.Cue("_bonkCue");
            // Level 4 is outside the trial, so Enter keeps the chooser, starts a new bonk cue
            // instance and moves the trial notice to layer 0.
            game.Press(Keys.Enter);
            Assert.Equal(Game.GameStates.LevelChoose, game.GameState);
            Assert.NotSame(bonk, game.Cue("_bonkCue"));
            Assert.True(game.Playing("_bonkCue"));
            Assert.Equal(0, game.TrialLevelOnly.SceneObject.Layer);

            game.Press(Keys.Left);
            Assert.Equal(31, game.TrialLevelOnly.SceneObject.Layer);
            GUISceneview view = GUICanvas.Instance.FindObject<GUISceneview>(true);
            // Level 3 is within the trial, so Enter starts it with a lander only for the one pad
            // that joined.
            game.Press(Keys.Enter);
            Assert.Equal(Game.GameStates.Running, game.GameState);
            Assert.Empty(view.Children);
            Assert.NotNull(Host.Lander(0));
            Assert.Null(Host.Lander(1));
        }
    }
}
