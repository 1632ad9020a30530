/*
 * Runs a lander game on the Torque engine as a state machine: assigning GameState records the
 * previous state and, for most transitions, loads the scene that matches the new state. Fixed
 * four-slot arrays indexed by player number 0–3 hold each player's name, registered components,
 * lander object, alive and disconnected flags, and respawn timers. Other components reach the game
 * through the static Instance and register their per-player components through the setters. Each
 * frame, Update runs respawn timers, a throttled fuel check that ends the round, a one-time
 * high-score load from a storage device, gamepad-disconnect pausing and audio. High scores are
 * inserted in descending order, capped at ten, and saved as a count followed by the records.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Threading;

using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using GarageGames.Torque.Core;
using GarageGames.Torque.GameUtil;
using GarageGames.Torque.GUI;
using GarageGames.Torque.Platform;
using GarageGames.Torque.Profiling;
using GarageGames.Torque.XNA;
using GarageGames.Torque.T2D;

#endregion

namespace RaceToLand
{    
    /// <summary>
    /// Lander Mania!
    /// Lander Mania is a game in which the player(s) maneuvers a Lunar Lander
    /// around a landscape picking up crates or other cargo, while avoiding
    /// obstacles and rough terrain.  The player has limited gas and must manage
    /// his/her fuel consumption (and time). 
    /// 
    /// Lander Mania is played in local coop/competitive mode.
    /// 
    /// The game can be played with keyboard or gamepads.  The controls are:
    /// 
    /// Keyboard:
    /// Left Arrow (left)
    /// Right Arrow (right)
    /// Up Arrow (main engine)
    /// 
    /// Gamepad:
    /// Digital Pad Left (left)
    /// Digital Pad Right (right)
    /// A Button (main engine)
    /// 
    /// Pausing:
    /// Keyboard Only:  Plus Key
    /// Gamepad:  Start Button
    /// </summary>
    public class Game : TorqueGame
    {
        /// <summary>
        /// The Difficulty enumerator.
        /// </summary>
        public enum Difficulty
        {
            /// <summary>
            /// Held in _difficulty through GameDifficulty; the default is Medium.
            /// </summary>
            Easy,
            Medium,
            Hard 
        }

        #region GameStates

        /// <summary>
        /// An enumerator that lists the possible game states.
        /// </summary>
        public enum GameStates
        {
            /// <summary>
            /// Only the transitions handled in the GameState setter have side effects besides a
            /// scene load. LoadScene has no case for None or GameOver and does nothing for Paused,
            /// so entering those states through the setter's final branch loads nothing.
            /// </summary>
            None,
            Instructions,
            Difficulty,
            PlayerJoin,
            LevelChoose,
            Running,
            Paused,
            Exiting,
            Statistics,
            HighScores,
            GameOver
        }

        #endregion

        #region Torque Init

        // Some game level constants.
        private const int MinLevelNumber = 1;
        /// <summary>
        /// The CurrentLevel setter wraps at these bounds, and CurrentLevelString turns each level
        /// into a two-digit scene file suffix from 01 to 16.
        /// </summary>
        private const int MaxLevelNumber = 16;

        /// <summary>
        /// A static reference to the game object that is used by all of the other classes that
        /// reference the game object.
        /// </summary>
        private static Game _myGame;

        /// <summary>
        /// A static reference to the game object that will be used by all of the other classes that
        /// reference the game object.
        /// </summary>
        public static Game Instance
        {
            // This is null until Main assigns it, just before Run starts the game loop.
            get { return _myGame; }
        }

        #endregion

        #region Player Vars

        /// <summary>
        /// A zero vector here means the scale is not yet computed; ObjectToGUI fills it on first
        /// use.
        /// </summary>
        private Vector2 _guiScale = new Vector2(0f, 0f);

        /// <summary>
        /// Per-slot times in milliseconds. A non-zero restart value is a pending respawn target,
        /// and the current value accumulates elapsed time toward it in Update.
        /// </summary>
        private float[] _playerCurrentTimer = new float[4];
        private float[] _playerRestartTimer = new float[4];

        /// <summary>
        /// Every per-player array has four slots, and slot i is cast to PlayerIndex i for gamepad
        /// calls, so slot 0 is PlayerIndex.One.
        /// </summary>
        private PlayerJoinComponent[] _playerJoinComponents = new PlayerJoinComponent[4];
        private PlayerDataComponent[] _playerDataComponents = new PlayerDataComponent[4];
        private MovementComponent[] _playerMovementComponents = new MovementComponent[4];
        /// <summary>
        /// An empty string marks a slot that is not playing. Otherwise the slot holds a gamertag or
        /// the placeholder "P1" to "P4". The arrays start as empty strings rather than null because
        /// Update and the GameState setter read .Length on every slot.
        /// </summary>
        private string[] _activePlayers = new string[4] { "", "", "", "" };
        /// <summary>
        /// StartPlayer sets this flag and RestartPlayer clears it when inactivating a player. The
        /// round ends once no slot is alive.
        /// </summary>
        private bool [] _playerAlive = new bool[4];
        /// <summary>
        /// Update sets this flag when an active slot's pad drops while Running and clears it when
        /// the pad returns while Paused. The LevelChoose to Running transition resets every slot.
        /// </summary>
        private bool [] _playerDisconnected = new bool[4];
        private PlayerStatisticComponent[] _playerStatisticComponents = new PlayerStatisticComponent[4];

        #endregion

        #region Sound Vars

        /// <summary>
        /// These are created in BeginRun. Update calls _audioEngine.Update on every frame.
        /// </summary>
        private AudioEngine _audioEngine;
        private SoundBank _soundBank;
        private WaveBank _waveBank;
        /// <summary>
        /// The background and rocket cues are kept so that their IsPlaying state can be checked.
        /// The other cue fields are simply overwritten on each play.
        /// </summary>
        private Cue _backgroundMusicCue;
        private Cue _tadaCue;
        private Cue _bonkCue;
        private Cue _explosion;
        private Cue _rocketBlast;

        #endregion

        /// <summary>
        /// The GamerServices component.
        /// </summary>
        private GamerServicesComponent _gamerServicesComponent;
        /// <summary>
        /// Accumulates milliseconds while Running; the fuel and rocket check runs once this passes
        /// 200.
        /// </summary>
        private float _checkForPlayersDoneTimer;
        /// <summary>
        /// Allocated with four slots in BeginRun, filled by CreatePlayer and cleared when the
        /// PlayerJoin scene loads.
        /// </summary>
        private T2DSceneObject[] _players;

        /// <summary>
        /// The game state.
        /// </summary>
        private GameStates _gameState;
        /// <summary>
        /// The previous game state.
        /// </summary>
        private GameStates _previousGameState;

        /// <summary>
        /// External components assign these. The GameState setter moves the pause menu between
        /// layers 0 and 31, and moves the game-over menu to layer 0.
        /// </summary>
        private PauseMenuComponent _pauseMenu;
        private GameOverMenuComponent _gameOverMenu;
        private TrialNagComponent _trialNag;
        private TrialLevelOnlyComponent _trialLevelOnly;

        /// <summary>
        /// The trial flag last applied to the nag's layer, so that Update changes the layer only
        /// when Guide.IsTrialMode changes.
        /// </summary>
        private bool _lastTrialMode;

        /// <summary>
        /// Starts true so that Update keeps polling for a storage device until the high scores are
        /// loaded or device selection fails.
        /// </summary>
        private bool _gameLoadRequested =true;

        private List<Highscore> _highScores = new List<Highscore>();
        /// <summary>
        /// True at start and after a successful load. Cleared whenever loading or saving throws.
        /// </summary>
        private bool _highScoreAvailable=true;
        /// <summary>
        /// Supplied through the StorageResult setter as the result of an asynchronous storage
        /// device selector. Update completes it with Guide.EndShowStorageDeviceSelector.
        /// </summary>
        private IAsyncResult _storageResult;
        private StorageDevice _storageDevice;

        private int _currentLevel = 1;
        /// <summary>
        /// Captures the level that was just played before CurrentLevel advances, so that high-score
        /// entries record the finished level and not the next one.
        /// </summary>
        private int _scoredLevel = 1;

        private Difficulty _difficulty = Difficulty.Medium;

        public IAsyncResult StorageResult 
        {
            set { _storageResult = value; }
        }

        /// <summary>
        /// The setter always records the previous state first. Assigning the current state again
        /// falls through to the last branch and reloads that state's scene; for example, Running to
        /// Running reloads the level.
        /// </summary>
        public GameStates GameState
        {
            get
            {
                return _gameState;
            }
            set
            {
                _previousGameState = _gameState;
                _gameState = value;

                // Check the flow from instructions to the difficulty to load the sceneview.
                if (_previousGameState == GameStates.Instructions && _gameState == GameStates.Difficulty)
                {
                    // Moving from the instructions to the difficulty choice loads the difficulty
                    // scene.
                    LoadScene();
                }
                else if (_previousGameState == GameStates.Running && _gameState == GameStates.Paused)
                {
                    // Pausing loads no scene, so the running level stays intact underneath the
                    // pause menu.
                    _pauseMenu.Layer = 0;
                }
                else if (_previousGameState == GameStates.Paused && _gameState == GameStates.Running)
                {
                    // Resuming also skips LoadScene, so play continues exactly where it stopped.
                    _pauseMenu.Layer = 31;
                }
                else if (_previousGameState == GameStates.Running && _gameState == GameStates.GameOver)
                {
                    // Ending a round loads no scene. It brings the game-over menu forward, stops
                    // vibration on every slot that has a registered movement component, and
                    // advances the level.
                    _gameOverMenu.Layer = 0;

                    for (int i = 0; i < _playerMovementComponents.Length; i++)
                    {
                        // Sleeps the calling thread for 10 ms before each of the four slots, so
                        // this loop blocks the game for about 40 ms.
                        Thread.Sleep(10);
                        if (_playerMovementComponents[i] != null)
                        {
                            GamePad.SetVibration((PlayerIndex)i, 0f, 0f);
                        }
                    }

                    // Keep track of which level was just played.
                    _scoredLevel = CurrentLevel;

                    // Load the next race.
                    CurrentLevel++;

                    // CurrentLevel++ wraps 16 to 1 through the setter. That setter's trial clamp
                    // only applies in the HighScores and Statistics states, and the state is now
                    // GameOver, so trial mode wraps here instead: finishing level 3 gives 4, which
                    // becomes 1.
                    if (Guide.IsTrialMode)
                    {
                        if (CurrentLevel > 3)
                        {
                            CurrentLevel = 1;
                        }
                    }
                }
                else if (_previousGameState == GameStates.LevelChoose  && _gameState == GameStates.Running)
                {
                    // Scans for any slot with a non-empty name. If none is found, i ends equal to
                    // the array length.
                    int i = 0;
                    for (i = 0; i < _activePlayers.Length; i++)
                    {
                        // Check for at least one active players.
                        if (_activePlayers[i].Length > 0)
                        {
                            break;
                        }
                    }
                    // No active players.
                    if (i == _activePlayers.Length)
                    {
                        // Writing the field directly rather than the property reverts to
                        // LevelChoose without loading a scene. Both the current and previous state
                        // now read LevelChoose.
                        _gameState = _previousGameState;
                    }
                    // Load the level.
                    else
                    {
                        // Stale disconnect flags are cleared so that PlayerDisconnected starts
                        // false for the new level.
                        for (i = 0; i < _playerDisconnected.Length; i++)
                        {
                            _playerDisconnected[i] = false;
                        }

                        LoadScene();
                    }
                }
                else
                {

                    // Load whatever level the player was on.
                    LoadScene();
                }
            }
        }

        /// <summary>
        /// Handles a gamer signing out. During play, statistics, high scores, pause or game over,
        /// the first slot holding that gamertag falls back to its placeholder in the active list
        /// and in both of that slot's components. During PlayerJoin, the join components are asked
        /// in order to deactivate the gamertag, stopping at the first that accepts. Other states
        /// ignore the event.
        /// </summary>
        private void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            // Update the player menus to reflect changes.
            if (GameState == GameStates.Running || GameState == GameStates.Statistics ||
                GameState == GameStates.HighScores || GameState == GameStates.Paused ||
                GameState == GameStates.GameOver)
            {
                for (int i = 0; i < _activePlayers.Length; i++)
                {
                    if (_activePlayers[i] != null && _activePlayers[i] == e.Gamer.Gamertag)
                    {
                        if (_playerStatisticComponents[i] != null)
                        {
                            // For example, slot 0 becomes "P1" and slot 3 becomes "P4".
                            _playerStatisticComponents[i].PlayerName = "P" + (i + 1).ToString();
                        }

                        if (_playerDataComponents[i] != null)
                        {
                            _playerDataComponents[i].PlayerName = "P" + (i + 1).ToString();
                        }

                        _activePlayers[i] = "P" + (i + 1).ToString();

                        break;
                    }
                }
            }
            else if (GameState == GameStates.PlayerJoin)
            {
                for (int i = 0; i < _activePlayers.Length; i++)
                {
                    if (_activePlayers[i] != null && _activePlayers[i] == e.Gamer.Gamertag)
                    {
                        // Update the player join menu.
                        foreach (PlayerJoinComponent playerJoinComponent in _playerJoinComponents)
                        {
                            if (playerJoinComponent.DeactivatePlayer(e.Gamer.Gamertag))
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a gamer signing in, using the gamer's PlayerIndex as the slot. During
        /// play-related states, the gamertag replaces only that slot's own placeholder. During
        /// PlayerJoin, whatever name that slot currently holds is deactivated in the join menu.
        /// </summary>
        private void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            // Update the player menus to reflect changes.
            // Do NOT swap in a human player if there is a player waiting to join.
            if (GameState == GameStates.Running || GameState == GameStates.Statistics ||
                GameState == GameStates.HighScores || GameState == GameStates.Paused ||
                GameState == GameStates.GameOver)
            {
                int index = (int)e.Gamer.PlayerIndex;
                if (_activePlayers[index] != null)
                {
                    // Only a placeholder that matches this slot is swapped. An empty slot that is
                    // not playing, or a slot that already holds a gamertag, keeps its name.
                    if (_activePlayers[index] == "P" + (index + 1).ToString())
                    {
                        if (_playerStatisticComponents[index] != null)
                        {
                            _playerStatisticComponents[index].PlayerName = e.Gamer.Gamertag;
                        }

                        if (_playerDataComponents[index] != null)
                        {
                            _playerDataComponents[index].PlayerName = e.Gamer.Gamertag;
                        }

                        _activePlayers[index] = e.Gamer.Gamertag;
                    }
                }
            }
            // Accommodate a player that is rejoining.
            else if (GameState == GameStates.PlayerJoin)
            {
                int index = (int)e.Gamer.PlayerIndex;
                if (_activePlayers[index] != null)
                {
                    // Update the player join menu.
                    foreach (PlayerJoinComponent playerJoinComponent in _playerJoinComponents)
                    {
                        // The name passed here is the slot's previous value, which may be an empty
                        // string or a placeholder.
                        if (playerJoinComponent.DeactivatePlayer(_activePlayers[index]))
                        {
                            break;
                        }
                    }
                }
            }
            return;
        }

        public Difficulty GameDifficulty
        {
            get
            {
                return _difficulty;
            }
            set
            {
                _difficulty = value;
            }
        }

        /// <summary>
        /// Left-pads the level with zeros to two digits, so 7 becomes "07" and 12 stays "12".
        /// LoadScene uses the result to build the level file name.
        /// </summary>
        public string CurrentLevelString
        {
            get
            {
                string numString = CurrentLevel.ToString();
                while (numString.Length < 2)
                {
                    numString = "0" + numString;
                }
                return numString;
            }
        }

        /// <summary>
        /// Expects _highScores in descending score order. The scan walks from the lowest entry
        /// upward and inserts right after the first entry that is at least the new score, so ties
        /// land after existing equal scores. For example, with [90,50,20], a new 50 stops at index
        /// 1 and is inserted at index 2, giving [90,50,50,20]. A null list is ignored.
        /// </summary>
        public void SetNewScore(PlayerScore playerScore)
        {
            if (_highScores != null)
            {
                if (_highScores.Count == 0)
                {
                    _highScores.Add(new Highscore(playerScore.Name, _scoredLevel.ToString(), playerScore.Score));
                }
                else
                {
                    int i;
                    for (i = _highScores.Count - 1; i >= 0; i--)
                    {
                        if (playerScore.Score <= _highScores[i].Score)
                        {
                            // When the match is the last entry, Add appends, which is the same
                            // position Insert(Count) would use.
                            if (i == _highScores.Count - 1)
                            {
                                _highScores.Add(new Highscore(playerScore.Name, _scoredLevel.ToString(), playerScore.Score));
                            }
                            else
                            {
                                _highScores.Insert(i + 1, new Highscore(playerScore.Name, _scoredLevel.ToString(), playerScore.Score));
                            }
                            break;
                        }
                    }
                    // Reaching -1 means the new score beats every entry, so it goes to the front.
                    if (i < 0)
                    {
                        _highScores.Insert(0, new Highscore(playerScore.Name, _scoredLevel.ToString(), playerScore.Score));
                    }
                    // The list is trimmed from the low end back to ten entries, which drops the
                    // lowest scores.
                    while (_highScores.Count > 10)
                    {
                        _highScores.RemoveAt(_highScores.Count - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Out-of-range values wrap by a single step rather than by modulo: 0 becomes 16 and 17
        /// becomes 1, but 20 also becomes 1 and -5 becomes 16.
        /// </summary>
        public int CurrentLevel
        {
            get
            {
                return _currentLevel;
            }
            set
            {
                _currentLevel = value;
                if (_currentLevel < MinLevelNumber)
                {
                    _currentLevel = MaxLevelNumber;
                }
                else if (_currentLevel > MaxLevelNumber)
                {
                    _currentLevel = MinLevelNumber;
                }

                // In trial mode, levels above 3 are clamped to 3, but only while showing high
                // scores or statistics.
                if (Guide.IsTrialMode)
                {
                    if (GameState == GameStates.HighScores || GameState == GameStates.Statistics)
                    {
                        if (CurrentLevel > 3)
                        {
                            // This assignment re-enters the setter. That second call sees 3 and
                            // does not recurse again.
                            CurrentLevel = 3;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update moves this component's scene object between layers 0 and 31 as the trial status
        /// changes.
        /// </summary>
        public TrialNagComponent TrialNag
        {
            get
            {
                return _trialNag;
            }
            set
            {
                _trialNag = value;
            }
        }

        public TrialLevelOnlyComponent TrialLevelOnly
        {
            get
            {
                return _trialLevelOnly;
            }
            set
            {
                _trialLevelOnly = value;
            }
        }

        public PauseMenuComponent PauseMenu
        {
            set { _pauseMenu = value; }
        }

        public GameOverMenuComponent GameOverMenu
        {
            set { _gameOverMenu = value; }
        }

        /// <summary>
        /// Replacing the list with null is tolerated: SetNewScore then does nothing and
        /// SaveGameData writes no file.
        /// </summary>
        public List<Highscore> HighScores
        {
            get
            {
                return _highScores;
            }
            set
            {
                _highScores = value;
            }
        }

        public bool HighScoreAvailable
        {
            get
            {
                return _highScoreAvailable;
            }
            set
            {
                _highScoreAvailable = value;
            }
        }

        /// <summary>
        /// Returns an empty string for an out-of-range index. Otherwise it returns the slot's
        /// content, where an empty string means the slot is not playing.
        /// </summary>
        public string GetPlayerName(int playerIndex)
        {
            string name = "";

            if (playerIndex >= 0 && playerIndex < _activePlayers.Length)
            {
                name = _activePlayers[playerIndex];
            }
            return name;
        }

        /// <summary>
        /// True if any slot is flagged as disconnected. The loop bound uses _activePlayers, which
        /// has the same length of four as _playerDisconnected.
        /// </summary>
        public bool PlayerDisconnected
        {
            get
            {
                int i = 0;
                for (i = 0; i < _activePlayers.Length; i++)
                {
                    if (_playerDisconnected[i])
                    {
                        break;
                    }
                }
                return (i < _activePlayers.Length);
            }
        }


        /// <summary>
        /// Instance is assigned before Run, so objects created while the game runs can reach
        /// Game.Instance.
        /// </summary>
        public static void Main()
        {
            _myGame = new Game();
            _myGame.Run();
        }

        /// <summary>
        /// Creates the game object and inintializes it.
        /// </summary>
        /// <param name="playerIndex"></param>
        public void CreatePlayer(int playerIndex)
        {
            // Needs _players, which BeginRun allocates. The lander is cloned from the
            // "LanderTemplate" object in the database, so that template must be present in the
            // loaded scene's objects. Indexes outside 0–3 are ignored.
            if (playerIndex >= 0 && playerIndex < _players.Length)
            {
                // Retrieve a static instance of our player template
                _players[playerIndex] = (T2DSceneObject)TorqueObjectDatabase.Instance.FindObject<T2DSceneObject>("LanderTemplate").Clone();

                // Give the lander a player number.
                MovementComponent movementComponent = _players[playerIndex].Components.FindComponent<MovementComponent>();
                if (movementComponent != null)
                {
                    movementComponent.PlayerNumber = playerIndex;
                }

                // Register the lander.
                StartPlayer(playerIndex);
                // The clone is registered only after StartPlayer has set its position, motion and
                // alive state.
                TorqueObjectDatabase.Instance.Register(_players[playerIndex]);
            }
        }

        public void StartPlayer(int playerIndex)
        {
            // Places the landers 20 units apart starting at x = -40, all at y = -20: slot 0 at
            // -40, 1 at -20, 2 at 0 and 3 at 20. It clears rotation and spin, gives a small
            // rightward drift of 0.5, and resets Landed and Visible. Both CreatePlayer and the
            // respawn timer in Update call this.
            if (playerIndex >= 0 && playerIndex < _players.Length)
            {
                // Set the starting location of the lander.
                _players[playerIndex].Position = new Vector2(-40 + playerIndex * 20, -20);

                // Clear the positional stats.
                _players[playerIndex].Rotation = 0f;

                // Limit the lander's movement.
                _players[playerIndex].Physics.Velocity = new Vector2(0.5f, 0f);
                _players[playerIndex].Physics.AngularVelocity = 0f;

                MovementComponent movementComponent = _players[playerIndex].Components.FindComponent<MovementComponent>();
                if (movementComponent != null)
                {
                    movementComponent.Landed = false;
                    movementComponent.Visible = true;
                }

                // Turn off any remaining vibration in the controller.
                GamePad.SetVibration((PlayerIndex)playerIndex, 0f, 0f);


                // Mark the player active.
                _playerAlive[playerIndex] = true;
            }
        }
        
        /// <summary>
        /// When inActivate is true, the player is removed for the rest of the round, and the last
        /// alive player's removal ends the round. Otherwise a respawn is scheduled for 2000 ms
        /// later. This method never hides or moves the lander itself.
        /// </summary>
        public void RestartPlayer(int playerIndex, bool inActivate)
        {
            if (playerIndex >= 0 && playerIndex < 4)
            {
                // Make sure the player can no longer be controlled.
                if (inActivate)
                {
                    // Turn off any remaining vibration in the controller.
                    GamePad.SetVibration((PlayerIndex)playerIndex, 0f, 0f);

                    // Mark the player as unplayable.
                    _playerAlive[playerIndex] = false;

                    // Check for any remaining playable players.
                    {
                        int i = 0;
                        for (i = 0; i < _playerAlive.Length; i++)
                        {
                            if (_playerAlive[i])
                            {
                                break;
                            }
                        }
                        // Slots that were never started stay false, so only started players keep
                        // the round alive. The GameOver assignment runs the setter's end-of-round
                        // branch only when the current state is Running.
                        if (i == _playerAlive.Length)
                        {
                            // No more viable players.
                            GameState = GameStates.GameOver;
                            return;
                        }
                    }
                }
                else
                {
                    // Update counts up to this target and then calls StartPlayer for the slot.
                    _playerRestartTimer[playerIndex] = 2000f;
                }
            }
        }

        /// <summary>
        /// Maps scene coordinates from a 100 by 75 area centred on the origin to canvas pixels, by
        /// shifting by half the extents and then scaling. On a 1280 by 720 canvas the scale is
        /// (12.8, 9.6), so the origin maps to (640, 360) and (-50, -37.5) maps to (0, 0).
        /// </summary>
        public Vector2 ObjectToGUI(Vector2 vector)
        {
            // The scale is computed once and cached; a zero scale marks it as not computed yet,
            // so later canvas resizes are not picked up.
            if (_guiScale.X == 0f && _guiScale.Y == 0f )
            {
                _guiScale.X = GUICanvas.Instance.Bounds.Width / 100f;
                _guiScale.Y = GUICanvas.Instance.Bounds.Height / 75f;
            }

            vector.X += 50;
            vector.Y += 37.5f;
            vector.X *= _guiScale.X;
            vector.Y *= _guiScale.Y;

            return vector;
        }

        /// <summary>
        /// These setters let per-player components register themselves by slot. Indexes outside the
        /// array are ignored.
        /// </summary>
        public void SetPlayerDataComponent(int playerIndex, PlayerDataComponent playerDataComponent)
        {
             if (playerIndex >= 0 && playerIndex < _playerDataComponents.Length)
            {
                _playerDataComponents[playerIndex] = playerDataComponent;
            }
        }

        public void SetPlayerJoinComponent(int playerIndex, PlayerJoinComponent playerJoinComponent)
        {
             if (playerIndex >= 0 && playerIndex < _playerJoinComponents.Length)
            {
                _playerJoinComponents[playerIndex] = playerJoinComponent;
            }
        }

        public void SetMovementComponent(int playerIndex, MovementComponent playerMovementComponent)
        {
            if (playerIndex >= 0 && playerIndex < _playerMovementComponents.Length)
            {
                _playerMovementComponents[playerIndex] = playerMovementComponent;
            }
        }

        public PlayerStatisticComponent[] GetPlayerStatisticsComponents
        {
            // Returns the field's own array, so callers see and can modify the live slots.
            get { return _playerStatisticComponents; }
        }

        public void SetPlayerStatisticComponent(int playerIndex, PlayerStatisticComponent playerStatisticComponent)
        {
            if (playerIndex >= 0 && playerIndex < _playerStatisticComponents.Length)
            {
                _playerStatisticComponents[playerIndex] = playerStatisticComponent;
            }
        }

        public PlayerDataComponent GetPlayerDataComponent(int playerIndex)
        {
            PlayerDataComponent playerDataComponent = null;
            if (playerIndex >= 0 && playerIndex < _playerDataComponents.Length)
            {
                playerDataComponent = _playerDataComponents[playerIndex];
            }
            return playerDataComponent;
        }

        /// <summary>
        /// SaveGameData catches its own exceptions, so Exit still runs when saving fails.
        /// </summary>
        public void SaveAndExit()
        {
            SaveGameData();
            Exit();
        }

        /// <summary>
        /// Unloads the previous scene, installs a new scene view as the canvas content, loads the
        /// named scene and sets the camera's far distance to 5000. The loaded scene must contain a
        /// T2DSceneCamera, because its FarDistance is set without a null check.
        /// </summary>
        public void LoadScene(string sceneName)
        {
            Instance.SceneLoader.UnloadLastScene();
            GUIStyle style = new GUIStyle();
            GUISceneview sceneview = new GUISceneview();
            sceneview.Style = style;
            GUICanvas.Instance.SetContentControl(sceneview);

            base.SceneLoader.Load(sceneName);
            T2DSceneCamera camera = TorqueObjectDatabase.Instance.FindObject<T2DSceneCamera> ();
            camera.FarDistance = 5000;
        }

        /// <summary>
        /// Picks the scene file from the current _gameState. Nothing happens for Paused, None or
        /// GameOver. Exiting shows the purchase scene in trial mode and otherwise saves and quits.
        /// </summary>
        public void LoadScene()
        {
            switch (_gameState)
            {
                case GameStates.Instructions:
                    LoadScene("data\\levels\\levelInstructions.txscene");
                    break;
                case GameStates.Difficulty:
                    LoadScene("data\\levels\\levelDifficulty.txscene");
                    break;
                case GameStates.PlayerJoin:
                    // Joining starts fresh: every slot's name and lander reference is cleared.
                    for (int i = 0; i < _activePlayers.Length; i++)
                    {
                        _activePlayers[i] = "";
                        _players[i] = null;
                    }
                    LoadScene("data\\levels\\levelPlayerJoin.txscene");
                    break;
                case GameStates.LevelChoose:
                    LoadScene("data\\levels\\levelChooser.txscene");
                    break;
                case GameStates.Running:
                    // Pending respawns are cleared so that a timer from the previous round cannot
                    // fire in the new level. For example, level 5 loads
                    // "data\levels\level05.txscene". The landers are created after the scene
                    // loads, because CreatePlayer looks up its template in the object database.
                    for (int i = 0; i < 4; i++)
                    {
                        _playerCurrentTimer[i] = 0;
                        _playerRestartTimer[i] = 0;
                    }
                    LoadScene("data\\levels\\level" + CurrentLevelString + ".txscene");
                    // Create the player objects to be used in the level.
                    for (int i = 0; i < 4; i++)
                    {
                        if (_activePlayers[i].Length > 0)
                        {
                            CreatePlayer(i);
                        }
                    }
                    break;
                case GameStates.Statistics:
                    LoadScene("data\\levels\\levelStatistics.txscene");
                    break;
                case GameStates.HighScores:
                    LoadScene("data\\levels\\levelHighScores.txscene");
                    break;
                case GameStates.Exiting:
                    if (Guide.IsTrialMode)
                    {
                        LoadScene("data\\levels\\levelTrialPurchase.txscene");
                    }
                    else
                    {
                        SaveAndExit();
                    }
                    break;
                case GameStates.Paused:
                    // Nothing should happen.
                    break;
            }
        }


        /// <summary>
        /// Expects _storageDevice to be set, which Update ensures before calling this. A missing
        /// file returns without changing the list or the flag. A positive stored count replaces the
        /// list with that many records. Any exception, including a failed open or a short file,
        /// clears HighScoreAvailable.
        /// </summary>
        private void GetSavedData()
        {
            try
            {
                // Open a storage container.
                using (StorageContainer container = _storageDevice.OpenContainer("LanderMania"))
                {
                    // Get the path of the save game.
                    string filename = Path.Combine(container.Path, "HighScoreData.sav");

                    // If the file doesn't exist, there is nothing to load.
                    if (!File.Exists(filename))
                    {
                        return;
                    }

                    // Open the file.
                    using (FileStream fileStream = new FileStream(filename, FileMode.Open))
                    {
                        // Create the binary reader.
                        using (BinaryReader binaryReader = new BinaryReader(fileStream))
                        {
                            int max = binaryReader.ReadInt32();
                            // A zero or negative count keeps the current in-memory list and the
                            // flag unchanged.
                            if (max > 0)
                            {
                                // Clear out the current high scores.
                                _highScores = new List<Highscore>();
                                // Load the saved high scores.
                                for (int i = 0; i < max; i++)
                                {
                                    Highscore highscore = new Highscore();
                                    highscore.Load(binaryReader);
                                    _highScores.Add(highscore);
                                }
                                HighScoreAvailable = true;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Assume there is no data saved.
                HighScoreAvailable = false;
            }
        }

        /// <summary>
        /// Writes the format that GetSavedData reads: an Int32 count followed by each entry's own
        /// Save output. FileMode.Create truncates any earlier file. If no device was ever selected,
        /// the resulting null dereference is caught here and only clears the flag.
        /// </summary>
        private void SaveGameData()
        {
            try
            {
                if (_highScores != null)
                {
                    // Open a storage container.
                    using (StorageContainer container = _storageDevice.OpenContainer("LanderMania"))
                    {
                        // Get the path of the save game.
                        string filename = Path.Combine(container.Path, "HighScoreData.sav");

                        // Create the file, overwriting any existing one.
                        using (FileStream fileStream = new FileStream(filename, FileMode.Create))
                        {
                            // Create the binary writer.
                            using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
                            {
                                // Write the number of high scores.
                                binaryWriter.Write(_highScores.Count);
                                for (int i = 0; i < _highScores.Count; i++)
                                {
                                    _highScores[i].Save(binaryWriter);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Assume there is no data saved.
                HighScoreAvailable = false;
            }
        }

        /// <summary>
        /// Update calls this every frame. When no cue exists or the last one has finished, a fresh
        /// cue is fetched from the sound bank and played, which makes the music loop.
        /// </summary>
        public void PlayBackgroundMusic()
        {
            if (_backgroundMusicCue == null)
            {
                _backgroundMusicCue = _soundBank.GetCue("backgroundmusic");
                _backgroundMusicCue.Play();
            }
            // Restart the music if needed.
            else if (_backgroundMusicCue.IsPlaying == false)
            {
                _backgroundMusicCue = _soundBank.GetCue("backgroundmusic");
                _backgroundMusicCue.Play();
            }
        }

        /// <summary>
        /// These one-shot sounds fetch a new cue on each call and overwrite the field, so
        /// overlapping plays are possible and only the latest cue stays referenced.
        /// </summary>
        public void PlayTaDa()
        {
            _tadaCue = _soundBank.GetCue("tada");
            _tadaCue.Play();
        }

        public void PlayBonk()
        {
            _bonkCue = _soundBank.GetCue("bonk");
            _bonkCue.Play();
        }

        public void PlayExplosion()
        {
            _explosion = _soundBank.GetCue("explosion");
            _explosion.Play();
        }

        /// <summary>
        /// Follows the same start-or-restart pattern as the music. Update stops this cue and drops
        /// it when no rocket is firing.
        /// </summary>
        public void PlayRocketBlast()
        {
            if (_rocketBlast == null)
            {
                _rocketBlast = _soundBank.GetCue("rocketblast");
                _rocketBlast.Play();
            }
            // Restart the sound if needed.
            else if (_rocketBlast.IsPlaying == false)
            {
                _rocketBlast = _soundBank.GetCue("rocketblast");
                _rocketBlast.Play();
            }
        }

        /// <summary>
        /// Set the player status.
        /// </summary>
        /// <param name="playerIndex">One of the four player indexes.</param>
        /// <param name="activate">A flag if the player is active or not.</param>
        public void ActivatePlayer(int playerIndex, bool activate)
        {
            // Activating a slot names it after the signed-in gamer whose PlayerIndex matches the
            // slot, or falls back to the placeholder; for example, slot 2 with no matching gamer
            // becomes "P3". Deactivating a slot empties it, which marks it as not playing.
            if (playerIndex >= 0 && playerIndex < _activePlayers.Length)
            {
                string tag = "";
                if (activate)
                {
                    tag = "P" + (playerIndex + 1).ToString();
                    // Retrieve a signed-in gamer.
                    foreach (SignedInGamer signedInGamer in SignedInGamer.SignedInGamers)
                    {
                        if (signedInGamer != null)
                        {
                            // Find the match for the player index.
                            if ((int)signedInGamer.PlayerIndex == playerIndex)
                            {
                                // Found it.
                                tag = signedInGamer.Gamertag;
                            }
                        }
                    }
                    _activePlayers[playerIndex] = tag;

                }
                else
                {
                    _activePlayers[playerIndex] = "";
                }
            }
        }

        /// <summary>
        /// Builds a new list each call by insertion in descending score order, skipping slots with
        /// no component or an empty name. An entry goes before the first strictly lower score, so
        /// ties keep slot order. For example, scores of 30, 50 and 30 in slots 0–2 give [50 (slot
        /// 1), 30 (slot 0), 30 (slot 2)].
        /// </summary>
        public List<PlayerScore> SortedScores
        {
            get
            {
                List<PlayerScore> list = new List<PlayerScore>();
                if (_playerDataComponents != null)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        if (_playerDataComponents[i] != null && _playerDataComponents[i].PlayerName.Length > 0)
                        {
                            int j = 0;
                            for (j = 0; j < list.Count; j++)
                            {
                                if (_playerDataComponents[i].Score > list[j].Score)
                                {
                                    list.Insert(j, new PlayerScore(_playerDataComponents[i].PlayerIndex, _playerDataComponents[i].Score, _playerDataComponents[i].PlayerName));
                                    break;
                                }
                            }
                            if (j >= list.Count)
                            {
                                list.Add(new PlayerScore(_playerDataComponents[i].PlayerIndex, _playerDataComponents[i].Score, _playerDataComponents[i].PlayerName));
                            }
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Initializes the game.
        /// </summary>
        protected override void BeginRun()
        {
            // Call the base class's BeginRun() so that the scene can be loaded...
            base.BeginRun();

            /// Add a gamer services component.
            _gamerServicesComponent = new GamerServicesComponent(this);
            // The gamer services component is added before the sign-in events are hooked and
            // before Guide is used, since XNA's Guide and SignedInGamer depend on it.
            Components.Add(_gamerServicesComponent);

            // Trial status then comes from the platform instead of being simulated.
            Guide.SimulateTrialMode = false;

            // The four lander slots must exist before any PlayerJoin or Running scene is loaded,
            // because LoadScene writes into them.
            _players = new T2DSceneObject[4];

            // Register a signed in and signed out event.
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);

            // Load the audio listings.
            _audioEngine = new AudioEngine("data\\Audio\\RaceToLand.xgs");
            // The wave bank and sound bank are created on the same engine, and every Play method
            // fetches its cues from _soundBank.
            _waveBank = new WaveBank(_audioEngine, "data\\Audio\\Wave Bank.xwb");
            _soundBank = new SoundBank(_audioEngine, "data\\Audio\\Sound Bank.xsb");

            // Load the splash screen first.
            new SplashScreen();

            GUIStyle style = new GUIStyle();
            GUISceneview sceneview = new GUISceneview();
            sceneview.Style = style;
            // The canvas content is set by name to the splash screen object created above.
            GUICanvas.Instance.SetContentControl("SplashScreen");
        }


        protected override void Update(GameTime gameTime)
        {
            // Call the base class's Update() so all registered GameObjects will
            // be updated.
            base.Update(gameTime);

            // See if the trial mode has changed.
            if (Guide.IsTrialMode != _lastTrialMode)
            {
                // If no nag component is registered yet, _lastTrialMode stays unchanged, so this
                // check repeats every frame until one registers.
                if (_trialNag != null)
                {
                    _lastTrialMode = Guide.IsTrialMode;
                    if (_lastTrialMode)
                    {
                        _trialNag.SceneObject.Layer = 0;
                    }
                    else
                    {
                        _trialNag.SceneObject.Layer = 31;
                    }
                }
            }

            // Update the timer.
            for (int i = 0; i < 4; i++)
            {
                // The check runs before the frame's time is added, so the respawn fires on the
                // first frame after more than the target has accumulated. For a 2000 ms target at
                // 16 ms per frame, that is the 127th frame.
                if (_playerRestartTimer[i] != 0)
                {
                    if (_playerCurrentTimer[i] > _playerRestartTimer[i])
                    {
                        _playerCurrentTimer[i] = 0;
                        _playerRestartTimer[i] = 0;

                        this.StartPlayer(i);
                    }
                    _playerCurrentTimer[i] += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                }
            }


            // Check for the running game state to monitor fuel levels.
            if (GameState == GameStates.Running)
            {
                // Runs the check about every 200 ms. The accumulator below adds
                // ElapsedGameTime.Milliseconds, which is whole milliseconds only.
                if (_checkForPlayersDoneTimer > 200f)
                {
                    _checkForPlayersDoneTimer = 0f;

                    // The round continues while any registered lander has fuel left. The rocket
                    // sound plays only while a visible lander has its rocket on.
                    bool gameOver = true;
                    bool rocketsFiring = false;
                    for (int i = 0; i < _playerMovementComponents.Length; i++)
                    {
                        if (_playerMovementComponents[i] != null)
                        {
                            if (_playerMovementComponents[i].Fuel > 0)
                            {
                                gameOver = false;
                            }
                            // One player is firing the rocket.
                            if (_playerMovementComponents[i].RocketOn && _playerMovementComponents[i].SceneObject.Visible)
                            {
                                rocketsFiring = true;
                            }
                        }
                    }
                    // From Running, this assignment runs the setter's end-of-round branch, which
                    // brings the game-over menu forward and advances the level.
                    if (gameOver)
                    {
                        // NO viable players left...
                        GameState = GameStates.GameOver;
                    }

                    // The state is checked again because the assignment just above may have ended
                    // the round, in which case the rocket sound is stopped.
                    if (rocketsFiring && GameState == GameStates.Running)
                    {
                        PlayRocketBlast();
                    }
                    else if (_rocketBlast != null )
                    {
                        // A cue that has already finished stays referenced here. PlayRocketBlast
                        // replaces it the next time a rocket fires.
                        if (_rocketBlast.IsPlaying)
                        {
                            _rocketBlast.Stop(AudioStopOptions.Immediate);
                            _rocketBlast = null;
                        }
                    }
                }
                else
                {
                    _checkForPlayersDoneTimer += gameTime.ElapsedGameTime.Milliseconds;
                }

            }

            // Check for loading the high scores which has not been done yet.
            if (_gameLoadRequested)
            {
                // Ask the system where to save game data.
                if (_storageResult != null)
                {
                    // Once the selector finishes, its device is taken. If no device was chosen or
                    // it is not connected, loading is abandoned for the session. Otherwise the
                    // block below loads the scores and clears the flag, so the load happens only
                    // once.
                    if (_storageResult.IsCompleted)
                    {
                        _storageDevice = Guide.EndShowStorageDeviceSelector(_storageResult);
                        _storageResult = null;

                        // Cancel loading.
                        if (_storageDevice == null || !_storageDevice.IsConnected)
                        {
                            _gameLoadRequested = false;
                        }
                    }
                }

                // Retrieve a valid storage device.
                if (_storageDevice != null && _storageDevice.IsConnected)
                {
                    GetSavedData();
                    _gameLoadRequested = false;
                }

            }

            // While Running, any active slot whose pad is disconnected is flagged, and the game
            // pauses through the setter, which brings the pause menu forward. After that first
            // pause, later slots in the same pass take the Paused branch, which only looks for
            // reconnects of already flagged slots.
            bool playerReconnected = false;
            // Check for disconnected players.
            for (int i = 0; i < _activePlayers.Length; i++)
            {
                if (_activePlayers[i].Length > 0)
                {
                    if (GameState == GameStates.Running)
                    {
                        GamePadState gamePadState = GamePad.GetState((PlayerIndex)i);
                        if (gamePadState.IsConnected == false)
                        {
                            _playerDisconnected[i] = true;
                            GameState = GameStates.Paused;
                            if (_pauseMenu != null)
                            {
                                _pauseMenu.PlayerDisconnected = true;
                            }
                        }
                    }
                    else if (GameState == GameStates.Paused)
                    {
                        if (_playerDisconnected[i])
                        {
                            GamePadState gamePadState = GamePad.GetState((PlayerIndex)i);
                            if (gamePadState.IsConnected == true)
                            {
                                _playerDisconnected[i] = false;
                                playerReconnected = true;
                            }
                        }
                    }
                }
            }

            // If the game had paused because a player was disconnected,
            // then check to see if all the players are reconnected.
            if (GameState == GameStates.Paused)
            {
                // The game resumes only on a frame where some pad reconnected and no slot is still
                // flagged. A pause with no disconnect involved is left alone.
                if (playerReconnected)
                {
                    // All players are now connected, so update the game.
                    if (PlayerDisconnected == false)
                    {
                        if (_pauseMenu != null)
                        {
                            _pauseMenu.PlayerDisconnected = false;
                        }
                        GameState = GameStates.Running;
                    }
                }
            }

            // Runs in every state, so the music restarts whenever it stops.
            PlayBackgroundMusic();

            // The XACT audio engine has to be updated every frame for its cues to keep playing and
            // updating.
            _audioEngine.Update();

        }
    }
}
