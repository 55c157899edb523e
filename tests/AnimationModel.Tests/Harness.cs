using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AnimationModel.UI;
using AnimationModel.UI.Forms;
using Microsoft.Xna.Framework;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using KeyboardFilter = Microsoft.Xna.Framework.Input.KeyboardFilter;
using Xunit;

// The tests share the WinForms driver, the keyboard and the IME stand-in: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AnimationModel.Tests
{
    /// <summary>
    /// Drives the game as its loop does, and reaches the parts that it keeps to itself.
    /// </summary>
    static class Harness
    {
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYUP = 0x0101;

        public static object Get(object owner, string name)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                    return field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        public static object Call(object owner, string name, params object[] args)
        {
            MethodInfo method = owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                return method.Invoke(owner, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// What Run does before the first frame: the device is created, then Initialize (and
        /// through it LoadContent) runs. Returns the game's FormMgr, with the chat form shown.
        /// </summary>
        public static FormMgr Start(Main game)
        {
            ((GraphicsDeviceManager)Get(game, "graphics")).ApplyChanges();
            Call(game, "Initialize");
            return (FormMgr)Get(game, "fm");
        }

        public static ChatForm Chat(FormMgr fm)
        {
            return (ChatForm)((Dictionary<string, Form>)Get(fm, "formList"))["CHAT"];
        }

        /// <summary>
        /// One frame's Update, 1/60 s after the last, with the given keys held.
        /// </summary>
        public static void Frame(Main game, params Keys[] held)
        {
            foreach (Keys key in held)
                Key(WM_KEYDOWN, key);
            TimeSpan elapsed = TimeSpan.FromSeconds(1 / 60.0);
            Call(game, "Update", new GameTime(elapsed, elapsed, elapsed, elapsed));
            foreach (Keys key in held)
                Key(WM_KEYUP, key);
        }

        /// <summary>
        /// A key message as the game's keyboard filter sees it.
        /// </summary>
        public static void Key(int msg, Keys key)
        {
            Message m = Message.Create(IntPtr.Zero, msg, (IntPtr)(int)key, IntPtr.Zero);
            new KeyboardFilter().PreFilterMessage(ref m);
        }

        /// <summary>
        /// A message delivered to the control's WndProc, as the system would send it.
        /// </summary>
        public static void Deliver(Control control, int msg, int wParam, int lParam)
        {
            Call(control, "WndProc", Message.Create(control.Handle, msg, (IntPtr)wParam, (IntPtr)lParam));
        }

        /// <summary>
        /// Mono's default handling of WM_IME_COMPOSITION types the string that its X keyboard
        /// composed into the box, as Windows' types the IME's result string. No X input method
        /// composes one here, so a test sets it as the input method would.
        /// </summary>
        public static void MonoComposed(string text)
        {
            Type x11 = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            object keyboard = x11.GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            keyboard.GetType().GetField("stored_keyevent_string", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(keyboard, text);
        }

        [DllImport("imm32.dll")]
        public static extern void ImmStubSetCompositionString(int index, byte[] bytes, int length);
        [DllImport("imm32.dll")]
        public static extern void ImmStubSetCandidateList(byte[] strings, int count, int selection, int pageStart, int pageSize);
    }
}
