/*
 * Combinable option flags for number formatting; None sets no bit, and PositiveSign and
 * NumberGroup set one bit each.
 */
using System;

namespace Bubbles
{
    [Flags]
    public enum AppendNumberOptions
    {
        None            = 0x0000,
        PositiveSign    = 0x0001,
        NumberGroup     = 0x0002,
    }
}
