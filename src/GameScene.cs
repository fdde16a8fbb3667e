using Microsoft.Xna.Framework;

namespace WindowsGame1.Scene
{
    /// <summary>
    /// A screen of the game, updated and drawn by Game1.SceneManager.
    /// </summary>
    public class GameScene : DrawableGameComponent
    {
        public string name;

        public GameScene(Game game, string name)
            : base(game)
        {
            this.name = name;
        }
    }
}
