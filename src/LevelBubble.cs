/*
 * Plain level data for a bubble: integer type and weight plus start and end positions.
 */
using System;
using Microsoft.Xna.Framework;

namespace Bubbles
{
    public struct LevelBubble
    {
        public Int32 Type;
        public Int32 Weight;
        public Vector2 Start;
        public Vector2 End;
    }
}
