/*
 * Holds a sprite with its position, velocity and alive flag; center is half the sprite's size in
 * whole pixels, set once at construction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    public class GameObject
    {
        public Texture2D sprite;
        public Vector2 position;
        public Vector2 velocity;
        public Vector2 center;
        public bool alive;

        public GameObject(Texture2D loadedTexture)
        {
            sprite = loadedTexture;
            center = new Vector2(sprite.Width / 2, sprite.Height / 2);
        }
    }
}
