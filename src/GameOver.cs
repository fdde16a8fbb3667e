/*
 * Overlays a red GAME OVER caption and takes itself out of Game1.SceneManager on a fresh press of
 * P. It compares each frame's keyboard state with the one before, so only the frame where P goes
 * down counts. It draws through its own SpriteBatch, begun and ended each frame, after any scene
 * added before it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1.Scene
{
    public class GameOver : GameScene
    {
        const string message = "GAME OVER";
        SpriteBatch spriteBatch;
        SpriteFont font;
        KeyboardState prevKeyboardState;

        public GameOver(Game game)
            : base(game, "GameOver")
        {
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Game.Content.Load<SpriteFont>(@"Fonts\SpriteFont1");
            // Seeding the previous state at load means a P already held when the scene is added is
            // not read as a new press on its first Update.
            prevKeyboardState = Keyboard.GetState();
        }

        public override void Update(GameTime gameTime)
        {
            KeyboardState keyboardState = Keyboard.GetState();
            // The 'P' press that makes GamePlay restart the round also takes this scene away.
            if (keyboardState.IsKeyDown(Keys.P) && prevKeyboardState.IsKeyUp(Keys.P))
                Game1.SceneManager.RemoveScene(this);
            // Saved after the check, so the next frame compares against this one and a P still
            // held never passes the IsKeyUp test again.
            prevKeyboardState = keyboardState;
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            Rectangle viewportRect = GraphicsDevice.Viewport.Bounds;
            spriteBatch.Begin();
            // Drawn twice the font's size, above GamePlay's centred message.
            spriteBatch.DrawString(font, message, new Vector2(viewportRect.Center.X, viewportRect.Center.Y - 50), Color.Red, 0, font.MeasureString(message) / 2, 2, SpriteEffects.None, 0);
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
