/*
 * Bit flags for placing one rectangle inside another. One horizontal flag (Left, HorizontalCenter,
 * Right) ORs with one vertical flag (Top, VerticalCenter, Bottom), and the named pairs below give
 * all nine combinations.
 */
using System;

namespace Bubbles
{
    [Flags]
    public enum Alignment
    {
        None =              0x0000,
        
        Left =              0x0001,
        Right =             0x0002,
        Top =               0x0008,
        Bottom =            0x0010,
        /// <summary>
        /// HorizontalCenter is 0x0004, so the three horizontal flags use the low three bits and the
        /// vertical flags the next three; Center is 0x0024.
        /// </summary>
        HorizontalCenter =  0x0004,
        VerticalCenter =    0x0020,
        
        TopLeft = Top | Left,
        TopRight = Top | Right,
        TopCenter = Top | HorizontalCenter,
        BottomLeft = Bottom | Left,
        BottomRight = Bottom | Right,
        BottomCenter = Bottom | HorizontalCenter,
        CenterLeft = VerticalCenter | Left,
        CenterRight = VerticalCenter | Right,
        Center = VerticalCenter | HorizontalCenter
    }
}
