/*
 * Runs the game on the XNA Game loop, with Farseer physics underneath. The constructors build the
 * physics world, a placeholder level, the player, the camera, the weather effects, the menus and
 * the bloom effect, and LoadContent then loads their assets. Update and Draw each lock the engine.
 * Update advances gameplay and physics only while no pause, title or credits screen is showing,
 * and sends keyboard state to whichever of those screens is active. Draw renders in passes under
 * camera and letterbox transforms, and it also advances any fade: a fade-out's callback fires from
 * Draw once the screen is fully covered. loadLevel swaps CurrentLevel, rebuilds the world and
 * player through deserializeAllEntities, and then loads the level's content.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;
using Fenestro.Entities;
using FarseerPhysics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Common;
using Fenestra;
using System.Windows.Forms;
using Fenestro.ParallaxBackgrounds;
using Fenestro.Levels;
using System.IO;

namespace Fenestro
{
    public class Engine : Game
    {

        public GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Window handle used as the device's presentation target; set only by the constructor that
        /// takes a handle, and IntPtr.Zero otherwise.
        /// </summary>
        IntPtr drawSurface;

        public World world;
        public Player player;
        public string levelString = "";
        private Level currentLevel;

        public List<string> contentFiles;
        private RainController rainController;
        private LeafController leafController;
        private KinectController kinectController;
        private PauseMenu pauseMenu;
        public TitleScreen titleScreen;
        private CreditsScreen creditsScreen;
        public bool isLevelEditor = false;
        public bool isDrawingCreditsScreen = false;
        public Camera camera;
        private bool isFadingIn = false;
        private bool isFadingOut = false;
        private float fadeAlpha;
        /// <summary>
        /// Starting fade colour; startFadeIn and startFadeOut overwrite it before any fade is
        /// drawn.
        /// </summary>
        private Color fadeColor = new Color(1, 0, 0, 1);
        /// <summary>
        /// Change in fadeAlpha per millisecond of elapsed game time; at .001 a full fade between 0
        /// and 1 takes about 1000 ms.
        /// </summary>
        private float fadeRate = .001f;
        /// <summary>
        /// Holds at most one handler, because startFadeOut assigns it rather than adding to it;
        /// Draw invokes it when a fade-out reaches alpha 1.
        /// </summary>
        event FadeOutHandler FadeOutDone;
        public delegate void FadeOutHandler();
        PeekController peekController;

        BloomEffect bloomEffect;

        public bool isShowingPauseMenu = false;
        public bool drawLoading = false;
        /// <summary>
        /// -1 means no door; loading "menu.xml" with a value of 0 or more unlocks the entity named
        /// "door_" plus the value, e.g. 3 unlocks "door_3".
        /// </summary>
        public int doorToUnlock = -1;
        public bool displayTitleScreen = true;

        /// <summary>
        /// Virtual resolution that all drawing uses; letterBoxMatrix maps it onto the real display.
        /// </summary>
        public readonly int GAME_WIDTH = 1280;
        public readonly int GAME_HEIGHT = 720;

        public Level CurrentLevel
        {
            get { return currentLevel; }
            set { currentLevel = value; }
        }

        // Letterboxing variables
        public Matrix letterBoxMatrix = Matrix.Identity;
        /// <summary>
        /// Computed by initLetterBoxing: dest_x and dest_y are the bar thickness on each side, and
        /// width and height give the scaled game area. They stay 0 in the level editor, where
        /// initLetterBoxing is not called.
        /// </summary>
        float letterBox_dest_x, letterBox_dest_y, letterBox_width, letterBox_height;

        // To play rumble during level loadings
        SoundEffectInstance rumbleSound;

        public bool crediting = false;

        #region Constructors

        /// <summary>
        /// Hosted constructor: runs the main constructor first, then renders into drawSurface and
        /// keeps the game's own window hidden.
        /// </summary>
        public Engine(IntPtr drawSurface, bool isLevelEditor)
            : this(isLevelEditor)
        {
            this.drawSurface = drawSurface;
            // The handler points DeviceWindowHandle at drawSurface each time device settings are
            // prepared.
            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);
            System.Windows.Forms.Control.FromHandle(Window.Handle).VisibleChanged += new EventHandler(Engine_VisibleChanged);
        }

        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            e.GraphicsDeviceInformation.PresentationParameters.DeviceWindowHandle = drawSurface;
        }

        void Engine_VisibleChanged(object sender, EventArgs e)
        {
            // Hides the game window whenever it becomes visible, so output only appears on
            // drawSurface.
            if (System.Windows.Forms.Control.FromHandle(Window.Handle).Visible)
                System.Windows.Forms.Control.FromHandle(Window.Handle).Visible = false;
        }


        /// <summary>
        /// Main constructor; it builds objects only, and their assets are loaded later in
        /// LoadContent.
        /// </summary>
        public Engine(bool isLevelEditor)
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            this.isLevelEditor = isLevelEditor;

            // The editor gets a fixed 1280x720 back buffer here; the game instead sizes the buffer
            // to the display in initLetterBoxing.
            if (isLevelEditor)
            {
                graphics.PreferredBackBufferWidth = GAME_WIDTH;
                graphics.PreferredBackBufferHeight = GAME_HEIGHT;
                graphics.ApplyChanges();
            }

            bloomEffect = new BloomEffect(this);

            // Create a physics world.
            world = new World(new Vector2(0, 10));
            LiveUpdater.game = this;

            // A placeholder level with start position (200,200) exists before any file is loaded,
            // so the player, WorldControl and the parallax backgrounds have a level to attach to.
            currentLevel = new Level();
            currentLevel.startPosition = new Vector2(200, 200);
            WorldControl.Init(currentLevel, this);

            rainController = new RainController(this, new bool[2] { true, false });
            leafController = new LeafController(this, new bool[2] { false, true });

            peekController = new PeekController();


            kinectController = new KinectController(this);
            pauseMenu = new PauseMenu();
            titleScreen = new TitleScreen();

            creditsScreen = new CreditsScreen();

            // Player is 70x70 with density 2, placed at the level's start position.
            player = new Player(world, currentLevel.startPosition, 70, 70, 2f, "youngspritesheet", "oldmanspritesheet");
            player.game = this;
            player.getBody().SleepingAllowed = false; // Because a sleeping body doesn't respect enable/disable state changes

            camera = new Camera();
            // Camera starts at the centre of the virtual screen, (640,360).
            camera.pos = new Vector2(GAME_WIDTH / 2, GAME_HEIGHT / 2);

            initParallax();
        }

        #endregion



        /// <summary>
        /// Letterboxing is only set up outside the editor, and the editor never shows the title
        /// screen.
        /// </summary>
        protected override void Initialize()
        {
            if (!isLevelEditor)
            {
                initLetterBoxing();
            }

            if (isLevelEditor)
            {
                displayTitleScreen = false;
            }

            LineBatch.Init(graphics.GraphicsDevice);
            // Loads saved game state; Update writes it back with serializeGameState when Back is
            // pressed.
            Level.deserializeGameState();

            // Each time the window regains focus, RegainFocusHandler asks LiveUpdater to refresh
            // resources.
            Activated += new EventHandler<EventArgs>(RegainFocusHandler);
            base.Initialize();

        }


        //fade and load new level
        //make sure to use
        //game.startFadeIn(Color.Black, 0.001f, true);
        //game.startFadeIn(Color.Black, 0.001f, false);
        //and make sure to use game.crediting, or this will not work.
        public void triggerCredits()
        {
            // Guard against a second call; crediting is set right after the fade starts, so later
            // calls return here.
            if (crediting)
                return;

            // Fades to black at .001 (about one second), drawing the loading screen with rumble.
            // Once it completes it shows credits, switches ambient audio to rainLoop, flips the
            // sound instance (0 becomes 1, 1 becomes 0) and fades back in.
            startFadeOut(Color.Black, () =>
                {
                    isDrawingCreditsScreen = true;
                    SoundManager.setAmbientTracks("rainLoop", "rainLoop");
                    SoundManager.setInstance(1 - SoundManager.currentInstance);
                    startFadeIn(Color.Black, .001f, true);
                }, .001f, true);
            crediting = true;
        }


        private void initLetterBoxing()
        {
            if (!isLevelEditor) // Level Editor absolutely needs windowed mode to work properly
            {
                graphics.IsFullScreen = true;
            }

            // Back buffer is set to the full display resolution, and the game area is then fitted
            // inside it.
            graphics.PreferredBackBufferWidth = graphics.GraphicsDevice.DisplayMode.Width;
            graphics.PreferredBackBufferHeight = graphics.GraphicsDevice.DisplayMode.Height;
            graphics.ApplyChanges();

            // Despite its name this is height over width, the same form as gameAspect, so the two
            // values compare directly.
            float targetAspectRatio = (float)graphics.GraphicsDevice.DisplayMode.Height / (float)graphics.GraphicsDevice.DisplayMode.Width;
            // figure out the largest area that fits in this resolution at the desired aspect ratio



            float gameAspect = (float)GAME_HEIGHT / (float)GAME_WIDTH;
            // set up the new viewport centered in the backbuffer
            letterBox_dest_x = 0;
            letterBox_dest_y = 0;
            letterBox_width = graphics.GraphicsDevice.DisplayMode.Width;
            letterBox_height = graphics.GraphicsDevice.DisplayMode.Height;
            // Example: on a 1920x1200 display the ratio is 0.625, above 0.5625, so height becomes
            // 1920*0.5625 = 1080 and dest_y = (1200-1080)/2 = 60. On 2560x1080 the ratio is
            // 0.421875, so width becomes 1080/0.5625 = 1920 and dest_x = 320. On an exact 16:9
            // display neither branch runs and there are no bars.
            if (targetAspectRatio > gameAspect)
            {
                // letterbox
                letterBox_height = letterBox_width * gameAspect;
                letterBox_dest_y = (graphics.GraphicsDevice.DisplayMode.Height - letterBox_height) / 2;
            }
            else if (targetAspectRatio < gameAspect)
            {
                // pillarbox
                letterBox_width = letterBox_height * (1 / gameAspect); // Just odd math to make sure the constants are right
                letterBox_dest_x = (graphics.GraphicsDevice.DisplayMode.Width - letterBox_width) / 2;
            }

            // Scales 1280x720 into the fitted area and then offsets it past the bars; for
            // 1920x1200 that is scale (1.5,1.5) and translation (0,60).
            letterBoxMatrix = Matrix.CreateScale(letterBox_width / GAME_WIDTH, letterBox_height / GAME_HEIGHT, 1f) * Matrix.CreateTranslation(letterBox_dest_x, letterBox_dest_y, 0);
        }

        private void RegainFocusHandler(object sender, EventArgs e)
        {
            LiveUpdater.updateResources();
        }

        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            SoundManager.Initialize();
            SoundManager.LoadContent(Content);

            player.loadContent(Content, GraphicsDevice);
            peekController.loadContent(Content, GraphicsDevice);
            leafController.loadContent("leaf", Content, GraphicsDevice);


            kinectController.LoadContent(Content, GraphicsDevice);

            // List of content file names read from the compiled "manifest" asset.
            contentFiles = Content.Load<List<string>>("manifest");

            bloomEffect.LoadContent(Content, GraphicsDevice);

            // Load the level after we have set up content management.
            if (levelString != null && levelString != "")
            {
                loadLevel(levelString, isLevelEditor);
            }


            // These screens load after any level, so a missing level file only skips the level and
            // still loads the menus.
            pauseMenu.LoadContent(Content, GraphicsDevice);
            titleScreen.LoadContent(Content, GraphicsDevice);
            creditsScreen.LoadContent(Content, GraphicsDevice);

        }

        public void loadLevelContent(bool playMusic)
        {
            currentLevel.loadContent(Content, GraphicsDevice, playMusic);
        }

        protected override void UnloadContent()
        {
        }


        protected override void Update(GameTime gameTime)
        {
            // Update and Draw both lock this instance, so any other code that locks the engine
            // cannot run in the middle of a frame.
            lock (this)
            {
                // Allows the game to exit
                if (GamePad.GetState(PlayerIndex.One).Buttons.Back == Microsoft.Xna.Framework.Input.ButtonState.Pressed)
                {
                    Level.serializeGameState();
                    this.Exit();
                }

                // Elapsed milliseconds converted to seconds; a 16.67 ms frame gives dt = 0.01667.
                float dt = (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f;

                kinectController.Update(Keyboard.GetState(), dt);

                // Gameplay only advances when none of the three overlay screens is showing.
                if (!isShowingPauseMenu && !displayTitleScreen && !isDrawingCreditsScreen)
                {
                    player.update(dt);

                    camera.setPos(player.pos);

                    currentLevel.update(dt);
                    
                    // Instance 0 animates rain and instance 1 animates leaves; any other value
                    // updates neither.
                    if(CurrentLevel.currentInstance == 0)
                        rainController.update(dt);
                    if (CurrentLevel.currentInstance == 1)
                        leafController.update(dt);

                    peekController.Update(Keyboard.GetState(), dt);

                    

                    camera.update();
                }

                // Backgrounds follow the camera even while paused, placed at the camera's
                // top-left; a camera at (640,360) gives (0,0).
                foreach (ParallaxBackground b in currentLevel.backgrounds)
                {
                    b.setPosition(new Vector2(camera.pos.X - GAME_WIDTH / 2, camera.pos.Y - GAME_HEIGHT / 2));
                }

                // Key states keep updating during the pause menu, but not on the title or credits
                // screens.
                if (!displayTitleScreen && !isDrawingCreditsScreen)
                {
                    // Update key states
                    WorldControl.updateKeys();
                }

                if (isShowingPauseMenu)
                    pauseMenu.Update(Keyboard.GetState(), dt);

                if (displayTitleScreen)
                    titleScreen.Update(Keyboard.GetState(), dt);

                if (isDrawingCreditsScreen)
                    creditsScreen.Update(Keyboard.GetState(), dt);

                // Physics steps last, with the same dt, after all entities have updated.
                if (!isShowingPauseMenu && !displayTitleScreen && !isDrawingCreditsScreen)
                    world.Step(dt);

                base.Update(gameTime);
            }

        }




        protected override void Draw(GameTime gameTime)
        {
            lock (this)
            {
                GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

                // The peek view renders its own pass before the bloom pass starts.
                peekController.renderIfNeeded(spriteBatch, GraphicsDevice, gameTime);

                bloomEffect.PostProcess(gameTime, GraphicsDevice);

                // Background and leaves use camera times letterbox, so world coordinates are moved
                // by the camera first and then scaled to the display.
                spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null, null, camera.getTransformation(graphics.GraphicsDevice) * letterBoxMatrix);

                currentLevel.drawBackground(spriteBatch);
                leafController.draw(spriteBatch);


                spriteBatch.End();

                currentLevel.draw(spriteBatch);

                // The value passed is 1 - fadeAlpha, so it is 0 when the fade fully covers the
                // screen.
                bloomEffect.Draw(gameTime, GraphicsDevice, 1f - fadeAlpha);


                spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null, null, camera.getTransformation(graphics.GraphicsDevice) * letterBoxMatrix);

                player.draw(spriteBatch);
                rainController.draw(spriteBatch);

                spriteBatch.End();

                peekController.drawPeek(spriteBatch, GraphicsDevice, 100); // Draw on top of bloom / bloomExtract

                // The fade layer uses only the letterbox matrix, so its rectangle covers the
                // virtual screen whatever the camera position.
                spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, letterBoxMatrix);

                // If both fade flags are set, fade-in wins because it is checked first.
                if (isFadingIn)
                {
                    // At rate .001 a 16 ms frame lowers alpha by .016; music and ambient volume
                    // rise as 1 - alpha, clamped to 0..1.
                    fadeAlpha -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * fadeRate;
                    SoundManager.SetMusicVolume(MathHelper.Clamp(1f - fadeAlpha, 0, 1));
                    if(SoundManager.ambientSound != null)
                        SoundManager.ambientSound.Volume = MathHelper.Clamp(1f - fadeAlpha, 0, 1);
                    if (fadeAlpha <= 0)
                    {
                        fadeAlpha = 0;
                        isFadingIn = false;
                    }
                    LineBatch.DrawRectangle(spriteBatch, fadeColor * fadeAlpha, new Vector2(0, 0), GAME_WIDTH, GAME_HEIGHT, 0);
                    if (drawLoading)
                    {
                        creditsScreen.DrawLoading(gameTime, spriteBatch, graphics, fadeAlpha);
                        // Rumble volume follows alpha, so it fades out as the screen clears.
                        if (rumbleSound != null)
                            rumbleSound.Volume = MathHelper.Clamp(fadeAlpha, 0, 1);
                    }
                }
                else if (isFadingOut)
                {
                    fadeAlpha += (float)gameTime.ElapsedGameTime.TotalMilliseconds * fadeRate;
                    SoundManager.SetMusicVolume(MathHelper.Clamp(1f - fadeAlpha, 0, 1));
                    if (SoundManager.ambientSound != null)
                        SoundManager.ambientSound.Volume = MathHelper.Clamp(1f - fadeAlpha, 0, 1);

                    // Alpha is reset to 0 rather than held at 1, so unless the callback starts a
                    // fade-in (which sets alpha to 1), the next frame shows no overlay.
                    if (fadeAlpha >= 1)
                    {
                        fadeAlpha = 0;
                        isFadingOut = false;
                        // The callback runs inside Draw, within the open sprite batch and while
                        // the engine lock is held.
                        if (FadeOutDone != null)
                            FadeOutDone();
                    }
                    LineBatch.DrawRectangle(spriteBatch, fadeColor * fadeAlpha, new Vector2(0, 0), GAME_WIDTH, GAME_HEIGHT, 0);
                    if (drawLoading)
                    {
                        creditsScreen.DrawLoading(gameTime, spriteBatch, graphics, fadeAlpha);
                        if (rumbleSound != null)
                            rumbleSound.Volume = MathHelper.Clamp(fadeAlpha, 0, 1);
                    }
                }
                else
                {
                    // With no fade running, the rumble is silenced and music returns to full
                    // volume, except on the title screen.
                    if (rumbleSound != null)
                        rumbleSound.Volume = 0;
                    if (!displayTitleScreen)
                        SoundManager.SetMusicVolume(1);
                }

                spriteBatch.End();

                if (isShowingPauseMenu)
                    pauseMenu.Draw(gameTime, spriteBatch, graphics);

                if (displayTitleScreen)
                    titleScreen.Draw(gameTime, spriteBatch, graphics);

                if (isDrawingCreditsScreen)
                    creditsScreen.Draw(gameTime, spriteBatch, graphics);

                kinectController.Draw(gameTime, spriteBatch, graphics);

                // Bars are drawn without any matrix, in real display pixels and opaque: top, left,
                // bottom, then right.
                if (!isLevelEditor) // Draw letter boxing
                {
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
                    LineBatch.DrawRectangle(spriteBatch, Color.Black, new Vector2(0, 0), letterBox_width, letterBox_dest_y, 0);
                    LineBatch.DrawRectangle(spriteBatch, Color.Black, new Vector2(0, 0), letterBox_dest_x, letterBox_height, 0);
                    LineBatch.DrawRectangle(spriteBatch, Color.Black, new Vector2(0, letterBox_dest_y + letterBox_height), letterBox_width, letterBox_dest_y, 0);
                    LineBatch.DrawRectangle(spriteBatch, Color.Black, new Vector2(letterBox_dest_x + letterBox_width, 0), letterBox_dest_x, letterBox_height, 0);
                    spriteBatch.End();
                }

                base.Draw(gameTime);
            }
        }

        // Deserialize everything, but destroy the player (and set new position), re-open doors, push blocks back into place, flip lever back, etc (when player it dead and we rewind)
        public void deserializeAllEntities()
        {
            // Clearing the world removes every body, so the player is rebuilt with its previous
            // size, density and sprite paths at the level start and its content reloaded.
            world.Clear();
            player = new Player(world, currentLevel.startPosition, player.width, player.height, player.density, player.pastSpritePath, player.presentSpritePath);
            player.game = this;
            player.getBody().SleepingAllowed = false; // Because a sleeping body doesn't respect enable/disable state changes
            player.loadContent(Content, graphics.GraphicsDevice);

            foreach(ParallaxBackground b in currentLevel.backgrounds)
            {
                b.loadContent(Content, graphics.GraphicsDevice);
            }

            currentLevel.deserializeAllEntities(world);

            // On the main level the player is moved to the rightmost door whose unlock global is
            // set and that lies to the right of the start. Example: start x 200 with unlocked
            // doors at x 500 and 900 puts the player at the 900 door, raised by its height.
            if (currentLevel.filename == "Content/main.xml")
            {
                float x = player.pos.X;
                float y = player.pos.Y;
                Fenestro.Entities.Entity doorOpen = null;
                foreach (Fenestro.Entities.Entity e in currentLevel.entities)
                {
                    if (e is DoorEntity && currentLevel.lookupGlobal(((DoorEntity)e).unlockGlobal) == true && e.pos.X > x)
                    {
                        x = e.pos.X;
                        y = e.pos.Y - e.height;
                        doorOpen = e;
                    }
                }

                // No move happens when no door qualifies, or when the chosen door has an empty
                // unlock global.
                if (doorOpen != null && ((DoorEntity)doorOpen).unlockGlobal != "")
                    player.pos = new Vector2(x, y);
            }
        }

        // if edit mode, set filename of current level to this level!!
        public void loadLevel(string filename, bool playMusic)
        {
            // A missing file shows a message box and leaves the current level, levelString and
            // world untouched.
            if (!File.Exists(filename))
            {
                MessageBox.Show("Level: " + filename + " \nNot found.");
                return;
            }

            // WorldControl gets the new level before entities are deserialized; content loads
            // after the world has been rebuilt.
            CurrentLevel = Level.deserializeFromXML(filename);
            WorldControl.level = CurrentLevel;

            deserializeAllEntities();
            loadLevelContent(playMusic);

            levelString = filename;

            // The comparison uses the exact string passed in.
            if (levelString.Equals("menu.xml") && doorToUnlock > -1)
            {
                Fenestro.Entities.Entity door = CurrentLevel.getEntity("door_" + doorToUnlock);
                if (door != null)
                    ((DoorEntity)door).locked = false;
            }
        }

        public void initParallax()
        {
            // Two backgrounds go to the level, a main one with seven layers and a second with six.
            // Each layer names a content asset and carries a factor from 0.1 to 0.8.
            ParallaxBackground pb = new ParallaxBackground();
            ParallaxBackground pbGhost = new ParallaxBackground();

            pb.addLayer(new ParallaxLayer("bg0", 0.1f));
            pb.addLayer(new ParallaxLayer("bg1", 0.2f));
            pb.addLayer(new ParallaxLayer("bg2", 0.25f));
            pb.addLayer(new ParallaxLayer("bg3", 0.4f));
            pb.addLayer(new ParallaxLayer("bg4", 0.6f));
            pb.addLayer(new ParallaxLayer("bg5", 0.7f));
            pb.addLayer(new ParallaxLayer("bg6", 0.8f));

            pbGhost.addLayer(new ParallaxLayer("oldbg0", 0.1f));
            pbGhost.addLayer(new ParallaxLayer("oldbg1", 0.25f));
            pbGhost.addLayer(new ParallaxLayer("oldbg2", 0.3f));
            pbGhost.addLayer(new ParallaxLayer("oldbg3", 0.35f));
            pbGhost.addLayer(new ParallaxLayer("oldbg4", 0.7f));
            pbGhost.addLayer(new ParallaxLayer("oldbg5", 0.8f));

            currentLevel.setBackground(pb, pbGhost);
        }

        /// <summary>
        /// Starts a fade-in from full cover at alpha 1; Draw lowers alpha each frame until it
        /// reaches 0.
        /// </summary>
        public void startFadeIn(Color fadeColor, float fadeRate, bool drawLoading)
        {
            this.fadeColor = fadeColor;
            isFadingIn = true;
            fadeAlpha = 1;
            this.fadeRate = fadeRate;
            this.drawLoading = drawLoading;
        }

        /// <summary>
        /// Starts a fade-out from alpha 0. Any earlier handler is replaced, and a null handler
        /// clears it. The rumble sound plays only when the loading screen is drawn.
        /// </summary>
        public void startFadeOut(Color fadeColor, FadeOutHandler fadeOutDone, float fadeRate, bool drawLoading)
        {
            this.fadeColor = fadeColor;
            isFadingOut = true;
            fadeAlpha = 0;
            this.fadeRate = fadeRate;
            if (fadeOutDone != null)
                FadeOutDone = fadeOutDone;
            else
                FadeOutDone = null;
            this.drawLoading = drawLoading;
            if(drawLoading)
                rumbleSound = SoundManager.Play(SoundManager.SFXSelection.rumbleSound);
        }
    }

  }
