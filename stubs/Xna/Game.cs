/*
 * Stand-in for XNA's Game, GameWindow, GameTime, GraphicsDeviceManager and TitleContainer. A
 * WinForms Form is the window. Run steps the game at a fixed 60 Hz: Update, then Draw into the
 * back buffer, which is then painted on the form, or on the control that PreparingDeviceSettings
 * named as the device window. RunOneFrame is one such step.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        /// <summary>
        /// This is always one step of 1/60 s here. XNA's GameTime also has IsRunningSlowly, which
        /// does not exist here.
        /// </summary>
        public TimeSpan ElapsedGameTime { get; internal set; }
        public TimeSpan TotalGameTime { get; internal set; }
    }

    public class GameWindow
    {
        internal readonly Form form = new Form { Text = "Fenestra", FormBorderStyle = FormBorderStyle.FixedSingle, MaximizeBox = false };

        public IntPtr Handle { get { return form.Handle; } }
    }

    public class Game : IDisposable
    {
        private static readonly TimeSpan step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        private readonly GameTime gameTime = new GameTime { ElapsedGameTime = step };
        internal GraphicsDeviceManager graphicsDeviceManager;
        private bool initialized;
        private bool exiting;

        public Game()
        {
            Window = new GameWindow();
            Content = new ContentManager();
            Keyboard.Watch(Window.form);
            Window.form.Activated += delegate
            {
                if (Activated != null)
                    Activated(this, EventArgs.Empty);
            };
            Window.form.FormClosed += delegate { exiting = true; };
        }

        public GameWindow Window { get; private set; }
        public ContentManager Content { get; set; }
        public GraphicsDevice GraphicsDevice { get { return graphicsDeviceManager.GraphicsDevice; } }
        public event EventHandler<EventArgs> Activated;

        protected virtual void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }

        public void Run()
        {
            Stopwatch clock = Stopwatch.StartNew();
            RunOneFrame();
            Window.form.Show();
            // Mono raises VisibleChanged before it maps the window, so a handler that hides the
            // form there leaves it on screen; showing and hiding it again takes it off.
            if (!Window.form.Visible)
            {
                Window.form.Visible = true;
                Window.form.Visible = false;
            }
            while (!exiting)
            {
                Application.DoEvents();
                // The loop only sleeps when it is ahead of the wall clock. When behind, it still
                // runs one Update and Draw per loop and never several Updates to catch up, as
                // XNA's fixed time step does, so game time falls behind real time.
                TimeSpan ahead = gameTime.TotalGameTime - clock.Elapsed;
                if (ahead > TimeSpan.Zero)
                    Thread.Sleep(ahead);
                RunOneFrame();
            }
            UnloadContent();
        }

        /// <summary>
        /// One step of the game clock: the first call creates the device and initializes the game.
        /// </summary>
        public void RunOneFrame()
        {
            if (!initialized)
            {
                initialized = true;
                graphicsDeviceManager.CreateDevice();
                Initialize();
            }
            Update(gameTime);
            Draw(gameTime);
            GraphicsDevice.Present();
            DynamicSoundEffectInstance.Advance(step);
            gameTime.TotalGameTime += step;
        }

        /// <summary>
        /// Only sets the flag. Run then returns after the current frame and UnloadContent, and the
        /// form stays open until Dispose.
        /// </summary>
        public void Exit()
        {
            exiting = true;
        }

        public void Dispose()
        {
            Window.form.Dispose();
        }
    }

    public class GraphicsDeviceManager
    {
        private readonly Game game;

        public GraphicsDeviceManager(Game game)
        {
            this.game = game;
            game.graphicsDeviceManager = this;
            // XNA's defaults are 800 by 480, while here they are 1280 by 720.
            PreferredBackBufferWidth = 1280;
            PreferredBackBufferHeight = 720;
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool IsFullScreen { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }
        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        internal void CreateDevice()
        {
            PresentationParameters parameters = new PresentationParameters { DeviceWindowHandle = game.Window.Handle };
            if (PreparingDeviceSettings != null)
                PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(new GraphicsDeviceInformation { PresentationParameters = parameters }));
            if (parameters.DeviceWindowHandle != game.Window.Handle)
                Keyboard.Watch(Control.FromHandle(parameters.DeviceWindowHandle).FindForm());
            GraphicsDevice = new GraphicsDevice(parameters);
            ApplyChanges();
        }

        /// <summary>
        /// Full screen is a borderless window the size of the screen.
        /// </summary>
        public void ApplyChanges()
        {
            if (GraphicsDevice == null)
                return;
            Form form = game.Window.form;
            form.FormBorderStyle = IsFullScreen ? FormBorderStyle.None : FormBorderStyle.FixedSingle;
            if (IsFullScreen)
                form.Bounds = Screen.PrimaryScreen.Bounds;
            else
                form.ClientSize = new System.Drawing.Size(PreferredBackBufferWidth, PreferredBackBufferHeight);
            GraphicsDevice.ResetBackBuffer(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }

        public void ToggleFullScreen()
        {
            IsFullScreen = !IsFullScreen;
            ApplyChanges();
        }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation information)
        {
            GraphicsDeviceInformation = information;
        }

        public GraphicsDeviceInformation GraphicsDeviceInformation { get; private set; }
    }

    public class GraphicsDeviceInformation
    {
        public PresentationParameters PresentationParameters { get; set; }
    }

    public static class TitleContainer
    {
        public static Stream OpenStream(string name)
        {
            // Opens name as given, relative to the working directory. XNA resolves it under the
            // title's own folder and rejects absolute paths.
            return File.OpenRead(name);
        }
    }
}
