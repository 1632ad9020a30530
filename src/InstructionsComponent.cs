/*
 * Handles input on the instructions screen. On registration it binds each of four player slots'
 * gamepad A and B buttons, and each slot gets its own A handler. Releasing A starts the storage
 * device selector for that slot's player index, keeps the pending result in
 * Game.Instance.StorageResult and moves the game to the Difficulty state. Releasing B sets the
 * Exiting state. Slot 0 also makes the owning scene object its control object.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using GarageGames.Torque.Core;
using GarageGames.Torque.Sim;
using GarageGames.Torque.XNA;
using GarageGames.Torque.T2D;
using GarageGames.Torque.GUI;

namespace RaceToLand
{
    [TorqueXmlSchemaType]
    public class InstructionsComponent : TorqueComponent, ITickObject
    {
        private T2DSceneObject _sceneObject;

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

        /// <summary>
        /// The owner must be a T2DSceneObject. It is cached in _sceneObject and passed to each
        /// slot's setup, where slot 0 makes it the control object.
        /// </summary>
        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
                return false;

            if (owner as T2DSceneObject == null)
                return false;

            _sceneObject = owner as T2DSceneObject;

            _SetupInputMap(_sceneObject, 0, "gamepad0", "keyboard");
            _SetupInputMap(_sceneObject, 1, "gamepad1", "keyboard");
            _SetupInputMap(_sceneObject, 2, "gamepad2", "keyboard");
            _SetupInputMap(_sceneObject, 3, "gamepad3", "keyboard");


            return true;
        }

        protected override void _OnUnregister()
        {
            base._OnUnregister();
        }

        protected override void _RegisterInterfaces(TorqueObject owner)
        {
            base._RegisterInterfaces(owner);
        }
        
        /// <summary>
        /// Slot 0's A handler. The four A handlers differ only in the PlayerIndex they pass, so the
        /// selector prompt goes to the player who pressed. All four read and write the same
        /// _lastAButtonActive flag.
        /// </summary>
        private void _OnAButton1(float val)
        {
            bool active = val > 0.0f;

            // Detect that A button has been held down for one or more
            // frames and is now released.
            if (_lastAButtonActive == true && active == false)
            {
                // The selector is started asynchronously with no callback or state object, so the
                // returned IAsyncResult stored on the game is the only handle to the player's
                // choice. The state switches to Difficulty at once, without waiting for that
                // choice.
                Game.Instance.StorageResult = Microsoft.Xna.Framework.GamerServices.Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
                Game.Instance.GameState = Game.GameStates.Difficulty;
            }
            _lastAButtonActive = active;
        }

        private void _OnAButton2(float val)
        {
            bool active = val > 0.0f;

            // Detect that A button has been held down for one or more
            // frames and is now released.
            if (_lastAButtonActive == true && active == false)
            {
                Game.Instance.StorageResult = Microsoft.Xna.Framework.GamerServices.Guide.BeginShowStorageDeviceSelector(PlayerIndex.Two, null, null);
                Game.Instance.GameState = Game.GameStates.Difficulty;
            }
            _lastAButtonActive = active;
        }

        private void _OnAButton3(float val)
        {
            bool active = val > 0.0f;

            // Detect that A button has been held down for one or more
            // frames and is now released.
            if (_lastAButtonActive == true && active == false)
            {
                Game.Instance.StorageResult = Microsoft.Xna.Framework.GamerServices.Guide.BeginShowStorageDeviceSelector(PlayerIndex.Three, null, null);
                Game.Instance.GameState = Game.GameStates.Difficulty;
            }
            _lastAButtonActive = active;
        }

        private void _OnAButton4(float val)
        {
            bool active = val > 0.0f;

            // Detect that A button has been held down for one or more
            // frames and is now released.
            if (_lastAButtonActive == true && active == false)
            {
                Game.Instance.StorageResult = Microsoft.Xna.Framework.GamerServices.Guide.BeginShowStorageDeviceSelector(PlayerIndex.Four, null, null);
                Game.Instance.GameState = Game.GameStates.Difficulty;
            }
            _lastAButtonActive = active;
        }

        /// <summary>
        /// Releasing B on any slot's gamepad sets the Exiting state. Under the release check, a
        /// value of 1.0 followed by 0.0 fires it once.
        /// </summary>
        private void _OnBButton(float val)
        {
            bool active = val > 0.0f;

            if (_lastBButtonActive == true && active == false)
            {
                Game.Instance.GameState = Game.GameStates.Exiting;
            }

            _lastBButtonActive = active;
        }

        /// <summary>
        /// Builds one slot's input map from its gamepad. FindDevice returns a negative id when the
        /// named gamepad is absent; the bindings are then skipped and the slot is given an empty
        /// map.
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
                // playerIndex picks which A handler is bound. For example, index 2 binds
                // _OnAButton3, which passes PlayerIndex.Three. An index outside 0 to 3 gets only
                // the B binding.
                switch (playerIndex)
                {
                    case 0: input.BindAction(deviceId, (uint)GamePadActions.A_Button, _OnAButton1); break;
                    case 1: input.BindAction(deviceId, (uint)GamePadActions.A_Button, _OnAButton2); break;
                    case 2: input.BindAction(deviceId, (uint)GamePadActions.A_Button, _OnAButton3); break;
                    case 3: input.BindAction(deviceId, (uint)GamePadActions.A_Button, _OnAButton4); break;
                }
                input.BindAction(deviceId, (uint)GamePadActions.B_Button, _OnBButton);
            }

            PlayerManager.Instance.GetPlayer(playerIndex).InputMap = input;
        }

        bool _lastAButtonActive;
        bool _lastBButtonActive;
    }
}
