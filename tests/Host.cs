/*
 * Drives the game for the tests. It builds a fresh Game and resets the static input, purchase and
 * sign-in state the game reads. It fills the scene loader's SceneContent table with actions that
 * register each scene's objects in TorqueObjectDatabase.Instance. Input helpers advance the game
 * by whole Tick calls at 60 per second, so every press and hold takes a fixed number of frames.
 * Navigation helpers chain from Start through AtInstructions and AtPlayerJoin to StartLevel, each
 * building on the last, and lookup helpers search the shared database and GUI canvas. Because this
 * state is static and shared, the assembly turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GarageGames.Torque.Core;
using GarageGames.Torque.GUI;
using GarageGames.Torque.Materials;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using RaceToLand;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RaceToLand.Tests
{
    /// <summary>
    /// The host's part: makes the game as Main does, supplies what each scene would hold, and
    /// presses the stand-in pads and keyboard.
    /// </summary>
    internal static class Host
    {
        public const string Instructions = @"data\levels\levelInstructions.txscene";
        public const string Difficulty = @"data\levels\levelDifficulty.txscene";
        public const string PlayerJoin = @"data\levels\levelPlayerJoin.txscene";
        public const string Chooser = @"data\levels\levelChooser.txscene";
        public const string Statistics = @"data\levels\levelStatistics.txscene";
        public const string HighScores = @"data\levels\levelHighScores.txscene";
        public const string Purchase = @"data\levels\levelTrialPurchase.txscene";

        /// <summary>
        /// The saved score files in the storage containers beside the test program.
        /// </summary>
        public static IEnumerable<string> SaveFiles()
        {
            // Searches every folder below Storage for the file name; when Storage does not exist
            // yet, an empty array is returned, since GetFiles would throw.
            string storage = Path.Combine(AppContext.BaseDirectory, "Storage");
            return Directory.Exists(storage) ? Directory.GetFiles(storage, "HighScoreData.sav", SearchOption.AllDirectories) : new string[0];
        }

        public static Game Start(bool clearSaves = true)
        {
            // Resets global state a previous test may have left: trial mode, sign-in, held keys
            // and all four pads. A default GamePadState counts as a connected pad with nothing
            // pressed, which the unplugged-pad test relies on when it restores one.
            Guide.Bought = false;
            SignedInGamer.Reset();
            Keyboard.KeysDown.Clear();
            for (int i = 0; i < 4; i++)
            {
                GamePad.SetState((PlayerIndex)i, new GamePadState());
            }
            // Passing false keeps the file written by an earlier game in the same test, so the
            // save tests can read scores back.
            if (clearSaves)
            {
                foreach (string file in SaveFiles())
                {
                    File.Delete(file);
                }
            }

            Game game = new Game();
            // Stores the new game in Game's private static _myGame field, replacing whatever
            // instance the previous test left there.
            typeof(Game).GetField("_myGame", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, game);
            Dictionary<string, Action> scenes = game.SceneLoader.SceneContent;
            scenes[Instructions] = () => Add(new T2DSceneObject(), new InstructionsComponent());
            scenes[Difficulty] = () => Add(new T2DSceneObject(), new DifficultyComponent());
            scenes[PlayerJoin] = () =>
            {
                for (int i = 0; i < 4; i++)
                {
                    Add(new T2DSceneObject(), new PlayerJoinComponent { PlayerIndex = i });
                }
            };
            scenes[Chooser] = LevelChooser;
            // ToString("00") pads the number, so level 3 maps to data\levels\level03.txscene; all
            // sixteen levels share the Level layout.
            for (int level = 1; level <= 16; level++)
            {
                scenes[@"data\levels\level" + level.ToString("00") + ".txscene"] = Level;
            }
            scenes[Statistics] = () =>
            {
                for (int i = 0; i < 4; i++)
                {
                    // Rows are 5 units apart, and row i gets place number i + 1 and the text
                    // "Place 1" to "Place 4". The statistics texts in ResultsTests start with
                    // these.
                    Add(new T2DSceneObject { Position = new Vector2(0, i * 5) }, new PlayerStatisticComponent { PositionNumber = i + 1, PositionText = "Place " + (i + 1), PlayerIndex = i });
                }
            };
            scenes[HighScores] = () => Add(new T2DSceneObject { Size = new Vector2(80, 60) }, new HighscoreListComponent());
            scenes[Purchase] = () => Add(new T2DSceneObject(), new TrialNagComponent { ImplementInput = true });
            game.Tick();
            return game;
        }

        private static void LevelChooser()
        {
            for (int level = 1; level <= 16; level++)
            {
                TorqueObjectDatabase.Instance.Register(new RenderMaterial { Name = "level" + level.ToString("00") + "Material" });
            }
            // TrialLevelOnly starts on layer 31; MenuTests expects it on layer 0 while a level
            // outside the trial is picked, and back on 31 afterwards.
            Add(new T2DSceneObject { Layer = 31 }, new TrialLevelOnlyComponent());
            Add(new T2DSceneObject(), new TrialNagComponent());
            Add(new T2DStaticSprite { Size = new Vector2(40, 30) }, new LevelChooserComponent());
        }

        private static void Level()
        {
            TorqueObjectDatabase db = TorqueObjectDatabase.Instance;
            // The template carries movement and collision components plus one mounted animated
            // sprite, which PlayTests reads through the lander's mounted objects. IsTemplate keeps
            // it out of Lander below, which skips templates.
            T2DSceneObject lander = new T2DSceneObject { Name = "LanderTemplate", IsTemplate = true, Size = new Vector2(2, 2), ObjectType = db.GetObjectType("Lander") };
            lander.Components.AddComponent(new MovementComponent());
            lander.Components.AddComponent(new LanderCollisionComponent());
            new T2DAnimatedSprite().Mount(lander);
            db.Register(lander);
            db.Register(new T2DSceneObject { Name = "ExplosionTemplate", IsTemplate = true, ObjectType = db.GetObjectType("Explosion") });

            // The pad is 10 wide and centred at x 0, y 30; the tests' gentle landings on it, with
            // PadValue 20, score 40.
            Add(new T2DSceneObject { Name = "Pad", Position = new Vector2(0, 30), Size = new Vector2(10, 2), ObjectType = db.GetObjectType("LandingBlock") }, new LandingPadComponent { PadValue = 20 });
            // Ground, 100 wide at y 36, is what the tests collide with to crash a lander.
            Add(new T2DSceneObject { Name = "Ground", Position = new Vector2(0, 36), Size = new Vector2(100, 4), ObjectType = db.GetObjectType("Planet") });
            for (int i = 0; i < 4; i++)
            {
                // Four score panels sit 25 apart along the top, at x -40, -15, 10 and 35.
                T2DSceneObject panel = new T2DSceneObject { Position = new Vector2(-40 + i * 25, -33), Size = new Vector2(20, 8) };
                new T2DAnimatedSprite().Mount(panel);
                Add(panel, new PlayerDataComponent { PlayerIndex = i });
            }
            Add(new T2DSceneObject { Name = "Pause", Layer = 31 }, new PauseMenuComponent());
            Add(new T2DSceneObject { Name = "GameOver", Layer = 31 }, new GameOverMenuComponent());
            Add(new T2DSceneObject { Name = "Nag" }, new TrialNagComponent());
        }

        public static T2DSceneObject Add(T2DSceneObject obj, params TorqueComponent[] components)
        {
            foreach (TorqueComponent component in components)
            {
                obj.Components.AddComponent(component);
            }
            TorqueObjectDatabase.Instance.Register(obj);
            return obj;
        }

        public static void Step(this Game game, float seconds)
        {
            // Advances 60 frames per simulated second, rounded: 3.1 seconds gives 186 ticks and
            // 0.3 seconds gives 18.
            for (int i = 0; i < Math.Round(seconds * 60); i++)
            {
                game.Tick();
            }
        }

        /// <summary>
        /// Holds the key for one frame and lets it go the next.
        /// </summary>
        public static void Press(this Game game, Keys key)
        {
            Keyboard.KeysDown.Add(key);
            game.Tick();
            Keyboard.KeysDown.Remove(key);
            game.Tick();
        }

        public static void Press(this Game game, int pad, GamePadActions button)
        {
            // The second tick sends the release, which MenuTests shows some screens wait for
            // before acting; the pad is reset to a default, connected state.
            GamePad.SetState((PlayerIndex)pad, new GamePadState { Buttons = (int)button });
            game.Tick();
            GamePad.SetState((PlayerIndex)pad, new GamePadState());
            game.Tick();
        }

        /// <summary>
        /// Holds the key down for the given time, then lets it go.
        /// </summary>
        public static void Hold(this Game game, Keys key, float seconds)
        {
            // Unlike Press, no tick follows the release, so the key-up is only seen on the next
            // tick the test runs.
            Keyboard.KeysDown.Add(key);
            game.Step(seconds);
            Keyboard.KeysDown.Remove(key);
        }

        public static Game AtInstructions(bool clearSaves = true)
        {
            Game game = Start(clearSaves);
            game.Step(3.1f);
            return game;
        }

        /// <summary>
        /// Past the splash, pad 1 on the instructions and the difficulty on the keyboard.
        /// </summary>
        public static Game AtPlayerJoin(Keys difficulty = Keys.Y)
        {
            Game game = AtInstructions();
            game.Press(0, GamePadActions.A);
            game.Press(difficulty);
            return game;
        }

        /// <summary>
        /// From the start to a running level: the given pads join, then Enter on the chooser.
        /// </summary>
        public static Game StartLevel(Keys difficulty = Keys.Y, int players = 1)
        {
            Game game = AtPlayerJoin(difficulty);
            for (int i = 0; i < players; i++)
            {
                game.Press(i, GamePadActions.A);
            }
            // The first Enter leaves player join for the chooser, and the second starts level 1,
            // where the chooser begins.
            game.Press(Keys.Enter);
            game.Press(Keys.Enter);
            Assert.Equal(Game.GameStates.Running, game.GameState);
            return game;
        }

        public static T2DSceneObject Lander(int player)
        {
            // Templates are skipped because LanderTemplate carries a MovementComponent too.
            // Objects without one give a null PlayerNumber and never match, and the result is null
            // when that player has no lander.
            return TorqueObjectDatabase.Instance.Objects.OfType<T2DSceneObject>()
                .FirstOrDefault(o => !o.IsTemplate && o.Components.FindComponent<MovementComponent>()?.PlayerNumber == player);
        }

        public static T Find<T>() where T : TorqueComponent
        {
            return TorqueObjectDatabase.Instance.Objects.Select(o => o.Components.FindComponent<T>()).FirstOrDefault(c => c != null);
        }

        public static T2DSceneObject Named(string name)
        {
            return TorqueObjectDatabase.Instance.FindObject<T2DSceneObject>(name);
        }

        public static void Collide(T2DSceneObject lander, T2DSceneObject other)
        {
            // Calls the collision handler directly with a null third argument and empty ref slots.
            // The test then sets position, rotation and velocity exactly instead of flying into
            // the object.
            T2DResolveCollisionDelegate resolve = null;
            T2DCollisionMaterial material = null;
            LanderCollisionComponent.LanderCollisionMethod(lander, other, null, ref resolve, ref material);
        }

        /// <summary>
        /// Every text shown in the current scene view, panels included.
        /// </summary>
        public static List<GUIText> Texts()
        {
            List<GUIText> texts = new List<GUIText>();
            // Starts at the scene view on the canvas; the depth-first walk adds a parent before
            // its children, which fixes the order ResultsTests compares.
            Collect(GUICanvas.Instance.FindObject<GUISceneview>(true), texts);
            return texts;
        }

        private static void Collect(GUIControl control, List<GUIText> texts)
        {
            if (control is GUIText text)
            {
                texts.Add(text);
            }
            foreach (GUIControl child in control.Children)
            {
                Collect(child, texts);
            }
        }

        /// <summary>
        /// The cue that the game keeps in the named field, e.g. "_tadaCue".
        /// </summary>
        public static Cue Cue(this Game game, string field)
        {
            return (Cue)typeof(Game).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        }

        public static bool Playing(this Game game, string field)
        {
            return game.Cue(field)?.IsPlaying == true;
        }
    }
}
