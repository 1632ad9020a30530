/*
 * Covers what follows a level: ranking players on the statistics screen, the ten-entry high score
 * table and the trial's level limit. It also covers moving on or replaying from the results
 * screens, and saving and reloading scores. Helpers land a chosen player on the pad and end a
 * level by emptying every lander's fuel. The save tests set the bought flag only after reaching
 * the instructions, because Start resets it.
 */
using System;
using System.IO;
using System.Linq;
using GarageGames.Torque.Core;
using GarageGames.Torque.GUI;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RaceToLand.Tests
{
    public class ResultsTests
    {
        private static void Land(int player)
        {
            // Same placement as PlayTests: upright, still and on top of the pad, followed by a
            // direct collision that scores the pad.
            T2DSceneObject lander = Host.Lander(player);
            lander.Position = new Vector2(0, 28);
            lander.Rotation = 0;
            lander.Physics.Velocity = Vector2.Zero;
            Host.Collide(lander, Host.Named("Pad"));
        }

        private static void EndLevel(Game game)
        {
            for (int i = 0; i < 4; i++)
            {
                // Players who did not join have no lander, hence the null check; 18 ticks let the
                // empty tanks end the level.
                Host.Lander(i)?.Components.FindComponent<MovementComponent>().Fuel = 0;
            }
            game.Step(0.3f);
            Assert.Equal(Game.GameStates.GameOver, game.GameState);
        }

        private static Game AtStatistics()
        {
            Game game = Host.StartLevel(players: 2);
            Land(1);
            EndLevel(game);
            // CurrentLevel has already moved to 2 when the level ends. With two players, A then
            // opens the statistics, while the one-player test below reaches the high scores.
            Assert.Equal(2, game.CurrentLevel);
            game.Press(Keys.A);
            return game;
        }

        [Fact]
        public void GameOverRanksTwoPlayersIntoStatistics()
        {
            Game game = AtStatistics();

            Assert.Equal(Game.GameStates.Statistics, game.GameState);
            Assert.Contains(Host.Texts(), t => t.Text == "Place 1 : P2 - Points: 40" && t.Visible);
            Assert.Contains(Host.Texts(), t => t.Text == "Place 2 : P1 - Points: 0" && t.Visible);
            // Four statistic rows exist, but only the two for joined players are visible.
            Assert.Equal(2, Host.Texts().Count(t => t.Visible));
            Assert.Equal(new[] { "P2", "P1" }, game.HighScores.Select(h => h.Name));
            // The entry records the level played, 1, not the already advanced CurrentLevel.
            Assert.Equal("1", game.HighScores[0].Level);

            // A registered clone of a template takes over the slot of its PlayerIndex, 3, shows
            // its own row, and loses it again when unregistered.
            T2DSceneObject template = new T2DSceneObject { IsTemplate = true };
            template.Components.AddComponent(new PlayerStatisticComponent { PositionText = "Extra", PlayerIndex = 3, PlayerName = "Ace", Points = 5 });
            TorqueObjectDatabase.Instance.Register(template);
            T2DSceneObject clone = (T2DSceneObject)template.Clone();
            TorqueObjectDatabase.Instance.Register(clone);
            Assert.Contains(Host.Texts(), t => t.Text == "Extra : Ace - Points: 5");
            Assert.Same(clone.Components.FindComponent<PlayerStatisticComponent>(), game.GetPlayerStatisticsComponents[3]);
            TorqueObjectDatabase.Instance.Unregister(clone);
            Assert.DoesNotContain(Host.Texts(), t => t.Text.StartsWith("Extra"));
        }

        [Fact]
        public void TableKeepsTenBestAndPutsAnEqualScoreBelow()
        {
            Game game = Host.Start();
            game.SetNewScore(new PlayerScore(0, 50, "old"));
            game.SetNewScore(new PlayerScore(0, 20, "low"));
            game.SetNewScore(new PlayerScore(0, 90, "top"));
            // An equal score goes below those already there, so new follows old.
            game.SetNewScore(new PlayerScore(0, 50, "new"));
            Assert.Equal(new[] { "top", "old", "new", "low" }, game.HighScores.Select(h => h.Name));

            // Seven more at 30 make eleven entries. The table keeps ten, so low at 20 drops and
            // the seventh mid ends up last, at index 9.
            for (int i = 0; i < 7; i++)
            {
                game.SetNewScore(new PlayerScore(0, 30, "mid"));
            }
            Assert.Equal(10, game.HighScores.Count);
            Assert.DoesNotContain(game.HighScores, h => h.Name == "low");
            Assert.Equal("mid", game.HighScores[9].Name);
        }

        [Fact]
        public void TrialWrapsToLevelOneAfterThree()
        {
            Game game = Host.AtPlayerJoin();
            game.Press(0, GamePadActions.A);
            game.Press(Keys.Enter);
            // Two Right steps from 1 pick level 3, and in the trial, finishing it wraps to level 1
            // rather than 4.
            game.Press(Keys.Right);
            game.Press(Keys.Right);
            game.Press(Keys.Enter);
            Assert.Equal(3, game.CurrentLevel);

            EndLevel(game);
            Assert.Equal(1, game.CurrentLevel);
        }

        [Fact]
        public void StatisticsPlaysNextLevelOrReplays()
        {
            Game game = AtStatistics();
            // A plays the next level with both players still in. B replays, so CurrentLevel is 2
            // again after level 2.
            game.Press(Keys.A);
            Assert.Equal(Game.GameStates.Running, game.GameState);
            Assert.Equal("02", game.CurrentLevelString);
            Assert.NotNull(Host.Lander(1));

            EndLevel(game);
            game.Press(Keys.A);
            Assert.Equal(Game.GameStates.Statistics, game.GameState);
            game.Press(1, GamePadActions.B);
            Assert.Equal(Game.GameStates.Running, game.GameState);
            Assert.Equal(2, game.CurrentLevel);
        }

        [Fact]
        public void HighScoresShowRowsAndPlayNextOrReplay()
        {
            Game game = Host.StartLevel();
            Land(0);
            EndLevel(game);
            game.Press(0, GamePadActions.A);
            Assert.Equal(Game.GameStates.HighScores, game.GameState);
            // Texts come in tree order: the level label, then the name and score of the single
            // row.
            Assert.Equal(new[] { "Level 1", "P1", "40" }, Host.Texts().Select(t => t.Text));

            GUISceneview view = GUICanvas.Instance.FindObject<GUISceneview>(true);
            game.Press(Keys.A);
            Assert.Equal(Game.GameStates.Running, game.GameState);
            Assert.Empty(view.Children);
            Assert.Equal(2, game.CurrentLevel);

            EndLevel(game);
            game.Press(Keys.A);
            // After a second level, the table shows two rows of three texts.
            Assert.Equal(6, Host.Texts().Count);
            game.Press(Keys.B);
            Assert.Equal(Game.GameStates.Running, game.GameState);
            Assert.Equal(2, game.CurrentLevel);

            T2DSceneObject lander = Host.Lander(0);
            // A from pad index 1 during play does not replace player 1's lander.
            game.Press(1, GamePadActions.A);
            Assert.Same(lander, Host.Lander(0));
            game.Press(Keys.Escape);
            game.Press(Keys.B);
            Assert.Equal(Game.GameStates.LevelChoose, game.GameState);
            Assert.Equal(2, game.CurrentLevel);
        }

        private static Game BoughtAtInstructions(bool clearSaves = true)
        {
            Game game = Host.AtInstructions(clearSaves);
            Guide.Bought = true;
            return game;
        }

        [Fact]
        public void ScoresAreSavedOnExitAndReadBackWhenADeviceIsChosen()
        {
            Game game = BoughtAtInstructions();
            game.Press(0, GamePadActions.A);
            game.SetNewScore(new PlayerScore(0, 70, "Ace"));
            // Start on the difficulty screen returns to the instructions, where B in a bought game
            // exits and writes one save file.
            game.Press(0, GamePadActions.Start);
            game.Press(0, GamePadActions.B);
            Assert.True(game.IsExiting);
            Assert.Single(Host.SaveFiles());

            game = BoughtAtInstructions(false);
            Assert.Empty(game.HighScores);
            // Scores are read only once a device is chosen, here from pad index 1.
            game.Press(1, GamePadActions.A);
            Assert.Equal("Ace", game.HighScores.Single().Name);
            Assert.Equal(70, game.HighScores[0].Score);
            Assert.True(game.HighScoreAvailable);
        }

        [Fact]
        public void EmptySaveKeepsTheTableAndNoDeviceExitsQuietly()
        {
            Game game = BoughtAtInstructions();
            game.Press(0, GamePadActions.A);
            game.Press(0, GamePadActions.Start);
            game.Press(0, GamePadActions.B);
            // With no scores set, the file's first four bytes read as a 32-bit integer give 0.
            Assert.Equal(0, BitConverter.ToInt32(File.ReadAllBytes(Host.SaveFiles().Single())));

            game = BoughtAtInstructions(false);
            // Loading that empty file keeps a score set before the device was chosen.
            game.SetNewScore(new PlayerScore(0, 10, "Kept"));
            game.Press(0, GamePadActions.A);
            Assert.Equal("Kept", game.HighScores.Single().Name);

            game = BoughtAtInstructions();
            // Without a device chosen, B still exits, and no high score is available.
            game.Press(0, GamePadActions.B);
            Assert.True(game.IsExiting);
            Assert.False(game.HighScoreAvailable);
        }
    }
}
