using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace WindowsGame1.Scene
{
    public class SceneManager
    {
        List<GameScene> scenes = new List<GameScene>();

        /// <summary>
        /// Initializes the scene, which loads its content, and puts it over the scenes already held.
        /// </summary>
        public void AddScene(GameScene scene)
        {
            scene.Initialize();
            scenes.Add(scene);
        }

        public void RemoveScene(GameScene scene)
        {
            scenes.Remove(scene);
        }

        public void Update(GameTime gameTime)
        {
            // A copy, since a scene may add or remove scenes during its own Update.
            foreach (GameScene scene in scenes.ToArray())
                scene.Update(gameTime);
        }

        public void Draw(GameTime gameTime)
        {
            foreach (GameScene scene in scenes)
                scene.Draw(gameTime);
        }
    }
}
