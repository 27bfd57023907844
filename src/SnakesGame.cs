#region File Description
//-----------------------------------------------------------------------------
// SnakesGame.cs
//
//-----------------------------------------------------------------------------
#endregion
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
#endregion
namespace Snakes
{
    /// <summary>
    /// The single game object. LoadContent starts a background thread that loads every class's
    /// static content and then enters demo mode, which starts the mode on another thread. Until
    /// isLoading drops, Update only ticks components and Draw shows a progress bar. After that,
    /// each Update feeds controllers, the level, the current menu and the current mode in that
    /// order. Each Draw renders one split viewport per player with HasViewport, then optional
    /// motion blur, then the UI, mode and menu overlays.
    /// </summary>
    public class SnakesGame : Microsoft.Xna.Framework.Game
    {
        PlayerIndex mainPlayerIndex;
        Controller mainController;
        AnyController anyController = new AnyController();

        public Controller MainController
        {
            get { return mainController; }
            set { mainController = value; }
        }

        /// <summary>
        /// Setting the index also replaces MainController with a new gamepad controller for that
        /// index, so a controller assigned through MainController earlier is discarded.
        /// </summary>
        public PlayerIndex MainPlayerIndex
        {
            get { return mainPlayerIndex; }
            set { mainPlayerIndex = value ;
                  mainController=new GamePadController(mainPlayerIndex); }
        }


        /// <summary>
        /// Set once in the constructor and returned by Get; the assert there rejects a second
        /// construction.
        /// </summary>
        private static SnakesGame instance;

        /// <summary>
        /// Camera offset from the tracked point. drawGameplay resets it every frame before scaling
        /// it by zoom and applying the debug rotations.
        /// </summary>
        Vector3 cameraPosition = new Vector3(0.0f, 0.0f, 20);

        Level level = new Level();

        GamePadState[] previousGamePadState = new GamePadState[MaxPlayers];


        #region Private variables

        Menu currentMenu;
        GameMode currentMode;

        float speedChange = 1.0f;
        GraphicsDeviceManager graphics;

        Matrix projectionMatrix;
        Matrix viewMatrix;

        BloomComponent bloom;

        bool isPaused;

        const int MaxPlayers = 4;
        GameUI gameUI;

        /// <summary>
        /// A 1280x720 copy of the back buffer, resolved at the end of each motion-blurred frame and
        /// blended over the next one.
        /// </summary>
        static ResolveTexture2D motionBlurTexture;

        public const int NumLevels = 5;

        /// <summary>
        /// Switching runs onLeave on the old mode and then onEnter on the new one, skipping either
        /// side that is null. Code that writes currentMode directly, as EnterGame does, runs
        /// neither hook.
        /// </summary>
        public GameMode CurrentMode
        {
            set
            {
                if (currentMode != null)
                {
                    currentMode.onLeave();
                }
                currentMode = value;
                if (currentMode != null)
                {
                    currentMode.onEnter();
                }
            }
            get
            {
                return currentMode;
            }
        }

        /// <summary>
        /// Set by UnloadContent; the loading thread waits on it after loading finishes and stays
        /// alive until it is set.
        /// </summary>
        private bool finished = false;

        KeyboardState previousKeyboardState;

        static Random random = new Random();

        /// <summary>
        /// The last numFramesForFPS frame durations in seconds, oldest first, kept by countFPS.
        /// </summary>
        private float[] lastFrames = new float[numFramesForFPS];

        private float fps = 0;

        private float previousTimeDelta;

        const int numFramesForFPS = 10;

        /// <summary>
        /// FrameCounter value at the last forced collection, so Update forces at most one
        /// collection every 61 frames.
        /// </summary>
        private int lastGarbageCollection = 0;

        public AnyController AnyController
        {
            get
            {
                return anyController;
            }
            set
            {
                anyController = value;
            }
        }

        private float gameStartedTime = 0;

        private int loadingProgress;

        private float time;

        /// <summary>
        /// Seconds since the last autosave. It starts at 10 so that the under-one-second check in
        /// Draw is false before any save.
        /// </summary>
        private float lastSaveTime = 10.0f;

        /// <summary>
        /// Denominator for the loading bar. doLoading sets it to 15 and startModeThread sets it to
        /// 0, which hides the bar on later loading screens.
        /// </summary>
        private int totalLoadingSteps = 100;

        private Texture2D loadingScreen;

        string previousUpdate = "";

        Viewport screenViewport;

        bool motionBlurEnabled = true;

        /// <summary>
        /// Debug camera rotations in radians, changed by 0.05 for each frame a key is held.
        /// </summary>
        float screenRotateY = 0;
        float screenRotateX = 0;
        float zoom;
        /// <summary>
        /// Indexed by player index. drawGameplay writes it, and the motion-blur pass in the same
        /// Draw reads it.
        /// </summary>
        private Viewport[] playersViewports = new Viewport[2];
        /// <summary>
        /// The fraction the bar shows. It creeps toward the real progress by a fixed step each
        /// drawn frame instead of jumping.
        /// </summary>
        private float loadingDisplayProgress = 0;
        /// <summary>
        /// True from construction until startModeThread finishes. Loading threads write it, and the
        /// main thread reads it in Update and Draw.
        /// </summary>
        private bool isLoading = true;
        private float delayTime = 0;

        private bool openDeviceSelector = false;
        private GameTime gameTime;
        private SpriteBatch spriteBatch;

        #endregion

        public SnakesGame()
        {
            // Get must return this object for every later static lookup, so a second game may not
            // replace it.
            System.Diagnostics.Trace.Assert(instance == null);
            instance = this;

            this.IsMouseVisible = true;

            // Variable time step: Update and Draw receive the real elapsed time, and the level
            // step is later scaled and capped.
            IsFixedTimeStep = false;

            graphics = new GraphicsDeviceManager(this);

            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferredBackBufferWidth = 1280;

            if (IsXbox)
            {
                graphics.IsFullScreen = true;
                motionBlurEnabled = true;
            }
            else
            {
                graphics.IsFullScreen = false;
                motionBlurEnabled = false;
            }


            bool lowPerformanceMode = false;

            if (lowPerformanceMode)
            {
                graphics.IsFullScreen = true;
                motionBlurEnabled = false;
                TargetElapsedTime = new TimeSpan(0, 0, 0, 0, 33);
                speedChange = 0.5f;
               
            }

            graphics.PreferMultiSampling = true;
            graphics.ApplyChanges();
            Content.RootDirectory = "Content";
            zoom = 1.0f;

            // If the gamer services component cannot be created, the exception is traced and
            // construction goes on without it.
            try
            {
                Components.Add(new GamerServicesComponent(this));
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e);
            }

            bloom = new BloomComponent(this);
            Components.Add(bloom);
            bloom.Settings = new BloomComponent.BloomSettings("Subtle", 0.5f, 2f, 0.9f, 1f, 1.1f, 1f);
        }

        public bool IsPaused
        {
            get { return isPaused; }
            set { isPaused = value; }
        }

        protected override void Initialize()
        {
            base.Initialize();
            previousKeyboardState = Keyboard.GetState();

            graphics.GraphicsDevice.RenderState.MultiSampleAntiAlias = true;

            graphics.GraphicsDevice.PresentationParameters.MultiSampleType = MultiSampleType.FourSamples;
            graphics.GraphicsDevice.PresentationParameters.MultiSampleQuality = 0;
            graphics.ApplyChanges();

            screenViewport = graphics.GraphicsDevice.Viewport;
            // Sized to the 1280x720 back buffer requested in the constructor, which
            // ResolveBackBuffer in Draw copies into.
            motionBlurTexture = new ResolveTexture2D(GraphicsDevice, 1280, 720, 1, SurfaceFormat.Bgr32);

            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// Returns to the attract state. It starts demo mode unless that is already current, shows
        /// the press-start menu on Xbox or the main menu elsewhere, and clears the story's started
        /// flag. Update also calls it on Xbox when the main player's gamer is signed out.
        /// </summary>
        public void EnterGame()
        {
            if (!(currentMode is DemoMode))
            {
                // The field is set before startMode, so a second call made while the demo is
                // starting does not start it again.
                currentMode = DemoMode.Get;
                Get.startMode(DemoMode.Get);
            }

            if (IsXbox)
            {
                setCurrentMenu(PressStartMenu.Get);
            }
            else
            {
                setCurrentMenu(MainMenu.Get);
            }
            StoryMode.Get.HasStarted = false;
        }

        /// <summary>
        /// Runs on the loading thread once all content is loaded. Off Xbox, it asks Update to open
        /// the storage device selector on a later frame.
        /// </summary>
        protected void LoadedContent()
        {
            EnterGame();
            SoundManager.Get.UserSoundVolume = 0.5f;
            MusicManager.Get.UserMusicVolume = 0.5f;
            OpenDeviceSelector = !IsXbox;
        }

        public static SnakesGame Get
        {
            get
            {
                return instance;
            }
        }

        public static Random Random
        {
            get
            {
                return random;
            }
        }

        public int PlayersCount
        {
            get
            {
                return level.Players.Count;
            }
        }

        public Level Level
        {
            get
            {
                return level;
            }
        }

        public GameUI GameUI
        {
            get { return gameUI;  }
            set { gameUI = value; }
        }


        public ContentManager getContent()
        {
            return Content;
        }
        /// <summary>
        /// The loading screen and RenderTools are loaded here on the main thread so drawLoading can
        /// draw while the background thread loads everything else.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();
            loadingScreen = Content.Load<Texture2D>("UI/menu/loading_screen");
            RenderTools.loadContent();

            var thread = new System.Threading.Thread(doLoading);
            thread.Start();
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Releases the loading thread from its wait loop.
            finished = true;
        }

        public float SpeedChange
        {
            get { return speedChange; }
            set { speedChange = value; }
        }

        public float Fps
        {
            get { return fps; }
            set { fps = value; }
        }

        /// <summary>
        /// Sliding average over the last ten samples. The loop shifts the window left while summing
        /// samples 1 to 9 plus the new one. Example: ten frames of 1/60 s total 1/6 s, so fps is 10
        /// / (1/6) = 60. A zero total is treated as 1 s, giving 10.
        /// </summary>
        private void countFPS(GameTime gameTime)
        {
            float totalFrameTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            for (int i = 1; i < numFramesForFPS; i++)
            {
                lastFrames[i - 1] = lastFrames[i];
                totalFrameTime += lastFrames[i];
            }

            lastFrames[numFramesForFPS - 1] = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (totalFrameTime == 0)
                totalFrameTime = 1;

            fps = numFramesForFPS / totalFrameTime;
        }

        public float GameStartedTime
        {
            get { return gameStartedTime; }
            set { gameStartedTime = value; }
        }

        /// <summary>
        /// Runs on the background thread started by LoadContent. It calls each class's static
        /// loadContent in sequence and raises loadingProgress between groups for the loading bar.
        /// GameUI and Level are created only after the groups before them have loaded. After
        /// LoadedContent enters the demo, the thread sleeps in 100 ms steps until finished is set.
        /// </summary>
        protected void doLoading()
        {
            // drawLoading divides by totalLoadingSteps - 1 = 14, so the bar's target reaches 1 at
            // loadingProgress 14 and is capped at 1 for 15.
            totalLoadingSteps = 15;
            loadingProgress = 0;
            DrawableObject.loadContent();
            GameUI.loadContent();
            Player.loadContent();
            Particle.loadContent();
            Blood.loadContent(Content);
            BodyPart.loadContent(Content);
            ParticleManager.loadContent();
            loadingProgress = 1;
            gameUI = new GameUI();

            loadingProgress = 2;

            HealthItem.loadContent();
            AmmoItem.loadContent();
            GameObject.loadContent();
            Pistol.loadContent();
            RocketLauncher.loadContent();
            Flamethrower.loadContent();

            loadingProgress = 3;

            loadingProgress = 4;

            SmokeParticle.loadContent();
            ExplosionParticle.loadContent();
            Minigun.loadContent();
            Dynamite.loadContent();
            SniperRifle.loadContent();
            TeslaCoil.loadContent();

            loadingProgress = 5;

            Uzi.loadContent();
            Shuriken.loadContent();
            Crossbow.loadContent();

            ThrowingKnife.loadContent();
            ClusterGrenade.loadContent();
            Laser.loadContent();
            Katana.loadContent();
            loadingProgress = 6;

            level = new Level();
            loadingProgress = 7;

            MotionSwingComponent.loadContent();
            Battlehammer.loadContent();
            Knife.loadContent();
            Sword.loadContent();
            Spear.loadContent();
            Shotgun.loadContent();
            loadingProgress = 8;

            ShootingWeapon.loadContent();
            ChoiceMenu.Frame.loadContent();
            ChoiceMenu.loadContent();
            Menu.loadContent();
            MainMenu.loadContent();
            PlayersSetupMenu.loadContent();
            loadingProgress = 9;

            loadingProgress = 10;
           
            PlayerSetupWindow.loadContent();
            Weapon.loadContent();
            GameMode.loadContent();
            ShieldItem.loadContent();
            ExtraDamageItem.loadContent();
            NewGameMenu.loadContent();

            loadingProgress = 11;

            DifficultyChoiceMenu.loadContent();
            StoryMode.loadContent();

            LevelIntroMenu.loadContent();
            LevelSelectionMenu.loadContent();
            StoryGameEndedMenu.loadContent();

            StoryLevelUPMenu.loadContent();
            StoryWeaponsUnlockedMenu.loadContent();

            loadingProgress = 12;

            loadingProgress = 13;

            StoryPlayerSetupMenu.loadContent();

            SoundManager.loadContent();
            Rope.loadContent();
            MusicManager.loadContent();
            OptionsMenu.loadContent();
            PauseMenu.loadContent();
            ControlsMenu.loadContent();

            SurvivalMode.loadContent();

            loadingProgress = 14;
            PressStartMenu.loadContent();
            Controller.loadContent();

            TutorialMode.loadContent();

            MessageMenu.loadContent();

            loadingProgress = 15;

            lastGarbageCollection = 0;
            LoadedContent();
            while (!finished)
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        private static int frameCounter = 0;

        public static int FrameCounter
        {
            get
            {
                return frameCounter;
            }
        }

        protected override void Update(GameTime gameTime)
        {

            frameCounter++;

            // Reports the per-update counter once every 60 frames if it is nonzero; the counter is
            // reset every frame either way.
            if (FrameCounter % 60 == 0 && Debug.perUpdateCounter != 0 )
            {
                System.Diagnostics.Trace.WriteLine("PerUpdateCounter: " + Debug.perUpdateCounter);
            }

            Debug.perUpdateCounter = 0;

            // Forces a collection only with the profiler enabled, outside loading, more than 60
            // frames after the last one, and while the profiler's total time is under 10.
            if (FrameCounter - lastGarbageCollection > 60 && Profiler.getTotalTime() < 10 && Profiler.Enabled && !isLoading)
            {
                double time = Profiler.sw();

                GC.Collect();

                String s = "Garbage collection time: " + (Profiler.sw() - time) + "ms";

                lastGarbageCollection = FrameCounter;
            }

          

            previousUpdate = Profiler.getResults();

            Profiler.nextFrame();
            GameTime = gameTime;
            float timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // While a loading thread runs, only components update; game time, autosave, input and
            // the level all wait.
            if (isLoading)
            {
                base.Update(gameTime);
                return;
            }

            gameStartedTime += timeDelta;
            // lastSaveTime restarts at 0 on each save, which Draw compares with one second.
            if (Autosaver.SaveNeeded)
            {
                lastSaveTime = 0;
                Autosaver.saveGame();
            }

            lastSaveTime += timeDelta;


            // The device selector waits until the Guide overlay is hidden, and the flag is cleared
            // so it opens only once.
            if (openDeviceSelector && !Guide.IsVisible)
            {
                Autosaver.chooseDevice();
                openDeviceSelector = false;
            }

            IsFixedTimeStep = false;

            Profiler.start("SnakesGame.Update");

                // Unscaled running time, unlike the level step below.
                time += timeDelta;
                previousTimeDelta = timeDelta;

            KeyboardState keyboardState = Keyboard.GetState();

            // Debug keys are read only off Xbox.
            if (!IsXbox)
            {
                applyDebugKeys(keyboardState);
            }
                        
            this.AnyController.update();

            if (MainController != null)
            {
                MainController.update(timeDelta);
            }

            // Start on any controller opens the pause menu only when no menu is already showing.
            if (this.anyController.Start && currentMenu==null)
            {
                setCurrentMenu(PauseMenu.Get);
            }

            // While the Guide overlay is visible, the level, menu and mode all stay frozen.
            if (!Guide.IsVisible)
            {
                if (!isPaused)
                {
                    // Scaled by speedChange and capped at 0.1 s. For example, a 0.25 s frame at
                    // speed 1 advances the level by only 0.1 s.
                    level.update(Math.Min(timeDelta * speedChange, 0.1f));
                }

                updateMenu(timeDelta);


                // A menu may have started a mode on its loading thread this frame; that mode is
                // not updated until its start has finished.
                if (currentMode != null && !isPaused && !Guide.IsVisible && !isLoading)
                {
                    currentMode.update(timeDelta);
                }
            }

           

            Controller.updateVibration(timeDelta);

            SoundManager.Get.update(timeDelta);

            countFPS(gameTime);

            // On Xbox, losing the main player's signed-in gamer sends the game back to the attract
            // state unless the press-start menu already shows.
            if (IsXbox && !(CurrentMenu is PressStartMenu) && Gamer.SignedInGamers[Get.MainPlayerIndex] == null)
            {
                EnterGame();
            }

            base.Update(gameTime);
            Profiler.end();
        }

        private void updateMenu(float time)
        {
            if (currentMenu != null)
            {
                currentMenu.update(time);
            }
        }

        /// <summary>
        /// Keys are tested as held, not pressed, so effects repeat every frame. For example,
        /// holding O for 60 frames multiplies speedChange by 1.05^60, about 18.7. The state passed
        /// in is returned unchanged.
        /// </summary>
        private KeyboardState applyDebugKeys(KeyboardState keyboardState)
        {
            if (keyboardState.IsKeyDown(Keys.T))
            {
                foreach (Player p in Level.Get.Players)
                {
                    // Kills every AI-controlled player and every player whose Id is above 0.
                    if (p.Controller is AIController || p.Id > 0)
                    {
                        p.die();
                    }
                }
            }

            if (keyboardState.IsKeyDown(Keys.O))
            {
                speedChange *= 1.05f;
            }

            if (keyboardState.IsKeyDown(Keys.F))
            {
                CommonTools.AdjustmentFloat *= 0.99f;
            }
            if (keyboardState.IsKeyDown(Keys.G))
            {
                CommonTools.AdjustmentFloat *= 1.01f;
            }

            if (keyboardState.IsKeyDown(Keys.H))
            {
                screenRotateY += 0.05f;
            }

            if (keyboardState.IsKeyDown(Keys.I))
            {
                speedChange *= 0.95f;
            }

            if (keyboardState.IsKeyDown(Keys.J))
            {
                screenRotateY -= 0.05f;
            }
            if (keyboardState.IsKeyDown(Keys.K))
            {
                screenRotateX += 0.05f;
            }
            if (keyboardState.IsKeyDown(Keys.L))
            {
                screenRotateX -= 0.05f;
            }

            if (keyboardState.IsKeyDown(Keys.Z))
            {
                Debug.drawSafeArea = true;
            }

            // Minimap preparation hides the UI and removes the second player's split view.
            if (keyboardState.IsKeyDown(Keys.X))
            {
                Debug.miniMapPreparation = true;
                gameUI.Enabled = false;
                if (level.Players.Count > 1)
                {
                    level.Players[1].HasViewport = false;
                }
            }

            // Moves player 0 to player 1's position.
            if (keyboardState.IsKeyDown(Keys.C) && level.Players.Count > 1)
            {
                Level.Players[0].Position = level.Players[1].Position;
            }



            if (keyboardState.IsKeyDown(Keys.V))
            {
                Debug.drawNavNodes = true;
            }

            if (keyboardState.IsKeyDown(Keys.B))
            {
                Debug.doBloodTest = true;
            }
            if (keyboardState.IsKeyDown(Keys.N))
            {
                zoom *= 1.02f;
            }
            if (keyboardState.IsKeyDown(Keys.M))
            {
                zoom /= 1.02f;
            }

            return keyboardState;
        }

        public GraphicsDeviceManager Graphics
        {
            get
            {
                return graphics;
            }
        }

        public float Time
        {
            get { return time; }
            set { time = value; }
        }

        /// <summary>
        /// Bar coordinates are pixels in the 1280x720 layout, with a 3-pixel black frame around the
        /// fill.
        /// </summary>
        private void drawLoading()
        {
            graphics.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
            spriteBatch.Begin();
            RenderTools.drawTexture2D(spriteBatch, loadingScreen, Vector2.Zero, RenderTools.CurrentViewportSize, Color.White);
            Vector2 barPosition = new Vector2(817, 558);
            Vector2 barSize = new Vector2(310, 24);
            float frame = 3;
            // No bar is drawn once startModeThread has set the step count to 0, so later loading
            // screens show only the image.
            if (totalLoadingSteps > 0)
            {
                if (loadingDisplayProgress < (float)loadingProgress / (float)(totalLoadingSteps - 1))
                {
                    // The shown fraction moves 0.0045 per drawn frame, so going from empty to full
                    // takes about 222 frames however fast loading really is.
                    loadingDisplayProgress += 0.0045f;
                    if (loadingDisplayProgress > 1)
                    {
                        loadingDisplayProgress = 1;
                    }
                }
                RenderTools.drawTexture2D(spriteBatch, RenderTools.WhiteSquare, barPosition - new Vector2(frame), barSize + new Vector2(frame * 2), Color.Black);
                // The fill width is barSize.X times the shown fraction; at 0.5 it is 155 of 310
                // pixels.
                RenderTools.drawTexture2D(spriteBatch, RenderTools.WhiteSquare, barPosition, barSize * new Vector2(loadingDisplayProgress, 1.0f), new Color(new Vector3(127, 4, 9) / 255.0f));
            }
            spriteBatch.End();
        }

        protected override void Draw(GameTime gameTime)
        {
            if (isLoading)
            {
                drawLoading();
                return;
            }
            Profiler.start("SnakesGame.Draw");

            this.gameTime = gameTime;
            graphics.GraphicsDevice.Clear(ClearOptions.Target|ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            

            drawGameplay(gameTime);

            // For each player view, the previous frame is blended over it once the player's speed
            // passes 10. The alpha rises linearly to 130 at speed 25; speed 17.5 gives progress
            // 0.5 and alpha 65.
            if (motionBlurEnabled)
            {
                for (int i = 0; i < Level.Players.Count; i++)
                {
                    if (Level.Players[i].HasViewport)
                    {
                        float speed = Level.Players[i].MovementVector.Length();

                        float progress = Math.Max(0, Math.Min(1, (speed - 10) / 15f));
                        // Filled by drawGameplay earlier in this same Draw call.
                        Viewport viewport = playersViewports[i];
                        if (progress > 0)
                        {
                            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                            spriteBatch.Draw(motionBlurTexture, new Rectangle(viewport.X, viewport.Y, viewport.Width, viewport.Height),
                                new Rectangle(viewport.X, viewport.Y, viewport.Width, viewport.Height), new Color(255, 255, 255, (byte)(130 * progress)));
                            spriteBatch.End();
                        }
                    }



                }
                // The blended result is saved for the next frame. On Xbox 360, resolving leaves
                // the back buffer's contents undefined, so the copy is drawn back at full opacity.
                GraphicsDevice.ResolveBackBuffer(motionBlurTexture);

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                spriteBatch.Draw(motionBlurTexture, new Rectangle(0, 0, 1280, 720), new Color(255, 255, 255, 255));
                spriteBatch.End();
            }

            // Components such as bloom draw here, before the UI, mode and menu, so those overlays
            // are not post-processed.
            base.Draw(gameTime);

            gameUI.drawCommon(spriteBatch);

            if (currentMode != null)
            {
                currentMode.draw(spriteBatch);
            }

            if (currentMenu != null)
            {
                currentMenu.draw(spriteBatch);
            }

            // Also called from Update, so the window holds samples from both passes.
            countFPS(gameTime);
            gameUI.drawDebugInfo(spriteBatch, gameTime);

            if (Autosaver.SaveNeeded || lastSaveTime < 1f)
            {

            }


            Profiler.end();
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set { isLoading = value; }
        }

        public bool OpenDeviceSelector
        {
            get { return openDeviceSelector; }
            set { openDeviceSelector = value; }
        }

        /// <summary>
        /// Renders one perspective view per player with HasViewport, side by side across the
        /// screen, then draws that player's fade overlay and UI. It restores the full-screen
        /// viewport at the end for the overlays Draw adds afterwards.
        /// </summary>
        private void drawGameplay(GameTime gameTime)
        {
            cameraPosition = new Vector3(0.0f, 0.0f, 20);
            GraphicsDevice.Viewport = screenViewport;
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            GraphicsDevice.RenderState.AlphaBlendEnable = false;
            GraphicsDevice.RenderState.AlphaTestEnable = false;
             GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
                    GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;


            int playerDrawnIndex = 0;

            screenViewport = graphics.GraphicsDevice.Viewport;

            for (int playerIndex = 0; playerIndex < level.Players.Count; playerIndex++)
            {
                Player p = level.Players[playerIndex];

                if (p.HasViewport)
                {
                    Viewport viewport = screenViewport;
                    // Splits the width evenly with a 10-pixel gap: 1280 wide with two views gives
                    // (1280 - 10) / 2 = 635 each, the second starting at x = 645.
                    viewport.Width = (viewport.Width - 10 * (Level.NumDisplayedViewports - 1)) / Level.NumDisplayedViewports;
                    // Offset by the count of views already drawn, not the player index, so players
                    // without a view leave no gap.
                    viewport.X = viewport.X + playerDrawnIndex * (viewport.Width + 10);

                    playersViewports[playerIndex] = viewport;

                    GraphicsDevice.Viewport = viewport;

                    // A 30-degree vertical field of view, with near and far planes at 2 and 200
                    // units.
                    projectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                        MathHelper.ToRadians(30f), viewport.AspectRatio,
                        2, 200);

                    // In demo mode, except under the press-start menu, the camera aims off the
                    // player by (-2.5, 0.8, 0).
                    Vector3 lookAt = currentMode is DemoMode && !(currentMenu is PressStartMenu) ? new Vector3(-2.5f,0.8f,0) : new Vector3(0, 0, 0);


                    Vector3 pos = Level.Players[playerIndex].Position.v3()+lookAt;

                    // The eye is the target plus the camera offset scaled by zoom, rotated first
                    // about Y and then about X by the debug angles, with +Y as up.
                    viewMatrix = Matrix.CreateLookAt(pos + Vector3.Transform(cameraPosition*zoom,
                                                   Matrix.CreateRotationY(screenRotateY) * Matrix.CreateRotationX(screenRotateX)), pos, new Vector3(0f, 1f, 0f));



                    DrawParameters drawParameters =
                    new DrawParameters
                    {
                    cullMode = CullMode.CullCounterClockwiseFace,
                    alpha = 1.0f,
                    depthTestFunction = CompareFunction.LessEqual,
                    lightningEnabled = true,
                    ambientColor = new Vector3(0.58f, 0.58f, 0.58f),
                    diffuseColor = new Vector3(1f, 1f, 1f), // Diffuse
                    specularColor = new Vector3(0f, 0.0f, 0f), // Specular
                    lightDirection = Level.LightDirection,
                    transparencyMode = DrawParameters.TransparencyMode.Solid,
                    cameraMovementVector = Level.Players[playerIndex].MovementVector,
                    gameTime = gameTime,
                    projectionMatrix = projectionMatrix,
                    viewMatrix = viewMatrix,
                    currentPlayer = p.Id
                };

                    // Cleared before each level draw so RenderTools starts each viewport without a
                    // remembered render-state setter.
                    RenderTools.lastRenderStateSetter = RenderTools.RenderStateSetter.None;

                    level.draw(drawParameters);

                    spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                    // Darkens the view by 1 - ScreenVisibility; a visibility of 0.25 draws black
                    // at 0.75 alpha. The rectangle is relative to the current viewport.
                    if (p.ScreenVisibility != 1f)
                    {
                        spriteBatch.Draw(RenderTools.WhiteSquare,
                            new Rectangle(0, 0, viewport.Width, viewport.Height),
                            new Color(Color.Black, 1 - p.ScreenVisibility));
                    }

                    spriteBatch.End();

                    playerDrawnIndex++;

                    gameUI.drawForPlayer(spriteBatch, p);
                }
            }

            GraphicsDevice.Viewport = screenViewport;
        }

        public Menu CurrentMenu
        {
            set
            {
                currentMenu = value;
            }
            get
            {
                return currentMenu;
            }
        }

        public GameTime GameTime
        {
            set
            {
                gameTime = value;
            }
            get
            {
                return gameTime;
            }
        }

        /// <summary>
        /// Unlike the CurrentMenu setter, this also calls setActive on a non-null menu.
        /// </summary>
        public void setCurrentMenu(Menu menu)
        {
            currentMenu = menu;
            if (currentMenu != null)
            {
                currentMenu.setActive();
            }
        }

        public SpriteBatch SpriteBatch
        {
            set { spriteBatch = value; }
            get { return spriteBatch; }
        }

        public void clear()
        {
            level.clear();
        }

        public void addPlayer(Player player)
        {
            level.Players.Add(player);
        }

        private GameMode targetGameMode;

        /// <summary>
        /// Update skips all game logic while isLoading is true, until the thread finishes the
        /// mode's start.
        /// </summary>
        public void startMode(GameMode mode)
        {
            targetGameMode = mode;
            isLoading = true;
            System.Threading.Thread thread = new System.Threading.Thread(startModeThread);
            thread.Start();
        }

        /// <summary>
        /// Zeroing the step count keeps later loading screens from showing the bar.
        /// </summary>
        private void startModeThread()
        {
            targetGameMode.start();
            isLoading = false;
            totalLoadingSteps = 0;
        }

        /// <summary>
        /// IDs 0 to 4 match NumLevels; any other ID leaves levelName null for load.
        /// </summary>
        public void setActiveLevel(int levelID)
        {
            level.clear();
            String levelName = null;
            switch (levelID)
            {
                 case 0: // Forest
                    levelName = "forest";
                    break;
                case 1: // Caves
                    levelName = "cave";
                    break;
                case 2: // Icy Land
                    levelName = "icyland";
                    break;
                case 3: // Tombs
                    levelName = "tomb";
                    break;
                case 4:
                    levelName = "arena";
                    break;
            }
            this.level.load(levelName);
        }

        public static bool IsXbox
        {
            get
            {
                return Environment.OSVersion.Platform == PlatformID.Xbox;
            }
        }

        /// <summary>
        /// The full game counts as unlocked whenever the Guide does not report trial mode.
        /// </summary>
        public bool IsFullGameUnlocked
        {
            get
            {
                return !Guide.IsTrialMode;
            }
        }

        /// <summary>
        /// Showing the marketplace throws when the profile cannot purchase; the player then sees a
        /// message bound to a locked controller for that player index (on PC, the menu keys).
        /// </summary>
        public void buy(PlayerIndex playerIndex)
        {
            try
            {
                Guide.ShowMarketplace(playerIndex);
            }
            catch (Exception)
            {
                MessageMenu.Get.Message = "Current profile is not privileged to buy. \nPlease sign in with a privileged LIVE profile.";
                MessageMenu.Get.Controller = IsXbox ? (Controller)new GamePadController(playerIndex) : new KeyboardController(1);
                MessageMenu.Get.Controller.Locked = true;
                setCurrentMenu(MessageMenu.Get);
            }
        }
    }
}
