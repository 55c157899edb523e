/*
 * Drives the chat form and its FormMgr on a started game, and checks Util's frame counter. The
 * message tests start the game through Harness and fetch the CHAT form from FormMgr's own list.
 * They reach its controls by name and dispose the FormMgr before the game.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AnimationModel.UI;
using Microsoft.Xna.Framework;
using Xunit;

namespace AnimationModel.Tests
{
    public class ChatTests
    {
        [Fact]
        public void SentMessagesGoToTheLogOnTheirOwnLines()
        {
            using (Main game = new Main())
            {
                FormMgr fm = Harness.Start(game);
                Form chat = Harness.Chat(fm);
                TextBox log = (TextBox)chat.Controls["txtLog"];
                Control box = chat.Controls["txtMessage"];
                string instructions = log.Text;

                // A non-ASCII message checks that the text reaches the log as typed; sending
                // empties the box.
                box.Text = "こんにちは";
                ((Button)chat.Controls["btnSend"]).PerformClick();
                Assert.Equal("", box.Text);

                // An empty message is ignored.
                ((Button)chat.Controls["btnSend"]).PerformClick();

                // Enter is the form's accept key.
                box.Text = "hello";
                // ProcessDialogKey is called by reflection, as the form would be handed Enter.
                Harness.Call(chat, "ProcessDialogKey", Keys.Enter);

                Assert.Equal(instructions + Environment.NewLine + "こんにちは" + Environment.NewLine + "hello", log.Text);
                // The caret is left at the end of the log.
                Assert.Equal(log.Text.Length, log.SelectionStart);
                Assert.Equal("", box.Text);
                fm.Dispose();
            }
        }

        [Fact]
        public void FormMgrCallsReachTheNamedFormAndControl()
        {
            using (Main game = new Main())
            {
                FormMgr fm = Harness.Start(game);
                Form chat = Harness.Chat(fm);

                Form fixedSize = new Form();
                fm.Add("FIXED", fixedSize, true);
                // true fixes the form's size, and the test expects 800 x 600.
                Assert.Equal(new System.Drawing.Size(800, 600), fixedSize.Size);

                fm.SetFormPropaty("CHAT", "txtFPS", "FPS : 60.00");
                Assert.Equal("FPS : 60.00", chat.Controls["txtFPS"].Text);

                Assert.False(fm.IsFocused("CHAT", "txtMessage"));
                fm.Focus("CHAT", "txtMessage");
                Assert.True(fm.IsFocused("CHAT", "txtMessage"));

                fm.Draw();
                IDictionary<Control, Microsoft.Xna.Framework.Graphics.Texture2D> textures = (IDictionary<Control, Microsoft.Xna.Framework.Graphics.Texture2D>)Harness.Get(fm, "textureList");
                // After Draw the texture list holds entries, and hiding CHAT leaves it empty.
                Assert.NotEmpty(textures);
                fm.Hide("CHAT");
                Assert.False(chat.Visible);
                Assert.Empty(textures);

                // An unknown key does nothing.
                fm.SetFormPropaty("NONE", "txtFPS", "x");
                fm.Focus("NONE", "txtMessage");
                Assert.False(fm.IsFocused("NONE", "txtMessage"));
                fm.Dispose();
            }
        }

        [Fact]
        public void FpsIsRecomputedOnlyAfterHalfASecond()
        {
            Util util = new Util();
            for (int frame = 1; frame < 30; frame++)
                Assert.Equal("0.00", util.GetFPS(At(frame * 10)));
            // At 600 ms, the 30 calls so far over 0.6 s give 30 / 0.6 = 50 frames a second.
            Assert.Equal("50.00", util.GetFPS(At(600)));
            // 700 ms is only 100 ms after the last count, so the previous value comes back.
            Assert.Equal("50.00", util.GetFPS(At(700)));
        }

        private static GameTime At(int milliseconds)
        {
            TimeSpan time = TimeSpan.FromMilliseconds(milliseconds);
            // All four times, total and elapsed, take the same value.
            return new GameTime(time, time, time, time);
        }
    }
}
