using Microsoft.Xna.Framework;
using WindowsGame1.Scene;

namespace WindowsGame1
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        public static SceneManager SceneManager;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            // GamePlay's 6 block columns, 60 px apart from x 24, sit centred in 400 px.
            graphics.PreferredBackBufferWidth = 400;
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Creates the scene manager and opens on the GamePlay scene.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            SceneManager = new SceneManager();
            SceneManager.AddScene(new GamePlay(this));
        }

        protected override void Update(GameTime gameTime)
        {
            SceneManager.Update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            SceneManager.Draw(gameTime);
            base.Draw(gameTime);
        }
    }
}
