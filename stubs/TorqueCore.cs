// Stand-in for the 2D engine GarageGames.Torque (Core, Sim, XNA, Materials and the namespaces src/ only imports): objects, components, the object database, input, ticks and the scene loader. Written from what src/ calls; no scene file is read.
using System;
using System.Collections.Generic;
using System.Linq;
using GarageGames.Torque.Core;
using GarageGames.Torque.GUI;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GarageGames.Torque.GameUtil { }
namespace GarageGames.Torque.MathUtil { }
namespace GarageGames.Torque.Platform { }
namespace GarageGames.Torque.Profiling { }

namespace GarageGames.Torque.Core
{
    [AttributeUsage(AttributeTargets.All)]
    public class TorqueXmlSchemaTypeAttribute : Attribute
    {
        public string DefaultValue { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TorqueXmlSchemaDependencyAttribute : Attribute
    {
        public Type Type { get; set; }
    }

    public struct TorqueObjectType
    {
        internal TorqueObjectType(ulong bits)
        {
            Bits = bits;
        }

        public ulong Bits { get; }

        public bool Valid
        {
            get { return Bits != 0; }
        }
    }

    public class ValueInterface<T>
    {
        public T Value { get; set; }
    }

    public class ValueInPlaceInterface<T> : ValueInterface<T>
    {
        public ValueInPlaceInterface(T value)
        {
            Value = value;
        }
    }

    public class TorqueComponent
    {
        public TorqueObject Owner { get; internal set; }

        public virtual void CopyTo(TorqueComponent obj)
        {
        }

        protected virtual bool _OnRegister(TorqueObject owner)
        {
            Owner = owner;
            return true;
        }

        protected virtual void _OnUnregister()
        {
        }

        protected virtual void _RegisterInterfaces(TorqueObject owner)
        {
        }

        internal void Register(TorqueObject owner)
        {
            if (_OnRegister(owner))
            {
                _RegisterInterfaces(owner);
            }
        }

        internal void Unregister()
        {
            _OnUnregister();
        }
    }

    public class TorqueComponentContainer
    {
        private readonly TorqueObject _owner;
        internal readonly List<TorqueComponent> Components = new List<TorqueComponent>();

        internal TorqueComponentContainer(TorqueObject owner)
        {
            _owner = owner;
        }

        public void AddComponent(TorqueComponent component)
        {
            component.Owner = _owner;
            Components.Add(component);
        }

        public T FindComponent<T>() where T : TorqueComponent
        {
            return Components.OfType<T>().FirstOrDefault();
        }

        public T GetInterface<T>(string type, string name) where T : class
        {
            return _owner.Interfaces.GetValueOrDefault(type + "/" + name) as T;
        }
    }

    public class TorqueObject
    {
        internal readonly Dictionary<string, object> Interfaces = new Dictionary<string, object>();

        public TorqueObject()
        {
            Components = new TorqueComponentContainer(this);
        }

        public virtual string Name { get; set; }

        public bool IsTemplate { get; set; }

        public TorqueComponentContainer Components { get; }

        internal long RegisterId { get; set; }

        public void RegisterCachedInterface(string type, string name, TorqueComponent component, object value)
        {
            Interfaces[type + "/" + name] = value;
        }

        /// <summary>
        /// A fresh, unregistered copy of the same type with a copy of each component.
        /// </summary>
        public TorqueObject Clone()
        {
            TorqueObject clone = (TorqueObject)Activator.CreateInstance(GetType());
            CopyTo(clone);
            return clone;
        }

        internal virtual void CopyTo(TorqueObject clone)
        {
            foreach (TorqueComponent component in Components.Components)
            {
                TorqueComponent copy = (TorqueComponent)Activator.CreateInstance(component.GetType());
                component.CopyTo(copy);
                clone.Components.AddComponent(copy);
            }
        }
    }

    /// <summary>
    /// Holds the registered objects in the order they came. A template is only stored so that
    /// FindObject finds it; any other object's components are registered with it.
    /// </summary>
    public class TorqueObjectDatabase
    {
        private static readonly Dictionary<string, ulong> _objectTypes = new Dictionary<string, ulong>();
        private readonly List<TorqueObject> _objects = new List<TorqueObject>();
        private long _nextId = 1;

        public static TorqueObjectDatabase Instance { get; internal set; }

        internal long NextId
        {
            get { return _nextId; }
        }

        internal IReadOnlyList<TorqueObject> Objects
        {
            get { return _objects; }
        }

        public void Register(TorqueObject obj)
        {
            obj.RegisterId = _nextId++;
            _objects.Add(obj);
            if (!obj.IsTemplate)
            {
                foreach (TorqueComponent component in obj.Components.Components.ToArray())
                {
                    component.Register(obj);
                }
            }
        }

        public void Unregister(TorqueObject obj)
        {
            if (!_objects.Remove(obj))
            {
                return;
            }
            obj.RegisterId = 0;
            if (!obj.IsTemplate)
            {
                foreach (TorqueComponent component in obj.Components.Components.ToArray())
                {
                    component.Unregister();
                }
            }
            ProcessList.Instance.RemoveTickCallbacks(obj);
        }

        /// <summary>
        /// Unregisters, newest first, every object registered since the given id.
        /// </summary>
        internal void UnregisterSince(long firstId)
        {
            foreach (TorqueObject obj in _objects.Where(o => o.RegisterId >= firstId).Reverse().ToArray())
            {
                Unregister(obj);
            }
        }

        public T FindObject<T>(string name) where T : class
        {
            return _objects.FirstOrDefault(o => o.Name == name && o is T) as T;
        }

        public T FindObject<T>() where T : class
        {
            return _objects.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Each type name gets its own bit, the same one in every game.
        /// </summary>
        public TorqueObjectType GetObjectType(string name)
        {
            if (!_objectTypes.TryGetValue(name, out ulong bits))
            {
                bits = 1UL << _objectTypes.Count;
                _objectTypes[name] = bits;
            }
            return new TorqueObjectType(bits);
        }
    }
}

namespace GarageGames.Torque.Sim
{
    public class Move
    {
        public Vector2[] Sticks { get; } = new Vector2[1];
    }

    public interface ITickObject
    {
        void ProcessTick(Move move, float dt);
        void InterpolateTick(float k);
    }

    /// <summary>
    /// Calls each tick callback once an engine step, with the Move of the player whose control
    /// object owns it.
    /// </summary>
    public class ProcessList
    {
        private readonly List<KeyValuePair<TorqueObject, ITickObject>> _callbacks = new List<KeyValuePair<TorqueObject, ITickObject>>();

        public static ProcessList Instance { get; internal set; }

        public void AddTickCallback(TorqueObject obj, ITickObject tickObject)
        {
            _callbacks.Add(new KeyValuePair<TorqueObject, ITickObject>(obj, tickObject));
        }

        internal void RemoveTickCallbacks(TorqueObject obj)
        {
            _callbacks.RemoveAll(c => c.Key == obj);
        }

        /// <summary>
        /// Each callback is called once per engine step with that whole step's dt, and
        /// InterpolateTick is never called. The engine instead processes ticks at a fixed interval
        /// and calls InterpolateTick between them.
        /// </summary>
        internal void ProcessTick(float dt)
        {
            foreach (KeyValuePair<TorqueObject, ITickObject> callback in _callbacks.ToArray())
            {
                callback.Value.ProcessTick(PlayerManager.Instance.GetMove(callback.Key), dt);
            }
        }
    }

    /// <summary>
    /// Pad buttons; Buttons of a pad's state holds these numbers.
    /// </summary>
    public enum GamePadActions
    {
        DPadLeft = 1,
        DPadRight = 2,
        LeftShoulder = 4,
        RightShoulder = 8,
        Start = 16,
        Back = 32,
        A = 1024,
        B = 2048,
        X = 4096,
        Y = 8192,
        A_Button = A,
        B_Button = B,
        X_Button = X,
        Y_Button = Y
    }

    public enum KeyboardActions
    {
        Enter = (int)Keys.Enter,
        Escape = (int)Keys.Escape,
        A = (int)Keys.A,
        B = (int)Keys.B,
        X = (int)Keys.X,
        Y = (int)Keys.Y
    }

    /// <summary>
    /// Pad events: the buttons under their GamePadActions numbers, the left stick past half-way
    /// left or right as buttons, and the stick axes for moves.
    /// </summary>
    public enum InputEvent
    {
        ButtonDpadLeft = (int)GamePadActions.DPadLeft,
        ButtonDpadRight = (int)GamePadActions.DPadRight,
        ButtonLB = (int)GamePadActions.LeftShoulder,
        ButtonRB = (int)GamePadActions.RightShoulder,
        ButtonStart = (int)GamePadActions.Start,
        ButtonBack = (int)GamePadActions.Back,
        ButtonA = (int)GamePadActions.A,
        ButtonB = (int)GamePadActions.B,
        ButtonX = (int)GamePadActions.X,
        AxisOneLeft = 1 << 16,
        AxisOneRight = 1 << 17,
        AxisOneX = 1 << 18,
        AxisOneY = 1 << 19,
        AxisTwoX = 1 << 20,
        AxisTwoY = 1 << 21
    }

    public enum MoveMapTypes
    {
        XAxis,
        YAxis,
        XAxisPos,
        XAxisNeg,
        YAxisPos,
        YAxisNeg
    }

    public class InputMap
    {
        public delegate void ActionDelegate(float val);

        internal readonly List<Tuple<int, uint, ActionDelegate>> Actions = new List<Tuple<int, uint, ActionDelegate>>();
        internal readonly List<Tuple<int, uint, MoveMapTypes, int>> Moves = new List<Tuple<int, uint, MoveMapTypes, int>>();

        public void BindAction(int deviceNumber, uint objectId, ActionDelegate action)
        {
            Actions.Add(Tuple.Create(deviceNumber, objectId, action));
        }

        public void BindMove(int deviceNumber, uint objectId, MoveMapTypes moveType, int index)
        {
            Moves.Add(Tuple.Create(deviceNumber, objectId, moveType, index));
        }
    }

    /// <summary>
    /// Reads the four pads and the keyboard each engine step, calls each player's bound actions
    /// with 1 on press and 0 on release, and fills each player's Move from the bound axes and keys.
    /// </summary>
    public class InputManager
    {
        private static readonly string[] _devices = { "gamepad0", "gamepad1", "gamepad2", "gamepad3", "keyboard" };
        private HashSet<uint>[] _down = _devices.Select(d => new HashSet<uint>()).ToArray();

        public static InputManager Instance { get; internal set; }

        public int FindDevice(string name)
        {
            return Array.IndexOf(_devices, name);
        }

        internal void Update()
        {
            HashSet<uint>[] before = _down;
            _down = _devices.Select((d, i) => _ReadDevice(i)).ToArray();
            for (int i = 0; i < 4; i++)
            {
                PlayerManager.Player player = PlayerManager.Instance.GetPlayer(i);
                if (player.InputMap != null)
                {
                    foreach (Tuple<int, uint, InputMap.ActionDelegate> action in player.InputMap.Actions.ToArray())
                    {
                        bool down = _down[action.Item1].Contains(action.Item2);
                        if (down != before[action.Item1].Contains(action.Item2))
                        {
                            action.Item3(down ? 1f : 0f);
                        }
                    }
                }

                Vector2[] sticks = player.Move.Sticks;
                Array.Clear(sticks);
                if (player.InputMap != null)
                {
                    foreach (Tuple<int, uint, MoveMapTypes, int> move in player.InputMap.Moves)
                    {
                        float value = _Value(move.Item1, move.Item2);
                        switch (move.Item3)
                        {
                            case MoveMapTypes.XAxis: case MoveMapTypes.XAxisPos: sticks[move.Item4].X += value; break;
                            case MoveMapTypes.XAxisNeg: sticks[move.Item4].X -= value; break;
                            case MoveMapTypes.YAxis: case MoveMapTypes.YAxisPos: sticks[move.Item4].Y += value; break;
                            case MoveMapTypes.YAxisNeg: sticks[move.Item4].Y -= value; break;
                        }
                    }
                }
                for (int s = 0; s < sticks.Length; s++)
                {
                    sticks[s] = Vector2.Clamp(sticks[s], -Vector2.One, Vector2.One);
                }
            }
        }

        private HashSet<uint> _ReadDevice(int device)
        {
            HashSet<uint> down = new HashSet<uint>();
            if (device == 4)
            {
                foreach (Keys key in Keyboard.KeysDown)
                {
                    down.Add((uint)key);
                }
                return down;
            }

            GamePadState state = GamePad.GetState((PlayerIndex)device);
            if (state.IsConnected)
            {
                for (int bit = 0; bit < 16; bit++)
                {
                    if ((state.Buttons & (1 << bit)) != 0)
                    {
                        down.Add(1u << bit);
                    }
                }
                if (state.LeftStick.X < -0.5f)
                {
                    down.Add((uint)InputEvent.AxisOneLeft);
                }
                if (state.LeftStick.X > 0.5f)
                {
                    down.Add((uint)InputEvent.AxisOneRight);
                }
            }
            return down;
        }

        private float _Value(int device, uint objectId)
        {
            if (device < 4)
            {
                GamePadState state = GamePad.GetState((PlayerIndex)device);
                switch ((InputEvent)objectId)
                {
                    case InputEvent.AxisOneX: return state.LeftStick.X;
                    case InputEvent.AxisOneY: return state.LeftStick.Y;
                    case InputEvent.AxisTwoX: return state.RightStick.X;
                    case InputEvent.AxisTwoY: return state.RightStick.Y;
                }
            }
            return _down[device].Contains(objectId) ? 1f : 0f;
        }
    }

    public class PlayerManager
    {
        public class Player
        {
            public TorqueObject ControlObject { get; set; }
            public InputMap InputMap { get; set; }
            internal Move Move { get; } = new Move();
        }

        private readonly Player[] _players = { new Player(), new Player(), new Player(), new Player() };

        public static PlayerManager Instance { get; internal set; }

        public Player GetPlayer(int index)
        {
            return _players[index];
        }

        internal Move GetMove(TorqueObject obj)
        {
            return _players.FirstOrDefault(p => p.ControlObject == obj)?.Move;
        }
    }
}

namespace GarageGames.Torque.Materials
{
    public class RenderMaterial : TorqueObject
    {
    }
}

namespace GarageGames.Torque.XNA
{
    /// <summary>
    /// Loads no file: registers the scene's camera, prints the file's name and runs what the host
    /// supplied for that file. All registered from then on belongs to the scene.
    /// </summary>
    public class SceneLoader
    {
        private long _sceneStart;

        internal Dictionary<string, Action> SceneContent { get; } = new Dictionary<string, Action>();

        public void Load(string file)
        {
            _sceneStart = TorqueObjectDatabase.Instance.NextId;
            TorqueObjectDatabase.Instance.Register(new T2DSceneCamera());
            Console.WriteLine("Loading scene " + file);
            if (SceneContent.TryGetValue(file, out Action content))
            {
                content();
            }
        }

        public void UnloadLastScene()
        {
            if (_sceneStart != 0)
            {
                TorqueObjectDatabase.Instance.UnregisterSince(_sceneStart);
            }
        }
    }

    /// <summary>
    /// Starts the engine's singletons afresh. Each update is one engine step: input, tick
    /// callbacks, physics, then the canvas content.
    /// </summary>
    public class TorqueGame : Microsoft.Xna.Framework.Game
    {
        public TorqueGame()
        {
            TorqueObjectDatabase.Instance = new TorqueObjectDatabase();
            ProcessList.Instance = new ProcessList();
            InputManager.Instance = new InputManager();
            PlayerManager.Instance = new PlayerManager();
            GUICanvas.Instance = new GUICanvas();
        }

        public SceneLoader SceneLoader { get; } = new SceneLoader();

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            InputManager.Instance.Update();
            ProcessList.Instance.ProcessTick(dt);
            // Only integrates each non-template scene object's velocity and angular velocity.
            // Unlike the engine's physics, no collision is checked or resolved, and a mounted
            // object does not follow its parent.
            foreach (T2DSceneObject obj in TorqueObjectDatabase.Instance.Objects.OfType<T2DSceneObject>().Where(o => !o.IsTemplate).ToArray())
            {
                obj.Position += obj.Physics.Velocity * dt;
                obj.Rotation = ((obj.Rotation + obj.Physics.AngularVelocity * dt) % 360f + 360f) % 360f;
            }
            GUICanvas.Instance.Update(dt);
        }
    }
}
