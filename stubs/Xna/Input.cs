// Stand-in for XNA Framework 3.1: the keyboard. Like XNA's, it reads the keys held down
// whatever window of the program has the focus: a message filter follows every WM_KEYDOWN and
// WM_KEYUP of the program. Keys values are the Windows virtual-key codes.
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    public enum Keys
    {
        Enter = 0x0D,
        Escape = 0x1B,
        Left = 0x25,
        Up = 0x26,
        Right = 0x27,
        Down = 0x28
    }

    public static class Keyboard
    {
        internal static readonly HashSet<Keys> held = new HashSet<Keys>();

        public static KeyboardState GetState()
        {
            return new KeyboardState(new HashSet<Keys>(held));
        }
    }

    public struct KeyboardState
    {
        private readonly HashSet<Keys> pressed;

        internal KeyboardState(HashSet<Keys> pressed)
        {
            this.pressed = pressed;
        }

        public bool IsKeyDown(Keys key)
        {
            return pressed != null && pressed.Contains(key);
        }
    }

    /// <summary>
    /// Game.Run adds one to the application; it lets every message through.
    /// </summary>
    public class KeyboardFilter : IMessageFilter
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_KEYDOWN)
                Keyboard.held.Add((Keys)(int)m.WParam);
            else if (m.Msg == WM_KEYUP)
                Keyboard.held.Remove((Keys)(int)m.WParam);
            return false;
        }
    }
}
