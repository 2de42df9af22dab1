// Stand-in for UnityEngine.Random: a seedable generator (fixed start seed 0 for reproducible runs;
// InitState reseeds it).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random _rng = new System.Random(0);

        public static void InitState(int seed) => _rng = new System.Random(seed);

        // Integer range: max is exclusive; when max <= min, min comes back.
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : _rng.Next(minInclusive, maxExclusive);

        // Float range: both ends inclusive.
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * (float)(_rng.Next(0, 16777217) / 16777216.0);

    }
}
