/*
 * Emits particles like a box emitter, but places every particle 15 units below the top of the box.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Nine.Graphics.ParticleEffects;

namespace Bubbles
{

	public class LightEmitter : BoxEmitter
	{
		public LightEmitter ()
		{
		}

		public override void Emit (float lerpAmount, ref Vector3 position, ref Vector3 velocity)
		{
			base.Emit (lerpAmount, ref position, ref velocity);

			position.Y = Box.Max.Y - 15;
		}

	}

}
