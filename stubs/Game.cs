// Stand-in for the XNA Game Studio 3.1 framework: the game loop. Run() initializes, then runs
// Update and Draw (components included) at 60 frames a second of real time until Exit(); each
// frame advances the game clock by 1/60 s, takes one frame of keys from standard input and
// prints the screen text when it changed. Tick() runs one frame without waiting, for tests.
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Keeps the total time but exposes only the elapsed time; XNA's GameTime also offers
    /// TotalGameTime and real-time values.
    /// </summary>
    public class GameTime
    {
        private readonly TimeSpan elapsedGameTime;
        private readonly TimeSpan totalGameTime;

        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            this.totalGameTime = totalGameTime;
            this.elapsedGameTime = elapsedGameTime;
        }

        public TimeSpan ElapsedGameTime { get { return elapsedGameTime; } }
    }

    public class GameComponent : IDisposable
    {
        private readonly Game game;

        public GameComponent(Game game)
        {
            this.game = game;
            Enabled = true;
        }

        public Game Game { get { return game; } }
        public bool Enabled { get; set; }

        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
        /// <summary>
        /// Empty here; XNA's component raises its Disposed event.
        /// </summary>
        public void Dispose() { }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game) : base(game)
        {
        }

        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }

        public override void Initialize()
        {
            base.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        public virtual void Draw(GameTime gameTime) { }

        internal void unload() { UnloadContent(); }
    }

    public class GameComponentCollection : Collection<GameComponent>
    {
    }

    public class GameWindow
    {
        private readonly GraphicsDeviceManager graphics;

        internal GameWindow(GraphicsDeviceManager graphics) { this.graphics = graphics; }

        public Rectangle ClientBounds
        {
            get { return new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight); }
        }
    }

    public class GraphicsDeviceManager
    {
        private readonly GraphicsDevice graphicsDevice = new GraphicsDevice();

        /// <summary>
        /// The device exists and takes its size as soon as this runs, whereas XNA creates it when
        /// the game starts running.
        /// </summary>
        public GraphicsDeviceManager(Game game)
        {
            game.graphicsDeviceManager = this;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
            ApplyChanges();
        }

        public GraphicsDevice GraphicsDevice { get { return graphicsDevice; } }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        /// <summary>
        /// Stored only: none of these three settings changes anything in this stub.
        /// </summary>
        public bool IsFullScreen { get; set; }
        public bool PreferMultiSampling { get; set; }

        public void ApplyChanges()
        {
            graphicsDevice.PresentationParameters.BackBufferWidth = PreferredBackBufferWidth;
            graphicsDevice.PresentationParameters.BackBufferHeight = PreferredBackBufferHeight;
            Viewport viewport = new Viewport();
            viewport.Width = PreferredBackBufferWidth;
            viewport.Height = PreferredBackBufferHeight;
            graphicsDevice.Viewport = viewport;
        }
    }

    public class Game : IDisposable
    {
        /// <summary>
        /// Every frame advances by exactly this amount; IsFixedTimeStep and TargetElapsedTime are
        /// stored but never read.
        /// </summary>
        public static readonly TimeSpan FrameTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        internal GraphicsDeviceManager graphicsDeviceManager;
        private readonly GameComponentCollection components = new GameComponentCollection();
        private readonly GameServiceContainer services = new GameServiceContainer();
        private readonly ContentManager content;
        private bool initialized;
        private bool exiting;
        private int frame;
        private TimeSpan totalGameTime;

        public Game()
        {
            content = new ContentManager(services);
            IsFixedTimeStep = true;
            TargetElapsedTime = FrameTime;
        }

        public GameComponentCollection Components { get { return components; } }
        public GameServiceContainer Services { get { return services; } }
        public ContentManager Content { get { return content; } }
        public GraphicsDevice GraphicsDevice { get { return graphicsDeviceManager.GraphicsDevice; } }
        public GameWindow Window { get { return new GameWindow(graphicsDeviceManager); } }
        public bool IsMouseVisible { get; set; }
        public bool IsFixedTimeStep { get; set; }
        public TimeSpan TargetElapsedTime { get; set; }

        protected virtual void Initialize()
        {
            foreach (GameComponent component in components)
            {
                component.Initialize();
            }
            LoadContent();
        }

        protected virtual void LoadContent() { }

        protected virtual void UnloadContent() { }

        /// <summary>
        /// Components update in collection order, not sorted by UpdateOrder as in XNA.
        /// </summary>
        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in components)
            {
                if (component.Enabled)
                {
                    component.Update(gameTime);
                }
            }
        }

        /// <summary>
        /// Every drawable component draws, in collection order; XNA skips invisible ones and sorts
        /// the rest by DrawOrder.
        /// </summary>
        protected virtual void Draw(GameTime gameTime)
        {
            foreach (GameComponent component in components)
            {
                DrawableGameComponent drawable = component as DrawableGameComponent;
                if (drawable != null)
                {
                    drawable.Draw(gameTime);
                }
            }
        }

        public void Run()
        {
            Keyboard.readStandardInput();
            Stopwatch clock = Stopwatch.StartNew();
            int first = frame;
            exiting = false;
            while (!exiting)
            {
                Tick();
                TimeSpan wait = TimeSpan.FromTicks(FrameTime.Ticks * (frame - first)) - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }
            }
            foreach (GameComponent component in components)
            {
                DrawableGameComponent drawable = component as DrawableGameComponent;
                if (drawable != null)
                {
                    drawable.unload();
                }
            }
            UnloadContent();
            exiting = false;
        }

        /// <summary>Runs one frame: the first call initializes the game.</summary>
        public void Tick()
        {
            if (!initialized)
            {
                initialized = true;
                Initialize();
            }
            frame++;
            Keyboard.nextFrame();
            totalGameTime += FrameTime;
            GameTime gameTime = new GameTime(totalGameTime, FrameTime);
            Update(gameTime);
            if (exiting)
            {
                return;
            }
            Draw(gameTime);
            string screen = Screen.endFrame(frame);
            if (screen != null)
            {
                Console.Out.Write(screen);
                Console.Out.Flush();
            }
        }

        public void Exit()
        {
            exiting = true;
        }

        /// <summary>
        /// Only unloads content; XNA's Game also disposes its components.
        /// </summary>
        public void Dispose()
        {
            content.Unload();
        }
    }

    public class GameServiceContainer : IServiceProvider
    {
        /// <summary>
        /// Always null, even after registration; XNA's container returns the service added for the
        /// type.
        /// </summary>
        public object GetService(Type serviceType) { return null; }
    }
}
