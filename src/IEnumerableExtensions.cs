/*
 * Lazily yields the elements of a sequence in random order, using a Fisher–Yates style draw over a
 * private copy and one shared Random.
 */
namespace Bubbles
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public static class IEnumerableExtensions
    {
        private static System.Random random = new Random();
        public static IEnumerable<T> Randomize<T>(this IEnumerable<T> list)
        {
            // The source is copied when enumeration begins and is never modified.
            List<T> elements = new List<T>(list);
            for (int n = elements.Count; n > 0; n--)
            {
                int i = random.Next(n);
                yield return elements[i];
                // The last live element moves into the picked slot, so the pool shrinks by one
                // each step; from [a, b, c], picking index 0 yields a and leaves [c, b].
                elements[i] = elements[n - 1];
            }
        }
    }
}
