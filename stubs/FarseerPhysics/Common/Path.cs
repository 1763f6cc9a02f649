// Part of a small stand-in for Farseer Physics, written from this game's calls only.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
    /// <summary>A smooth open curve (Catmull-Rom spline) through a list of control points.</summary>
    public class Path
    {
        private const int LengthSamplesPerSegment = 16;

        /// <summary>
        /// The points the curve passes through, in order. They may be edited in place.
        /// </summary>
        public List<Vector2> ControlPoints;

        /// <summary>Creates an empty path.</summary>
        public Path()
        {
            ControlPoints = new List<Vector2>();
        }

        /// <summary>Creates a path through the given points.</summary>
        public Path(Vector2[] vertices)
        {
            ControlPoints = new List<Vector2>(vertices);
        }

        /// <summary>Appends a control point at the end of the path.</summary>
        public void Add(Vector2 point)
        {
            ControlPoints.Add(point);
        }

        /// <summary>
        /// Returns the point at <paramref name="time"/> along the curve: 0 is the first control
        /// point, 1 the last, and each span between neighbouring points takes an equal share.
        /// </summary>
        public Vector2 GetPosition(float time)
        {
            int count = ControlPoints.Count;
            if (count == 0)
            {
                return Vector2.Zero;
            }
            if (count == 1)
            {
                return ControlPoints[0];
            }

            float t = MathHelper.Clamp(time, 0f, 1f) * (count - 1);
            int i = (int)t;
            if (i >= count - 1)
            {
                i = count - 2;
            }
            float f = t - i;

            Vector2 p1 = ControlPoints[i];
            Vector2 p2 = ControlPoints[i + 1];
            // End spans mirror their inner neighbour so the curve starts and ends on the points.
            Vector2 p0 = i > 0 ? ControlPoints[i - 1] : p1 * 2 - p2;
            Vector2 p3 = i + 2 < count ? ControlPoints[i + 2] : p2 * 2 - p1;
            return Vector2.CatmullRom(p0, p1, p2, p3, f);
        }

        /// <summary>Returns the length of the curve, measured over short straight pieces.</summary>
        public float GetLength()
        {
            int count = ControlPoints.Count;
            if (count < 2)
            {
                return 0f;
            }

            int samples = (count - 1) * LengthSamplesPerSegment;
            float length = 0;
            Vector2 previous = GetPosition(0);
            for (int i = 1; i <= samples; i++)
            {
                Vector2 p = GetPosition((float)i / samples);
                length += Vector2.Distance(previous, p);
                previous = p;
            }
            return length;
        }
    }
}
