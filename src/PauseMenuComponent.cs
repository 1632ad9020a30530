/*
 * Shows a "Reconnect Controller" warning above a pause menu object. On registration it publishes
 * itself as Game.Instance.PauseMenu, builds a yellow text label centred over the object's screen
 * position and attaches it to the main scene view. The label's visibility starts from
 * Game.Instance.PlayerDisconnected and is later driven through the write-only PlayerDisconnected
 * property. Unregistering clears the global reference and detaches the label.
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
    public class PauseMenuComponent : TorqueComponent, ITickObject
    {
        public T2DSceneObject SceneObject
        {
            get { return Owner as T2DSceneObject; }
        }

        /// <summary>
        /// Writes are ignored until registration has created the label.
        /// </summary>
        public bool PlayerDisconnected
        {
            set 
            {
                if (_text != null)
                    _text.Visible = value; 
            }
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

        public int Layer
        {
            get
            {
                return SceneObject.Layer;
            }
            set
            {
                if (SceneObject != null)
                    SceneObject.Layer = value;
            }
        }

        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
                return false;

            if (owner as T2DSceneObject == null)
                return false;

            Game.Instance.PauseMenu = this;

            Vector2 temp = Game.Instance.ObjectToGUI(SceneObject.Position);

            GUISceneview mainScene = GUICanvas.Instance.FindObject<GUISceneview>(true);

            _style = new GUITextStyle();
            _style.FontType = "arial18";
            _style.TextColor[CustomColor.ColorBase] = Color.Yellow;
            _style.SizeToText = true;

            _text = new GUIText();
            _text.Style = _style;
            _text.Text = "Reconnect Controller";

            // Centres the label horizontally and raises it 60 units. With temp at (640, 360) and a
            // label 200 wide, the position is (540, 300). Style and text are set first, so Size is
            // read from the finished label.
            _text.Position = new Vector2(temp.X - _text.Size.X / 2, temp.Y - 60);

            _text.Visible = Game.Instance.PlayerDisconnected;

            // Putting the label in the main scene view's folder is what places it on screen.
            // _OnUnregister sets the folder back to null to remove it.
            _text.Folder = mainScene;

            return true;
        }

        protected override void _OnUnregister()
        {
            Game.Instance.PauseMenu = null;
            _text.Folder = null;

            base._OnUnregister();
        }

        protected override void _RegisterInterfaces(TorqueObject owner)
        {
            base._RegisterInterfaces(owner);
        }

        GUITextStyle _style;
        GUIText _text;
    }
}
