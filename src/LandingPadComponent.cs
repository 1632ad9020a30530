/*
 * Shows a pad's point value as a yellow label at the pad's screen position and hides it while the
 * game is paused or over. On registration it scales PadValue by difficulty, creates the label and
 * registers for ticks. ProcessTick then polls the game state about every 0.2 seconds and changes
 * the label's visibility only when the state has changed. LanderCollisionComponent reads PadValue
 * when it awards points.
 */
using GarageGames.Torque.Core;
using GarageGames.Torque.GUI;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RaceToLand
{
    /// <summary>
    /// Displays the score value of a landing pad
    /// </summary>
    [TorqueXmlSchemaType]
    public class LandingPadComponent : TorqueComponent, ITickObject
    {
        private int _padValue;
        private GUITextStyle _style;
        private GUIText _text;
        /// <summary>
        /// Captured when the component is constructed, so the first poll compares against the state
        /// at that moment.
        /// </summary>
        private Game.GameStates _lastGameState = Game.Instance.GameState;
        private float _checkPauseTime = 0f;

        /// <summary>
        /// Get the scene object this component is owned by
        /// </summary>
        public T2DSceneObject SceneObject
        {
            get { return Owner as T2DSceneObject; }
        }

        /// <summary>
        /// Getter/Setter for the points awarded for landing on this pad
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue = "20")]
        public int PadValue
        {
            get { return _padValue; }
            set { _padValue = value; }
        }

        public virtual void ProcessTick(Move move, float dt)
        {
            // Elapsed time builds up until it passes 0.2 and is then reset. The tick that does the
            // check adds no time.
            if (_checkPauseTime > 0.2f)
            {
                _checkPauseTime = 0f;
                if (Game.Instance.GameState != _lastGameState)
                {
                    if ((Game.Instance.GameState == Game.GameStates.Paused) ||
                        (Game.Instance.GameState == Game.GameStates.GameOver))
                        _text.Visible = false;
                    else
                        _text.Visible = true;
                    _lastGameState = Game.Instance.GameState;
                }
            }
            else
                _checkPauseTime += dt;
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

            Vector2 pos = Game.Instance.ObjectToGUI(SceneObject.Position);
            GUISceneview gui = GUICanvas.Instance.FindObject<GUISceneview>(true);
            switch (Game.Instance.GameDifficulty)
            {
                // Easy, and any other value, keeps the base value. With the default of 20, Medium
                // gives 40 and Hard 60. The scaled value is written back, so both the label and
                // the awarded score use it.
                case Game.Difficulty.Medium: PadValue *= 2; break;
                case Game.Difficulty.Hard: PadValue *= 3; break;
            }
            _style = new GUITextStyle();
            _style.FontType = "arial14";
            _style.TextColor[CustomColor.Default] = Color.Yellow;
            _style.SizeToText = true;

            _text = new GUIText();
            _text.Style = _style;
            _text.Text = PadValue.ToString();
            // Centres the label horizontally on the pad's GUI position, using the text's measured
            // width.
            _text.Position = new Vector2(pos.X - _text.Size.X/2f, pos.Y + _text.Size.X / 2f);
            _text.Visible = true;
            _text.Folder = gui;

            // Needed for ProcessTick to be called, so that the label can hide when the game is
            // paused or over.
            ProcessList.Instance.AddTickCallback(Owner, this);
            return true;
        }


        protected override void _OnUnregister()
        {
            // Detaches the label from the GUI when the pad's component goes away.
            _text.Folder = null;
            base._OnUnregister();
        }

        protected override void _RegisterInterfaces(TorqueObject owner)
        {
            base._RegisterInterfaces(owner);
        }
    }
}
