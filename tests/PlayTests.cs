/*
 * Plays level 1 and checks flight, landing, crashing, level end, the score panel and pausing.
 * Flight is driven by holding keys through Host. Landings and crashes are staged by placing the
 * lander and calling its collision handler through Host.Collide, so the outcome depends only on
 * the position, rotation and velocity the test sets. Fuel, score, explosion counts and cues are
 * then read back from the components, the database and the game.
 */
using System.Collections.Generic;
using System.Linq;
using GarageGames.Torque.Core;
using GarageGames.Torque.GUI;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RaceToLand.Tests
{
    public class PlayTests
    {
        private static T2DSceneObject Blast(T2DSceneObject lander)
        {
            // Returns the lander's one mounted object, whose size these tests read as the thrust
            // flame; LanderTemplate mounts an animated sprite. Single throws if there is not
            // exactly one.
            List<T2DSceneObject> mounted = new List<T2DSceneObject>();
            lander.GetMountedObjects("", mounted);
            return mounted.Single();
        }

        private static int Explosions()
        {
            // Counts live explosions: non-template objects whose type bits equal the Explosion
            // type exactly.
            ulong bits = TorqueObjectDatabase.Instance.GetObjectType("Explosion").Bits;
            return TorqueObjectDatabase.Instance.Objects.OfType<T2DSceneObject>().Count(o => !o.IsTemplate && o.ObjectType.Bits == bits);
        }

        /// <summary>
        /// Puts the lander still and upright just above the pad at the given x.
        /// </summary>
        private static void Over(T2DSceneObject lander, float x)
        {
            // With centred positions, y 28 sets the 2-high lander on top of the 2-high pad at y
            // 30.
            lander.Position = new Vector2(x, 28);
            lander.Rotation = 0;
            lander.Physics.Velocity = Vector2.Zero;
        }

        [Fact]
        public void FlightThrustsBurnsTurnsAndFollows()
        {
            Game game = Host.StartLevel();
            T2DSceneObject lander = Host.Lander(0);
            MovementComponent movement = lander.Components.FindComponent<MovementComponent>();

            game.Hold(Keys.Up, 1f);
            // Thrust burns about 20 fuel in one second from the starting 1000, and the vertical
            // velocity is then -10, negative y being up.
            Assert.InRange(movement.Fuel, 979f, 981f);
            Assert.Equal(-10f, lander.Physics.VelocityY, 3);
            Assert.Equal(new Vector2(1.1f, 3.5f), Blast(lander).Size);
            Assert.True(lander.Position.Y < -25f);

            game.Hold(Keys.Right, 0.5f);
            // Half a second of Right turns the lander 25 degrees, and the symbol sprite is
            // expected 2 units above it.
            Assert.Equal(25f, lander.Rotation, 2);
            T2DAnimatedSprite symbol = TorqueObjectDatabase.Instance.Objects.OfType<T2DAnimatedSprite>().Single();
            Assert.True(Vector2.Distance(lander.Position - new Vector2(0, 2), symbol.Position) < 0.5f);
        }

        [Fact]
        public void FlightWithoutFuelDoesNotThrust()
        {
            // Two players join so that one empty tank does not end the level, as it would with one
            // player.
            Game game = Host.StartLevel(players: 2);
            T2DSceneObject lander = Host.Lander(0);
            lander.Components.FindComponent<MovementComponent>().Fuel = 0;
            lander.Physics.Velocity = Vector2.Zero;

            game.Hold(Keys.Up, 0.5f);
            Assert.Equal(Vector2.Zero, lander.Physics.Velocity);
            Assert.Equal(Vector2.Zero, Blast(lander).Size);
            Assert.Equal(Game.GameStates.Running, game.GameState);
        }

        [Fact]
        public void GentleLandingScoresThePadOnceAndCrashRespawns()
        {
            Game game = Host.StartLevel();
            T2DSceneObject lander = Host.Lander(0);
            MovementComponent movement = lander.Components.FindComponent<MovementComponent>();
            PlayerDataComponent panel = game.GetPlayerDataComponent(0);

            Over(lander, 0);
            Host.Collide(lander, Host.Named("Pad"));
            // The pad's value of 20 becomes 40 points for this landing at the difficulty
            // StartLevel picks.
            Assert.Equal(40, panel.Score);
            Assert.True(movement.Landed);
            Assert.True(game.Playing("_tadaCue"));

            // Landing again adds nothing, whether Landed is still set or cleared, because the pad
            // scores only once.
            Host.Collide(lander, Host.Named("Pad"));
            movement.Landed = false;
            Host.Collide(lander, Host.Named("Pad"));
            Assert.Equal(40, panel.Score);

            movement.Landed = false;
            // A crash hides the lander, costs 50 fuel (1000 to 950), spawns one explosion, plays
            // its cue and vibrates pad 0. After 2.1 seconds the lander is shown again near (-40,
            // -20).
            Host.Collide(lander, Host.Named("Ground"));
            Assert.False(lander.Visible);
            Assert.Equal(950f, movement.Fuel);
            Assert.Equal(1, Explosions());
            Assert.True(game.Playing("_explosion"));
            Assert.Equal(1f, GamePad.Vibration[0].X);
            game.Step(2.1f);
            Assert.True(lander.Visible);
            Assert.True(Vector2.Distance(new Vector2(-40, -20), lander.Position) < 0.5f);
        }

        [Fact]
        public void OverTheEdgeTooFastOrTiltedIsACrash()
        {
            Game game = Host.StartLevel();
            T2DSceneObject lander = Host.Lander(0);
            MovementComponent movement = lander.Components.FindComponent<MovementComponent>();

            // Four crash cases: at x 4.5 the 2-wide lander reaches 5.5, past the pad edge at 5;
            // then falling at 2, tilted 10 degrees, and drifting sideways at 2. Each costs 50
            // fuel, so 1000 drops to 800, with four explosions and no score.
            Over(lander, 4.5f);
            Host.Collide(lander, Host.Named("Pad"));
            Over(lander, 0);
            lander.Physics.VelocityY = 2f;
            Host.Collide(lander, Host.Named("Pad"));
            Over(lander, 0);
            lander.Rotation = 10f;
            Host.Collide(lander, Host.Named("Pad"));
            Over(lander, 0);
            lander.Physics.VelocityX = -2f;
            Host.Collide(lander, Host.Named("Pad"));

            Assert.Equal(800f, movement.Fuel);
            Assert.Equal(4, Explosions());
            Assert.Equal(0, game.GetPlayerDataComponent(0).Score);
            Assert.Equal(Game.GameStates.Running, game.GameState);
        }

        [Fact]
        public void LevelEndsWhenNobodyIsLeftOrAllFuelIsGone()
        {
            Game game = Host.StartLevel();
            T2DSceneObject lander = Host.Lander(0);
            // With one player, a crash on 50 fuel leaves none and ends the level at once, and the
            // lander then stays hidden instead of returning.
            lander.Components.FindComponent<MovementComponent>().Fuel = 50f;
            Host.Collide(lander, Host.Named("Ground"));
            Assert.Equal(Game.GameStates.GameOver, game.GameState);
            Assert.Equal(0, Host.Named("GameOver").Layer);
            game.Step(2.1f);
            Assert.False(lander.Visible);

            game = Host.StartLevel(players: 2);
            Host.Lander(0).Components.FindComponent<MovementComponent>().Fuel = 0f;
            // 0.3 seconds is 18 ticks; the level runs on while the second lander still has fuel.
            game.Step(0.3f);
            Assert.Equal(Game.GameStates.Running, game.GameState);
            Host.Lander(1).Components.FindComponent<MovementComponent>().Fuel = 0f;
            game.Step(0.3f);
            Assert.Equal(Game.GameStates.GameOver, game.GameState);
        }

        [Fact]
        public void PanelShowsNameScoreAndFuelTurningRed()
        {
            Game game = Host.StartLevel();
            game.Step(0.2f);
            List<GUIText> texts = Host.Texts();
            Assert.Contains(texts, t => t.Text == "P1" && t.Visible);
            Assert.Contains(texts, t => t.Text == "Score 0" && t.Visible);
            GUIText fuel = texts.Single(t => t.Text.StartsWith("Fuel "));
            Assert.Equal("Fuel 1000", fuel.Text);
            // The fuel text starts light green and turns red when fuel is low. 99.5 shows as 99,
            // so the figure is cut rather than rounded to 100.
            Assert.Equal(Color.LightGreen, ((GUITextStyle)fuel.Style).TextColor[CustomColor.Default]);

            Host.Lander(0).Components.FindComponent<MovementComponent>().Fuel = 99.5f;
            game.Step(0.2f);
            Assert.Equal("Fuel 99", fuel.Text);
            Assert.Equal(Color.Red, ((GUITextStyle)fuel.Style).TextColor[CustomColor.Default]);

            // Unregistering the panel's owner removes its texts from the view.
            TorqueObjectDatabase.Instance.Unregister(game.GetPlayerDataComponent(0).Owner);
            Assert.DoesNotContain(Host.Texts(), t => t.Text == "P1" || t == fuel);
        }

        [Fact]
        public void PauseFreezesAndResumesOrLeavesForTheChooser()
        {
            Game game = Host.StartLevel();
            T2DSceneObject lander = Host.Lander(0);
            lander.Physics.Velocity = new Vector2(1f, 2f);

            game.Press(Keys.Escape);
            Assert.Equal(Game.GameStates.Paused, game.GameState);
            // The pause menu moves to layer 0, and the lander's position stays put across half a
            // second of frames.
            Assert.Equal(0, Host.Named("Pause").Layer);
            Vector2 frozen = lander.Position;
            game.Step(0.5f);
            Assert.Equal(frozen, lander.Position);

            game.Press(Keys.A);
            Assert.Equal(Game.GameStates.Running, game.GameState);
            Assert.Equal(31, Host.Named("Pause").Layer);
            // Resuming keeps the velocity set before the pause.
            Assert.Equal(new Vector2(1f, 2f), lander.Physics.Velocity);

            GUISceneview level = GUICanvas.Instance.FindObject<GUISceneview>(true);
            // Start pauses again, and B from the pause menu leaves for the chooser, clearing the
            // level's view.
            game.Press(0, GamePadActions.Start);
            game.Press(0, GamePadActions.B);
            Assert.Equal(Game.GameStates.LevelChoose, game.GameState);
            Assert.Empty(level.Children);
        }

        [Fact]
        public void UnpluggedPadPausesUntilPluggedBack()
        {
            Game game = Host.StartLevel();
            // A disconnected pad pauses the game with a reconnect message, and restoring a
            // default, connected state resumes play.
            GamePad.SetState(PlayerIndex.One, new GamePadState { IsConnected = false });
            game.Tick();
            Assert.Equal(Game.GameStates.Paused, game.GameState);
            Assert.Contains(Host.Texts(), t => t.Text == "Reconnect Controller" && t.Visible);

            game.Step(0.5f);
            GamePad.SetState(PlayerIndex.One, new GamePadState());
            game.Tick();
            Assert.Equal(Game.GameStates.Running, game.GameState);
            Assert.DoesNotContain(Host.Texts(), t => t.Text == "Reconnect Controller" && t.Visible);
        }
    }
}
