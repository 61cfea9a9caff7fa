using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Life_According_to_Prineza
{
    class cloud
    {
        public int Num;

        public float Speed;

        public Vector2 Position;

        public cloud(int num, float x, float speed_min, float speed_max)
        {
            Num = num;

            Position = new Vector2(x, MyMath.Lerp(0, 720));

            Speed = MyMath.Lerp(speed_min, speed_max);
        }
    }
}
