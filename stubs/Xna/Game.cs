// Stand-in for XNA Framework 3.1: the game loop, its window, its clock and the graphics device
// manager. Run creates the device, calls Initialize, then runs the frames from a WinForms timer
// inside Application.Run on the window, so that the program's forms still get their dialog keys.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        private readonly GameWindow window = new GameWindow();
        private readonly ContentManager content = new ContentManager();
        internal GraphicsDeviceManager graphicsDeviceManager;
        private bool exiting;

        public ContentManager Content { get { return content; } }
        public GameWindow Window { get { return window; } }
        /// <summary>
        /// This stub stores the flag but never applies it, so the cursor stays visible over the
        /// window; XNA hides the cursor there while this is false, which is its default.
        /// </summary>
        public bool IsMouseVisible { get; set; }

        public void Run()
        {
            graphicsDeviceManager.ApplyChanges();
            Initialize();

            KeyboardFilter filter = new KeyboardFilter();
            Application.AddMessageFilter(filter);
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan last = TimeSpan.Zero;
            Exception failure = null;
            using (Timer timer = new Timer())
            {
                timer.Interval = 16;
                timer.Tick += delegate
                {
                    try
                    {
                        TimeSpan now = clock.Elapsed;
                        // Game time here is the measured time between timer ticks, so it varies
                        // from frame to frame; XNA's fixed time step is on by default and gives a
                        // constant 1/60 s of elapsed game time per Update.
                        GameTime gameTime = new GameTime(now, now - last, now, now - last);
                        last = now;
                        Update(gameTime);
                        if (!exiting)
                        {
                            Draw(gameTime);
                            window.Present(graphicsDeviceManager.GraphicsDevice.Present());
                        }
                    }
                    catch (Exception e)
                    {
                        // As in XNA, an exception in Update or Draw ends Run and comes out of it.
                        failure = e;
                        exiting = true;
                    }
                    if (exiting)
                    {
                        timer.Stop();
                        window.Close();
                    }
                };
                timer.Start();
                Application.Run(window);
            }
            Application.RemoveMessageFilter(filter);
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
        }

        public void Exit()
        {
            exiting = true;
        }

        protected virtual void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                window.Dispose();
        }
    }

    /// <summary>
    /// The game's window: a real form that shows the back buffer presented each frame.
    /// </summary>
    public class GameWindow : Form
    {
        private Bitmap frame;

        internal GameWindow()
        {
            DoubleBuffered = true;
        }

        public Rectangle ClientBounds
        {
            // The origin is the form's outer top-left corner, border and title bar included; XNA's
            // ClientBounds places the rectangle at the client area's corner in screen coordinates.
            get { return new Rectangle(Location.X, Location.Y, ClientSize.Width, ClientSize.Height); }
        }

        internal void Present(Bitmap backBuffer)
        {
            frame = backBuffer;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (frame != null)
                e.Graphics.DrawImageUnscaled(frame, 0, 0);
        }
    }

    public class GameTime
    {
        /// <summary>
        /// Only total real time and elapsed game time are kept, and the other two arguments are
        /// dropped; XNA's GameTime exposes all four.
        /// </summary>
        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalRealTime = totalRealTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalRealTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public enum ShaderProfile
    {
        PS_2_0,
        VS_2_0
    }

    public class GraphicsDeviceManager
    {
        private readonly Game game;

        public GraphicsDeviceManager(Game game)
        {
            this.game = game;
            game.graphicsDeviceManager = this;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public ShaderProfile MinimumVertexShaderProfile { get; set; }
        public ShaderProfile MinimumPixelShaderProfile { get; set; }
        public bool IsFullScreen { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>
        /// Creates the device with the preferred back buffer, and sizes the window to it:
        /// full screen is a borderless window at the screen's origin.
        /// </summary>
        public void ApplyChanges()
        {
            // Only the first call creates the device. A later call with other sizes resizes the
            // window but keeps the first back buffer and viewport, whereas XNA resets the device
            // to the new size.
            if (GraphicsDevice == null)
                GraphicsDevice = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);

            GameWindow window = game.Window;
            if (IsFullScreen)
            {
                window.FormBorderStyle = FormBorderStyle.None;
                window.StartPosition = FormStartPosition.Manual;
                window.Location = new System.Drawing.Point(0, 0);
            }
            window.ClientSize = new Size(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }
    }
}
