// Stand-in for the 2D engine's GarageGames.Torque.GUI: an 800 x 600 canvas, controls in folders, text sized to its characters and a timed splash. Written from what src/ calls; nothing is drawn and no image or font is read.
using System.Collections.Generic;
using System.Linq;
using GarageGames.Torque.Core;
using Microsoft.Xna.Framework.Graphics;

namespace GarageGames.Torque.GUI
{
    public enum CustomColor
    {
        ColorBase,
        Default = ColorBase
    }

    public class ColorCollection
    {
        private readonly Dictionary<CustomColor, Color> _colors = new Dictionary<CustomColor, Color>();

        public Color this[CustomColor index]
        {
            get { return _colors.GetValueOrDefault(index); }
            set { _colors[index] = value; }
        }
    }

    public class GUIStyle
    {
        public bool IsOpaque { get; set; }

        public ColorCollection FillColor { get; } = new ColorCollection();
    }

    public class GUITextStyle : GUIStyle
    {
        public string FontType { get; set; }

        public ColorCollection TextColor { get; } = new ColorCollection();

        public bool SizeToText { get; set; }
    }

    public class GUIBitmapStyle : GUIStyle
    {
        public bool HasBorder { get; set; }
    }

    public class GUISplashStyle : GUIBitmapStyle
    {
        public float FadeInSec { get; set; }

        public float FadeWaitSec { get; set; }

        public float FadeOutSec { get; set; }

        public string Bitmap { get; set; }

        public bool PreserveAspectRatio { get; set; }
    }

    public interface IGUIScreen
    {
    }

    public delegate void OnSplashFinished();

    /// <summary>
    /// A control; one that is given a name registers itself so the canvas can find it by name.
    /// </summary>
    public class GUIControl : TorqueObject
    {
        private GUIControl _folder;
        internal readonly List<GUIControl> Children = new List<GUIControl>();

        public override string Name
        {
            get { return base.Name; }
            set
            {
                base.Name = value;
                TorqueObjectDatabase.Instance.Register(this);
            }
        }

        public GUIStyle Style { get; set; }

        public Vector2 Position { get; set; }

        public Vector2 Size { get; set; }

        public bool Visible { get; set; } = true;

        /// <summary>
        /// The parent control; null takes the control out of its parent.
        /// </summary>
        public GUIControl Folder
        {
            get { return _folder; }
            set
            {
                _folder?.Children.Remove(this);
                _folder = value;
                _folder?.Children.Add(this);
            }
        }

        internal virtual void Update(float dt)
        {
        }

        internal T Find<T>(bool recursive) where T : GUIControl
        {
            if (this is T)
            {
                return (T)this;
            }
            return recursive ? Children.Select(c => c.Find<T>(true)).FirstOrDefault(c => c != null) : null;
        }
    }

    public class GUISceneview : GUIControl
    {
    }

    /// <summary>
    /// With a style that sizes to text, the height is the font name's number and each character
    /// is half as wide.
    /// </summary>
    public class GUIText : GUIControl
    {
        private string _text;

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                if (Style is GUITextStyle style && style.SizeToText)
                {
                    float height = float.Parse(new string(style.FontType.Where(char.IsDigit).ToArray()));
                    Size = new Vector2((_text ?? "").Length * height / 2f, height);
                }
            }
        }
    }

    public class GUIBitmap : GUIControl
    {
        public string Bitmap { get; set; }
    }

    /// <summary>
    /// Fades in, holds and fades out for the times its style gives, then calls OnFadeFinished
    /// once.
    /// </summary>
    public class GUISplash : GUIBitmap
    {
        private float _elapsed;
        private bool _finished;

        public OnSplashFinished OnFadeFinished { get; set; }

        internal override void Update(float dt)
        {
            GUISplashStyle style = (GUISplashStyle)Style;
            _elapsed += dt;
            if (!_finished && _elapsed >= style.FadeInSec + style.FadeWaitSec + style.FadeOutSec)
            {
                _finished = true;
                OnFadeFinished?.Invoke();
            }
        }
    }

    public class GUICanvas
    {
        private GUIControl _contentControl;

        public static GUICanvas Instance { get; internal set; }

        public System.Drawing.RectangleF Bounds
        {
            get { return new System.Drawing.RectangleF(0f, 0f, 800f, 600f); }
        }

        public GUIControl LetterBoxControl { get; set; }

        public void SetContentControl(GUIControl control)
        {
            _contentControl = control;
        }

        public void SetContentControl(string name)
        {
            _contentControl = TorqueObjectDatabase.Instance.FindObject<GUIControl>(name);
        }

        /// <summary>
        /// Searches the content control and, when recursive, its children.
        /// </summary>
        public T FindObject<T>(bool recursive) where T : GUIControl
        {
            return _contentControl?.Find<T>(recursive);
        }

        internal void Update(float dt)
        {
            _contentControl?.Update(dt);
        }
    }
}
