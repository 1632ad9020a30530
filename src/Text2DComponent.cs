/*
 * Draws a yellow label centred on the owner's position, converted to GUI coordinates. Text can be
 * set before registration: the value is kept in _textValue and _OnRegister creates the label with
 * it. After registration, each set re-centres the label on its new size, and unregistering
 * detaches the label from the sceneview.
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
    public class Text2DComponent : TorqueComponent, ITickObject
    {
        #region Properties

        public T2DSceneObject SceneObject
        {
            get { return Owner as T2DSceneObject; }
        }

        /// <summary>
        /// Reading goes to the label itself, while writing also keeps _textValue, which _OnRegister
        /// uses for the label's first text.
        /// </summary>
        public string Text
        {
            get { return _text.Text; }
            set
            {
                _textValue = value;
                if (_text != null)
                {
                    Vector2 pos = Game.Instance.ObjectToGUI(SceneObject.Position);

                    _text.Text = _textValue;

                    // Subtracting half the label's size centres it: with the owner at GUI (400,
                    // 300) and a 100 by 22 label, the top-left lands at (350, 289). Text is set
                    // first so that Size reflects the new string.
                    _text.Position = new Vector2(pos.X - _text.Size.X / 2, pos.Y - _text.Size.Y / 2);
                }
            }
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

        /// <summary>
        /// Nothing of this component's own is copied, so a copy starts with no stored text.
        /// </summary>
        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);

           
        }

        #endregion

        #region Registration

        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner) || !(owner is T2DSceneObject))
                return false;

            Vector2 pos = Game.Instance.ObjectToGUI(SceneObject.Position);
            // A GUISceneview, such as the one SplashScreen installs, must exist on the canvas when
            // the owner registers; the label is attached to it through Folder.
            GUISceneview sceneview = GUICanvas.Instance.FindObject<GUISceneview>(true);

            _style = new GUITextStyle();
            _style.FontType = "arial22";
            _style.TextColor[CustomColor.ColorBase] = Color.Yellow;
            _style.SizeToText = true;

            _text = new GUIText();
            _text.Style = _style;
            _text.Text = _textValue;
            _text.Position = new Vector2(pos.X - _text.Size.X / 2, pos.Y - _text.Size.Y / 2);
            _text.Visible = true;
            _text.Folder = sceneview;

            return true;
        }

        protected override void _OnUnregister()
        {
            _text.Folder = null;
            base._OnUnregister();
        }

        protected override void _RegisterInterfaces(TorqueObject owner)
        {
            base._RegisterInterfaces(owner);
        }

        #endregion

        #region Protected fields

        private GUITextStyle _style;
        private GUIText _text;
        private string _textValue;

        #endregion
    }
}
