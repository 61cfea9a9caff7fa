/*
 * Draws random values from one shared generator: a float between two bounds, or an integer between
 * two bounds with both included.
 */
using System;

namespace MineTra
{
    static class MyMath
    {
        static Random Random = new Random();

        public static float Lerp(float min, float max)
        {
            return min + (float)Random.NextDouble() * (max - min);
        }

        public static int GetRandomInteger(int min, int max)
        {
            // Next excludes its upper bound, so max + 1 lets max itself come out;
            // GetRandomInteger(0, 4) gives 0 through 4.
            return Random.Next(min, max + 1);
        }
    }
}
