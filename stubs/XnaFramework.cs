// Stand-in for the game framework Microsoft.Xna.Framework (3.x API): the game loop, idle devices, sound without a sound card, a storage folder on disk and unpaid gamer services. Written from what src/ calls; nothing is drawn or played.
global using Vector2 = System.Numerics.Vector2;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }

    public static class MathHelper
    {
        public static float Clamp(float value, float min, float max)
        {
            return Math.Clamp(value, min, max);
        }
    }

    public class GameTime
    {
        public TimeSpan ElapsedGameTime { get; internal set; }
    }

    public class GameComponent
    {
        public GameComponent(Game game)
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }
    }

    /// <summary>
    /// The game loop: the first Tick begins the run, and Run ticks at a fixed step of 1/60 s until
    /// Exit is called.
    /// </summary>
    public class Game
    {
        private static readonly TimeSpan _step = TimeSpan.FromSeconds(1.0 / 60.0);
        private readonly GameTime _gameTime = new GameTime();
        private bool _running;

        public List<GameComponent> Components { get; } = new List<GameComponent>();

        internal bool IsExiting { get; private set; }

        public void Run()
        {
            while (!IsExiting)
            {
                Tick();
                Thread.Sleep(_step);
            }
        }

        public void Tick()
        {
            if (!_running)
            {
                _running = true;
                BeginRun();
            }
            _gameTime.ElapsedGameTime = _step;
            Update(_gameTime);
        }

        public void Exit()
        {
            IsExiting = true;
        }

        protected virtual void BeginRun()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components.ToArray())
            {
                component.Update(gameTime);
            }
        }
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    public readonly record struct Color(byte R, byte G, byte B)
    {
        public static Color Black => new Color(0, 0, 0);
        public static Color Red => new Color(255, 0, 0);
        public static Color Yellow => new Color(255, 255, 0);
        public static Color LightGreen => new Color(144, 238, 144);
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions
    {
        Immediate
    }

    public class AudioEngine
    {
        public AudioEngine(string settingsFile)
        {
        }

        public void Update()
        {
        }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine audioEngine, string waveBankFile)
        {
        }
    }

    public class SoundBank
    {
        public SoundBank(AudioEngine audioEngine, string soundBankFile)
        {
        }

        public Cue GetCue(string name)
        {
            return new Cue();
        }
    }

    /// <summary>
    /// A cue plays from Play until Stop.
    /// </summary>
    public class Cue
    {
        internal Cue()
        {
        }

        public bool IsPlaying { get; private set; }

        public void Play()
        {
            IsPlaying = true;
        }

        public void Stop(AudioStopOptions options)
        {
            IsPlaying = false;
        }
    }
}

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Key codes as the keyboard reports them.
    /// </summary>
    public enum Keys
    {
        Enter = 13,
        Escape = 27,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        A = 65,
        B = 66,
        X = 88,
        Y = 89
    }

    /// <summary>
    /// One pad as the host sets it: Buttons holds the engine's GamePadActions numbers of the
    /// buttons held down; a stick's Y grows upward.
    /// </summary>
    public class GamePadState
    {
        public bool IsConnected { get; internal set; } = true;
        internal int Buttons { get; set; }
        internal Vector2 LeftStick { get; set; }
        internal Vector2 RightStick { get; set; }
    }

    /// <summary>
    /// Four pads, connected and idle until the host sets another state.
    /// </summary>
    public static class GamePad
    {
        private static readonly GamePadState[] _states = { new GamePadState(), new GamePadState(), new GamePadState(), new GamePadState() };

        internal static readonly Vector2[] Vibration = new Vector2[4];

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return _states[(int)playerIndex];
        }

        internal static void SetState(PlayerIndex playerIndex, GamePadState state)
        {
            _states[(int)playerIndex] = state;
        }

        public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            Vibration[(int)playerIndex] = new Vector2(leftMotor, rightMotor);
        }
    }

    /// <summary>
    /// The keyboard: the keys the host holds down, none at first.
    /// </summary>
    public static class Keyboard
    {
        internal static readonly HashSet<Keys> KeysDown = new HashSet<Keys>();
    }
}

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// The one storage device: each container is a folder beside the program.
    /// </summary>
    public class StorageDevice
    {
        public bool IsConnected
        {
            get { return true; }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Storage", titleName)).FullName);
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    using Microsoft.Xna.Framework.Storage;

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    /// <summary>
    /// The system guide with no online service: the game is a trial until bought, and nothing here
    /// sells it; only a test's own call sets Bought.
    /// </summary>
    public static class Guide
    {
        private static readonly StorageDevice _storageDevice = new StorageDevice();

        internal static bool Bought { get; set; }

        public static bool SimulateTrialMode { get; set; }

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode || !Bought; }
        }

        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Fails unless a gamer is signed in on that pad; the marketplace never completes a sale.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == player)
                {
                    return;
                }
            }
            throw new InvalidOperationException("No gamer is signed in on " + player + ".");
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            IAsyncResult result = Task.FromResult(_storageDevice);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        internal SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        internal SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; }
    }

    /// <summary>
    /// Nobody is signed in until the host signs a gamer in.
    /// </summary>
    public class SignedInGamer
    {
        private static readonly List<SignedInGamer> _signedInGamers = new List<SignedInGamer>();

        private SignedInGamer(string gamertag, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            PlayerIndex = playerIndex;
        }

        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public static IReadOnlyList<SignedInGamer> SignedInGamers
        {
            get { return _signedInGamers; }
        }

        public string Gamertag { get; }

        public PlayerIndex PlayerIndex { get; }

        internal static void SignIn(PlayerIndex playerIndex, string gamertag)
        {
            SignedInGamer gamer = new SignedInGamer(gamertag, playerIndex);
            _signedInGamers.Add(gamer);
            SignedIn?.Invoke(null, new SignedInEventArgs(gamer));
        }

        internal static void SignOut(PlayerIndex playerIndex)
        {
            SignedInGamer gamer = _signedInGamers.Find(g => g.PlayerIndex == playerIndex);
            if (gamer != null)
            {
                _signedInGamers.Remove(gamer);
                SignedOut?.Invoke(null, new SignedOutEventArgs(gamer));
            }
        }

        /// <summary>
        /// Signs everybody out quietly and drops the handlers of earlier games.
        /// </summary>
        internal static void Reset()
        {
            _signedInGamers.Clear();
            SignedIn = null;
            SignedOut = null;
        }
    }
}
