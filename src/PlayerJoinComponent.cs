/*
 * Runs one player slot's join screen. Registration binds that slot's gamepad and the shared
 * keyboard to the handlers below, adds the component to the tick callbacks, creates a yellow label
 * near the owner's top-left corner and hands the component to Game by slot index. Each handler
 * fires when a button is released: A joins the slot and shows the player's name, B leaves through
 * DeactivatePlayer, Start moves to level choice once this slot has a name, Back returns to the
 * difficulty state, and X opens the marketplace in trial mode. Unregistering drops the slot's
 * input map and detaches the label.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;

using GarageGames.Torque.Core;
using GarageGames.Torque.XNA;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace RaceToLand
{
    [TorqueXmlSchemaType]
    public class PlayerJoinComponent : TorqueComponent, ITickObject
    {
        #region Properties

        public T2DSceneObject SceneObject
        {
            get { return Owner as T2DSceneObject; }
        }

        /// <summary>
        /// Slot number that selects the gamepad name ("gamepad0", "gamepad1", ...), the
        /// PlayerManager entry and the Game slot; it must be set before registration, because
        /// _OnRegister reads it for all three.
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue = "0")]
        public int PlayerIndex
        {
            get { return _playerIndex; }
            set { _playerIndex = value; }
        }

        #endregion

        #region ITickObject Members

        /// <summary>
        /// Process a time step for this component.
        /// </summary>
        /// <param name="move">Server time movement (1.0f/TickSec).</param>
        /// <param name="dt">Client specific time elapsed.</param>
        public virtual void ProcessTick(Move move, float dt) { }

        /// <summary>
        /// Interpolate the state of this component towards the current server state.
        /// </summary>
        /// <param name="k">Interpolation factor (based on client-side movement).</param>
        public virtual void InterpolateTick(float k) { }

        #endregion

        #region Component Overloads

        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
        }

        /// <summary>
        /// Leaves the slot only when the label shows exactly the given name. On a match it tells
        /// Game to deactivate this slot index, blanks the label and returns true; otherwise it
        /// changes nothing and returns false. An empty label matches an empty name.
        /// </summary>
        public bool DeactivatePlayer(string playerName)
        {
            bool success = false;
            if (_text.Text == playerName)
            {
                Game.Instance.ActivatePlayer(_playerIndex, false);
                _text.Text = "";
                success = true;
            }
            return success;
        }

        #endregion

        #region Registration

        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner) || !(owner is T2DSceneObject))
                return false;

            // Builds this slot's input map and makes the owner the player's control object; a
            // device whose name InputManager cannot find is skipped.
            _SetupInputMap(SceneObject, _playerIndex, "gamepad" + _playerIndex, "keyboard");

            //use the tick callback system to have this get processed after the player control
            //component has done its thing.
            ProcessList.Instance.AddTickCallback(Owner, this);
            // Position minus half of Size is the owner's top-left corner in scene units: an owner
            // at (100, 80) of size (40, 20) gives (80, 70) before conversion to GUI coordinates.
            Vector2 pos = Game.Instance.ObjectToGUI(SceneObject.Position-SceneObject.Size/2);

            // The label is attached to this sceneview through its Folder below, and _OnUnregister
            // clears that Folder to remove it.
            GUISceneview sceneview = GUICanvas.Instance.FindObject<GUISceneview>(true);

            _style = new GUITextStyle();
            _style.FontType = "arial14";
            _style.TextColor[CustomColor.ColorBase] = Color.Yellow;
            // SizeToText lets the label start empty and later take the player's name without any
            // sizing code here.
            _style.SizeToText = true;

            _text = new GUIText();
            _text.Style = _style;
            _text.Text = "";
            // Offsets the label 30 GUI units right and down from the converted corner: a corner at
            // GUI (200, 150) puts the label at (230, 180).
            _text.Position = new Vector2(pos.X+30, pos.Y+30 );
            _text.Visible = true;
            _text.Folder = sceneview;


           

            // No other owner has access to the PlayerJoinComponent, so force the singleton.
            Game.Instance.SetPlayerJoinComponent(_playerIndex, this);

            return true;
        }

        /// <summary>
        /// Clears the Game slot and the player's InputMap so the bound handlers are no longer
        /// reached through this player; the player's ControlObject is left as it was.
        /// </summary>
        protected override void _OnUnregister()
        {
            base._OnUnregister();

            //Frequent leak point for singleton objects.
            //Clear the reference to this ComponentName object.
            Game.Instance.SetPlayerJoinComponent(_playerIndex, null);

            PlayerManager.Instance.GetPlayer(_playerIndex).InputMap = null;
            _text.Folder = null;
        }

        protected override void _RegisterInterfaces(TorqueObject owner)
        {
            base._RegisterInterfaces(owner);
        }

        #endregion

        #region InputEvents

        /// <summary>
        /// A val above zero counts as held. The join runs only when a held A is released, so
        /// holding the button joins once. Joining asks Game to activate this slot and copies Game's
        /// name for the slot into the label.
        /// </summary>
        private void _OnAButton(float val)
        {
            bool active = val > 0;

            //don't do both on the same press
            if (_lastAButtonActive && !active)
            {
                Game.Instance.ActivatePlayer(_playerIndex, true);
                _text.Text=Game.Instance.GetPlayerName(_playerIndex);
            }
            _lastAButtonActive = active;
        }

        private void _OnBButton(float val)
        {
            bool active = val > 0;

            //don't do both on the same press
            if (_lastBButtonActive && !active)
            {
                // Passing the label's own text makes the name check in DeactivatePlayer always
                // match, so each B release deactivates this slot and blanks the label, even when
                // nobody has joined.
                DeactivatePlayer(_text.Text);
            }
            _lastBButtonActive = active;
        }

        /// <summary>
        /// In trial mode, releasing X opens the marketplace for controller One unless the Guide is
        /// already showing. Any exception from the Guide is swallowed so the menu keeps running.
        /// The three handlers below repeat this for controllers Two to Four, each with its own
        /// entry in _lastXButtonActive.
        /// </summary>
        private void _OnXButtonPlayer1(float val)
        {
            bool active = val > 0;

            //don't do both on the same press
            if (_lastXButtonActive[0] && !active)
            {
                if (Guide.IsTrialMode)
                {
                    try
                    {
                        if (!Guide.IsVisible) Guide.ShowMarketplace(Microsoft.Xna.Framework.PlayerIndex.One);
                    }
                    catch { }
                }

            }
            _lastXButtonActive[0] = active;
        }

        private void _OnXButtonPlayer2(float val)
        {
            bool active = val > 0;

            //don't do both on the same press
            if (_lastXButtonActive[1] && !active)
            {
                if (Guide.IsTrialMode)
                {
                    try
                    {
                        if (!Guide.IsVisible) Guide.ShowMarketplace(Microsoft.Xna.Framework.PlayerIndex.Two);
                    }
                    catch { }
                }

            }
            _lastXButtonActive[1] = active;
        }

        private void _OnXButtonPlayer3(float val)
        {
            bool active = val > 0;

            //don't do both on the same press
            if (_lastXButtonActive[2] && !active)
            {
                if (Guide.IsTrialMode)
                {
                    try
                    {
                        if (!Guide.IsVisible) Guide.ShowMarketplace(Microsoft.Xna.Framework.PlayerIndex.Three);
                    }
                    catch { }
                }

            }
            _lastXButtonActive[2] = active;
        }

        private void _OnXButtonPlayer4(float val)
        {
            bool active = val > 0;

            //don't do both on the same press
            if (_lastXButtonActive[3] && !active)
            {
                if (Guide.IsTrialMode)
                {
                    try
                    {
                        if (!Guide.IsVisible) Guide.ShowMarketplace(Microsoft.Xna.Framework.PlayerIndex.Four);
                    }
                    catch { }
                }

            }
            _lastXButtonActive[3] = active;
        }

        /// <summary>
        /// Start advances to level choice only when Game already holds a non-empty name for this
        /// slot; with an empty name the release is ignored.
        /// </summary>
        private void _OnStartButton(float val)
        {
            bool active = val > 0;

            //don't do both on the same press
            if (_lastStartButtonActive && !active)
            {
                if(Game.Instance.GetPlayerName(_playerIndex).Length>0)
                Game.Instance.GameState = Game.GameStates.LevelChoose;
            }
            _lastStartButtonActive = active;
        }

        /// <summary>
        /// Back needs no joined player: any release switches Game to the difficulty state.
        /// </summary>
        private void _OnBackButton(float val)
        {
            bool active = val > 0;

            //don't do both on the same press
            if (_lastBackButtonActive && !active)
            {
                Game.Instance.GameState = Game.GameStates.Difficulty;
            }
            _lastBackButtonActive = active;
        }

        /// <summary>
        /// Replaces the player's whole InputMap rather than adding to it, so bindings made earlier
        /// for this slot are discarded. A device that FindDevice reports below zero gets no
        /// bindings; if neither device is found, the player gets an empty map.
        /// </summary>
        private void _SetupInputMap(TorqueObject player, int playerIndex, string gamePad, string keyboard)
        {
            PlayerManager.Instance.GetPlayer(playerIndex).ControlObject = player;

            InputMap inputMap = new InputMap();

            // GamePad support.
            int deviceNum = InputManager.Instance.FindDevice(gamePad);
            if (deviceNum >= 0)
            {
                inputMap.BindAction(deviceNum, (int)GamePadActions.A, new InputMap.ActionDelegate(_OnAButton));
                inputMap.BindAction(deviceNum, (int)GamePadActions.B, new InputMap.ActionDelegate(_OnBButton));
                inputMap.BindAction(deviceNum, (int)GamePadActions.Start, new InputMap.ActionDelegate(_OnStartButton));
                inputMap.BindAction(deviceNum, (int)GamePadActions.Back, new InputMap.ActionDelegate(_OnBackButton));

                
                // X goes to a handler tied to the slot so the marketplace opens for that slot's
                // controller; slots outside 0 to 3 get no X binding.
                switch (playerIndex)
                {
                    case 0: inputMap.BindAction(deviceNum, (int)GamePadActions.X, new InputMap.ActionDelegate(_OnXButtonPlayer1)); break;
                    case 1: inputMap.BindAction(deviceNum, (int)GamePadActions.X, new InputMap.ActionDelegate(_OnXButtonPlayer2)); break;
                    case 2: inputMap.BindAction(deviceNum, (int)GamePadActions.X, new InputMap.ActionDelegate(_OnXButtonPlayer3)); break;
                    case 3: inputMap.BindAction(deviceNum, (int)GamePadActions.X, new InputMap.ActionDelegate(_OnXButtonPlayer4)); break;
                    default:
                        break;
                }
                
            }

            // Keyboard support.
            int deviceNum2 = InputManager.Instance.FindDevice(keyboard);
            // Every slot binds the same "keyboard" device to the same keys, with Enter acting as
            // Start and Escape as Back, so each slot's map holds these keyboard bindings.
            if (deviceNum2 >= 0)
            {
                inputMap.BindAction(deviceNum2, (int)Keys.A, new InputMap.ActionDelegate(_OnAButton));
                inputMap.BindAction(deviceNum2, (int)Keys.B, new InputMap.ActionDelegate(_OnBButton));
                inputMap.BindAction(deviceNum2, (int)Keys.Enter, new InputMap.ActionDelegate(_OnStartButton));
                inputMap.BindAction(deviceNum2, (int)Keys.Escape, new InputMap.ActionDelegate(_OnBackButton));

                
                 switch (playerIndex)
                    {
                        case 0: inputMap.BindAction(deviceNum2, (int)Keys.X, new InputMap.ActionDelegate(_OnXButtonPlayer1)); break;
                        case 1: inputMap.BindAction(deviceNum2, (int)Keys.X, new InputMap.ActionDelegate(_OnXButtonPlayer2)); break;
                        case 2: inputMap.BindAction(deviceNum2, (int)Keys.X, new InputMap.ActionDelegate(_OnXButtonPlayer3)); break;
                        case 3: inputMap.BindAction(deviceNum2, (int)Keys.X, new InputMap.ActionDelegate(_OnXButtonPlayer4)); break;
                        default:
                            break;
                    }
                }
                
            
            PlayerManager.Instance.GetPlayer(playerIndex).InputMap = inputMap;
        }

        #endregion

        #region Protected fields

        private int _playerIndex;
        /// <summary>
        /// Held state seen on the previous call for each button, compared with the current value to
        /// detect a release.
        /// </summary>
        private bool _lastAButtonActive;
        private bool _lastBButtonActive;
        private bool _lastStartButtonActive;
        private bool _lastBackButtonActive;
        /// <summary>
        /// Release-detection state for X, one entry per slot 0 to 3; each X handler reads and
        /// writes only its own entry.
        /// </summary>
        private bool[] _lastXButtonActive = new bool[4];

        private GUITextStyle _style;
        private GUIText _text;
        #endregion
    }
}
