/*
 * Shows one results line per player slot, built from PositionText, PlayerName and Points and
 * placed at the owner's left edge, and binds that slot's A and B to leave the results: A switches
 * Game to Running, and B first steps CurrentLevel back by one. Setting PlayerName or Points
 * rebuilds the line only once registration has created the label, so values set earlier appear
 * when _OnRegister calls _UpdateText. Registration also makes the owner the player's control
 * object and hands the component to Game by slot; unregistering undoes these.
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
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace RaceToLand
{
    [TorqueXmlSchemaType]
    public class PlayerStatisticComponent : TorqueComponent, ITickObject
    {
        #region Properties

        public T2DSceneObject SceneObject
        {
            get { return Owner as T2DSceneObject; }
        }

        /// <summary>
        /// When this equals 99, _UpdateText leaves the label untouched, so it keeps its previous
        /// text and position.
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue = "1")]
        public int PositionNumber
        {
            get { return _positionNumber; }
            set { _positionNumber = value; }
        }

        [TorqueXmlSchemaType(DefaultValue = "1st Place")]
        public string PositionText
        {
            get { return _positionText; }
            set { _positionText = value; }
        }

        [TorqueXmlSchemaType(DefaultValue = "0")]
        public int PlayerIndex
        {
            get { return _playerIndex; }
            set { _playerIndex = value; }
        }

        [TorqueXmlSchemaType(DefaultValue = "")]
        public string PlayerName
        {
            get { return _playerName; }
            set { _playerName = value; _UpdateText(); }
        }
        
        [TorqueXmlSchemaType(DefaultValue = "0")]
        public int Points
        {
            get { return _points; }
            set { _points = value; _UpdateText(); }
        }

        /// <summary>
        /// Write-only. It hides or shows the label and the owner together and skips whichever is
        /// not present yet, so it can be called before registration.
        /// </summary>
        public bool Visible
        {
            set
            {
                if (_text != null)
                    _text.Visible = value;

                if (SceneObject != null)
                    SceneObject.Visible = value;
            }
        }
        #endregion

        #region InputEvents

        /// <summary>
        /// Fires on release of a held A, so holding the button switches state once.
        /// </summary>
        private void _OnAButton(float val)
        {
            bool active = val > 0;

            //don't do both on the same press
            if (_lastAButtonActive && !active)
            {
                Game.Instance.GameState = Game.GameStates.Running;
            }
            _lastAButtonActive = active;
        }

        private void _OnBButton(float val)
        {
            bool active = val > 0;

            //don't do both on the same press
            if (_lastBButtonActive && !active)
            {
                // CurrentLevel is lowered before the state change, so any code the GameState
                // setter runs already sees the lowered value.
                Game.Instance.CurrentLevel -=1;
                Game.Instance.GameState = Game.GameStates.Running;
            }
            _lastBButtonActive = active;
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

            // The cast throws InvalidCastException if obj is not a PlayerStatisticComponent.
            // PlayerName and Points go through their setters, which on an unregistered copy only
            // store the values.
            PlayerStatisticComponent statisticObj = (PlayerStatisticComponent)obj;
            statisticObj.PositionNumber = PositionNumber;
            statisticObj.PositionText = PositionText;
            statisticObj.PlayerIndex = PlayerIndex;
            statisticObj.PlayerName = PlayerName;
            statisticObj.Points = Points;
        }

        /// <summary>
        /// Places the label with its left edge at the owner's left edge and its vertical middle at
        /// the owner's centre. An owner at (100, 50) of width 40 gives the scene point (80, 50),
        /// which is converted to GUI coordinates, and a 30-unit-tall label then sits 15 above that
        /// point's Y. Text is set before Position because the offset uses the label's new Size.
        /// </summary>
        protected void _UpdateText()
        {
            if (_text != null && _positionNumber!=99)
            {
                Vector2 pos = SceneObject.Position;
                pos.X -= SceneObject.Size.X / 2;
                pos = Game.Instance.ObjectToGUI(pos);
                // Text reads like "1st Place : Name - Points: 3"; it refreshes at registration and
                // when PlayerName or Points is set, not when PositionText changes.
                _text.Text = PositionText + " : " + PlayerName + " - Points: " + Points.ToString();
                
                _text.Position = new Vector2(pos.X, pos.Y - _text.Size.Y / 2);
            }
        }

        #endregion

        #region Registration

        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner) || !(owner is T2DSceneObject))
                return false;

            GUISceneview sceneview = GUICanvas.Instance.FindObject<GUISceneview>(true);

            _style = new GUITextStyle();
            _style.FontType = "arial22";
            _style.TextColor[CustomColor.ColorBase] = Color.Yellow;
            _style.SizeToText = true;

            _text = new GUIText();
            _text.Style = _style;
            _text.Visible = true;
            _text.Folder = sceneview;
            // The label exists by this point, so a name and points loaded with the object show at
            // once.
            _UpdateText();

            _SetupInputMap(SceneObject, _playerIndex, "gamepad" + _playerIndex.ToString(), "keyboard");

            // No other owner has access to the PlayerStatisticComponent, so force the singleton.
            Game.Instance.SetPlayerStatisticComponent(_playerIndex, this);

            return true;
        }

        protected override void _OnUnregister()
        {
            //Frequent leak point for singleton objects.
            //Clear the reference to this ComponentName object.
            Game.Instance.SetPlayerStatisticComponent(_playerIndex, null);
            // Clears the ControlObject as well as the InputMap, undoing both things _SetupInputMap
            // set.
            PlayerManager.Instance.GetPlayer(_playerIndex).InputMap = null;
            PlayerManager.Instance.GetPlayer(_playerIndex).ControlObject = null;
            _text.Folder = null;

            base._OnUnregister();
        }

        protected override void _RegisterInterfaces(TorqueObject owner)
        {
            base._RegisterInterfaces(owner);
        }

        /// <summary>
        /// Builds a fresh map with only A and B on this slot's gamepad and on the shared keyboard,
        /// then replaces the player's map with it, so any join-screen bindings for this slot are
        /// dropped.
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
            }

            // Keyboard support.
            deviceNum = InputManager.Instance.FindDevice(keyboard);
            if (deviceNum >= 0)
            {
                inputMap.BindAction(deviceNum, (int)Keys.A, new InputMap.ActionDelegate(_OnAButton));
                inputMap.BindAction(deviceNum, (int)Keys.B, new InputMap.ActionDelegate(_OnBButton));
            }
            PlayerManager.Instance.GetPlayer(playerIndex).InputMap = inputMap;
        }

        #endregion

        #region Protected fields

        /// <summary>
        /// Starts at 1 rather than 99, so a component whose PositionNumber is never set still
        /// updates its line.
        /// </summary>
        private int _positionNumber = 1;
        private string _positionText;
        private int _playerIndex;
        private string _playerName;
        private int _points = 0;

        private GUITextStyle _style;
        private GUIText _text;
        private bool _lastAButtonActive;
        private bool _lastBButtonActive;

        #endregion
    }
}
