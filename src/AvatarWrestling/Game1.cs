/*
 * The start class. Game1 runs the current screen (scene) at a fixed step of Constants.FRAMETIME,
 * owns the sprite batch the screens draw with and the fonts and pixel they share, and adds the
 * audio and gamer services components.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Menus;

namespace AvatarWrestling
{
    public class Game1 : Game
    {
        public static Game1 Instance;
        public static MovieClip scene;
        public static GamerServicesComponent GamerServices;

        public static Texture2D pixel;
        public static SpriteFont impactFont, impactFont_big;

        public static bool isTrial = true;
        public static bool musicEnabled = true;
        public static bool sfxEnabled = true;
        public static int avatarsLoaded;

        public GraphicsDeviceManager GraphicsDeviceManager;
        public SpriteBatch SpriteBatch;

        public Game1()
        {
            Instance = this;
            GraphicsDeviceManager = new GraphicsDeviceManager(this);
            GraphicsDeviceManager.PreferredBackBufferWidth = 1280;
            GraphicsDeviceManager.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
            IsFixedTimeStep = true;
            TargetElapsedTime = Constants.FRAMETIME;

            GamerServices = new GamerServicesComponent(this);
            Components.Add(GamerServices);
            Components.Add(new AudioManager(this));
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            pixel = new Texture2D(GraphicsDevice, 1, 1);
            pixel.SetData(new[] { Color.White });
            impactFont = Content.Load<SpriteFont>("fonts/impactFont");
            impactFont_big = Content.Load<SpriteFont>("fonts/impactFont_big");
            scene = new Menu_Start(this);
        }

        protected override void Update(GameTime gameTime)
        {
            isTrial = Guide.IsTrialMode;
            scene.Update();
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            SpriteBatch.Begin();
            scene.Render();
            SpriteBatch.End();
            base.Draw(gameTime);
        }

        public static void Log(string text)
        {
            Console.WriteLine(text);
        }
    }
}
