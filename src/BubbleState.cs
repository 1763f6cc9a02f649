/*
 * Four states a bubble can take, valued 0 to 3 in declaration order, so Fly is the default value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using FarseerPhysics.Common;

namespace Bubbles
{
    public enum BubbleState
    {
        Fly,
        Sleep,
        Bundled,
        Escaped
    }
}
