// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Nine.Animations
{
    /// <summary>
    /// Plays animations on channels. The indexer gives the channel of any key object, made on
    /// first use; Play on the player uses its own default channel. Playing on a channel replaces
    /// what it was playing. Update advances every channel.
    /// </summary>
    public class AnimationPlayer
    {
        private readonly Dictionary<object, AnimationPlayerChannel> channels = new Dictionary<object, AnimationPlayerChannel>();
        private readonly AnimationPlayerChannel defaultChannel = new AnimationPlayerChannel();

        /// <summary>Gets the channel for a key.</summary>
        public AnimationPlayerChannel this[object key]
        {
            get
            {
                AnimationPlayerChannel channel;
                if (!channels.TryGetValue(key, out channel))
                {
                    channels.Add(key, channel = new AnimationPlayerChannel());
                }

                return channel;
            }
        }

        /// <summary>Plays an animation on the default channel.</summary>
        public void Play(Animation animation)
        {
            defaultChannel.Play(animation);
        }

        /// <summary>Advances every channel's animation.</summary>
        public void Update(GameTime gameTime)
        {
            // A copy, as Completed handlers may open channels.
            foreach (var channel in channels.Values.Prepend(defaultChannel).ToArray())
            {
                if (channel.Current != null)
                {
                    channel.Current.Update(gameTime);
                }
            }
        }
    }

    /// <summary>One channel of an AnimationPlayer; it plays one animation at a time.</summary>
    public class AnimationPlayerChannel
    {
        internal AnimationPlayerChannel()
        {
        }

        internal Animation Current { get; private set; }

        /// <summary>Drops the current animation and plays this one from its start.</summary>
        public void Play(Animation animation)
        {
            Current = animation;
            animation.Play();
        }

        /// <summary>Like Play, with the animation starting after the delay.</summary>
        public void Play(Animation animation, TimeSpan delay)
        {
            Play(new SequentialAnimation(new DelayAnimation { Duration = delay }, animation));
        }
    }
}
