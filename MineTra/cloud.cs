/*
 * Describes one cloud whose number and horizontal position are stored as given.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MineTra
{
    public class cloud
    {
        public int Num;
        public float Speed;
        public Vector2 Position;
        public cloud(int num, float x, float speed_min, float speed_max)
        {
            Num = num;
            // The vertical position comes from MyMath.Lerp over the fixed bounds 0 and 720.
            Position = new Vector2(x, MyMath.Lerp(0f, 720f));
            // The speed comes from MyMath.Lerp over the caller's minimum and maximum.
            Speed = MyMath.Lerp(speed_min, speed_max);
        }
    }
}
