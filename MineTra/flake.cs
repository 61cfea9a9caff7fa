/*
 * Keeps one snow particle's position, speed, rotation, fade and lifetime. The constructor
 * randomizes the rotation, a lifetime of 60 to 120 that starts full, and a picture index.
 */
using Microsoft.Xna.Framework;

namespace MineTra
{
    public class flake
    {
        public Vector2 Position;
        public float Speed;
        public float Rotation;

        public float Fade_In;
        public float Life;
        public float Life_Max;

        public int Flake;

        public flake(Vector2 position, float speed)
        {
            Position = position;
            Speed = speed;
            Rotation = MyMath.Lerp(0f, 360f);

            Life_Max = MyMath.Lerp(60f, 120f);
            Life = Life_Max;

            // Both bounds are included, so Flake is one of 0, 1, 2, 3 or 4.
            Flake = MyMath.GetRandomInteger(0, 4);
        }
    }
}
