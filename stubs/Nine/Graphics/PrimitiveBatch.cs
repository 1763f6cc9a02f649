// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nine.Graphics
{
    /// <summary>
    /// When a PrimitiveBatch draws: Deferred at End, Immediate at each call.
    /// </summary>
    public enum PrimitiveSortMode
    {
        /// <summary>Everything is drawn at End, in call order.</summary>
        Deferred,

        /// <summary>Each call is drawn at once.</summary>
        Immediate,
    }

    /// <summary>
    /// Draws textured, vertex-coloured primitives in world space through a BasicEffect with the
    /// view and projection given to Begin; triangle lists with the same texture share one draw.
    /// Billboards lie in the XY plane, which faces the game's 2D camera.
    /// </summary>
    public class PrimitiveBatch
    {
        private static readonly ushort[] QuadIndices = { 0, 1, 2, 1, 3, 2 };

        private readonly GraphicsDevice graphics;
        private readonly BasicEffect effect;
        private readonly List<Part> parts = new List<Part>();
        private bool begun;
        private PrimitiveSortMode sortMode;
        private BlendState blendState;
        private SamplerState samplerState;
        private DepthStencilState depthStencilState;
        private RasterizerState rasterizerState;

        /// <summary>Creates a batch drawing on the given device.</summary>
        public PrimitiveBatch(GraphicsDevice graphics)
        {
            this.graphics = graphics;
            effect = new BasicEffect(graphics) { VertexColorEnabled = true };
        }

        /// <summary>
        /// Starts a batch. Null states mean alpha blending, linear clamped sampling, no depth
        /// buffer and no culling.
        /// </summary>
        public void Begin(PrimitiveSortMode sortMode, Matrix view, Matrix projection, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState)
        {
            begun = true;
            this.sortMode = sortMode;
            effect.View = view;
            effect.Projection = projection;
            this.blendState = blendState ?? BlendState.AlphaBlend;
            this.samplerState = samplerState ?? SamplerState.LinearClamp;
            this.depthStencilState = depthStencilState ?? DepthStencilState.None;
            this.rasterizerState = rasterizerState ?? RasterizerState.CullNone;
        }

        /// <summary>Draws whatever is still waiting and ends the batch.</summary>
        public void End()
        {
            Flush();
            begun = false;
        }

        /// <summary>Draws indexed primitives of the given type with a texture.</summary>
        public void Draw(PrimitiveType primitiveType, Texture2D texture, VertexPositionColorTexture[] vertices, ushort[] indices)
        {
            Add(texture, primitiveType, vertices, indices);
        }

        /// <summary>
        /// Draws a band of the given width from start to end (after world, when given): the
        /// texture's U runs along it, through textureTransform when given, and V across it.
        /// </summary>
        public void DrawConstrainedBillboard(Texture2D texture, Vector3 start, Vector3 end, float width, Matrix? textureTransform, Matrix? world, Color color)
        {
            DrawConstrainedBillboard(texture, new[] { start, end }, width, textureTransform, world, color);
        }

        /// <summary>
        /// Draws a band of the given width along a line of points, bending at each; U runs from 0
        /// at the first point to 1 at the last, in proportion to length.
        /// </summary>
        public void DrawConstrainedBillboard(Texture2D texture, IList<Vector3> lineStrip, float width, Matrix? textureTransform, Matrix? world, Color color)
        {
            var count = lineStrip.Count;
            var points = new Vector3[count];
            var along = new float[count];
            for (var i = 0; i < count; i++)
            {
                points[i] = world.HasValue ? Vector3.Transform(lineStrip[i], world.Value) : lineStrip[i];
                along[i] = i == 0 ? 0 : along[i - 1] + Flat(points[i] - points[i - 1]).Length();
            }

            if (count < 2 || along[count - 1] <= 0)
            {
                return;
            }

            var vertices = new VertexPositionColorTexture[count * 2];
            var indices = new ushort[(count - 1) * 6];
            var direction = Direction(points[count - 1] - points[0]);
            for (var i = 0; i < count; i++)
            {
                // The band bends along the mean direction of the two segments meeting here.
                var bend = Direction(points[Math.Min(i + 1, count - 1)] - points[i]) + Direction(points[i] - points[Math.Max(i - 1, 0)]);
                if (bend != Vector2.Zero)
                {
                    direction = Vector2.Normalize(bend);
                }

                var side = new Vector3(-direction.Y, direction.X, 0) * (width * 0.5f);
                var u = along[i] / along[count - 1];
                vertices[i * 2] = Vertex(points[i] - side, new Vector2(u, 0), textureTransform, color);
                vertices[i * 2 + 1] = Vertex(points[i] + side, new Vector2(u, 1), textureTransform, color);
                for (var j = 0; j < 6 && i < count - 1; j++)
                {
                    indices[i * 6 + j] = (ushort)(i * 2 + QuadIndices[j]);
                }
            }

            Add(texture, PrimitiveType.TriangleList, vertices, indices);
        }

        /// <summary>Draws the texture as an upright square of the given side centred on position.</summary>
        public void DrawBillboard(Texture2D texture, Vector3 position, float size, Color color)
        {
            AddQuad(texture, position, new Vector3(size * 0.5f, 0, 0), new Vector3(0, size * 0.5f, 0), color);
        }

        /// <summary>Adds a quad centred on centre with half axes right and down, along U and V.</summary>
        internal void AddQuad(Texture2D texture, Vector3 centre, Vector3 right, Vector3 down, Color color)
        {
            Add(texture, PrimitiveType.TriangleList, new[]
            {
                new VertexPositionColorTexture(centre - right - down, color, Vector2.Zero),
                new VertexPositionColorTexture(centre + right - down, color, Vector2.UnitX),
                new VertexPositionColorTexture(centre - right + down, color, Vector2.UnitY),
                new VertexPositionColorTexture(centre + right + down, color, Vector2.One),
            }, QuadIndices);
        }

        private void Add(Texture2D texture, PrimitiveType type, VertexPositionColorTexture[] vertices, ushort[] indices)
        {
            if (!begun)
            {
                throw new InvalidOperationException("Begin must be called first.");
            }

            var part = parts.Count > 0 ? parts[parts.Count - 1] : null;
            if (part == null || type != PrimitiveType.TriangleList || part.Type != type || part.Texture != texture || part.Vertices.Count + vertices.Length > ushort.MaxValue)
            {
                parts.Add(part = new Part { Texture = texture, Type = type });
            }

            // Indices are 16-bit; the cast keeps the bits of values above short.MaxValue.
            var first = part.Vertices.Count;
            part.Vertices.AddRange(vertices);
            foreach (var index in indices)
            {
                part.Indices.Add(unchecked((short)(first + index)));
            }

            if (sortMode == PrimitiveSortMode.Immediate)
            {
                Flush();
            }
        }

        private void Flush()
        {
            graphics.BlendState = blendState;
            graphics.DepthStencilState = depthStencilState;
            graphics.RasterizerState = rasterizerState;
            foreach (var part in parts)
            {
                var count = part.Indices.Count;
                var primitives = part.Type == PrimitiveType.TriangleList ? count / 3
                    : part.Type == PrimitiveType.TriangleStrip ? count - 2
                    : part.Type == PrimitiveType.LineList ? count / 2 : count - 1;
                if (primitives > 0)
                {
                    effect.Texture = part.Texture;
                    effect.TextureEnabled = part.Texture != null;
                    effect.CurrentTechnique.Passes[0].Apply();
                    graphics.SamplerStates[0] = samplerState;
                    graphics.DrawUserIndexedPrimitives(part.Type, part.Vertices.ToArray(), 0, part.Vertices.Count, part.Indices.ToArray(), 0, primitives);
                }
            }

            parts.Clear();
        }

        private static VertexPositionColorTexture Vertex(Vector3 position, Vector2 uv, Matrix? textureTransform, Color color)
        {
            return new VertexPositionColorTexture(position, color, textureTransform.HasValue ? Vector2.Transform(uv, textureTransform.Value) : uv);
        }

        private static Vector2 Flat(Vector3 v)
        {
            return new Vector2(v.X, v.Y);
        }

        private static Vector2 Direction(Vector3 v)
        {
            var flat = Flat(v);
            return flat == Vector2.Zero ? flat : Vector2.Normalize(flat);
        }

        private class Part
        {
            public Texture2D Texture;
            public PrimitiveType Type;
            public readonly List<VertexPositionColorTexture> Vertices = new List<VertexPositionColorTexture>();
            public readonly List<short> Indices = new List<short>();
        }
    }
}
