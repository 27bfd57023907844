// Stand-in for the XNA Game Studio 3.1 framework: input. The keyboard is standard input, one
// line a frame: the Keys names held down in that frame (space separated, any case), an empty
// line for none; `wait S` is S seconds with no key down, `hold S KEY...` holds keys S seconds.
// With no line waiting no key is down. Gamepads report not connected.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    public enum Keys
    {
        None = 0, Tab = 9, Enter = 13, Escape = 27, Space = 32, Left = 37, Up = 38, Right = 39, Down = 40,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift = 160, RightShift = 161, LeftControl = 162, RightControl = 163,
        OemOpenBrackets = 219, OemCloseBrackets = 221
    }

    public struct KeyboardState
    {
        private readonly Keys[] pressed;

        public KeyboardState(params Keys[] keys) { pressed = keys; }

        public bool IsKeyDown(Keys key) { return pressed != null && Array.IndexOf(pressed, key) >= 0; }
        public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }
    }

    public static class Keyboard
    {
        private static readonly Queue<Keys[]> frames = new Queue<Keys[]>();
        private static KeyboardState current;
        private static Thread reader;

        public static KeyboardState GetState() { return current; }

        /// <summary>
        /// Queues the frames of one input line. An unknown key name is an error. Standard input
        /// is fed through here, and a test may feed its own lines.
        /// </summary>
        public static void Feed(string line)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int count = 1;
            int first = 0;
            if (words.Length >= 2 && (words[0].ToLowerInvariant() == "wait" || words[0].ToLowerInvariant() == "hold"))
            {
                count = (int)Math.Round(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture) * 60);
                first = words[0].ToLowerInvariant() == "wait" ? words.Length : 2;
            }
            Keys[] keys = words.Skip(first).Select(w => (Keys)Enum.Parse(typeof(Keys), w, true)).ToArray();
            lock (frames)
            {
                for (int i = 0; i < count; i++)
                {
                    frames.Enqueue(keys);
                }
            }
        }

        /// <summary>Starts the background reader of standard input.</summary>
        internal static void readStandardInput()
        {
            if (reader != null)
            {
                return;
            }
            reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    try
                    {
                        Feed(line);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("input: " + e.Message);
                    }
                }
            });
            reader.IsBackground = true;
            reader.Start();
        }

        internal static void nextFrame()
        {
            lock (frames)
            {
                current = new KeyboardState(frames.Count > 0 ? frames.Dequeue() : new Keys[0]);
            }
        }
    }

    public enum ButtonState { Released, Pressed }

    public struct GamePadButtons
    {
        public ButtonState A { get { return ButtonState.Released; } }
        public ButtonState B { get { return ButtonState.Released; } }
        public ButtonState X { get { return ButtonState.Released; } }
        public ButtonState Y { get { return ButtonState.Released; } }
        public ButtonState Start { get { return ButtonState.Released; } }
        public ButtonState LeftShoulder { get { return ButtonState.Released; } }
        public ButtonState RightShoulder { get { return ButtonState.Released; } }
        public ButtonState LeftStick { get { return ButtonState.Released; } }
        public ButtonState RightStick { get { return ButtonState.Released; } }
    }

    public struct GamePadDPad
    {
        public ButtonState Up { get { return ButtonState.Released; } }
        public ButtonState Down { get { return ButtonState.Released; } }
        public ButtonState Left { get { return ButtonState.Released; } }
        public ButtonState Right { get { return ButtonState.Released; } }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get { return Vector2.Zero; } }
        public Vector2 Right { get { return Vector2.Zero; } }
    }

    public struct GamePadTriggers
    {
        public float Left { get { return 0; } }
        public float Right { get { return 0; } }
    }

    /// <summary>The state of a pad that is not connected: nothing pressed.</summary>
    public struct GamePadState
    {
        public GamePadButtons Buttons { get { return new GamePadButtons(); } }
        public GamePadDPad DPad { get { return new GamePadDPad(); } }
        public GamePadThumbSticks ThumbSticks { get { return new GamePadThumbSticks(); } }
        public GamePadTriggers Triggers { get { return new GamePadTriggers(); } }
    }

    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex) { return new GamePadState(); }
        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor) { return false; }
    }
}
