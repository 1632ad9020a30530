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
    /// <summary>
    /// Marker component that registers its owner as the game over menu so the game can reach it
    /// through Game.Instance.
    /// </summary>
    [TorqueXmlSchemaType]
    public class GameOverMenuComponent : TorqueComponent, ITickObject
    {
        #region Properties

        public T2DSceneObject SceneObject
        {
            get { return Owner as T2DSceneObject; }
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

        public int Layer
        {
            // The getter has no null check and throws if there is no owner, unlike the setter,
            // which ignores the call.
            get { return SceneObject.Layer; }
            set
            {
                if (SceneObject != null)
                {
                    SceneObject.Layer = value;
                }
            }
        }

        #endregion

        #region Registration

        protected override bool _OnRegister(TorqueObject owner)
        {
            // Registration fails for owners that are not T2DSceneObject, leaving GameOverMenu
            // unset.
            if (!base._OnRegister(owner) || !(owner is T2DSceneObject))
                return false;



            // No other owner has access to the GameOverMenuComponent, so force the singleton.
            Game.Instance.GameOverMenu = this;


            return true;
        }

        protected override void _OnUnregister()
        {
            //Frequent leak point for singleton objects.
            //Clear the reference to this ComponentName object.
            Game.Instance.GameOverMenu = null;

            base._OnUnregister();
        }

        protected override void _RegisterInterfaces(TorqueObject owner)
        {
            base._RegisterInterfaces(owner);
        }

        #endregion
    }
}
