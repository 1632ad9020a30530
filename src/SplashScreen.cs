/*
 * Shows a bitmap splash that fades in over one second, waits one and fades out over one.
 * OnSplashFinished then switches the game to its instructions state and makes a new, empty
 * GUISceneview the canvas content; components such as Text2DComponent later find that sceneview
 * with FindObject.
 */
using GarageGames.Torque.Core;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using GarageGames.Torque.XNA;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.GUI;
using Microsoft.Xna.Framework;

namespace RaceToLand
{
    /// <summary>
    /// Short splash screen utilizing GUI.
    /// </summary>
    public class SplashScreen : GUISplash, IGUIScreen
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SplashScreen()
            : base()
        {
            GUISplashStyle splashStyle = new GUISplashStyle();
            splashStyle.FadeInSec = 1;
            splashStyle.FadeOutSec = 1;
            splashStyle.FadeWaitSec = 1;

            splashStyle.Bitmap = "data\\images\\splash_tx_standard_800x600.png";
            splashStyle.PreserveAspectRatio = true;

            Name = "SplashScreen";
            Style = splashStyle;
            Size = new Vector2(800, 600);
            OnFadeFinished = new OnSplashFinished(OnSplashFinished);

            // Just for fun, let's put some bars on the top and bottom.
            GUIStyle barStyle = new GUIStyle();
            barStyle.IsOpaque = true;
            barStyle.FillColor[0] = Microsoft.Xna.Framework.Graphics.Color.Black;
            GUIControl letterBox = new GUIControl();
            letterBox.Style = barStyle;
            // An opaque black control set as the canvas LetterBoxControl draws the bars.
            GUICanvas.Instance.LetterBoxControl = letterBox;

        }

        /// <summary>
        /// Called when the splash screen has finished its work.
        /// </summary>
        public void OnSplashFinished()
        {
            // The state changes before the sceneview is created; the new sceneview becomes the
            // content only on the last line.
            Game.Instance.GameState = Game.GameStates.Instructions;

            GUIStyle sceneviewStyle = new GUIStyle();

            GUISceneview sceneview = new GUISceneview();
            sceneview.Style = sceneviewStyle;

            GUICanvas.Instance.SetContentControl(sceneview);
        }
    }
}
