/*
 * Lets players pick a difficulty by button press. On registration it builds an input map for each
 * of four player slots, and each map sends A, Y, B and Start, or the A, Y, B and Escape keys, to
 * handlers that act when the button is released. A, Y and B set Game.Instance.GameDifficulty to
 * Easy, Medium or Hard and then move the game to the PlayerJoin state, while Start or Escape moves
 * it to Instructions. Every slot's map binds the same handlers, so the four release flags are
 * shared by all slots. Unregistering removes all four input maps and the control object set for
 * slot 0.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using GarageGames.Torque.Core;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;

namespace RaceToLand
{
    [TorqueXmlSchemaType]
    public class DifficultyComponent : TorqueComponent, ITickObject
    {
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
        /// Registration fails when the owner is not a T2DSceneObject, so bindings are made only for
        /// scene objects. Slots 0 to 3 pair with devices named gamepad0 to gamepad3, and each slot
        /// also binds the shared keyboard device.
        /// </summary>
        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
                return false;

            if (owner as T2DSceneObject == null)
                return false;

            _SetupInputMap(SceneObject, 0, "gamepad0", "keyboard");
            _SetupInputMap(SceneObject, 1, "gamepad1", "keyboard");
            _SetupInputMap(SceneObject, 2, "gamepad2", "keyboard");
            _SetupInputMap(SceneObject, 3, "gamepad3", "keyboard");

            return true;
        }

        /// <summary>
        /// Undoes what registration set up: each of the four slots loses its input map, and slot 0
        /// stops controlling this object, before the base class unregisters.
        /// </summary>
        protected override void _OnUnregister()
        {   
            for (int i = 0; i < 4; i++)
            {
                PlayerManager.Instance.GetPlayer(i).InputMap = null;
            }

            PlayerManager.Instance.GetPlayer(0).ControlObject = null;

            base._OnUnregister();
        }

        protected override void _RegisterInterfaces(TorqueObject owner)
        {
            base._RegisterInterfaces(owner);
        }

        private void _OnAButton(float val)
        {
            bool active = val > 0.0f;

            // Detect that A button has been held down for one or more
            // frames and is now released.
            if (_lastAButtonActive == true && active == false)
            {
                Game.Instance.GameDifficulty = Game.Difficulty.Easy;
                Game.Instance.GameState = Game.GameStates.PlayerJoin;
            }

            // The flag is stored on every call, not only on release, so the next call can see that
            // the button was down.
            _lastAButtonActive = active;
        }

        private void _OnYButton(float val)
        {
            bool active = val > 0.0f;

            // Detect that Y button has been held down for one or more
            // frames and is now released.
            if (_lastYButtonActive == true && active == false)
            {
                Game.Instance.GameDifficulty = Game.Difficulty.Medium;
                Game.Instance.GameState = Game.GameStates.PlayerJoin;
            }

            _lastYButtonActive = active;
        }

        /// <summary>
        /// Uses the same release rule as the A and Y handlers. Values of 1.0 and then 0.0 on
        /// consecutive calls fire the Hard choice once, and holding the button never repeats it.
        /// </summary>
        private void _OnBButton(float val)
        {
            bool active = val > 0.0f;

            if (_lastBButtonActive == true && active == false)
            {
                Game.Instance.GameDifficulty = Game.Difficulty.Hard;
                Game.Instance.GameState = Game.GameStates.PlayerJoin;
            }

            _lastBButtonActive = active;
        }

        /// <summary>
        /// Start on a gamepad and Escape on the keyboard both arrive here. They return to the
        /// Instructions state without changing the difficulty.
        /// </summary>
        private void _OnBackButton(float val)
        {
            bool active = val > 0.0f;

            if (_lastBackButtonActive == true && active == false)
            {
                Game.Instance.GameState = Game.GameStates.Instructions;
            }

            _lastBackButtonActive = active;
        }

        /// <summary>
        /// Builds one slot's input map. A device id below zero means the named device was not
        /// found, and that device's bindings are skipped. The map is still assigned, so a slot with
        /// neither device gets an empty map that replaces its earlier one.
        /// </summary>
        void _SetupInputMap(
            TorqueObject player,
            int playerIndex,
            string gamePad,
            string keyboard)
        {
            // If this is local client (0), make it the control object as well as setting up the input bindings
            if(playerIndex == 0)
                PlayerManager.Instance.GetPlayer(playerIndex).ControlObject = player;

            InputMap input = new InputMap();

            // GamePad
            int deviceId = InputManager.Instance.FindDevice(gamePad);

            if (deviceId >= 0)
            {
                input.BindAction(deviceId, (uint)GamePadActions.A_Button, _OnAButton);
                input.BindAction(deviceId, (uint)GamePadActions.Y_Button, _OnYButton);
                input.BindAction(deviceId, (uint)GamePadActions.B_Button, _OnBButton);
                input.BindAction(deviceId, (uint)GamePadActions.Start, _OnBackButton);
            }

            // Keyboard
            int keyboardDeviceID = InputManager.Instance.FindDevice(keyboard);

            if (keyboardDeviceID >= 0)
            {
                input.BindAction(keyboardDeviceID, (uint)KeyboardActions.A, _OnAButton);
                input.BindAction(keyboardDeviceID, (uint)KeyboardActions.Y, _OnYButton);
                input.BindAction(keyboardDeviceID, (uint)KeyboardActions.B, _OnBButton);
                input.BindAction(keyboardDeviceID, (uint)KeyboardActions.Escape, _OnBackButton);
            }

            PlayerManager.Instance.GetPlayer(playerIndex).InputMap = input;
        }
       
        bool _lastAButtonActive;
        bool _lastYButtonActive;
        bool _lastBButtonActive;
        bool _lastBackButtonActive;
    }
}
