// Stand-in for the 2D engine's GarageGames.Torque.T2D: scene objects, physics values, mounting and the collision signatures. Written from what src/ calls; nothing is drawn and no collision is detected.
using System;
using System.Collections.Generic;
using GarageGames.Torque.Core;
using GarageGames.Torque.Materials;

namespace GarageGames.Torque.T2D
{
    public class T2DPhysicsComponent : TorqueComponent
    {
        public Vector2 Velocity { get; set; }

        public float VelocityX
        {
            get { return Velocity.X; }
            set { Velocity = new Vector2(value, Velocity.Y); }
        }

        public float VelocityY
        {
            get { return Velocity.Y; }
            set { Velocity = new Vector2(Velocity.X, value); }
        }

        /// <summary>
        /// Degrees a second.
        /// </summary>
        public float AngularVelocity { get; set; }
    }

    public class T2DSceneObject : TorqueObject
    {
        private readonly List<T2DSceneObject> _mountedObjects = new List<T2DSceneObject>();

        public Vector2 Position { get; set; }

        public Vector2 Size { get; set; }

        /// <summary>
        /// Degrees within 0..360; 0 points up, 90 right.
        /// </summary>
        public float Rotation { get; set; }

        public int Layer { get; set; }

        public bool Visible { get; set; } = true;

        public TorqueObjectType ObjectType { get; set; }

        public T2DPhysicsComponent Physics { get; } = new T2DPhysicsComponent();

        /// <summary>
        /// Only adds this object to the parent's list. In the engine, a mounted object then follows
        /// its parent's position and rotation; here each object keeps moving by its own velocity
        /// alone.
        /// </summary>
        public void Mount(T2DSceneObject parent)
        {
            parent._mountedObjects.Add(this);
        }

        public void GetMountedObjects(string name, List<T2DSceneObject> list)
        {
            list.AddRange(_mountedObjects);
        }

        internal override void CopyTo(TorqueObject clone)
        {
            base.CopyTo(clone);
            T2DSceneObject copy = (T2DSceneObject)clone;
            copy.Position = Position;
            copy.Size = Size;
            copy.Rotation = Rotation;
            copy.Layer = Layer;
            copy.Visible = Visible;
            copy.ObjectType = ObjectType;
            copy.Physics.Velocity = Physics.Velocity;
            copy.Physics.AngularVelocity = Physics.AngularVelocity;
            foreach (T2DSceneObject mounted in _mountedObjects)
            {
                ((T2DSceneObject)mounted.Clone()).Mount(copy);
            }
        }
    }

    public class T2DStaticSprite : T2DSceneObject
    {
        public RenderMaterial Material { get; set; }
    }

    public class T2DAnimatedSprite : T2DSceneObject
    {
    }

    public class T2DSceneCamera : TorqueObject
    {
        public float FarDistance { get; set; }
    }

    public static class T2DVectorUtil
    {
        /// <summary>
        /// The unit vector at the angle in degrees, with y growing downward: 0 gives (0, -1), 90
        /// gives (1, 0).
        /// </summary>
        public static Vector2 VectorFromAngle(float angle)
        {
            double radians = angle * Math.PI / 180.0;
            return new Vector2((float)Math.Sin(radians), (float)-Math.Cos(radians));
        }
    }

    public class T2DCollisionInfo
    {
    }

    public class T2DCollisionMaterial
    {
    }

    public delegate void T2DResolveCollisionDelegate(T2DSceneObject ourObject, T2DSceneObject theirObject);

    public delegate void T2DOnCollisionDelegate(T2DSceneObject ourObject, T2DSceneObject theirObject, T2DCollisionInfo info, ref T2DResolveCollisionDelegate resolve, ref T2DCollisionMaterial physicsMaterial);
}
