/*
 * Decides whether a lander that touches another object has landed or crashed. LanderCollision is a
 * static collision callback exposed through LanderCollisionMethod. It relies on three object types
 * that _OnRegister looks up once and caches in static fields, so at least one instance must
 * register before a collision is checked. A touch on a landing block counts as a landing only when
 * speed, tilt and horizontal overlap are all within the MovementComponent's limits, and landing on
 * a new pad adds that pad's value to the player's score. Touching a planet, or failing a landing
 * check, explodes the lander, takes 50 fuel and restarts the player.
 */
using GarageGames.Torque.Core;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace RaceToLand
{
    /// <summary>
    /// Handles landing and crashing of a lander
    /// </summary>
    [TorqueXmlSchemaType]
    public class LanderCollisionComponent : TorqueComponent, ITickObject
    {
        // Object types for speed
        static TorqueObjectType _landerType;
        static TorqueObjectType _planetType;
        static TorqueObjectType _landingBlockType;

        /// <summary>
        /// Get the scene object this component is owned by
        /// </summary>
        public T2DSceneObject SceneObject
        {
            get { return Owner as T2DSceneObject; }
        }

        /// <summary>
        /// Default callback. Because the field is static, assigning the property changes the
        /// callback for every lander.
        /// </summary>
        private static T2DOnCollisionDelegate _landerCollisionMethod = new T2DOnCollisionDelegate(LanderCollision);

        [TorqueXmlSchemaType]
        public static T2DOnCollisionDelegate LanderCollisionMethod
        {
            get { return _landerCollisionMethod; }
            set { _landerCollisionMethod = value; }
        }

        public static void LanderCollision(T2DSceneObject us, T2DSceneObject them, T2DCollisionInfo info, ref T2DResolveCollisionDelegate resolve, ref T2DCollisionMaterial physicsMaterial)
        {
            MovementComponent move = us.Components.FindComponent<MovementComponent>();
            if (move == null)
                return;
            // Once a lander has landed, further contacts are ignored, so a lander resting on a pad
            // is neither scored again nor crashed.
            if (move.Landed)
                return;
            // Contact with another lander leaves this false and does nothing. So does contact with
            // anything that is neither a landing block nor a planet.
            bool crashed = false;

            // If we bumped into something other than our own Lander type
            if (!((them.ObjectType.Bits & _landerType.Bits) == _landerType.Bits))
            {
                // Check if we hit a landing platform
                if ((them.ObjectType.Bits & _landingBlockType.Bits) == _landingBlockType.Bits)
                {
                    //rotation values are 0 - 360, so the upright position is seen as 0 && 360
                    //180 is pointing straight down at the block
                    //we want to see the abssolute value of the relative value of the range 0 - 180
                    //this is so any compensation below 180 toward 0 - is inverted to deviation 160 - 180 build toward 180
                    float rotation = System.Math.Abs(us.Rotation - 180);
                    // now put this within the range of 0 - 180 again
                    rotation = System.Math.Abs(180 - rotation);

                    // Each velocity component must be strictly below its safe speed, and the tilt
                    // below SafeAngleDifference. The two Abs steps turn rotation into the
                    // deviation from upright. A rotation of 10 gives |10-180| = 170, then
                    // |180-170| = 10. A rotation of 350 also gives 170 and then 10. A rotation of
                    // 180, upside down, gives 180.
                    if ((System.Math.Abs(us.Physics.VelocityX) < move.SafeSpeedX && 
                            System.Math.Abs(us.Physics.VelocityY) < move.SafeSpeedY) && (rotation < move.SafeAngleDifference))
                    {
                        //offset position to center x == center 
                        Vector2 pos = new Vector2(us.Position.X + 1000, us.Position.Y + 1000);
                        Vector2 landpos = new Vector2(them.Position.X + 1000, them.Position.Y + 1000);
                        // The lander's whole width must lie inside the pad's width. A pad at x 0
                        // with width 20 spans -10..10, so a lander of width 6 at x 5 (2..8) lands,
                        // while the same lander at x 8 (5..11) crashes.
                        if ((pos.X - us.Size.X / 2f >= landpos.X - them.Size.X / 2f) &&
                            (pos.X + us.Size.X / 2f <= landpos.X + them.Size.X / 2f))
                        {

                            // Snaps the lander upright and stops it before marking it as landed.
                            us.Rotation = 0;
                            us.Physics.Velocity = new Vector2(0, 0);
                            move.Landed = true;
                            LanderCollisionComponent lander = us.Components.FindComponent<LanderCollisionComponent>();
                            if (lander != null)
                            {
                                LandingPadComponent pad = them.Components.FindComponent<LandingPadComponent>();
                                // Landing again on the pad last scored on gives nothing; points
                                // come only from reaching a different pad.
                                if (pad != null && lander.LastLandingPad != pad)
                                {
                                    lander.LastLandingPad = pad;
                                    // The score and the sound need the player's data component to
                                    // be registered with Game. Without it the landing still
                                    // counts, but no points are added.
                                    PlayerDataComponent playerDataComponent = Game.Instance.GetPlayerDataComponent(move.PlayerNumber);
                                    if (playerDataComponent != null)
                                    {
                                        playerDataComponent.Score += pad.PadValue;
                                        Game.Instance.PlayTaDa();
                                    }
                                }
                            }
                        }
                        else
                        {
                            crashed = true;
                        }
                   }
                    else
                    {
                        crashed = true;
                    }
                }
                else if ((them.ObjectType.Bits & _planetType.Bits) == _planetType.Bits) 
                {
                    crashed = true;
                }

                if(crashed)
                {
                    // Runs the left motor at full strength and the right motor not at all. The
                    // cast uses PlayerNumber directly as the gamepad index.
                    GamePad.SetVibration((PlayerIndex)move.PlayerNumber, 1f, 0f);
                    Game.Instance.PlayExplosion();
                    move.Visible = false;
                    // Each crash costs 50 fuel, and RestartPlayer is told whether exactly zero
                    // fuel is left.
                    move.Fuel = move.Fuel - 50f;
                    // The explosion is a clone of the registered ExplosionTemplate, placed where
                    // the lander was. The lander itself is then moved to (1000, 1000).
                    T2DSceneObject explosion = (T2DSceneObject)TorqueObjectDatabase.Instance.FindObject<T2DSceneObject>("ExplosionTemplate").Clone();
                    explosion.Position = us.Position;
                    us.Position = new Vector2(1000, 1000);
                    TorqueObjectDatabase.Instance.Register(explosion);
                    Game.Instance.RestartPlayer(move.PlayerNumber, (move.Fuel == 0f));
                }
            }
        }

        /// <summary>
        /// Getter/Setter for the last landing pad landed on
        /// </summary>
        public LandingPadComponent LastLandingPad
        {
            get { return _lastLandingPad; }
            set { _lastLandingPad = value; }
        }

        /// <summary>
        /// The pad most recently scored on, compared by reference in LanderCollision.
        /// </summary>
        private LandingPadComponent _lastLandingPad;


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

            // The Valid checks mean the lookup runs only on the first registration, and all
            // instances share the types.
            if (!_landerType.Valid)
                _landerType = TorqueObjectDatabase.Instance.GetObjectType("Lander");
            if (!_planetType.Valid)
                _planetType = TorqueObjectDatabase.Instance.GetObjectType("Planet");
            if (!_landingBlockType.Valid)
                _landingBlockType = TorqueObjectDatabase.Instance.GetObjectType("LandingBlock");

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
    }
}
