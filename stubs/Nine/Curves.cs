// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using System;
using Microsoft.Xna.Framework;

namespace Nine
{
    /// <summary>
    /// Shapes a tween's progress: maps time 0..1 to progress, 0 at the start and 1 at the end.
    /// </summary>
    public interface ICurve
    {
        /// <summary>Gets the progress at the given time, both measured from 0 to 1.</summary>
        float Evaluate(float position);
    }

    /// <summary>
    /// Built-in tween curves, as used by Easing.In; Easing.Out mirrors them, so a curve that
    /// starts slowly ends slowly instead.
    /// </summary>
    public static class Curves
    {
        /// <summary>Quarter cosine wave: 1 - cos(t·π/2).</summary>
        public static readonly ICurve Sin = new FunctionCurve(t => 1 - (float)Math.Cos(t * MathHelper.PiOver2));

        /// <summary>Smoothstep, t²(3 - 2t): slow at both ends.</summary>
        public static readonly ICurve Smooth = new FunctionCurve(t => t * t * (3 - 2 * t));

        /// <summary>Exponential rise, (2^(10t) - 1) / 1023: nearly flat, then steep.</summary>
        public static readonly ICurve Exponential = new FunctionCurve(t => ((float)Math.Pow(2, 10 * t) - 1) / 1023f);

        /// <summary>Straight line; the curve of a tween that sets none.</summary>
        internal static readonly ICurve Linear = new FunctionCurve(t => t);

        /// <summary>
        /// Wraps an XNA curve, such as one loaded from content, evaluated at the tween's time.
        /// </summary>
        public static ICurve CreateCustom(Curve curve)
        {
            if (curve == null)
            {
                throw new ArgumentNullException("curve");
            }

            return new FunctionCurve(curve.Evaluate);
        }

        private class FunctionCurve : ICurve
        {
            private readonly Func<float, float> function;

            public FunctionCurve(Func<float, float> function)
            {
                this.function = function;
            }

            public float Evaluate(float position)
            {
                return function(position);
            }
        }
    }
}
