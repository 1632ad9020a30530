/*
 * Runs the level-selection screen, attached to a sprite that shows the picture for the chosen
 * level. On registration it binds this component's handlers into the input map of every player
 * slot with a non-empty name. It also builds a yellow label centered at the sprite's edge, shows
 * the current level and asks for ticks. Left and right inputs step Game.Instance.CurrentLevel and
 * refresh the label, material and sound. A starts the run and B goes back to player join. Each
 * tick moves the trial-only marker between layers. Handlers act on release, using last-pressed
 * flags that all players' maps share.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using GarageGames.Torque.Sim;
using GarageGames.Torque.GameUtil;
using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;
using GarageGames.Torque.XNA;
using GarageGames.Torque.GUI;
using GarageGames.Torque.Materials;

namespace RaceToLand
{
    [TorqueXmlSchemaType]
    public class LevelChooserComponent : TorqueComponent, ITickObject
    {

        /// <summary>
        /// Previous pressed state of the X button, indexed by player slot 0 to 3, so each X handler
        /// fires once on the press-to-release transition.
        /// </summary>
        private bool[] _lastXButtonActive = new bool[] { false, false, false, false};

        /// <summary>
        /// Returns null when the owner is not a T2DStaticSprite.
        /// </summary>
        public T2DStaticSprite SceneObject
        {
            get { return Owner as T2DStaticSprite; }
        }

        /// <summary>
        /// Both initializers are replaced in _OnRegister before the label is shown.
        /// </summary>
        GUITextStyle _style = new GUITextStyle();
        GUIText _text = new GUIText();


        /// <summary>
        /// Runs every tick, so the trial marker follows level changes made by the left and right
        /// handlers. For example, in trial mode level 4 puts the marker on layer 0 and level 3 puts
        /// it on layer 31; outside trial mode it always goes to layer 31.
        /// </summary>
        public virtual void ProcessTick(Move move, float dt)
        {
            if (Guide.IsTrialMode)
            {
                if (Game.Instance.TrialLevelOnly != null)
                {
                    if (Game.Instance.CurrentLevel > 3)
                    {
                        Game.Instance.TrialLevelOnly.SceneObject.Layer = 0;
                    }
                    else
                    {
                        Game.Instance.TrialLevelOnly.SceneObject.Layer = 31;
                    }
                    
                }
            }
            else if (Game.Instance.TrialLevelOnly != null)
            {
                Game.Instance.TrialLevelOnly.SceneObject.Layer = 31;
            }
        }

        /// <summary>
        /// Nothing here is interpolated between ticks.
        /// </summary>
        public virtual void InterpolateTick(float k)
        {
        }

        /// <summary>
        /// Adds no fields of its own to the copy.
        /// </summary>
        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
        }

        /// <summary>
        /// Fails registration unless the owner is a scene object. It binds input, builds the label,
        /// refreshes the level and only then adds the tick callback.
        /// </summary>
        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
                return false;

            if (!(owner is T2DSceneObject))
                return false;

            //check for players joined
            for (int index = 0; index < 4; index++)
            {
                // A non-empty player name marks a joined slot; only those slots get an input map
                // bound to this component.
                if (Game.Instance.GetPlayerName(index).Length > 0)
                {                    
                    // Let the player do it's thing
                    _SetupInputMap(SceneObject, index,
                        "gamepad" + index,
                        "keyboard");
                }
            }



            // Starts at the sprite's center and shifts Y by half the sprite height to reach its
            // edge, then converts that world point to GUI coordinates.
            Vector2 textPosition = SceneObject.Position;
            
            
            textPosition.Y -= SceneObject.Size.Y / 2;
            textPosition = Game.Instance.ObjectToGUI(textPosition);

            // The label is parented to the first scene view found on the canvas.
            GUISceneview sceneView = GUICanvas.Instance.FindObject<GUISceneview>(true);

            _style = new GUITextStyle();
            _style.FontType = "arial14";
            _style.TextColor[CustomColor.ColorBase] = Color.Yellow;
            // SizeToText makes the label's size follow its text, which the centering step below
            // depends on.
            _style.SizeToText = true;

            _text = new GUIText();
            _text.Style = _style;
            _text.Text = "Level: " + Game.Instance.CurrentLevelString;
            // Centers the label horizontally on the sprite; for a text 80 wide, X moves left by
            // 40.
            textPosition.X -= _text.Size.X / 2;
            _text.Position = textPosition;
            _text.Visible = true;
            // Attaching to the scene view folder puts the label on screen; _OnUnregister detaches
            // it again.
            _text.Folder = sceneView;


            // Sets the initial material and text and plays the bonk sound once at registration.
            _UpdateLevel();



            // Without this callback ProcessTick would never run and the trial marker would not
            // update.
            ProcessList.Instance.AddTickCallback(Owner, this);

            return true;
        }

        protected override void _OnUnregister()
        {
            // Detaches the label from the GUI so it does not outlive this component.
            _text.Folder = null;
            base._OnUnregister();
        }

        protected override void _RegisterInterfaces(TorqueObject owner)
        {
            base._RegisterInterfaces(owner);
        }

        /// <summary>
        /// Fires on release of player one's X. In trial mode it opens the marketplace for
        /// PlayerIndex.One unless the guide is already showing. If that call throws, the trial nag
        /// caption, when present, gets a sign-in prompt. The other three X handlers do the same for
        /// their own index.
        /// </summary>
        void _OnXButtonPlayer1(float val)
        {
            bool active = val > 0;
            if (_lastXButtonActive[0] && !active)
            {
                if (Guide.IsTrialMode)
                {
                    try
                    {
                        if (!Guide.IsVisible)
                        {
                            Guide.ShowMarketplace(PlayerIndex.One);
                        }
                    }
                    catch
                    {
                        if (Game.Instance.TrialNag != null)
                        {
                            Game.Instance.TrialNag.Caption = "You must be signed in to live then press";
                        }
                        
                    }
                }

            }
            _lastXButtonActive[0] = active;
        }

        /// <summary>
        /// Same as player one's handler, but it uses slot 1 and PlayerIndex.Two.
        /// </summary>
        void _OnXButtonPlayer2(float val)
        {
            bool active = val > 0;
            if (_lastXButtonActive[1] && !active)
            {
                if (Guide.IsTrialMode)
                {
                    try
                    {
                        if (!Guide.IsVisible)
                        {
                            Guide.ShowMarketplace(PlayerIndex.Two);
                        }
                    }
                    catch
                    {
                        if (Game.Instance.TrialNag != null)
                        {
                            Game.Instance.TrialNag.Caption = "You must be signed in to live then press";
                        }

                    }
                }

            }
            _lastXButtonActive[1] = active;
        }

        /// <summary>
        /// Same as player one's handler, but it uses slot 2 and PlayerIndex.Three.
        /// </summary>
        void _OnXButtonPlayer3(float val)
        {
            bool active = val > 0;
            if (_lastXButtonActive[2] && !active)
            {
                if (Guide.IsTrialMode)
                {
                    try
                    {
                        if (!Guide.IsVisible)
                        {
                            Guide.ShowMarketplace(PlayerIndex.Three);
                        }
                    }
                    catch
                    {
                        if (Game.Instance.TrialNag != null)
                        {
                            Game.Instance.TrialNag.Caption = "You must be signed in to live then press";
                        }

                    }
                }

            }
            _lastXButtonActive[2] = active;
        }

        /// <summary>
        /// Same as player one's handler, but it uses slot 3 and PlayerIndex.Four.
        /// </summary>
        void _OnXButtonPlayer4(float val)
        {
            bool active = val > 0;
            if (_lastXButtonActive[3] && !active)
            {
                if (Guide.IsTrialMode)
                {
                    try
                    {
                        if (!Guide.IsVisible)
                        {
                            Guide.ShowMarketplace(PlayerIndex.Four);
                        }
                    }
                    catch
                    {
                        if (Game.Instance.TrialNag != null)
                        {
                            Game.Instance.TrialNag.Caption = "You must be signed in to live then press";
                        }

                    }
                }

            }
            _lastXButtonActive[3] = active;
        }

        /// <summary>
        /// One flag serves every player's A binding, because each joined player's map points at
        /// this same handler.
        /// </summary>
        private bool _lastAButtonActive = false;
        void _OnAButton(float val)
        {
            bool active = val > 0;
            if (_lastAButtonActive && !active)
            {
                // Trial mode allows only levels up to 3. For example, releasing A on level 4 in
                // trial plays the bonk sound, while level 3 switches the game to Running.
                if (Guide.IsTrialMode && Game.Instance.CurrentLevel > 3)
                {
                    Game.Instance.PlayBonk();
                }
                else
                {
                    Game.Instance.GameState = Game.GameStates.Running;
                }
            }
            _lastAButtonActive = active;  
        }

        private bool _lastBButtonActive = false;
        void _OnBButton(float val)
        {
            bool active = val > 0;

            if (_lastBButtonActive && !active)
            {
                // Releasing B leaves level selection and returns to the player-join state.
                Game.Instance.GameState = Game.GameStates.PlayerJoin;
            }

            _lastBButtonActive = active;
        }

        /// <summary>
        /// Release-tracking flag for _OnLeft, shared by all bound left inputs and players.
        /// </summary>
        private bool _lastLeftActive = false;
        /// <summary>
        /// Skips everything while the label is null. Otherwise it rewrites the label and looks up
        /// the material by name; a CurrentLevelString of "2" looks up "level2Material". It plays
        /// the bonk sound on every refresh.
        /// </summary>
        private void _UpdateLevel()
        {
            if (_text != null)
            {
                _text.Text = "Level: " + Game.Instance.CurrentLevelString;
                
                SceneObject.Material = TorqueObjectDatabase.Instance.FindObject<RenderMaterial>
                    ("level" + Game.Instance.CurrentLevelString + "Material");

                Game.Instance.PlayBonk();
            }
        }

        void _OnLeft(float val)
        {
            bool active = val > 0;
            if (_lastLeftActive && !active)
            {
                // Steps the level down on release and refreshes; this method does no range check
                // of its own.
                Game.Instance.CurrentLevel--;
                _UpdateLevel();
            }

            _lastLeftActive = active;
        }

        private bool _lastRightActive = false;
        void _OnRight(float val)
        {
            bool active = val > 0;
            if (_lastRightActive && !active)
            {
                // Steps the level up on release and refreshes; this method does no range check of
                // its own.
                Game.Instance.CurrentLevel++;
                _UpdateLevel();
            }

            _lastRightActive = active;
        }

                /// <summary>
                /// Builds a fresh map and assigns it to the player, replacing any earlier map.
                /// LB/RB, the D-pad and the left stick's left and right directions all feed the
                /// same left and right handlers. X goes to a slot-specific handler so the
                /// marketplace opens for that player's index.
                /// </summary>
                private void _SetupInputMap(TorqueObject player, int playerIndex, string gamePad, string keyboard)
        {
            // This is the player that the new input map will affect
            if (playerIndex == 0)
            {
                // Only slot 0 gets this sprite as its control object; other slots just receive the
                // input map.
                PlayerManager.Instance.GetPlayer(playerIndex).ControlObject = player;
            }

            // Create an input map for the player
            InputMap inputMap = new InputMap();

            // Setup gamepad input if device is connected
            int gamePadIndex = InputManager.Instance.FindDevice(gamePad);
            if (gamePadIndex >= 0)
            {
                inputMap.BindAction(gamePadIndex, (int)InputEvent.ButtonA, _OnAButton);
                inputMap.BindAction(gamePadIndex, (int)InputEvent.ButtonB, _OnBButton);
                inputMap.BindAction(gamePadIndex, (int)InputEvent.ButtonLB, _OnLeft);
                inputMap.BindAction(gamePadIndex, (int)InputEvent.ButtonRB, _OnRight);
                inputMap.BindAction(gamePadIndex, (int)InputEvent.ButtonDpadLeft, _OnLeft);
                inputMap.BindAction(gamePadIndex, (int)InputEvent.ButtonDpadRight, _OnRight);
                // Any stick value above zero counts as pressed, so a small push and its return
                // step the level once.
                inputMap.BindAction(gamePadIndex, (int)InputEvent.AxisOneLeft, _OnLeft);
                inputMap.BindAction(gamePadIndex, (int)InputEvent.AxisOneRight, _OnRight);
                // Slot numbers outside 0 to 3 get no X binding.
                switch (playerIndex)
                {
                    case 0:
                        inputMap.BindAction(gamePadIndex, (int)InputEvent.ButtonX, _OnXButtonPlayer1);
                        break;
                    case 1:
                        inputMap.BindAction(gamePadIndex, (int)InputEvent.ButtonX, _OnXButtonPlayer2);
                        break;
                    case 2:
                        inputMap.BindAction(gamePadIndex, (int)InputEvent.ButtonX, _OnXButtonPlayer3);
                        break;
                    case 3:
                        inputMap.BindAction(gamePadIndex, (int)InputEvent.ButtonX, _OnXButtonPlayer4);
                        break;

                }
                

            }

            // Setup keyboard input if device is connected
            int keyboardIndex = InputManager.Instance.FindDevice(keyboard);
            // The keyboard device name is the same for every slot, so each joined player's map
            // binds the keyboard too.
            if (keyboardIndex >= 0)
            {
                inputMap.BindAction(keyboardIndex, (int)Keys.Enter, _OnAButton);
                inputMap.BindAction(keyboardIndex, (int)Keys.Escape, _OnBButton);
                inputMap.BindAction(keyboardIndex, (int)Keys.Left, _OnLeft);
                inputMap.BindAction(keyboardIndex, (int)Keys.Right, _OnRight);
                switch (playerIndex)
                {
                    case 0:
                        inputMap.BindAction(keyboardIndex, (int)Keys.X, _OnXButtonPlayer1);
                        break;
                    case 1:
                        inputMap.BindAction(keyboardIndex, (int)Keys.X, _OnXButtonPlayer2);
                        break;
                    case 2:
                        inputMap.BindAction(keyboardIndex, (int)Keys.X, _OnXButtonPlayer3);
                        break;
                    case 3:
                        inputMap.BindAction(keyboardIndex, (int)Keys.X, _OnXButtonPlayer4);
                        break;

                }
                            }

            // Register the player's input map
            PlayerManager.Instance.GetPlayer(playerIndex).InputMap = inputMap;
        }
    }
}
