/*
 * Builds an on-screen high score table and waits for a button press to leave it. On registration
 * it reads Game.Instance.HighScores and creates three GUI texts for each entry (level, name and
 * score), set out in three columns below the owner's top-left corner. It also installs an input
 * map for four players that routes A and B to two handlers. Both handlers act when the button is
 * released: A sets the game state to Running, and B first lowers CurrentLevel by one.
 * Unregistering clears all four players' input maps and detaches every text from the GUI.
 */
using GarageGames.Torque.Core;
using GarageGames.Torque.GUI;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using GarageGames.Torque.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using System.Collections.Generic;

namespace RaceToLand
{
    /// <summary>
    /// A scene object that displays the high scores
    /// </summary>
    [TorqueXmlSchemaType]
    public class HighscoreListComponent : TorqueComponent, ITickObject
    {
        private const int GamePadButtonA = (int)GamePadActions.A;
        private const int GamePadButtonB = (int)GamePadActions.B;

        /// <summary>
        /// Last seen pressed state of each button, kept so that the handlers react only when the
        /// button is released.
        /// </summary>
        private bool _lastAButtonActive = false;
        private bool _lastBButtonActive = false;
        /// <summary>
        /// Parallel arrays with one slot per high score entry. They stay null when the list is
        /// empty, and _OnUnregister checks for that.
        /// </summary>
        GUITextStyle[] _styles;
        GUIText[] _levels;
        GUIText[] _names;
        GUIText[] _scores;

        /// <summary>
        /// Get the scene object this component is owned by
        /// </summary>
        public T2DSceneObject SceneObject
        {
            get { return Owner as T2DSceneObject; }
        }


        public virtual void ProcessTick(Move move, float dt)
        {
        }

        public virtual void InterpolateTick(float k)
        {
        }

        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
        }

        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
                return false;

            if (!(owner is T2DSceneObject))
                return false;
            
            List<Highscore> highScores = Game.Instance.HighScores;
            // With no entries no GUI is created, but the input maps below are still set up, so A
            // and B still work.
            if (highScores.Count > 0)
            {
                _styles = new GUITextStyle[highScores.Count];
                _levels = new GUIText[highScores.Count];
                _names = new GUIText[highScores.Count];
                _scores = new GUIText[highScores.Count];
                GUISceneview gui = GUICanvas.Instance.FindObject<GUISceneview>(true);
                // All three columns start from the owner's top-left corner in GUI coordinates. The
                // name column is then shifted 150 to the right and the score column 400.
                Vector2 pos = Game.Instance.ObjectToGUI(SceneObject.Position - SceneObject.Size / 2f);
                Vector2 pos2 = Game.Instance.ObjectToGUI(SceneObject.Position - SceneObject.Size / 2f);
                Vector2 pos3 = Game.Instance.ObjectToGUI(SceneObject.Position - SceneObject.Size / 2f);
                pos2.X += 150f;
                pos3.X += 400f;
                for (int i = 0; i < highScores.Count; i++)
                {
                    // Each row gets its own style, which that row's three texts share.
                    _styles[i] = new GUITextStyle();
                    _styles[i].FontType = "arial18";
                    _styles[i].TextColor[CustomColor.Default] = Color.Yellow;
                    _styles[i].SizeToText = true;

                    _levels[i] = new GUIText();
                    _levels[i].Style = _styles[i];
                    _levels[i].Text = "Level " + highScores[i].Level;
                    _levels[i].Position = pos;
                    _levels[i].Visible = true;
                    _levels[i].Folder = gui;

                    _names[i] = new GUIText();
                    _names[i].Style = _styles[i];
                    _names[i].Text = highScores[i].Name;
                    _names[i].Position = pos2;
                    _names[i].Visible = true;
                    _names[i].Folder = gui;

                    _scores[i] = new GUIText();
                    _scores[i].Style = _styles[i];
                    _scores[i].Text = highScores[i].Score.ToString();
                    _scores[i].Position = pos3;
                    _scores[i].Visible = true;
                    _scores[i].Folder = gui;
                    // Rows are 30 apart, so entry i sits 30*i below the corner; the third entry (i
                    // = 2) is at +60.
                    pos.Y += 30f;
                    pos2.Y += 30f;
                    pos3.Y += 30f;
                }
            }
            // Player 0 also gets the owner as its control object. Every player binds gamepad i and
            // the same keyboard device.
            for (int i = 0; i < 4; i++)
                _SetupInputMap(SceneObject, i, "gamepad" + i, "keyboard");
            return true;
        }


        protected override void _OnUnregister()
        {
            // Removes the maps for all four players, so the handlers that _SetupInputMap bound are
            // no longer reached through them.
            for (int i = 0; i < 4; i++)
            {
                PlayerManager.Instance.GetPlayer(i).InputMap = null;
            }
            // _names and _scores are created together with _levels, so checking _levels alone
            // covers all three.
            for (int i = 0; _levels != null && i < _levels.Length; i++)
            {
                _levels[i].Folder = null;
                _names[i].Folder = null;
                _scores[i].Folder = null;
            }

            base._OnUnregister();
        }

        protected override void _RegisterInterfaces(TorqueObject owner)
        {
            base._RegisterInterfaces(owner);
        }

        /// <summary>
        /// Fires on the change from pressed (val &gt; 0) to released. Holding the button does
        /// nothing until it is let go.
        /// </summary>
        private void _OnAButton(float val)
        {
            bool active = (val > 0.0f);

            if (_lastAButtonActive && !active)
            {
                Game.Instance.GameState = Game.GameStates.Running;
            }

            _lastAButtonActive = active;
        }

        private void _OnBButton(float val)
        {
            bool active = (val > 0.0f);

            if (_lastBButtonActive && !active)
            {
                // CurrentLevel is decremented before switching to Running, so B resumes with a
                // level one lower than A would.
                Game.Instance.CurrentLevel--;
                Game.Instance.GameState = Game.GameStates.Running;
            }

            _lastBButtonActive = active;
        }


        private void _SetupInputMap(TorqueObject player, int playerIndex, string gamePad, string keyboard)
        {
            if (playerIndex == 0) PlayerManager.Instance.GetPlayer(playerIndex).ControlObject = player;

            InputMap inputMap = new InputMap();

            // When the named device is not found, FindDevice gives a negative value and that
            // device's bindings are skipped. The map can therefore end up with no bindings at all.
            int gamePadDevice = InputManager.Instance.FindDevice(gamePad);
            if (gamePadDevice >= 0)
            {
                inputMap.BindAction(gamePadDevice, GamePadButtonA, new InputMap.ActionDelegate(_OnAButton));
                inputMap.BindAction(gamePadDevice, GamePadButtonB, new InputMap.ActionDelegate(_OnBButton));
            }

            int keysDevice = InputManager.Instance.FindDevice(keyboard);
            if (keysDevice >= 0)
            {
                inputMap.BindAction(keysDevice, (int)Keys.A, new InputMap.ActionDelegate(_OnAButton));
                inputMap.BindAction(keysDevice, (int)Keys.B, new InputMap.ActionDelegate(_OnBButton));
            }

            PlayerManager.Instance.GetPlayer(playerIndex).InputMap = inputMap;
        }
    }
}
