/*
 * Drives one player's lander, attached to a scene object with physics. Each running tick reads the
 * stick to set angular velocity and thrust along the facing. Thrust burns fuel, velocity is
 * clamped to a difficulty-dependent limit and a mounted blast sprite is sized to match. When
 * paused it saves velocity and angular velocity and holds the object still, then restores them on
 * the next running tick. Player data, a cloned player symbol and the collision component are found
 * lazily during running ticks. Button handlers move the game between paused, running, level
 * choose, high scores and statistics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using GarageGames.Torque.Sim;
using GarageGames.Torque.GameUtil;
using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;
using GarageGames.Torque.XNA;

namespace RaceToLand
{
    [TorqueXmlSchemaType,
    TorqueXmlSchemaDependency(Type = typeof(T2DPhysicsComponent))]
    public class MovementComponent : TorqueComponent, ITickObject
    {
        /// <summary>
        /// Must be set before registration, because _OnRegister uses it to pick the gamepad device,
        /// the player slot and the slot in Game. It is also cast to PlayerIndex for vibration.
        /// </summary>
        protected int _playerNumber = 0;
        public int PlayerNumber
        {
            get { return _playerNumber; }
            set { _playerNumber = value; }
        }

        /// <summary>
        /// Zero means nothing is saved, so a lander that was stationary when paused saves nothing
        /// and resumes at zero.
        /// </summary>
        Vector2 _savedVelocity = Vector2.Zero;

        public T2DSceneObject SceneObject
        {
            get { return Owner as T2DSceneObject; }
        }

        protected float _acceleration = 20.0f;
        [TorqueXmlSchemaType(DefaultValue = "20")]
        public float Acceleration
        {
            get { return _acceleration; }
            set { _acceleration = value; }
        }

        protected float _turnSpeed = 50.0f;
        [TorqueXmlSchemaType(DefaultValue = "50")]
        public float TurnSpeed
        {
            get { return _turnSpeed; }
            set { _turnSpeed = value; }
        }

        /// <summary>
        /// The setters below scale by the difficulty at the moment they are assigned: Easy doubles
        /// and Hard halves. An XML value of 1 becomes 0.5 on Hard, and later difficulty changes do
        /// not rescale it.
        /// </summary>
        protected Vector2 _safeSpeed = new Vector2(1f, 1f);
        [TorqueXmlSchemaType(DefaultValue = "1")]
        public float SafeSpeedX
        {
            get { return _safeSpeed.X; }
            set { _safeSpeed.X = value; 
                    //apply easy or hard multiplier - 1f is medium
                switch (Game.Instance.GameDifficulty)
                {
                    case Game.Difficulty.Easy:
                        _safeSpeed.X *= 2f;
                        break;
                    case Game.Difficulty.Hard:
                        _safeSpeed.X *= 0.5f;
                        break;
                } 
            }
        }

        /// <summary>
        /// Applies the same Easy-doubles and Hard-halves scaling as SafeSpeedX, to the Y component.
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue = "1")]
        public float SafeSpeedY
        {
            get { return _safeSpeed.Y; }
            set { _safeSpeed.Y = value; 
                    //apply easy or hard multiplier - 1f is medium
                switch (Game.Instance.GameDifficulty)
                {
                    case Game.Difficulty.Easy:
                        _safeSpeed.Y *= 2f;
                        break;
                    case Game.Difficulty.Hard:
                        _safeSpeed.Y *= 0.5f;
                        break;
                } 
            }
        }

        /// <summary>
        /// Scaled by difficulty when set, like the safe speeds; 1 becomes 2 on Easy.
        /// </summary>
        protected float _safeAngleDifference = 1f;
        [TorqueXmlSchemaType(DefaultValue = "1")]
        public float SafeAngleDifference
        {
            get { return _safeAngleDifference; }
            set { _safeAngleDifference = value;
                    //apply easy or hard multiplier - 1f is medium
                switch (Game.Instance.GameDifficulty)
                {
                    case Game.Difficulty.Easy:
                        _safeAngleDifference *= 2f;
                        break;
                    case Game.Difficulty.Hard:
                        _safeAngleDifference *= 0.5f;
                        break;
                }
            }
        }

        protected bool _landed = false;
        protected Vector2 _landedPosition = Vector2.Zero;
        /// <summary>
        /// Setting true records the current position; ProcessTick clears the flag when the lander
        /// leaves that spot.
        /// </summary>
        public bool Landed
        {
            get { return _landed; }
            set
            {
                _landed = value;
                if (value)
                {
                    _landedPosition = SceneObject.Position;
                }
            }
        }

        /// <summary>
        /// Fuel starts at 1000.
        /// </summary>
        protected ValueInPlaceInterface<Vector2> _velocity = new
            ValueInPlaceInterface<Vector2>(new Vector2(0f, 0f));
        protected ValueInPlaceInterface<float> _rotation = new
            ValueInPlaceInterface<float>(0f);
        protected ValueInPlaceInterface<float> _fuel = new
           ValueInPlaceInterface<float>(1000f);

        /// <summary>
        /// The blast sprite is found lazily among mounted objects. _rocketBlastSize holds the last
        /// size given while fuel remained.
        /// </summary>
        T2DSceneObject _rocketBlast;
        protected Vector2 _rocketBlastSize = Vector2.Zero;

        /// <summary>
        /// Kept at 10 on Medium; _OnRegister sets 5 for Easy and 20 for Hard.
        /// </summary>
        float _maxSpeed = 10f;

        PlayerDataComponent _playerDataComponent;
        T2DAnimatedSprite _playerSymbol;
        LanderCollisionComponent _landerCollisionComponent;

        /// <summary>
        /// The player data panel is only ever turned on here, never hidden. The symbol and the
        /// lander follow the value either way.
        /// </summary>
        public bool Visible
        {
            get { return SceneObject.Visible; }
            set
            {   
                if (_playerDataComponent != null)
                {
                    if (value)
                    {
                        _playerDataComponent.Visible = value;
                    }
                }
                
                if (_playerSymbol != null)
                {
                    _playerSymbol.Visible = value;
                }

                if (SceneObject != null)
                {
                    SceneObject.Visible = value;
                }
            }
        }

        /// <summary>
        /// Negative values are floored to zero, so overspending leaves an empty tank rather than a
        /// negative one.
        /// </summary>
        public float Fuel
        {
            get { return _fuel.Value; }
            set
            {
                _fuel.Value = value;

                if (_fuel.Value < 0)
                {
                    _fuel.Value = 0;
                }
            }
        }

        public void InterpolateTick(float k)
        {
        }

        /// <summary>
        /// True when the last thrust sizing was non-zero.
        /// </summary>
        public bool RocketOn
        {
            get { return _rocketBlastSize != Vector2.Zero; }
        }

        /// <summary>
        /// Zero means no angular velocity is saved, using the same rule as _savedVelocity.
        /// </summary>
        float _savedRotation = 0f;

        /// <summary>
        /// Only invisible landers or non-running states take the else branch. The exported values
        /// are refreshed at the end of every tick in both cases.
        /// </summary>
        public void ProcessTick(Move move, float elapsed)
        {
            if (SceneObject.Visible && Game.Instance.GameState == Game.GameStates.Running)
            {
                //restore stored values after paused
                if (_savedVelocity != Vector2.Zero)
                {
                    // Restores the motion saved at pause on the first running tick, then clears
                    // the saved value so it applies once.
                    SceneObject.Physics.Velocity = _savedVelocity;
                    _savedVelocity = Vector2.Zero;
                }

                if (_savedRotation != 0f)
                {
                    SceneObject.Physics.AngularVelocity = _savedRotation;
                    _savedRotation = 0f;
                }

                //get per player data
                if (_playerDataComponent == null)
                {
                    // Game may not have the data component yet, so the lookup is retried each
                    // running tick until it succeeds.
                    _playerDataComponent = Game.Instance.GetPlayerDataComponent(_playerNumber);
                    if (_playerDataComponent != null)
                    {
                        _playerDataComponent.MovementComponent = this;
                        _playerDataComponent.PlayerName = Game.Instance.GetPlayerName(_playerNumber);
                        _playerDataComponent.Visible = true;


                        //copy player symbol so we can keep track of it when level dissolves
                        if (_playerDataComponent.PlayerSymbol != null)
                        {
                            // Registering the clone makes it a live object of its own, and
                            // _OnUnregister unregisters it.
                            _playerSymbol = (T2DAnimatedSprite) _playerDataComponent.PlayerSymbol.Clone();

                            TorqueObjectDatabase.Instance.Register(_playerSymbol);
                        }
                    }
                }

                //set player symbol position on map
                if (_playerSymbol != null)
                {
                    // Keeps the symbol 2 units off the lander's Y position every tick.
                    _playerSymbol.Position = new Vector2(SceneObject.Position.X, SceneObject.Position.Y - 2f);
                }

                // Looked up once and then cached.
                if (_landerCollisionComponent == null)
                {
                    _landerCollisionComponent = SceneObject.Components.FindComponent<LanderCollisionComponent>();
                }
                        
                if (move != null)
                {
                    // The facing comes as a vector from the rotation. Stick Y is clamped to 0
                    // through 1, so pulling back gives no reverse thrust. Turning is stick X times
                    // TurnSpeed; half stick with TurnSpeed 50 gives 25.
                    Vector2 force = T2DVectorUtil.VectorFromAngle(SceneObject.Rotation);
                    float appliedForce = MathHelper.Clamp(move.Sticks[0].Y, 0, 1);
                    SceneObject.Physics.AngularVelocity = move.Sticks[0].X * _turnSpeed;

                    //setup rocket blast size
                    

                    if (_fuel.Value > 0)
                    {
                        // Adds thrust along the facing. Full stick, acceleration 20 and a 0.033 s
                        // tick add 0.66. Each axis is then clamped to plus or minus _maxSpeed on
                        // its own, so diagonal speed can exceed the limit.
                        SceneObject.Physics.Velocity += appliedForce * _acceleration * elapsed * force;

                        SceneObject.Physics.VelocityX =
                            MathHelper.Clamp(SceneObject.Physics.VelocityX, -_maxSpeed, _maxSpeed);
                        SceneObject.Physics.VelocityY =
                            MathHelper.Clamp(SceneObject.Physics.VelocityY, -_maxSpeed, _maxSpeed); 
                        
                        // Fuel burns at the same rate as thrust. At full stick with acceleration
                        // 20, 1000 fuel lasts 50 seconds.
                        _fuel.Value -= appliedForce * _acceleration * elapsed;
                        

                        if (_fuel.Value < 0)
                        {
                            _fuel.Value = 0;
                        }

                        if (_rocketBlast != null)
                        {
                            // Blast size scales with thrust: full stick gives 1.1 by 3.5, and no
                            // stick gives zero size.
                            _rocketBlastSize.X = appliedForce * 1.1f;
                            _rocketBlastSize.Y = appliedForce * 3.5f;
                            _rocketBlast.Size = _rocketBlastSize;
                        }
                    }
                    else
                    {
                        //only switch size, the rocketBlast can get lost otherwise
                        if (_rocketBlast != null)
                        {
                            if (_rocketBlast.Size != Vector2.Zero)
                            {
                                _rocketBlast.Size = Vector2.Zero;
                            }

                            // Stops this player's pad vibration whenever the tank is empty and a
                            // blast sprite exists.
                            GamePad.SetVibration((PlayerIndex)_playerNumber, 0f, 0f);
                        }
                    }

                    //find rocket blast
                    if (_rocketBlast == null)
                    {
                        // Keeps the last mounted object whose runtime type is exactly
                        // T2DAnimatedSprite; subclasses do not match. The search runs after the
                        // thrust step, so the first tick that finds the sprite does not size it.
                        List<T2DSceneObject> mountedObjects = new List<T2DSceneObject>();
                        SceneObject.GetMountedObjects("", mountedObjects);
                        foreach (T2DSceneObject mountedObject in mountedObjects)
                        {
                            if (mountedObject.GetType().Name == "T2DAnimatedSprite")
                            {
                                _rocketBlast = mountedObject;
                            }
                        }
                    }


                    //check if we are landed and restore sprite if we move too far away from it
                    if (Landed)
                    {
                        // A negative Y velocity, or a drift of more than 2 units from the recorded
                        // spot, ends the landed state.
                        if (SceneObject.Physics.VelocityY < 0)
                        {
                            Landed = false;
                        }
                        else if (Vector2.Distance(_landedPosition, SceneObject.Position) > 2f)
                        {
                            Landed = false;
                        }
                    }
                }



            }
            else
            {
                // Saves only while Paused and only when nothing is saved yet. Later paused ticks
                // would otherwise overwrite the saved motion with the zeros set below.
                if (_savedVelocity == Vector2.Zero && 
                    Game.Instance.GameState == Game.GameStates.Paused)
                {
                    _savedVelocity = SceneObject.Physics.Velocity;
                }

                if (_savedRotation == 0f &&
                    Game.Instance.GameState == Game.GameStates.Paused)
                {
                    _savedRotation = SceneObject.Physics.AngularVelocity;
                }

                // Holds the lander still in every non-running state and while invisible, not only
                // while paused.
                SceneObject.Physics.Velocity = Vector2.Zero;
                SceneObject.Physics.AngularVelocity = 0;
            }

            // Update our exported (directly acquirable) values
            _velocity.Value = SceneObject.Physics.Velocity;
            // Exported through the interfaces registered in _RegisterInterfaces, so readers see
            // zero velocity while play is halted.
            _rotation.Value = SceneObject.Rotation;
        }

        /// <summary>
        /// Copies only the tuning values; the player number and runtime state stay at their
        /// defaults in the copy.
        /// </summary>
        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);

            MovementComponent movementObj = (MovementComponent) obj;
            movementObj._acceleration = _acceleration;
            movementObj._turnSpeed = _turnSpeed;
            movementObj._safeSpeed = _safeSpeed;
            movementObj._safeAngleDifference = _safeAngleDifference;
        }

        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
                return false;

            if (!(Owner is T2DSceneObject))
                return false;

            // Let the player do it's thing
            _SetupInputMap(SceneObject, _playerNumber,
                "gamepad" + _playerNumber,
                "keyboard");

            // Makes this component reachable from Game by player number until _OnUnregister clears
            // it.
            Game.Instance.SetMovementComponent(_playerNumber, this);

            // Sets the speed limit once at registration; Medium keeps the default of 10.
            switch (Game.Instance.GameDifficulty)
            {
                case Game.Difficulty.Easy:
                    _maxSpeed = 5f;
                    break;

                case Game.Difficulty.Hard:
                    _maxSpeed = 20f;
                    break;
            }

            ProcessList.Instance.AddTickCallback(Owner, this);

            return true;
        }

        protected override void _OnUnregister()
        {
            // Clears Game's reference first so nothing reaches this component while it is torn
            // down.
            Game.Instance.SetMovementComponent(_playerNumber, null);

            if (_playerSymbol != null)
            {
                TorqueObjectDatabase.Instance.Unregister(_playerSymbol);
            }

            base._OnUnregister();
        }

        protected override void _RegisterInterfaces(TorqueObject owner)
        {
            base._RegisterInterfaces(owner);
            // Publishes the three value holders by type and name, so the owner can read them
            // directly without knowing this class.
            Owner.RegisterCachedInterface("Vector2", "Velocity",
                this, _velocity);
            Owner.RegisterCachedInterface("float", "Rotation",
                this, _rotation);
            Owner.RegisterCachedInterface("float", "Fuel",
                this, _fuel);
        }

        private bool _lastAButtonActive = false;
        /// <summary>
        /// On release, Paused resumes play. GameOver records every sorted score, then goes to high
        /// scores for fewer than two scores and to statistics otherwise.
        /// </summary>
        void _OnAButton(float val)
        {
            bool active = val > 0;
            if (_lastAButtonActive && !active)
            {
                switch (Game.Instance.GameState)
                {
                    case Game.GameStates.Paused:
                        Game.Instance.GameState = Game.GameStates.Running;
                        break;
                    case Game.GameStates.GameOver:

                        List<PlayerScore> scores = Game.Instance.SortedScores;
                        foreach (PlayerScore score in scores)
                        {
                            Game.Instance.SetNewScore(score);
                        }

                        if(scores.Count < 2)
                        {
                           Game.Instance.GameState = Game.GameStates.HighScores;
                        }
                        else
                        {
                            //switch to statistic window and display the stats
                            Game.Instance.GameState = Game.GameStates.Statistics;
                            PlayerStatisticComponent[] statistics = Game.Instance.GetPlayerStatisticsComponents;
                            if (statistics != null)
                            {
                                foreach (PlayerStatisticComponent statistic in statistics)
                                {
                                    // Position numbers are 1-based. With 3 scores, positions 1 to
                                    // 3 show names and points, and position 4 is hidden.
                                    if (statistic.PositionNumber - 1 < scores.Count)
                                    {
                                        statistic.PlayerName = scores[statistic.PositionNumber - 1].Name;
                                        statistic.Points = scores[statistic.PositionNumber - 1].Score;
                                        statistic.Visible = true;
                                    }
                                    else
                                    {
                                        statistic.Visible = false;
                                    }
                                    
                                }
                            }
                        }

                        break;
                }
            }
            _lastAButtonActive = active;
        }

        private bool _lastBButtonActive = false;
        void _OnBButton(float val)
        {
            bool active = val > 0;

            // B only acts while paused and leads back to level selection.
            if (_lastBButtonActive && !active && Game.Instance.GameState == Game.GameStates.Paused)
            {
                Game.Instance.GameState = Game.GameStates.LevelChoose;
            }

            _lastBButtonActive = active;
        }

        private bool _lastStartButtonActive = false;
        void _OnStartButton(float val)
        {
            bool active = val > 0;

            // Start pauses only while running; resuming is done with A.
            if (_lastStartButtonActive && !active && Game.Instance.GameState == Game.GameStates.Running)
            {
                Game.Instance.GameState = Game.GameStates.Paused;
            }

            _lastStartButtonActive = active;
        }

        private bool _lastBackButtonActive = false;
        /// <summary>
        /// Only tracks the button's state; releasing Back changes nothing.
        /// </summary>
        void _OnBackButton(float val)
        {
            bool active = val > 0;

            if (_lastBackButtonActive)
            {
            }

            _lastBackButtonActive = active;
        }

        /// <summary>
        /// Makes this lander the player's control object and replaces any earlier input map. Both
        /// gamepad sticks feed the same move axes. On the keyboard, Escape plays the Start role.
        /// </summary>
        private void _SetupInputMap(TorqueObject player, int playerIndex, string gamePad, string keyboard)
        {
            // This is the player that the new input map will affect
            PlayerManager.Instance.GetPlayer(playerIndex).ControlObject = player;

            // Create an input map for the player
            InputMap inputMap = new InputMap();

            // Setup gamepad input if device is connected
            int gamePadIndex = InputManager.Instance.FindDevice(gamePad);
            if (gamePadIndex >= 0)
            {
                // Either stick's X drives turning and either stick's Y drives thrust in the Move
                // passed to ProcessTick.
                inputMap.BindMove(gamePadIndex, (int)InputEvent.AxisOneX, MoveMapTypes.XAxis, 0);
                inputMap.BindMove(gamePadIndex, (int)InputEvent.AxisTwoX, MoveMapTypes.XAxis, 0);
                inputMap.BindMove(gamePadIndex, (int)InputEvent.AxisOneY, MoveMapTypes.YAxis, 0);
                inputMap.BindMove(gamePadIndex, (int)InputEvent.AxisTwoY, MoveMapTypes.YAxis, 0);

                inputMap.BindAction(gamePadIndex, (int)InputEvent.ButtonA, _OnAButton);
                inputMap.BindAction(gamePadIndex, (int)InputEvent.ButtonB, _OnBButton);
                inputMap.BindAction(gamePadIndex, (int)InputEvent.ButtonStart, _OnStartButton);
                inputMap.BindAction(gamePadIndex, (int)InputEvent.ButtonBack, _OnBackButton);
            }

            // Setup keyboard input if device is connected
            int keyboardIndex = InputManager.Instance.FindDevice(keyboard);
            if (keyboardIndex >= 0)
            {
                // The arrow keys give full positive or negative axis values, so Up is full thrust
                // and Down is treated as no thrust.
                inputMap.BindMove(keyboardIndex, (int)Keys.Right, MoveMapTypes.XAxisPos, 0);
                inputMap.BindMove(keyboardIndex, (int)Keys.Left, MoveMapTypes.XAxisNeg, 0);
                inputMap.BindMove(keyboardIndex, (int)Keys.Up, MoveMapTypes.YAxisPos, 0);
                inputMap.BindMove(keyboardIndex, (int)Keys.Down, MoveMapTypes.YAxisNeg, 0);

                inputMap.BindAction(keyboardIndex, (int)Keys.A, _OnAButton);
                inputMap.BindAction(keyboardIndex, (int)Keys.B, _OnBButton);
                inputMap.BindAction(keyboardIndex, (int)Keys.Escape, _OnStartButton);
            }

            // Register the player's input map
            PlayerManager.Instance.GetPlayer(playerIndex).InputMap = inputMap;
        }
    }
}
