// Part of a small stand-in for Farseer Physics, written from this game's calls only.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;

namespace FarseerPhysics.Collision.Shapes
{
    // One convex piece of a shape in body coordinates: a circle (one point and a radius), a
    // two-sided segment (two points) or a counter-clockwise convex polygon whose normal i points
    // out of edge i (point i to i + 1). Boundary marks edges on the outline, not inner seams.
    internal sealed class ShapePart
    {
        public Vector2[] Vertices;
        public Vector2[] Normals;
        public bool[] Boundary;
        public float Radius;
        public bool IsCircle;

        public ShapePart(Vector2[] vertices, bool[] boundary, float radius, bool isCircle)
        {
            Vertices = vertices;
            Boundary = boundary;
            Radius = radius;
            IsCircle = isCircle;
            Normals = new Vector2[isCircle ? 0 : vertices.Length];
            for (int i = 0; i < Normals.Length; i++)
            {
                Vector2 e = vertices[(i + 1) % vertices.Length] - vertices[i];
                Normals[i] = e.LengthSquared() > 1e-12f ? Vector2.Normalize(new Vector2(e.Y, -e.X)) : Vector2.UnitY;
            }
        }
    }

    /// <summary>Base class of the collision shapes fixtures are made from.</summary>
    public abstract class Shape
    {
        internal ShapePart[] Parts;
        private float radius;

        /// <summary>
        /// Radius of a circle; zero for polygons and edges. Setting it resizes a circle; call
        /// Body.ResetMassData afterwards to update the mass.
        /// </summary>
        public float Radius
        {
            get { return radius; }
            set
            {
                radius = value;
                foreach (ShapePart part in Parts)
                {
                    if (part.IsCircle)
                    {
                        part.Radius = value;
                    }
                }
            }
        }

        // Mass, centre of mass and rotational inertia about the body origin for a density.
        internal void ComputeMass(float density, out float mass, out Vector2 center, out float inertia)
        {
            mass = 0;
            inertia = 0;
            Vector2 weighted = Vector2.Zero;
            foreach (ShapePart part in Parts)
            {
                Vector2[] v = part.Vertices;
                if (part.IsCircle)
                {
                    float m = density * MathHelper.Pi * part.Radius * part.Radius;
                    mass += m;
                    weighted += m * v[0];
                    inertia += m * (0.5f * part.Radius * part.Radius + v[0].LengthSquared());
                }
                for (int i = 0; !part.IsCircle && v.Length >= 3 && i < v.Length; i++)
                {
                    // Triangle (origin, a, b), signed, so the fan covers the piece.
                    Vector2 a = v[i], b = v[(i + 1) % v.Length];
                    float cross = MathUtils.Cross(a, b);
                    mass += density * cross * 0.5f;
                    weighted += density * cross * (a + b) / 6f;
                    inertia += density * cross / 12f * (Vector2.Dot(a, a) + Vector2.Dot(a, b) + Vector2.Dot(b, b));
                }
            }
            center = mass > 0 ? weighted / mass : Vector2.Zero;
        }

        internal bool TestLocalPoint(Vector2 p)
        {
            foreach (ShapePart part in Parts)
            {
                bool inside = part.IsCircle ? Vector2.DistanceSquared(p, part.Vertices[0]) <= part.Radius * part.Radius : part.Vertices.Length >= 3;
                for (int i = 0; inside && i < part.Normals.Length; i++)
                {
                    inside = Vector2.Dot(part.Normals[i], p - part.Vertices[i]) <= 0;
                }
                if (inside)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>A solid circle centred on the body origin.</summary>
    public class CircleShape : Shape
    {
        /// <summary>Creates a circle of the given radius.</summary>
        public CircleShape(float radius)
        {
            Parts = new[] { new ShapePart(new[] { Vector2.Zero }, new bool[0], radius, true) };
            Radius = radius;
        }
    }

    /// <summary>
    /// A polygon in body coordinates, in either winding. Concave outlines are split into convex
    /// pieces; an outline of two points is a two-sided edge.
    /// </summary>
    public class PolygonShape : Shape
    {
        /// <summary>Creates a polygon from an outline.</summary>
        public PolygonShape(Vertices vertices)
        {
            List<bool[]> boundary;
            List<Vector2[]> pieces = ConvexDecomposer.Decompose(vertices, out boundary);
            var parts = new List<ShapePart>();
            for (int i = 0; i < pieces.Count; i++)
            {
                if (pieces[i].Length >= 2)
                {
                    parts.Add(new ShapePart(pieces[i], boundary[i], 0, false));
                }
            }
            Parts = parts.ToArray();
        }
    }

    /// <summary>A two-sided line segment.</summary>
    public class EdgeShape : Shape
    {
        /// <summary>Creates a segment between two points in body coordinates.</summary>
        public EdgeShape(Vector2 start, Vector2 end)
        {
            Parts = new[] { new ShapePart(new[] { start, end }, new[] { true, true }, 0, false) };
        }
    }
}
