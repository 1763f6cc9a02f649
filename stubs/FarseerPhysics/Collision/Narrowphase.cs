// Part of a small stand-in for Farseer Physics, written from this game's calls only.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;

namespace FarseerPhysics.Collision
{
    // A shape piece moved into world space, with its bounding box.
    internal sealed class WorldPart
    {
        public readonly ShapePart Local;
        public readonly Vector2[] V;
        public readonly Vector2[] N;
        public AABB Box;

        public WorldPart(ShapePart local)
        {
            Local = local;
            V = new Vector2[local.Vertices.Length];
            N = new Vector2[local.Normals.Length];
        }

        public void Update(ref Transform xf)
        {
            Vector2 min = new Vector2(float.MaxValue), max = new Vector2(float.MinValue);
            for (int i = 0; i < V.Length; i++)
            {
                V[i] = xf.Apply(Local.Vertices[i]);
                min = Vector2.Min(min, V[i]);
                max = Vector2.Max(max, V[i]);
            }
            for (int i = 0; i < N.Length; i++)
            {
                N[i] = xf.Rotate(Local.Normals[i]);
            }
            Box = new AABB(min - new Vector2(Local.Radius), max + new Vector2(Local.Radius));
        }
    }

    // One contact point: the world point midway between the surfaces, the unit normal from
    // fixture A to fixture B, the separation (negative when overlapping), a key naming the
    // features in contact (to carry impulses over between steps) and the solver's values.
    internal struct ManifoldPoint
    {
        public Vector2 Point;
        public Vector2 Normal;
        public float Separation;
        public int Key;
        public float NormalImpulse;
        public float TangentImpulse;
        public Vector2 RA;
        public Vector2 RB;
        public float NormalMass;
        public float TangentMass;
        public float VelocityBias;
    }

    // Contact points between circles, segments and convex polygons.
    internal static class Narrowphase
    {
        // Appends the contact points between two fixtures' pieces, normals from a to b.
        public static void Collide(WorldPart[] a, WorldPart[] b, List<ManifoldPoint> output)
        {
            // Here a fixture is a list of pieces, and every pair of pieces whose boxes overlap
            // adds its own points, so one fixture pair can give many contact points. In Farseer,
            // each fixture has a single shape and a manifold holds at most
            // Settings.MaxManifoldPoints (two) points.
            for (int i = 0; i < a.Length; i++)
            {
                for (int j = 0; j < b.Length; j++)
                {
                    WorldPart pa = a[i], pb = b[j];
                    if (!AABB.TestOverlap(ref pa.Box, ref pb.Box))
                    {
                        continue;
                    }
                    // The points carry an int key rather than Farseer's ContactID with its
                    // ContactFeature fields. The piece indices fill the bits above 65536, and each
                    // collide routine adds the touching features below it. For example, i = 1 and
                    // j = 2 give (1 * 1024 + 2) * 65536 = 67239936.
                    int key = (i * 1024 + j) * 65536;
                    if (pa.Local.IsCircle && pb.Local.IsCircle)
                    {
                        CircleCircle(pa, pb, key, output);
                    }
                    else if (pa.Local.IsCircle || pb.Local.IsCircle)
                    {
                        PolygonCircle(pa.Local.IsCircle ? pb : pa, pa.Local.IsCircle ? pa : pb, pa.Local.IsCircle, key, output);
                    }
                    else
                    {
                        PolygonPolygon(pa, pb, key, output);
                    }
                }
            }
        }

        private static void Add(List<ManifoldPoint> output, Vector2 point, Vector2 normal, float separation, int key)
        {
            output.Add(new ManifoldPoint { Point = point, Normal = normal, Separation = separation, Key = key });
        }

        private static void CircleCircle(WorldPart a, WorldPart b, int key, List<ManifoldPoint> output)
        {
            float ra = a.Local.Radius, rb = b.Local.Radius;
            Vector2 d = b.V[0] - a.V[0];
            if (d.LengthSquared() > (ra + rb) * (ra + rb))
            {
                return;
            }
            float dist = d.Length();
            Vector2 n = dist > 1e-6f ? d / dist : Vector2.UnitY;
            float separation = dist - ra - rb;
            Add(output, a.V[0] + n * (ra + 0.5f * separation), n, separation, key);
        }

        // The normal found points from the polygon to the circle; flip when the circle is A.
        private static void PolygonCircle(WorldPart poly, WorldPart circle, bool flip, int key, List<ManifoldPoint> output)
        {
            Vector2 c = circle.V[0];
            float r = circle.Local.Radius;
            Vector2[] v = poly.V, nrm = poly.N;
            int count = v.Length, feature = 0;
            bool inside = count >= 3;
            for (int i = 0; count >= 3 && i < count; i++)
            {
                float s = Vector2.Dot(nrm[i], c - v[i]);
                if (s > r)
                {
                    return;
                }
                inside &= s <= 0;
            }

            Vector2 normal, surface;
            float separation;
            if (inside)
            {
                // Centre inside the piece: leave through the nearest outline face, not across a
                // seam into the neighbouring piece (unless the piece has no outline face).
                float best = float.MinValue;
                for (int pass = 0; pass < 2 && best == float.MinValue; pass++)
                {
                    for (int i = 0; i < count; i++)
                    {
                        float s = Vector2.Dot(nrm[i], c - v[i]);
                        if ((pass == 1 || poly.Local.Boundary[i]) && s > best)
                        {
                            best = s;
                            feature = i;
                        }
                    }
                }
                normal = nrm[feature];
                separation = best - r;
                surface = c - normal * best;
            }
            else
            {
                float best = float.MaxValue;
                surface = Vector2.Zero;
                for (int i = 0; i < (count == 2 ? 1 : count); i++)
                {
                    Vector2 q = MathUtils.ClosestOnSegment(v[i], v[(i + 1) % count], c);
                    if (Vector2.DistanceSquared(q, c) < best)
                    {
                        best = Vector2.DistanceSquared(q, c);
                        surface = q;
                        feature = i;
                    }
                }
                if (best > r * r)
                {
                    return;
                }
                float dist = (float)Math.Sqrt(best);
                normal = dist > 1e-6f ? (c - surface) / dist : nrm[feature];
                separation = dist - r;
            }
            Add(output, surface + normal * (0.5f * separation), flip ? -normal : normal, separation, key + feature);
        }

        // Largest gap between p's faces and q's points; positive means they are apart.
        private static float MaxSeparation(WorldPart p, WorldPart q, out int edge)
        {
            edge = 0;
            float max = float.MinValue;
            for (int i = 0; i < p.V.Length; i++)
            {
                float min = float.MaxValue;
                foreach (Vector2 point in q.V)
                {
                    min = Math.Min(min, Vector2.Dot(p.N[i], point - p.V[i]));
                }
                if (min > max)
                {
                    max = min;
                    edge = i;
                }
            }
            return max;
        }

        // Separating axes, then the incident face is clipped to the reference face.
        private static void PolygonPolygon(WorldPart a, WorldPart b, int key, List<ManifoldPoint> output)
        {
            int edgeA, edgeB;
            float sa = MaxSeparation(a, b, out edgeA), sb;
            if (sa > 0 || (sb = MaxSeparation(b, a, out edgeB)) > 0)
            {
                return;
            }
            bool flip = sb > sa + 0.1f * Settings.LinearSlop;
            WorldPart reference = flip ? b : a, incident = flip ? a : b;
            int refEdge = flip ? edgeB : edgeA, incEdge = 0;
            Vector2 n = reference.N[refEdge];
            Vector2 v1 = reference.V[refEdge], v2 = reference.V[(refEdge + 1) % reference.V.Length];

            float minDot = float.MaxValue;
            for (int i = 0; i < incident.N.Length; i++)
            {
                if (Vector2.Dot(n, incident.N[i]) < minDot)
                {
                    minDot = Vector2.Dot(n, incident.N[i]);
                    incEdge = i;
                }
            }
            Vector2 i1 = incident.V[incEdge], i2 = incident.V[(incEdge + 1) % incident.V.Length];

            // Clip the incident face to the reference face's extent [0, length] along it.
            Vector2 t = v2 - v1;
            float length = t.Length();
            if (length < 1e-6f)
            {
                return;
            }
            t /= length;
            float ta = Vector2.Dot(t, i1 - v1), tb = Vector2.Dot(t, i2 - v1);
            if ((ta < 0 && tb < 0) || (ta > length && tb > length))
            {
                return;
            }
            Vector2 c1 = i1, c2 = i2;
            if (Math.Abs(tb - ta) > 1e-9f)
            {
                float lo = Math.Max(0, Math.Min(ta, tb)), hi = Math.Min(length, Math.Max(ta, tb));
                c1 = Vector2.Lerp(i1, i2, ((ta < tb ? lo : hi) - ta) / (tb - ta));
                c2 = Vector2.Lerp(i1, i2, ((ta < tb ? hi : lo) - ta) / (tb - ta));
            }

            key += (flip ? 32768 : 0) + refEdge * 128 + incEdge * 2;
            float s1 = Vector2.Dot(n, c1 - v1), s2 = Vector2.Dot(n, c2 - v1);
            if (s1 <= 0)
            {
                Add(output, c1 - n * (0.5f * s1), flip ? -n : n, s1, key);
            }
            if (s2 <= 0 && Vector2.DistanceSquared(c1, c2) > 1e-10f)
            {
                Add(output, c2 - n * (0.5f * s2), flip ? -n : n, s2, key + 1);
            }
        }
    }
}
