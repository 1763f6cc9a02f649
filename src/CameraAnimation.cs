/*
 * Moves the level camera along a path through the given points. The duration is the path length
 * divided by a fixed speed, capped at ten seconds, and progress is eased before each fly-to.
 */
using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;
using Nine.Animations;

namespace Bubbles
{
    public class CameraAnimation : TimelineAnimation
    {
        const float Speed = 7.5f;

        Path track;
        TimeSpan duration;
        Level level;

        public CameraAnimation(Level level, Vector2[] positions)
        {
            this.level = level;

            track = new Path(positions);
            // For example, a path of length 30 gives 4 s, while length 150 would give 20 s and is
            // capped at 10.
            duration = TimeSpan.FromSeconds(Math.Min(track.GetLength() / Speed, 10));
        }

        protected override TimeSpan GetDuration()
        {
            return duration;
        }

        protected override void OnSeek(TimeSpan position, TimeSpan previousPosition)
        {
            // Progress is position over duration, eased by SmoothStep so motion starts and ends
            // slowly, then used as the fraction along the path.
            level.FlyTo(track.GetPosition(MathHelper.SmoothStep(0,1,(float)(position.TotalMilliseconds / duration.TotalMilliseconds))));
        }
    }
}
