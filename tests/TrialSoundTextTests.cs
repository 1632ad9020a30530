/*
 * Exercises trial nagging, the purchase and sign-in prompts, player naming from gamer sign-in, the
 * audio cues and Text2D label placement. Each test builds a Game through the Host helpers, drives
 * it with key presses, gamepad actions, ticks or timed steps, and then checks state, captions,
 * cues or GUI texts. Guide and SignedInGamer are set directly to stand for a purchase or a
 * sign-in.
 */
using System.Linq;
using GarageGames.Torque.Core;
using GarageGames.Torque.GUI;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RaceToLand.Tests
{
    public class TrialSoundTextTests
    {
        /// <summary>
        /// Caption shown when the marketplace is requested with no signed-in gamer; two tests check
        /// for it.
        /// </summary>
        private const string SignInCaption = "You must be signed in to live then press";

        [Fact]
        public void TrialNagsUntilBoughtAndMarketplaceNeedsASignedInGamer()
        {
            Game game = Host.StartLevel();
            game.Tick();
            Assert.Equal(0, Host.Named("Nag").Layer);
            // Buying takes effect on the next tick, which moves the nag from layer 0 to 31 and
            // leaves no visible text starting with "To purchase".
            Guide.Bought = true;
            game.Tick();
            Assert.Equal(31, Host.Named("Nag").Layer);
            Assert.DoesNotContain(Host.Texts(), t => t.Text.StartsWith("To purchase") && t.Visible);

            game = Host.AtPlayerJoin();
            // X before anyone has joined leaves the game in PlayerJoin.
            game.Press(Keys.X);
            Assert.Equal(Game.GameStates.PlayerJoin, game.GameState);
            game.Press(0, GamePadActions.A);
            game.Press(Keys.Enter);
            SignedInGamer.SignIn(PlayerIndex.One, "Ace");
            // With a signed-in gamer, X brings up the purchase caption; after sign-out, pad X
            // shows the sign-in caption and the game stays in trial mode.
            game.Press(Keys.X);
            Assert.Equal("To purchase and unlock more levels press", game.TrialNag.Caption);
            SignedInGamer.SignOut(PlayerIndex.One);
            game.Press(0, GamePadActions.X);
            Assert.Equal(SignInCaption, game.TrialNag.Caption);
            Assert.True(Guide.IsTrialMode);
        }

        [Fact]
        public void PurchaseScreenAsksToSignInThenSavesAndExits()
        {
            Game game = Host.AtInstructions();
            game.Press(0, GamePadActions.B);
            // Pad 3 presses X with nobody signed in, so the sign-in caption appears; the game
            // exits only once Enter is pressed.
            game.Press(3, GamePadActions.X);
            Assert.Equal(SignInCaption, game.TrialNag.Caption);
            Assert.False(game.IsExiting);
            game.Press(Keys.Enter);
            Assert.True(game.IsExiting);
        }

        [Fact]
        public void SignInRenamesThePlayerInPlayAndDropsTheSlotInJoin()
        {
            Game game = Host.StartLevel();
            // Sign-in renames player 0 at once, but the name text appears only after the next
            // step; sign-out restores P1 in the name and the player data component.
            game.Step(0.2f);
            SignedInGamer.SignIn(PlayerIndex.One, "Ace");
            Assert.Equal("Ace", game.GetPlayerName(0));
            game.Step(0.2f);
            Assert.Contains(Host.Texts(), t => t.Text == "Ace");
            SignedInGamer.SignOut(PlayerIndex.One);
            Assert.Equal("P1", game.GetPlayerName(0));
            Assert.Equal("P1", game.GetPlayerDataComponent(0).PlayerName);

            game = Host.AtPlayerJoin();
            game.Press(0, GamePadActions.A);
            // In join, signing in on a slot that pressed A clears its name and its P1 text; a
            // second A takes the gamer name, and sign-out empties it again.
            SignedInGamer.SignIn(PlayerIndex.One, "Ace");
            Assert.Equal("", game.GetPlayerName(0));
            Assert.DoesNotContain(Host.Texts(), t => t.Text == "P1");
            game.Press(0, GamePadActions.A);
            Assert.Equal("Ace", game.GetPlayerName(0));
            SignedInGamer.SignOut(PlayerIndex.One);
            Assert.Equal("", game.GetPlayerName(0));
        }

        [Fact]
        public void MusicLoopsAndRocketBlastPlaysWhileThrustingUntilTheLevelEnds()
        {
            Game game = Host.Start();
            Microsoft.Xna.Framework.Audio.Cue music = game.Cue("_backgroundMusicCue");
            Assert.True(music.IsPlaying);
            // Stopping the cue makes the next tick start a new cue instance, so the music keeps
            // looping.
            music.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
            game.Tick();
            Assert.NotSame(music, game.Cue("_backgroundMusicCue"));
            Assert.True(game.Playing("_backgroundMusicCue"));

            game = Host.StartLevel();
            Assert.False(game.Playing("_rocketBlast"));
            game.Hold(Keys.Up, 0.5f);
            Assert.True(game.Playing("_rocketBlast"));
            // With no fuel left the level ends within 0.3 seconds, and the rocket blast stops with
            // it.
            Host.Lander(0).Components.FindComponent<MovementComponent>().Fuel = 0;
            game.Step(0.3f);
            Assert.Equal(Game.GameStates.GameOver, game.GameState);
            Assert.False(game.Playing("_rocketBlast"));
        }

        [Fact]
        public void Text2DShowsItsTextCentredOnItsOwner()
        {
            Game game = Host.AtInstructions();
            Text2DComponent label = new Text2DComponent { Text = "Hello" };
            Host.Add(new T2DSceneObject { Position = new Vector2(10, 0), Size = new Vector2(4, 4) }, label);

            GUIText text = Host.Texts().Single();
            Assert.Equal("Hello", text.Text);
            // Half the text size is subtracted from (480, 300): 27.5 across for "Hello", 11 for
            // "Hi" and 11 down, so changing the text recentres it.
            Assert.Equal(new Vector2(480 - 27.5f, 300 - 11), text.Position);
            label.Text = "Hi";
            Assert.Equal(new Vector2(480 - 11, 300 - 11), text.Position);
            Assert.Same(GUICanvas.Instance.FindObject<GUISceneview>(true), text.Folder);

            // Unregistering the owner removes its text from the GUI.
            TorqueObjectDatabase.Instance.Unregister(label.Owner);
            Assert.Empty(Host.Texts());
        }
    }
}
