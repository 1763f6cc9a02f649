// Part of a small stand-in for Farseer Physics, written from this game's calls only.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common.Decomposition
{
    // Splits a simple, possibly concave outline into convex pieces: ear clipping into triangles,
    // then joining neighbours while the union stays convex.
    internal static class ConvexDecomposer
    {
        // Returns counter-clockwise pieces (positive signed area). boundary[k][i] tells whether
        // edge i of piece k (point i to i + 1) lies on the outline rather than inside it.
        public static List<Vector2[]> Decompose(IList<Vector2> outline, out List<bool[]> boundary)
        {
            Vector2[] v = Clean(outline);
            List<List<int>> parts;
            // Pieces here have no vertex limit: a convex outline is kept whole, and merging goes
            // on for as long as the union stays convex. Farseer's own decomposers split pieces so
            // that none has more than Settings.MaxPolygonVertices points.
            if (v.Length < 3 || IsConvex(v, Range(v.Length)))
            {
                parts = new List<List<int>> { Range(v.Length) };
            }
            else
            {
                parts = Merge(v, Triangulate(v));
            }

            var pieces = new List<Vector2[]>();
            boundary = new List<bool[]>();
            foreach (List<int> part in parts)
            {
                var piece = new Vector2[part.Count];
                var flags = new bool[part.Count];
                for (int i = 0; i < part.Count; i++)
                {
                    piece[i] = v[part[i]];
                    flags[i] = v.Length < 3 || part[(i + 1) % part.Count] == (part[i] + 1) % v.Length;
                }
                pieces.Add(piece);
                boundary.Add(flags);
            }
            return pieces;
        }

        private static float Turn(Vector2 a, Vector2 b, Vector2 c)
        {
            return MathUtils.Cross(b - a, c - b);
        }

        // Drops repeated and straight-through points and makes the outline counter-clockwise.
        private static Vector2[] Clean(IList<Vector2> outline)
        {
            var list = new List<Vector2>();
            foreach (Vector2 p in outline)
            {
                if (list.Count == 0 || Vector2.DistanceSquared(list[list.Count - 1], p) > 1e-10f)
                {
                    list.Add(p);
                }
            }
            while (list.Count > 1 && Vector2.DistanceSquared(list[0], list[list.Count - 1]) <= 1e-10f)
            {
                list.RemoveAt(list.Count - 1);
            }
            for (int i = 0; list.Count > 3 && i < list.Count; i++)
            {
                Vector2 a = list[(i + list.Count - 1) % list.Count], b = list[i], c = list[(i + 1) % list.Count];
                if (Math.Abs(Turn(a, b, c)) <= 1e-6f * (b - a).Length() * (c - b).Length() && Vector2.Dot(b - a, c - b) > 0)
                {
                    list.RemoveAt(i);
                    i = -1;
                }
            }

            float area = 0;
            for (int i = 0; i < list.Count; i++)
            {
                area += MathUtils.Cross(list[i], list[(i + 1) % list.Count]);
            }
            if (area < 0)
            {
                list.Reverse();
            }
            return list.ToArray();
        }

        private static List<int> Range(int n)
        {
            var list = new List<int>(n);
            for (int i = 0; i < n; i++)
            {
                list.Add(i);
            }
            return list;
        }

        private static bool IsConvex(Vector2[] v, List<int> index)
        {
            int n = index.Count;
            for (int i = 0; i < n; i++)
            {
                Vector2 a = v[index[i]], b = v[index[(i + 1) % n]], c = v[index[(i + 2) % n]];
                if (Turn(a, b, c) < -1e-6f * (b - a).Length() * (c - b).Length())
                {
                    return false;
                }
            }
            return true;
        }

        // Ear clipping. When no clean ear exists (a self-touching outline) the most convex corner
        // is clipped anyway, so it always finishes.
        private static List<List<int>> Triangulate(Vector2[] v)
        {
            var result = new List<List<int>>();
            List<int> left = Range(v.Length);
            while (left.Count > 3)
            {
                int n = left.Count, ear = -1, fallback = 0;
                float fallbackTurn = float.MinValue;
                for (int i = 0; i < n && ear < 0; i++)
                {
                    Vector2 a = v[left[(i + n - 1) % n]], b = v[left[i]], c = v[left[(i + 1) % n]];
                    float turn = Turn(a, b, c);
                    if (turn > fallbackTurn)
                    {
                        fallbackTurn = turn;
                        fallback = i;
                    }
                    bool empty = turn > 0;
                    for (int j = 0; j < n && empty; j++)
                    {
                        Vector2 p = v[left[j]];
                        empty = p == a || p == b || p == c
                            || MathUtils.Cross(b - a, p - a) < 0 || MathUtils.Cross(c - b, p - b) < 0 || MathUtils.Cross(a - c, p - c) < 0;
                    }
                    ear = empty ? i : -1;
                }
                ear = ear < 0 ? fallback : ear;
                var triangle = new List<int> { left[(ear + n - 1) % n], left[ear], left[(ear + 1) % n] };
                if (Turn(v[triangle[0]], v[triangle[1]], v[triangle[2]]) > 0)
                {
                    result.Add(triangle);
                }
                left.RemoveAt(ear);
            }
            if (Turn(v[left[0]], v[left[1]], v[left[2]]) > 0)
            {
                result.Add(left);
            }
            return result;
        }

        // Joins pieces that share an edge (a to b in one, b to a in the other) while the result
        // stays convex.
        private static List<List<int>> Merge(Vector2[] v, List<List<int>> parts)
        {
            for (int p = 0; p < parts.Count; p++)
            {
                for (int q = p + 1; q < parts.Count; q++)
                {
                    List<int> joined = Join(parts[p], parts[q]);
                    if (joined != null && IsConvex(v, joined))
                    {
                        parts[p] = joined;
                        parts.RemoveAt(q);
                        q = p;
                    }
                }
            }
            return parts;
        }

        private static List<int> Join(List<int> p, List<int> q)
        {
            for (int i = 0; i < p.Count; i++)
            {
                int j = q.IndexOf(p[(i + 1) % p.Count]);
                if (j >= 0 && q[(j + 1) % q.Count] == p[i])
                {
                    // p from b round to a, then q's points strictly between a and b.
                    var joined = new List<int>();
                    for (int k = 1; k <= p.Count; k++)
                    {
                        joined.Add(p[(i + k) % p.Count]);
                    }
                    for (int k = 2; k < q.Count; k++)
                    {
                        joined.Add(q[(j + k) % q.Count]);
                    }
                    return joined;
                }
            }
            return null;
        }
    }
}
