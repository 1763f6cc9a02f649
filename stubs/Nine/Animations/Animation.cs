// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using System;
using Microsoft.Xna.Framework;

namespace Nine.Animations
{
    /// <summary>Something that plays over time and says when it is done.</summary>
    public interface IAnimation
    {
        /// <summary>Raised when the animation finishes its last round.</summary>
        event EventHandler Completed;

        /// <summary>Starts, or restarts, from the beginning.</summary>
        void Play();

        /// <summary>Advances a playing animation by the frame's elapsed time.</summary>
        void Update(GameTime gameTime);
    }

    /// <summary>
    /// Base of all animations. Nothing moves until Play; after that each Update advances it by
    /// the elapsed game time. It runs Repeat rounds (float.MaxValue means forever), then stops and
    /// raises Completed. Time left over when a round ends carries into the next round, or to the
    /// next animation of a sequence.
    /// </summary>
    public abstract class Animation : IAnimation
    {
        private float rounds;

        /// <summary>Creates a stopped animation that plays one round.</summary>
        protected Animation()
        {
            Repeat = 1;
        }

        /// <summary>Raised when the last round ends.</summary>
        public event EventHandler Completed;

        /// <summary>Gets or sets how many rounds to play; float.MaxValue plays forever.</summary>
        public float Repeat { get; set; }

        internal bool IsPlaying { get; private set; }

        /// <summary>Starts from the beginning, also when already playing.</summary>
        public void Play()
        {
            IsPlaying = true;
            rounds = 0;
            OnPlay();
            StartRound();
        }

        /// <summary>Advances by the frame's elapsed time; does nothing unless playing.</summary>
        public void Update(GameTime gameTime)
        {
            if (IsPlaying)
            {
                Step(gameTime.ElapsedGameTime.TotalSeconds);
            }
        }

        /// <summary>
        /// Advances a playing animation. Returns the seconds left over if it completed during
        /// this step, or a negative number if it is still playing.
        /// </summary>
        internal double Step(double seconds)
        {
            var left = AdvanceRound(seconds);

            while (left >= 0)
            {
                rounds++;
                if (rounds >= Repeat)
                {
                    IsPlaying = false;
                    if (Completed != null)
                    {
                        Completed(this, EventArgs.Empty);
                    }

                    return left;
                }

                StartRound();

                // A round that takes no time ends here, so an endless repeat cannot spin.
                var before = left;
                left = AdvanceRound(left);
                if (left >= before)
                {
                    return -1;
                }
            }

            return -1;
        }

        /// <summary>Gets a composite's child as an Animation, whose time it can step.</summary>
        internal static Animation Child(IAnimation animation)
        {
            return animation as Animation ?? throw new InvalidOperationException("Composite animations hold only Animation types.");
        }

        // Called once by Play, before the first round.
        internal virtual void OnPlay()
        {
        }

        internal abstract void StartRound();

        // Returns the seconds left over once the round has ended, or a negative number.
        internal abstract double AdvanceRound(double seconds);
    }
}
