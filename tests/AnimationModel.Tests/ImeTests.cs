using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using AnimationModel.UI;
using AnimationModel.UI.Forms;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace AnimationModel.Tests
{
    /// <summary>
    /// The IME's messages delivered to ChatForm's message box, with what the IME holds set in
    /// the imm32 stand-in.
    /// </summary>
    public class ImeTests
    {
        /// <summary>
        /// These are the Win32 IME message, notification and composition-flag values that the box
        /// receives.
        /// </summary>
        private const int WM_IME_COMPOSITION = 0x010F;
        private const int WM_IME_NOTIFY = 0x0282;
        private const int IMN_SETCONVERSIONMODE = 0x0006;
        private const int IMN_OPENSTATUSWINDOW = 0x0002;
        private const int IMN_CLOSECANDIDATE = 0x0004;
        private const int IMN_OPENCANDIDATE = 0x0005;
        private const int GCS_COMPREADCLAUSE = 0x0004;
        private const int GCS_COMPSTR = 0x0008;
        private const int GCS_COMPATTR = 0x0010;
        private const int GCS_COMPCLAUSE = 0x0020;
        private const int GCS_RESULTSTR = 0x0800;

        private static void Set(int index, byte[] bytes)
        {
            Harness.ImmStubSetCompositionString(index, bytes, bytes.Length);
        }

        /// <summary>
        /// Packs each offset as four bytes in the machine's byte order, the layout of a
        /// clause-offset array.
        /// </summary>
        private static byte[] Offsets(params int[] offsets)
        {
            List<byte> bytes = new List<byte>();
            foreach (int offset in offsets)
                bytes.AddRange(BitConverter.GetBytes(offset));
            return bytes.ToArray();
        }

        /// <summary>
        /// "今日" converted (attribute 2), then "漢字" under conversion (attribute 1), read
        /// "きょう" "かんじ", with the candidate list of "漢字" open, and a key up in the box.
        /// </summary>
        private static void Compose(VirtualTextBox box)
        {
            // Strings and offsets all use Encoding.Default, so the byte offsets match the bytes
            // given for the composition string.
            byte[] first = Encoding.Default.GetBytes("今日");
            byte[] both = Encoding.Default.GetBytes("今日漢字");
            byte[] attributes = new byte[both.Length];
            for (int i = 0; i < both.Length; i++)
                attributes[i] = (byte)(i < first.Length ? 2 : 1);
            Set(GCS_COMPSTR, both);
            Set(GCS_COMPATTR, attributes);
            // Offsets 0, the end of "今日" and the end of both mark two clauses.
            Set(GCS_COMPCLAUSE, Offsets(0, first.Length, both.Length));
            // The reading clauses are byte counts of the readings, split the same way.
            Set(GCS_COMPREADCLAUSE, Offsets(0, Encoding.Default.GetByteCount("きょう"), Encoding.Default.GetByteCount("きょうかんじ")));
            Harness.Deliver(box, WM_IME_COMPOSITION, 0, GCS_COMPSTR | GCS_COMPATTR | GCS_COMPCLAUSE | GCS_COMPREADCLAUSE);

            byte[] candidates = Encoding.Default.GetBytes("感じ\0漢字\0幹事\0");
            // Three null-terminated candidates, with item 1 selected and a page that starts at
            // item 1 and holds 2.
            Harness.ImmStubSetCandidateList(candidates, 3, 1, 1, 2);
            Harness.Deliver(box, WM_IME_NOTIFY, IMN_OPENCANDIDATE, 0);
            // A key-up in the box follows, as after typing; the second test sends one too before
            // checking that the list is hidden.
            Harness.Deliver(box, Harness.WM_KEYUP, (int)Keys.Space, 0);
        }

        [Fact]
        public void CompositionIsDrawnWithItsCandidateListAboveTheTargetClause()
        {
            using (Main game = new Main())
            {
                FormMgr fm = Harness.Start(game);
                ChatForm chat = Harness.Chat(fm);
                VirtualTextBox box = (VirtualTextBox)chat.Controls["txtMessage"];
                ListBox list = (ListBox)chat.Controls["lstCandiate"];
                Compose(box);

                Assert.Equal(new[] { "今日", "漢字" }, box.ClauseString);
                Assert.Equal(new[] { 2, 1 }, box.ClauseAttribute);
                // The candidate clause is "漢字", the one with attribute 1.
                Assert.Equal("漢字", box.CandiateString);
                Assert.Equal("今日漢字", box.EditingString);
                Assert.Equal(new[] { "感じ", "漢字", "幹事" }, box.ConversionCandidate);
                Assert.Equal(1, box.CandiatePage);
                Assert.Equal(2, box.CandiateCount);
                Assert.Equal(3, box.CandiateCountAll);
                Assert.True(list.Visible);
                Assert.Equal(1, list.SelectedIndex);

                fm.Draw();
                // Three items' height, which the list box rounds to whole items.
                Assert.InRange(list.Height, 3 * list.ItemHeight, 3 * (list.ItemHeight + 1));
                Assert.True(list.Width > 0);
                // The list's bottom edge meets the box's top, and its left is the caret's x plus
                // the width of "今日", where the target clause starts.
                Assert.Equal(box.Top - list.Height, list.Top);
                Assert.Equal(box.Left + (int)(box.GetCurrentCursorPosition().X + Util.GetInnerWidth(box, "今日")), list.Left);

                // Once the list has its size, its texture is kept from frame to frame.
                IDictionary<Control, Texture2D> textures = (IDictionary<Control, Texture2D>)Harness.Get(fm, "textureList");
                fm.Draw();
                Texture2D texture = textures[list];
                fm.Draw();
                Assert.Same(texture, textures[list]);
                Assert.Equal(list.Size, new System.Drawing.Size(texture.Width, texture.Height));

                Harness.Deliver(box, WM_IME_NOTIFY, IMN_CLOSECANDIDATE, 0);
                // Closing the candidate window clears the candidates and their total.
                Assert.Null(box.ConversionCandidate);
                Assert.Equal(0, box.CandiateCountAll);
                fm.Dispose();
            }
        }

        [Fact]
        public void CancelAndCommitClearTheComposition()
        {
            using (Main game = new Main())
            {
                FormMgr fm = Harness.Start(game);
                ChatForm chat = Harness.Chat(fm);
                VirtualTextBox box = (VirtualTextBox)chat.Controls["txtMessage"];
                ListBox list = (ListBox)chat.Controls["lstCandiate"];

                Compose(box);
                // Mono's composed string is emptied and a composition with no flags is delivered,
                // which is the cancel path.
                Harness.MonoComposed("");
                Harness.Deliver(box, WM_IME_COMPOSITION, 0, 0);
                Assert.Null(box.ClauseString);
                Assert.Equal("", box.EditingString);
                Assert.Equal("", box.CandiateString);
                // After the cancel, the next key-up leaves the list box hidden.
                Harness.Deliver(box, Harness.WM_KEYUP, (int)Keys.Space, 0);
                Assert.False(list.Visible);

                Compose(box);
                Set(GCS_RESULTSTR, Encoding.Default.GetBytes("今日漢字"));
                Harness.MonoComposed("今日漢字");
                Harness.Deliver(box, WM_IME_COMPOSITION, 0, GCS_RESULTSTR);
                // The commit types the result into Text and resets the composition fields.
                Assert.Equal("今日漢字", box.EditedString);
                Assert.Equal("今日漢字", box.Text);
                Assert.Null(box.ClauseAttribute);
                Assert.Equal("", box.EditingString);
                Assert.Equal("", box.CandiateString);

                // A result that comes with the next composition is kept and typed in too.
                Compose(box);
                Set(GCS_RESULTSTR, Encoding.Default.GetBytes("今日"));
                Harness.MonoComposed("今日");
                // RESULTSTR comes with COMPSTR, COMPATTR and COMPCLAUSE but without
                // COMPREADCLAUSE. The result is appended to the earlier text while the clauses are
                // rebuilt from the new composition.
                Harness.Deliver(box, WM_IME_COMPOSITION, 0, GCS_COMPSTR | GCS_COMPATTR | GCS_COMPCLAUSE | GCS_RESULTSTR);
                Assert.Equal("今日", box.EditedString);
                Assert.Equal("今日漢字今日", box.Text);
                Assert.Equal(new[] { "今日", "漢字" }, box.ClauseString);
                fm.Dispose();
            }
        }

        [Fact]
        public void ImeStatusIsSetReadBackAndReported()
        {
            using (Main game = new Main())
            {
                FormMgr fm = Harness.Start(game);
                VirtualTextBox box = (VirtualTextBox)Harness.Chat(fm).Controls["txtMessage"];
                List<int> reported = new List<int>();
                // Each status change raises ImeStateChange with the new state, and the list
                // records them in order.
                box.ImeStateChange += (sender, e) => reported.Add(e.State);

                for (int status = 0; status <= 4; status++)
                {
                    Assert.True(box.SetImeStatus(status));
                    Assert.Equal(status, box.ImeState);
                }
                Assert.Equal(new[] { 0, 1, 2, 3, 4 }, reported);
                // Statuses 0 to 4 are accepted, and 5 throws.
                Assert.Throws<NotSupportedException>(() => box.SetImeStatus(5));

                // The first status window sets alphanumeric; a later one leaves the mode alone.
                box.SetImeStatus(0);
                // Each round sets 0 first, so any other value read afterwards comes from the two
                // notifications.
                Harness.Deliver(box, WM_IME_NOTIFY, IMN_OPENSTATUSWINDOW, 0);
                Harness.Deliver(box, WM_IME_NOTIFY, IMN_SETCONVERSIONMODE, 0);
                Assert.Equal(4, box.ImeState);
                box.SetImeStatus(0);
                Harness.Deliver(box, WM_IME_NOTIFY, IMN_OPENSTATUSWINDOW, 0);
                Harness.Deliver(box, WM_IME_NOTIFY, IMN_SETCONVERSIONMODE, 0);
                Assert.Equal(0, box.ImeState);
                fm.Dispose();
            }
        }
    }
}
