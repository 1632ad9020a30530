/*
 * Shows a trial-mode purchase prompt and can also handle its input. Registration creates a yellow
 * label centred on the owner's screen position, publishes the component as Game.Instance.TrialNag
 * and adds it to the tick list. Each tick then checks Guide.IsTrialMode: in trial mode it shows
 * the label and puts the owner on layer 0, otherwise it hides the label and puts the owner on
 * layer 31. When ImplementInput is true, four player slots are bound: X opens the marketplace for
 * that slot's player while in trial mode, and A or Enter calls Game.Instance.SaveAndExit.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GarageGames.Torque.Core;
using GarageGames.Torque.Sim;
using GarageGames.Torque.XNA;
using GarageGames.Torque.T2D;
using GarageGames.Torque.GUI;

namespace RaceToLand
{
    [TorqueXmlSchemaType]
    public class TrialNagComponent : TorqueComponent, ITickObject
    {
        public T2DSceneObject SceneObject
        {
            get { return Owner as T2DSceneObject; }
        }

        /// <summary>
        /// Reads and writes the label's text. Before registration creates the label, it returns an
        /// empty caption and drops writes.
        /// </summary>
        public string Caption
        {
            get 
            {
                if (_text != null) return _text.Text;
                else return "";
            }
            set 
            {
                if (_text != null)
                    _text.Text = value; 
            }
        }

        /// <summary>
        /// The schema default is False. The value is read only in _OnRegister, so changing it
        /// afterwards neither adds nor removes bindings.
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue = "False")]
        public bool ImplementInput
        {
            get { return _implementInput; }
            set { _implementInput = value; }
        }

        /// <summary>
        /// Runs every tick once registration adds the tick callback, so the label and the owner's
        /// layer follow IsTrialMode whenever it changes. It relies on _text, which registration
        /// creates before adding the callback.
        /// </summary>
        public virtual void ProcessTick(Move move, float dt)
        {
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
            {
                SceneObject.Layer = 0;
                _text.Visible = true;
            }
            else
            {
                SceneObject.Layer = 31;
                _text.Visible = false;
            }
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

            if (owner as T2DSceneObject == null)
                return false;

            // Input is bound only when ImplementInput is set. The loop builds the device names
            // gamepad0 to gamepad3 for slots 0 to 3.
            if (_implementInput == true)
                for (int i = 0; i < 4; i++)
                    _SetupInputMap(SceneObject, i, "gamepad" + i.ToString(), "keyboard");

            Vector2 temp = Game.Instance.ObjectToGUI(SceneObject.Position);

            GUISceneview mainScene = GUICanvas.Instance.FindObject<GUISceneview>(true);

            _style = new GUITextStyle();
            _style.FontType = "arial22";
            _style.TextColor[CustomColor.ColorBase] = Color.Yellow;
            _style.SizeToText = true;

            _text = new GUIText();
            _text.Style = _style;
            _text.Text = "To purchase and unlock more levels press";

            // Centres the label on the object's screen point. With temp at (640, 360) and a label
            // size of (400, 30), the position is (440, 345).
            temp.X -= _text.Size.X / 2;
            temp.Y -= _text.Size.Y / 2;
            _text.Position = new Vector2(temp.X, temp.Y);

            _text.Visible = true;

            _text.Folder = mainScene;

            // The tick callback is added last, so the label already exists and the component is
            // already published when ProcessTick first runs.
            Game.Instance.TrialNag = this;

            ProcessList.Instance.AddTickCallback(Owner, this);
            return true;
        }

        /// <summary>
        /// Clears the global reference and detaches the label from the scene view before the base
        /// class unregisters.
        /// </summary>
        protected override void _OnUnregister()
        {
            Game.Instance.TrialNag = null;
            _text.Folder = null;

            base._OnUnregister();
        }

        protected override void _RegisterInterfaces(TorqueObject owner)
        {
            base._RegisterInterfaces(owner);
        }

        /// <summary>
        /// Slot 0's X handler. The four X handlers differ only in the PlayerIndex passed to
        /// ShowMarketplace. Each keeps its own entry in _lastXButtonActive, so each player's
        /// presses are tracked separately.
        /// </summary>
        private void _OnXButtonPlayer1(float val)
        {
            bool active = val > 0.0f;

            // Detect that X button has been held down for one or more
            // frames and is now released.
            if (_lastXButtonActive[0] == true && active == false)
            {
                // Outside trial mode the release does nothing. The marketplace is opened only when
                // the Guide is not already showing. Any exception from the Guide calls is caught
                // and turned into a sign-in caption on the registered nag component.
                if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode == true)
                {
                    try
                    {
                        if (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible == false)
                        {
                            Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(PlayerIndex.One);
                        }
                    }
                    catch 
                    {
                        // Goes through Game.Instance.TrialNag, which registration sets to this
                        // component, and skips the update when none is registered.
                        if (Game.Instance.TrialNag != null)
                            Game.Instance.TrialNag.Caption = "You must be signed in to live then press";
                    }
                }
            }

            _lastXButtonActive[0] = active;
        }

        private void _OnXButtonPlayer2(float val)
        {
            bool active = val > 0.0f;

            // Detect that X button has been held down for one or more
            // frames and is now released.
            if (_lastXButtonActive[1] == true && active == false)
            {
                if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode == true)
                {
                    try
                    {
                        if (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible == false)
                        {
                            Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(PlayerIndex.Two);
                        }
                    }
                    catch
                    {
                        if (Game.Instance.TrialNag != null)
                            Game.Instance.TrialNag.Caption = "You must be signed in to live then press";
                    }
                }
            }

            _lastXButtonActive[1] = active;
        }

        private void _OnXButtonPlayer3(float val)
        {
            bool active = val > 0.0f;

            // Detect that X button has been held down for one or more
            // frames and is now released.
            if (_lastXButtonActive[2] == true && active == false)
            {
                if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode == true)
                {
                    try
                    {
                        if (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible == false)
                        {
                            Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(PlayerIndex.Three);
                        }
                    }
                    catch
                    {
                        if (Game.Instance.TrialNag != null)
                            Game.Instance.TrialNag.Caption = "You must be signed in to live then press";
                    }
                }
            }

            _lastXButtonActive[2] = active;
        }

        private void _OnXButtonPlayer4(float val)
        {
            bool active = val > 0.0f;

            // Detect that X button has been held down for one or more
            // frames and is now released.
            if (_lastXButtonActive[3] == true && active == false)
            {
                if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode == true)
                {
                    try
                    {
                        if (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible == false)
                        {
                            Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(PlayerIndex.Four);
                        }
                    }
                    catch 
                    {
                        if (Game.Instance.TrialNag != null)
                            Game.Instance.TrialNag.Caption = "You must be signed in to live then press";
                    }
                }
            }

            _lastXButtonActive[3] = active;
        }

        /// <summary>
        /// Every slot's A button and the keyboard's Enter key reach this handler, and they all
        /// share one flag. A release, such as 1.0 followed by 0.0, calls SaveAndExit once.
        /// </summary>
        private void _OnAButton(float val)
        {
            bool active = val > 0.0f;

            if(_lastAButtonActive == true && active == false)
            {
                Game.Instance.SaveAndExit();
            }
            _lastAButtonActive = active;
        }

        /// <summary>
        /// Builds one slot's input map. Every slot binds A and the shared keyboard's Enter key to
        /// _OnAButton, while playerIndex selects the X handler. For example, index 1 binds
        /// _OnXButtonPlayer2 to both the gamepad X button and the X key. A negative device id skips
        /// that device's bindings.
        /// </summary>
        void _SetupInputMap(
            TorqueObject player,
            int playerIndex,
            string gamePad,
            string keyboard)
        {
            // If this is local client (0), make it the control object as well as setting up the input bindings
            if (playerIndex == 0)
                PlayerManager.Instance.GetPlayer(playerIndex).ControlObject = player;

            InputMap input = new InputMap();

            // GamePad
            int deviceId = InputManager.Instance.FindDevice(gamePad);

            if (deviceId >= 0)
            {
                input.BindAction(deviceId, (uint)GamePadActions.A_Button, _OnAButton);
                switch (playerIndex)
                {
                    case 0: input.BindAction(deviceId, (uint)GamePadActions.X_Button, _OnXButtonPlayer1); break;
                    case 1: input.BindAction(deviceId, (uint)GamePadActions.X_Button, _OnXButtonPlayer2); break;
                    case 2: input.BindAction(deviceId, (uint)GamePadActions.X_Button, _OnXButtonPlayer3); break;
                    case 3: input.BindAction(deviceId, (uint)GamePadActions.X_Button, _OnXButtonPlayer4); break;
                }
            }

            // Keyboard
            int keyboardDeviceID = InputManager.Instance.FindDevice(keyboard);

            if (keyboardDeviceID >= 0)
            {
                input.BindAction(keyboardDeviceID, (uint)KeyboardActions.Enter, _OnAButton);
                switch (playerIndex)
                {
                    case 0: input.BindAction(keyboardDeviceID, (uint)KeyboardActions.X, _OnXButtonPlayer1); break;
                    case 1: input.BindAction(keyboardDeviceID, (uint)KeyboardActions.X, _OnXButtonPlayer2); break;
                    case 2: input.BindAction(keyboardDeviceID, (uint)KeyboardActions.X, _OnXButtonPlayer3); break;
                    case 3: input.BindAction(keyboardDeviceID, (uint)KeyboardActions.X, _OnXButtonPlayer4); break;
                }
            }

            PlayerManager.Instance.GetPlayer(playerIndex).InputMap = input;
        }

        /// <summary>
        /// Holds one release flag per player slot, indexed 0 to 3 like playerIndex.
        /// </summary>
        bool[] _lastXButtonActive = new bool[4];
        GUITextStyle _style;
        GUIText _text;
        bool _implementInput;
        bool _lastAButtonActive;        
    }
}
