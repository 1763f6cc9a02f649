// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
namespace Nine
{
    /// <summary>
    /// A pair of values from Min to Max, such as the speed or size span of particles. The public
    /// fields let MonoGame's ReflectiveReader read it from content.
    /// </summary>
    public struct Range<T>
    {
        /// <summary>The low end.</summary>
        public T Min;

        /// <summary>The high end.</summary>
        public T Max;

        /// <summary>Creates a range from min to max.</summary>
        public Range(T min, T max)
        {
            Min = min;
            Max = max;
        }
    }
}
