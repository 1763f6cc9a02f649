// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nine.Animations
{
    /// <summary>
    /// Plays its Animations (each derived from Animation) one after another, playing each when
    /// its turn comes, so a tween without From starts where the one before left off. Completes
    /// after the last; an empty sequence completes on its first update.
    /// </summary>
    public class SequentialAnimation : Animation
    {
        private int index;

        /// <summary>Creates a sequence of the given animations.</summary>
        public SequentialAnimation(params IAnimation[] animations)
        {
            Animations = new List<IAnimation>(animations);
        }

        /// <summary>Gets the children, in playing order.</summary>
        public List<IAnimation> Animations { get; private set; }

        internal override void StartRound()
        {
            index = 0;
            if (Animations.Count > 0)
            {
                Animations[0].Play();
            }
        }

        internal override double AdvanceRound(double seconds)
        {
            while (index < Animations.Count)
            {
                // A child finished elsewhere (also updated directly) passes all the time on.
                var child = Child(Animations[index]);
                seconds = child.IsPlaying ? child.Step(seconds) : seconds;
                if (seconds < 0)
                {
                    return -1;
                }

                if (++index < Animations.Count)
                {
                    Animations[index].Play();
                }
            }

            return seconds;
        }
    }

    /// <summary>
    /// Plays all its Animations (each derived from Animation) at once and completes when every
    /// one of them has.
    /// </summary>
    public class LayeredAnimation : Animation
    {
        /// <summary>Creates a layer of the given animations.</summary>
        public LayeredAnimation(params IAnimation[] animations)
        {
            Animations = new List<IAnimation>(animations);
        }

        /// <summary>Gets the children.</summary>
        public List<IAnimation> Animations { get; private set; }

        internal override void StartRound()
        {
            Animations.ForEach(animation => animation.Play());
        }

        internal override double AdvanceRound(double seconds)
        {
            // What is left over is what the first child to finish in this step left.
            var left = seconds;
            var running = false;
            foreach (var child in Animations.Select(Child).Where(child => child.IsPlaying).ToArray())
            {
                var childLeft = child.Step(seconds);
                running |= childLeft < 0;
                left = childLeft < 0 ? left : Math.Min(left, childLeft);
            }

            return running ? -1 : left;
        }
    }

    /// <summary>Waits for its Duration, then completes.</summary>
    public class DelayAnimation : Animation
    {
        private double elapsed;

        /// <summary>Creates a delay of no length; set Duration.</summary>
        public DelayAnimation()
        {
        }

        /// <summary>Creates a delay of the given seconds.</summary>
        public DelayAnimation(float seconds)
        {
            Duration = TimeSpan.FromSeconds(seconds);
        }

        /// <summary>Gets or sets how long to wait.</summary>
        public TimeSpan Duration { get; set; }

        internal override void StartRound()
        {
            elapsed = 0;
        }

        internal override double AdvanceRound(double seconds)
        {
            elapsed += seconds;
            return elapsed >= Duration.TotalSeconds ? elapsed - Duration.TotalSeconds : -1;
        }
    }

    /// <summary>
    /// Moves a playhead from zero to GetDuration(), calling OnSeek with the new and previous
    /// positions at every update; the last call lands exactly on the end.
    /// </summary>
    public abstract class TimelineAnimation : Animation
    {
        private double position;

        /// <summary>Gets the length of the timeline.</summary>
        protected abstract TimeSpan GetDuration();

        /// <summary>Moves whatever the timeline drives to the new position.</summary>
        protected abstract void OnSeek(TimeSpan position, TimeSpan previousPosition);

        internal override void StartRound()
        {
            position = 0;
        }

        internal override double AdvanceRound(double seconds)
        {
            var previous = position;
            var duration = GetDuration().TotalSeconds;
            position = Math.Min(previous + seconds, duration);
            OnSeek(TimeSpan.FromSeconds(position), TimeSpan.FromSeconds(previous));
            return previous + seconds >= duration ? previous + seconds - duration : -1;
        }
    }
}
