/*
 * Runs the whole game. The first test runs the real loop with a WinForms timer. After about 1.2 s
 * the timer records the FPS text and the back buffer, then sends Esc through the keyboard filter
 * so that Run returns. The second test calls Update one frame at a time through Harness. It reads
 * position, facing and animation time from the game's fields.
 */
using System;
using System.Windows.Forms;
using AnimationModel.Map;
using ContentLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace AnimationModel.Tests
{
    public class GameTests
    {
        [Fact]
        public void RunDrawsTheOverlayEachFrameAndEscEndsIt()
        {
            using (Main game = new Main())
            using (Timer timer = new Timer())
            {
                Form chat = null;
                string fps = null;
                int[] backBuffer = null;
                int ticks = 0;
                // 12 ticks at 100 ms let frames pass before the FPS text is read.
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    if (++ticks < 12)
                        return;
                    timer.Stop();
                    chat = Harness.Chat((AnimationModel.UI.FormMgr)Harness.Get(game, "fm"));
                    fps = chat.Controls["txtFPS"].Text;
                    backBuffer = (int[])Harness.Get(((GraphicsDeviceManager)Harness.Get(game, "graphics")).GraphicsDevice, "pixels");
                    // Esc has to come from inside the loop, since Run blocks until the game exits.
                    Harness.Key(Harness.WM_KEYDOWN, Keys.Escape);
                };
                timer.Start();
                try
                {
                    game.Run();
                }
                finally
                {
                    // The key-up is sent even if Run throws, so Esc is not left held for later
                    // tests.
                    Harness.Key(Harness.WM_KEYUP, Keys.Escape);
                }

                Assert.NotNull(Harness.Get(game, "Player"));
                Assert.Matches(@"^FPS : [1-9]\d*\.\d\d$", fps);
                // The scene's background, and the FPS box's (0, 0, 192) at its place.
                Assert.Equal(0x6495ED, backBuffer[300 * 800 + 300] & 0xFFFFFF);
                // Both pixels are indexed as row * 800 + column, and the mask drops the top byte.
                Assert.Equal(0x0000C0, backBuffer[30 * 800 + 118] & 0xFFFFFF);
                Assert.True(chat.IsDisposed);
                Assert.Null(Harness.Get(game, "fm"));

                // A frame before the game has closed may still see Esc, and Enter with it.
                Harness.Frame(game, Keys.Escape, Keys.Enter);
            }
        }

        [Fact]
        public void ArrowKeysWalkOnTheTerrainUpToTheMapsEdge()
        {
            using (Main game = new Main())
            {
                // Start initializes the game, and its FormMgr is disposed at once because only the
                // map, player and animation are used.
                Harness.Start(game).Dispose();
                Field map = (Field)Harness.Get(game, "map");
                AnimationPlayer player = (AnimationPlayer)Harness.Get(game, "animationPlayer");

                Harness.Frame(game);
                // With no key held, the animation time stays at zero.
                Assert.Equal(TimeSpan.Zero, Harness.Get(player, "currentTime"));

                Harness.Frame(game, Keys.Up);
                Vector3 position = (Vector3)Harness.Get(game, "Position");
                // One Up frame moves 0.1 along z, and the height is taken from the map at the new
                // position.
                Assert.Equal(0.1f, position.Z, 5);
                Assert.Equal(map.GetHeight(position), position.Y);
                TimeSpan walked = (TimeSpan)Harness.Get(player, "currentTime");
                Assert.True(walked > TimeSpan.Zero);

                // Standing still neither moves nor animates.
                Harness.Frame(game);
                Assert.Equal(position, Harness.Get(game, "Position"));
                Assert.Equal(walked, Harness.Get(player, "currentTime"));

                // Left turns; Up then moves along the new facing.
                Harness.Frame(game, Keys.Left);
                Assert.Equal(0.02f, (float)Harness.Get(game, "Direction"), 5);
                Harness.Frame(game, Keys.Up);
                Vector3 moved = (Vector3)Harness.Get(game, "Position");
                // The 0.1 step is split by the facing: the sine of the angle on x, the cosine on
                // z.
                Assert.Equal(0.1f * (float)Math.Sin(0.02), moved.X - position.X, 5);
                Assert.Equal(0.1f * (float)Math.Cos(0.02), moved.Z - position.Z, 5);

                // map001 is 16 x 16 about the origin: walking stops before local z = 15.
                for (int i = 0; i < 100; i++)
                    Harness.Frame(game, Keys.Up);
                Vector3 edge = (Vector3)Harness.Get(game, "Position");
                // 100 steps of about 0.1 would pass z = 10, so walking stops near world z = 7,
                // which is local 15 on a map centred at the origin (7 + 8).
                Assert.InRange(edge.Z, 6.8f, 7f);
                Harness.Frame(game, Keys.Up);
                // A step off the map is refused whole, not clamped: the position stays exactly as
                // it was.
                Assert.Equal(edge, Harness.Get(game, "Position"));
            }
        }
    }
}
