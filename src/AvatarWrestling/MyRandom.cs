using System;

namespace AvatarWrestling
{
    public static class MyRandom
    {
        static Random random = new Random();

        public static int Next(int in_max)
        {
            return random.Next(in_max);
        }

        public static float NextDouble()
        {
            return (float)random.NextDouble();
        }
    }
}
