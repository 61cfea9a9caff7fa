/*
 * Pairs a texture with a horizontal offset that starts at zero and a speed.
 */
using Microsoft.Xna.Framework.Graphics;

namespace MineTra
{
    class flip
    {
        public Texture2D Image;
        public int X;
        public int Speed;

        public flip(Texture2D image, int speed)
        {
            Image = image;
            X = 0;
            Speed = speed;
        }
    }
}
