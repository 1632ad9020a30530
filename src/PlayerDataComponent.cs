/*
 * Maintains a per-player panel: a background bitmap covering the owner's screen rectangle, with
 * three text lines stacked inside for name, score and fuel. _OnRegister builds the panel hidden,
 * registers this component with Game under PlayerIndex and asks for ticks. Score, PlayerName,
 * MovementComponent and Visible are set from outside. Every 0.1 seconds ProcessTick rewrites the
 * three lines, reading fuel through the float interface named Fuel, which is fetched when
 * MovementComponent is set. The fuel line turns red below 100.
 */
using System;
using System.Collections.Generic;
using GarageGames.Torque.Core;
using GarageGames.Torque.GUI;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RaceToLand
{
    [TorqueXmlSchemaType]
    public class PlayerDataComponent : TorqueComponent, ITickObject
    {
        private int _playerIndex = 0;
        private string _playerName = "";
        private float _updateInterval = 0.1f;
        private float _currentTime = 0f;
        private int _score = 0;
        private MovementComponent _movementComponent = null;
        private ValueInterface<float> _fuel;
        /// <summary>
        /// Index 0 is the name line, 1 the score and 2 the fuel. _colors and _textValues give each
        /// line's starting colour and placeholder text.
        /// </summary>
        GUITextStyle[] _styles = new GUITextStyle[3];
        GUIText[] _texts = new GUIText[3];
        GUIBitmap _dataBackground = null;
        Color[] _colors = new Color[]
        {
            Color.Yellow, 
            Color.LightGreen, 
            Color.LightGreen, 
        };
        string[] _textValues = new string[]
        {
            "P",
            "Score",
            "Fuel"
        };
        private T2DAnimatedSprite _playerSymbol = null;

        /// <summary>
        /// Get the scene object this component is owned by
        /// </summary>
        public T2DSceneObject SceneObject
        {
            get { return Owner as T2DSceneObject; }
        }

        public T2DAnimatedSprite PlayerSymbol {
            get
            {
                // Only a found sprite is cached, so if none is mounted the search runs again on
                // every call.
                if (_playerSymbol == null)
                {
                    List<T2DSceneObject> mountedObjects = new List<T2DSceneObject>();
                    SceneObject.GetMountedObjects("", mountedObjects);
                    foreach (T2DSceneObject mountObject in mountedObjects)
                    {
                        // Compares the exact runtime type name, so subclasses are skipped. If
                        // several objects match, the last one wins.
                        if (mountObject.GetType().Name == "T2DAnimatedSprite")
                            _playerSymbol = mountObject as T2DAnimatedSprite;
                    }
                }
                return _playerSymbol;
            }
        }

        public MovementComponent MovementComponent
        {
            get { return _movementComponent; }
            set {
                _movementComponent = value;
                // The fuel interface is fetched here, and ProcessTick reads it only while
                // _movementComponent is non-null.
                if (_movementComponent != null)
                    _fuel = _movementComponent.SceneObject.Components.GetInterface<ValueInterface<float>>("float", "Fuel");
            }
        }

        public int PlayerIndex
        {
            get { return _playerIndex; }
            set { _playerIndex = value; }
        }

        /// <summary>
        /// Write-only. Hides or shows the owner, the panel and its texts together.
        /// </summary>
        public bool Visible
        {
            set
            {
                if (SceneObject != null)
                    SceneObject.Visible = value;
                if (_dataBackground != null)
                    _dataBackground.Visible = value;
                for (int i = 0; i < _texts.Length; i++)
                {
                    if (_texts[i] != null) _texts[i].Visible = value;
                }
            }
        }

        public int Score
        {
            get { return _score; }
            set { _score = value; }
        }

        public string PlayerName
        {
            get { return _playerName; }
            set { _playerName = value; }
        }

        public virtual void ProcessTick(Move move, float dt)
        {
            _currentTime += dt;

            // The check is strictly greater than the interval. The timer is reset to zero, so any
            // time past the interval is dropped, not carried over.
            if (_currentTime > _updateInterval && (_movementComponent != null))
            {
                _currentTime = 0f;
                this._texts[0].Text = _playerName;
                // Rounds to two decimals before the int cast truncates. So 99.996 shows as 100 in
                // green, while 99.994 shows as 99 in red.
                float val = (float)Math.Round(_fuel.Value, 2);
                this._texts[1].Text = "Score " + _score;
                this._texts[2].Text = "Fuel " + ((int)val);
                if (val >= 100f)
                    _styles[2].TextColor[CustomColor.Default] = Color.LightGreen;
                else
                    _styles[2].TextColor[CustomColor.Default] = Color.Red;
            }
        }

        public virtual void InterpolateTick(float k)
        {
        }

        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
        }

        private void UpdatePosition()
        {
            if (SceneObject != null && _dataBackground != null)
            {
                Vector2 playerPos = Game.Instance.ObjectToGUI(SceneObject.Position - SceneObject.Size / 2f);
                _dataBackground.Position = playerPos;
            }
        }

        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
                return false;

            if (!(owner is T2DSceneObject))
                return false;

            Vector2 playerPos = Game.Instance.ObjectToGUI(SceneObject.Position - SceneObject.Size / 2f);
            Vector2 playerEndPos = Game.Instance.ObjectToGUI(SceneObject.Position + SceneObject.Size / 2f);
            GUISceneview gui = GUICanvas.Instance.FindObject<GUISceneview>(true);
            GUIBitmapStyle dataBackgroundStyle = new GUIBitmapStyle();
            dataBackgroundStyle.HasBorder = false;
            _dataBackground = new GUIBitmap();
            _dataBackground.Style = dataBackgroundStyle;
            _dataBackground.Bitmap = @"data\images\PlayerDataBackground";
            _dataBackground.Position = playerPos;
            // Size is the difference between the two corners' GUI positions, so the panel covers
            // the owner's rectangle on screen.
            _dataBackground.Size = playerEndPos - playerPos;
            _dataBackground.Visible = true;
            _dataBackground.Folder = gui;
            // Text positions are relative to _dataBackground, which is their folder. Each line is
            // placed below the previous one by that line's measured height.
            Vector2 textPos = new Vector2(5, 5);

            for (int i = 0; i < _styles.Length; i++)
            {
                _styles[i] = new GUITextStyle();
                _styles[i].FontType = "arial16";
                _styles[i].TextColor[CustomColor.Default] = _colors[i];
                _styles[i].SizeToText = true;

                _texts[i] = new GUIText();
                _texts[i].Style = _styles[i];
                _texts[i].Text = _textValues[i];
                _texts[i].Position = textPos;
                _texts[i].Visible = false;
                _texts[i].Folder = _dataBackground;
                textPos.Y += (_texts[i].Size.Y);
            }

            // Uses the slot for the current PlayerIndex, so PlayerIndex must be set before
            // registration. _OnUnregister clears the same slot.
            Game.Instance.SetPlayerDataComponent(_playerIndex, this);

            // Everything starts hidden, including the owner, until Visible is set to true.
            Visible = false;
            ProcessList.Instance.AddTickCallback(Owner, this);
            return true;
        }

        protected override void _OnUnregister()
        {
            Game.Instance.SetPlayerDataComponent(_playerIndex, null);
            // The texts are in the background's folder, so detaching the background takes the
            // whole panel off the GUI.
            _dataBackground.Folder = null;
            base._OnUnregister();
        }

        protected override void _RegisterInterfaces(TorqueObject owner)
        {
            base._RegisterInterfaces(owner);
        }
    }
}
