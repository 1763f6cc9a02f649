/*
 * Builds and animates a cartoon face for one bubble out of sprites: a body, two eyes with
 * eyeballs, a mouth and three sleep marks. Update must run before Draw each frame. It advances the
 * tweens, reshapes and turns the body from the physics velocity, and eases each face sprite toward
 * target fields written by the current expression method, which is swapped at random. Face
 * coordinates are written on a 200-unit scale and converted by GetPosition and GetSize. Sprite
 * positions stay relative to the bubble until Draw adds the bubble's world position for one pass
 * and then restores them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Nine;
using Nine.Animations;
using Nine.Graphics;

namespace Bubbles
{
	public class BubbleExpression
	{
		/// <summary>
		/// Cosine of 20 degrees, about 0.94. UpdateBody compares the dot product of this frame's
		/// and last frame's unit directions against it, so a turn sharper than 20 degrees counts as
		/// a bounce.
		/// </summary>
		private static readonly float BounceAngle = (float)Math.Cos(MathHelper.ToRadians(20));

		/// <summary>
		/// This palette and MouthColorPalette are indexed by the constructor's type argument, so
		/// type must be 0 or 1.
		/// </summary>
		private static Color[] BodyColorPalette = new Color[]
		{
			new Color(255, 200, 0),
			new Color(0, 0, 0),
		};

		private static Color[] MouthColorPalette = new Color[]
		{
			new Color(255, 80, 0),
			new Color(0, 0, 0),
		};

		private Level level;
		private Bubble bubble;

		/// <summary>
		/// Sets draw order: Body is added first, so the face sprites are drawn over it.
		/// </summary>
		private List<Sprite> sprites = new List<Sprite>();
		private Sprite leftEye;
		private Sprite rightEye;
		private Sprite leftEyeball;
		private Sprite rightEyeball;
		private Sprite mouth;
		private Sprite zzz1;
		private Sprite zzz2;
		private Sprite zzz3;
		private Sprite knife;
		private Texture2D hingeTexture;

		private Vector2 targetBodyScale = Vector2.One;
		/// <summary>
		/// Shape requested by the stretch animation; reset to 1,1 while the bubble touches
		/// something.
		/// </summary>
		private Vector2 targetBodyStretch = Vector2.One;
		/// <summary>
		/// Eased toward targetBodyStretch each frame so shape changes don't snap.
		/// </summary>
		private Vector2 smoothedBodyStretch = Vector2.One;
		/// <summary>
		/// Speed above MinStretchSpeed, clamped to 0..9 and eased; divided by 9, it weights the
		/// motion shape against the idle shape.
		/// </summary>
		private float smoothedSpeed;
		/// <summary>
		/// Holds the clamped speed stored at the end of UpdateBody, not the raw velocity length.
		/// </summary>
		private float speedLastFrame;
		/// <summary>
		/// Unit velocity direction from last frame; zero after Jump or while at rest.
		/// </summary>
		private Vector2 forwardLastFrame = Vector2.Zero;
		/// <summary>
		/// Seconds since the last automatic hop while escaped.
		/// </summary>
		private float escapedJumpTimer;

		/// <summary>
		/// UpdateBody rewrites From, To and Duration before each Play; only the curve and
		/// AutoReverse stay fixed.
		/// </summary>
		private TweenAnimation<float> stretchAnimation;
		/// <summary>
		/// Kept apart from its sequence so UpdateBody can read its Value for the idle shape.
		/// </summary>
		private TweenAnimation<float> idleStretchTween;
		private Animation idleStretchAnimation;
		private Animation flashAnimation;
		private Animation enlargeAnimation;
		private Animation zzzAnimation;
		private AnimationPlayer animations = new AnimationPlayer();

		/// <summary>
		/// Target pose written by the current expression every frame; UpdateExpression eases the
		/// sprites toward these.
		/// </summary>
		private Vector2 leftEyePosition, leftEyeSize;
		private float leftEyeRotation;
		private Vector2 rightEyePosition, rightEyeSize;
		private float rightEyeRotation;
		private Vector2 leftEyeballPosition, leftEyeballSize;
		private float leftEyeballRotation;
		private Vector2 rightEyeballPosition, rightEyeballSize;
		private float rightEyeballRotation;
		private Vector2 mouthPosition, mouthSize;
		private float mouthRotation;

		/// <summary>
		/// Each entry writes a full set of target fields; CurrentExpression is invoked every frame.
		/// </summary>
		private Action[] Expressions;
		private Action CurrentExpression;
		/// <summary>
		/// Picked at random on each expression change; false mirrors the pose left to right.
		/// </summary>
		private bool unmirrored;

		/// <summary>
		/// Below MinStretchSpeed only the idle shape shows; at MaxStretchSpeed and above the motion
		/// shape shows fully. MaxStretchSpeed also sets the body easing rate of 10 per second.
		/// </summary>
		private const float MinStretchSpeed = 1;
		private const float MaxStretchSpeed = 10;
		/// <summary>
		/// At stretch value 1 the body is 1.48 wide and 0.66 tall; at -1 it is 0.52 wide and 1.34
		/// tall.
		/// </summary>
		private const float MaxStretchScaleX = 1.48f;
		private const float MaxStretchScaleY = 1.34f;

		/// <summary>
		/// Multiplied into the body scale and into every face position and size; enlargeAnimation
		/// tweens it through the name "Scale".
		/// </summary>
		public Vector2 Scale = Vector2.One;
		/// <summary>
		/// Strength of the additive glow; at zero the additive pass draws nothing. flashAnimation
		/// tweens it through the name "Brightness".
		/// </summary>
		public float Brightness;
		/// <summary>
		/// When set, the body draws at 85 percent scale, and in the Bundled state a hinge is drawn
		/// from this body's position to the bubble.
		/// </summary>
		public FarseerPhysics.Dynamics.Body Pin;
		public Sprite Body;

		/// <summary>
		/// Creates the sprites and animations. The idle and sleep animations start playing here;
		/// the stretch, flash and enlarge animations wait for UpdateBody, Flash and Enlarge.
		/// </summary>
		public BubbleExpression(Level level, Bubble bubble, int type)
		{
			this.level = level;
			this.bubble = bubble;

			var bubbleTexture = level.SharedContent.LoadTexture("Textures/Ball");
			var zzzTexture = level.SharedContent.LoadTexture("Textures/Zzz");

			sprites.Add(Body = new Sprite(bubbleTexture) { Color = BodyColorPalette[type] });
			sprites.Add(leftEye = new Sprite(bubbleTexture) { Color = Color.White });
			sprites.Add(rightEye = new Sprite(bubbleTexture) { Color = Color.White });
			sprites.Add(leftEyeball = new Sprite(bubbleTexture) { Color = Color.Black });
			sprites.Add(rightEyeball = new Sprite(bubbleTexture) { Color = Color.Black });
			sprites.Add(mouth = new Sprite(bubbleTexture) { Color = MouthColorPalette[type] });
			// Sleep marks start hidden; UpdateExpression shows them only in the Sleep state.
			sprites.Add(zzz1 = new Sprite(zzzTexture) { Color = Color.Black, Alpha = 0 });
			sprites.Add(zzz2 = new Sprite(zzzTexture) { Color = Color.Black, Alpha = 0 });
			sprites.Add(zzz3 = new Sprite(zzzTexture) { Color = Color.Black, Alpha = 0 });

			hingeTexture = level.SharedContent.LoadTexture("Textures/Egg");

			stretchAnimation = new TweenAnimation<float>
			{
				To = 0,
				AutoReverse = true,
				Curve = Curves.Sin,
				Duration = TimeSpan.FromSeconds(0.2),
			};

			// Peak scale is 1 + 0.6 / Weight: weight 2 gives 1.3 and weight 1 gives 1.6.
			// AutoReverse with Repeat 2 makes it pulse twice.
			enlargeAnimation = new TweenAnimation<Vector2>
			{
				From = Vector2.One,
				To = Vector2.One * (1 + 0.6f / bubble.Weight),
				Curve = Curves.Sin,
				AutoReverse = true,
				Repeat = 2,
				Duration = TimeSpan.FromSeconds(0.2),
				Target = this,
				TargetProperty = "Scale",
			};

			idleStretchTween = new TweenAnimation<float>
			{
				Curve = Curves.Sin,
				Duration = TimeSpan.FromSeconds(0.5),
				From = -0.2f,
				To = 0.2f,
				Repeat = float.MaxValue,
				AutoReverse = true,
			};
			// Waits a random 0 to 1 second before the endless tween, so bubbles built together do
			// not pulse in step.
			idleStretchAnimation = new SequentialAnimation(
				new DelayAnimation { Duration = TimeSpan.FromSeconds(level.Random.NextDouble()) },
				idleStretchTween);
			idleStretchAnimation.Play();

			// Raises Brightness to 0.5 and back to 0 over 0.6 seconds in total.
			flashAnimation = new SequentialAnimation(
				new TweenAnimation<float>
				{
					To = 0.5f,
					Curve = Curves.Sin,
					Duration = TimeSpan.FromSeconds(0.3),
					Target = this,
					TargetProperty = "Brightness"
				},
				new TweenAnimation<float>
				{
					To = 0,
					Curve = Curves.Sin,
					Duration = TimeSpan.FromSeconds(0.3),
					Target = this,
					TargetProperty = "Brightness"
				});

			// Endless tweens write positions in 200-unit face coordinates into the three sleep
			// marks; UpdateExpression rescales them after each update.
			zzzAnimation = new LayeredAnimation(
				new TweenAnimation<Vector2>
				{
					From = new Vector2(94, -123),
					To = new Vector2(107, -105),
					Duration = TimeSpan.FromSeconds(0.5),
					Curve = Nine.Curves.Sin,
					AutoReverse = true,
					Repeat = float.MaxValue,
					Target = zzz1,
					TargetProperty = "Position",
				},
				new TweenAnimation<Vector2>
				{
					From = new Vector2(157, -147),
					To = new Vector2(146, -159),
					Duration = TimeSpan.FromSeconds(0.5),
					Curve = Nine.Curves.Sin,
					AutoReverse = true,
					Repeat = float.MaxValue,
					Target = zzz2,
					TargetProperty = "Position",
				},
				new TweenAnimation<Vector2>
				{
					From = new Vector2(192, -201),
					To = new Vector2(211, -181),
					Duration = TimeSpan.FromSeconds(0.5),
					Curve = Nine.Curves.Sin,
					AutoReverse = true,
					Repeat = float.MaxValue,
					Target = zzz3,
					TargetProperty = "Position",
				});
			zzzAnimation.Play();

			// Must come last, because it needs the face sprites and fills Expressions.
			InitExpression();
		}

		/// <summary>
		/// Returns the Balloon.Palette entry with the smallest sum of absolute R, G and B
		/// differences. Ties keep the earlier entry, and an empty palette gives White. Example: for
		/// (250,10,10), an entry (255,0,0) scores 5+10+10 = 25.
		/// </summary>
		private Color FindNeareastColor(Color color)
		{
			var neareastColor = Color.White;
			var neareastDiff = int.MaxValue;

			foreach (var c in Balloon.Palette)
			{
				var diff = Math.Abs(c.R - color.R) + Math.Abs(c.G - color.G) + Math.Abs(c.B - color.B);

				if (diff < neareastDiff)
				{
					neareastDiff = diff;
					neareastColor = c;
				}
			}

			return neareastColor;
		}

		/// <summary>
		/// Converts face units, where 200 spans the bubble diameter, into world size and multiplies
		/// by Scale. Example: with radius 50 and Scale 1, 38 becomes 19.
		/// </summary>
		private Vector2 GetSize(Vector2 size)
		{
			return size * Scale * bubble.Radius * 2 / 200;
		}

		private Vector2 GetSize(float x, float y)
		{
			return GetSize(new Vector2(x, y));
		}

		private Vector2 GetSize(float size)
		{
			return GetSize(size, size);
		}

		private float GetRotation(float rotation)
		{
			return MathHelper.ToRadians(rotation);
		}

		/// <summary>
		/// Uses the same scaling as GetSize, relative to the bubble centre; with radius 50, (30, 7)
		/// becomes (15, 3.5).
		/// </summary>
		private Vector2 GetPosition(Vector2 position)
		{
			return position * Scale * bubble.Radius * 2 / 200;
		}

		private Vector2 GetPosition(float x, float y)
		{
			return GetPosition(new Vector2(x, y));
		}

		/// <summary>
		/// World offset added to every sprite at draw time; an escaped bubble is also shifted along
		/// Y by the level's basket offset.
		/// </summary>
		private Vector2 RenderOffset()
		{
			var offset = bubble.Position;

			if (bubble.State == BubbleState.Escaped)
			{
				offset += Vector2.UnitY * level.EndingBasketVerticalOffset;
			}

			return offset;
		}

		public void Flash()
		{
			flashAnimation.Play();
		}

		public void Enlarge()
		{
			enlargeAnimation.Play();
		}

		/// <summary>
		/// Clears last frame's speed and direction, so the next UpdateBody takes the
		/// start-of-motion branch and replays the stretch.
		/// </summary>
		public void Jump(Vector2 impulse)
		{
			speedLastFrame = 0;
			forwardLastFrame = Vector2.Zero;
		}

		/// <summary>
		/// Advances the animations first, because UpdateBody and UpdateExpression read their
		/// values. The idle tween is frozen while the bubble sleeps.
		/// </summary>
		public void Update(GameTime gameTime)
		{
			if (bubble.State != BubbleState.Sleep)
			{
				idleStretchAnimation.Update(gameTime);
			}

			flashAnimation.Update(gameTime);
			enlargeAnimation.Update(gameTime);
			animations.Update(gameTime);

			UpdateBody(gameTime);
			UpdateExpression(gameTime);

			if (bubble.State == BubbleState.Escaped)
			{
				// Every 4 accumulated seconds in the Escaped state, applies an impulse of -8 on Y
				// to the physics body.
				escapedJumpTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
				if (escapedJumpTimer >= 4)
				{
					escapedJumpTimer = 0;
					var impulse = new Vector2(0, -8);
					bubble.Body.ApplyLinearImpulse(ref impulse);
				}
			}
		}

		private void UpdateBody(GameTime gameTime)
		{
			var elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

			// Body size is the raw diameter; Scale enters through Body.Scale below instead.
			Body.Size = bubble.Radius * 2 * Vector2.One;
			Body.Position = GetPosition(Vector2.Zero);

			var forward = bubble.Body.LinearVelocity;
			var speed = forward.Length();
			// Normalizes the velocity; at rest, forward stays the zero vector.
			if (speed > 0) forward /= speed;

			// Start of motion. Because speedLastFrame holds the clamped value, this test passes
			// whenever last frame's raw speed was below about 1.01.
			if (speed > 0.01f && speedLastFrame < 0.01f)
			{
				stretchAnimation.From = -1;
				stretchAnimation.To = 1;
				stretchAnimation.Duration = TimeSpan.FromSeconds(0.3f);
				stretchAnimation.Play();
			}
			else if (Vector2.Dot(forwardLastFrame, forward) < BounceAngle)
			{
				// Reached when the direction turned more than 20 degrees, or when either direction
				// is zero (dot product 0). Duration is the time gravity needs to cancel the speed,
				// capped at 0.5 s: speed 3 with gravity 10 gives 0.3 s.
				stretchAnimation.From = -1;
				stretchAnimation.To = 1;
				stretchAnimation.Duration = TimeSpan.FromSeconds(MathHelper.Min(speed / level.World.Gravity.Length(), 0.5f));
				stretchAnimation.Play();
			}

			stretchAnimation.Update(gameTime);

			if (bubble.IsTouching)
			{
				targetBodyStretch = Vector2.One;
			}
			else
			{
				targetBodyStretch.X = stretchAnimation.Value * (MaxStretchScaleX - 1) + 1;
				targetBodyStretch.Y = -stretchAnimation.Value * (MaxStretchScaleY - 1) + 1;
			}

			// Exponential easing: at 60 frames per second the factor is about 0.17, so roughly a
			// sixth of the gap closes each frame.
			smoothedBodyStretch += (targetBodyStretch - smoothedBodyStretch) * MathHelper.Min(elapsedSeconds * MaxStretchSpeed, 1);
			speed = MathHelper.Clamp(speed - MinStretchSpeed, 0, MaxStretchSpeed - MinStretchSpeed);
			smoothedSpeed += (speed - smoothedSpeed) * MathHelper.Min(elapsedSeconds * MaxStretchSpeed, 1);

			// Blends the idle shape with the motion shape by smoothedSpeed / 9. A raw speed of 1
			// or less shows only the idle pulse, 5.5 shows half of each, and 10 or more shows only
			// the motion stretch.
			Body.Scale = Vector2.Lerp(new Vector2(idleStretchTween.Value * (MaxStretchScaleX - 1) + 1, -idleStretchTween.Value * (MaxStretchScaleY - 1) + 1), smoothedBodyStretch, smoothedSpeed / (MaxStretchSpeed - MinStretchSpeed));
			if (Pin != null) Body.Scale *= 0.85f;
			Body.Scale *= Scale;

			// Stored after the clamp above, which is what the start-of-motion test compares
			// against.
			speedLastFrame = speed;
			forwardLastFrame = forward;

			if (speed > 0.001f)
			{
				if (bubble.State != BubbleState.Bundled)
				{
					// Orientation is taken modulo pi because the stretched ellipse looks the same
					// after a half turn. Both angles are brought into [0, pi), then the target is
					// shifted by pi if it is more than a quarter turn away, so the body turns the
					// short way. Example: current 0.1 and target 3.0 make the target -0.14.
					var angle = (float)Math.Atan2(forward.Y, forward.X);

					angle = (float)Math.IEEERemainder(angle, Math.PI);
					if (angle < 0) angle += (float)Math.PI;

					Body.Rotation = (float)Math.IEEERemainder(Body.Rotation, Math.PI);
					if (Body.Rotation < 0) Body.Rotation += (float)Math.PI;

					if (angle - Body.Rotation > MathHelper.PiOver2) angle -= (float)Math.PI;
					if (angle - Body.Rotation < -MathHelper.PiOver2) angle += (float)Math.PI;

					// Eases at a rate of 20 per second, capped at one full step.
					Body.Rotation += (angle - Body.Rotation) * MathHelper.Min(elapsedSeconds * 20, 1);
				}
				else
				{
					// A bundled bubble keeps rotation 0.
					Body.Rotation = 0;
				}
			}
		}

		/// <summary>
		/// Shows either the face or the sleep marks, may switch expressions, then eases each face
		/// sprite toward the current targets.
		/// </summary>
		private void UpdateExpression(GameTime gameTime)
		{
			if (bubble.State == BubbleState.Sleep)
			{
				leftEye.Alpha = 0;
				leftEyeball.Alpha = 0;
				rightEye.Alpha = 0;
				rightEyeball.Alpha = 0;
				mouth.Alpha = 0;

				zzz1.Alpha = 1;
				zzz2.Alpha = 1;
				zzz3.Alpha = 1;

				zzzAnimation.Update(gameTime);
				// The tween has just written face-unit values into Position, so converting them in
				// place happens once per update and does not compound.
				zzz1.Position = GetPosition(zzz1.Position);
				zzz2.Position = GetPosition(zzz2.Position);
				zzz3.Position = GetPosition(zzz3.Position);
				zzz1.Size = GetSize(30);
				zzz2.Size = GetSize(35);
				zzz3.Size = GetSize(40);
			}
			else
			{
				leftEye.Alpha = 1;
				leftEyeball.Alpha = 1;
				rightEye.Alpha = 1;
				rightEyeball.Alpha = 1;
				mouth.Alpha = 1;

				zzz1.Alpha = 0;
				zzz2.Alpha = 0;
				zzz3.Alpha = 0;
			}

			// random * dt <= 1 holds when random <= 1/dt, so the chance per frame is 1 / (6000
			// dt): about 1 percent at 60 frames per second and 2 percent at 120.
			var random = level.Random.NextDouble() * (6000);
			if (random * gameTime.ElapsedGameTime.TotalSeconds <= 1)
			{
				ChangeExpression();
			}

			// Rerun every frame because the targets depend on Scale and Radius, which can change.
			CurrentExpression.Invoke();

			// Same easing form as the body: at 60 frames per second about a sixth of the gap
			// closes each frame.
			float easing = (float)Math.Min(10 * gameTime.ElapsedGameTime.TotalSeconds, 1);
			// When unmirrored is true the targets are used as written. Otherwise each left part
			// takes the right part's target with X negated, and the reverse.
			if (unmirrored)
			{
				leftEye.Position += (leftEyePosition - leftEye.Position) * easing;
				leftEye.Size += (leftEyeSize - leftEye.Size) * easing;
				leftEye.Rotation += (leftEyeRotation - leftEye.Rotation) * easing;
				leftEyeball.Position += (leftEyeballPosition - leftEyeball.Position) * easing;
				leftEyeball.Size += (leftEyeballSize - leftEyeball.Size) * easing;
				leftEyeball.Rotation += (leftEyeballRotation - leftEyeball.Rotation) * easing;
				rightEye.Position += (rightEyePosition - rightEye.Position) * easing;
				rightEye.Size += (rightEyeSize - rightEye.Size) * easing;
				rightEye.Rotation += (rightEyeRotation - rightEye.Rotation) * easing;
				rightEyeball.Position += (rightEyeballPosition - rightEyeball.Position) * easing;
				rightEyeball.Size += (rightEyeballSize - rightEyeball.Size) * easing;
				rightEyeball.Rotation += (rightEyeballRotation - rightEyeball.Rotation) * easing;
				mouth.Position += (mouthPosition - mouth.Position) * easing;
				mouth.Size += (mouthSize - mouth.Size) * easing;
				mouth.Rotation += (mouthRotation - mouth.Rotation) * easing;
			}
			else
			{
				leftEye.Position += (new Vector2(-rightEyePosition.X, rightEyePosition.Y) - leftEye.Position) * easing;
				leftEye.Size += (leftEyeSize - leftEye.Size) * easing;
				leftEye.Rotation += (leftEyeRotation - leftEye.Rotation) * easing;
				leftEyeball.Position += (new Vector2(-rightEyeballPosition.X, rightEyeballPosition.Y) - leftEyeball.Position) * easing;
				leftEyeball.Size += (leftEyeballSize - leftEyeball.Size) * easing;
				leftEyeball.Rotation += (leftEyeballRotation - leftEyeball.Rotation) * easing;
				rightEye.Position += (new Vector2(-leftEyePosition.X, leftEyePosition.Y) - rightEye.Position) * easing;
				rightEye.Size += (rightEyeSize - rightEye.Size) * easing;
				rightEye.Rotation += (rightEyeRotation - rightEye.Rotation) * easing;
				rightEyeball.Position += (new Vector2(-leftEyeballPosition.X, leftEyeballPosition.Y) - rightEyeball.Position) * easing;
				rightEyeball.Size += (rightEyeballSize - rightEyeball.Size) * easing;
				rightEyeball.Rotation += (rightEyeballRotation - rightEyeball.Rotation) * easing;
				mouth.Position += (new Vector2(-mouthPosition.X, mouthPosition.Y) - mouth.Position) * easing;
				mouth.Size += (mouthSize - mouth.Size) * easing;
				// Mirrors the angle about the vertical: r becomes pi - r, so 268 degrees becomes
				// -88 degrees.
				mouth.Rotation += (-(mouthRotation - MathHelper.PiOver2) + MathHelper.PiOver2 - mouth.Rotation) * easing;
			}
		}

		/// <summary>
		/// Needs at least two distinct entries in Expressions, or the loop cannot end. Also decides
		/// mirroring with a coin flip.
		/// </summary>
		public void ChangeExpression()
		{
			var nextExpression = CurrentExpression;
			while (nextExpression == CurrentExpression)
			{
				nextExpression = Expressions[level.Random.Next(Expressions.Length)];
			}
			CurrentExpression = nextExpression;
			unmirrored = level.Random.Next(2) == 0;
		}

		/// <summary>
		/// Called once per graphics pass. The hinge is drawn first so the sprites cover it.
		/// </summary>
		public void Draw(GameTime gameTime, GraphicsContext context)
		{
			DrawHinge(context);

			foreach (var sprite in sprites)
			{
				var position = sprite.Position;
				// Moves the sprite to world position for this draw only; the restore below keeps
				// Update working in bubble-relative space.
				sprite.Position += RenderOffset();

				if (context.Pass == GraphicsPass.AlphaBlend)
				{
					// The body of a bundled bubble is left out; the hinge takes its place.
					if (bubble.State != BubbleState.Bundled || sprite != Body) sprite.Draw(context);
				}
				else if (context.Pass == GraphicsPass.Additive && Brightness > 0)
				{
					if (bubble.State != BubbleState.Bundled || sprite != Body) sprite.DrawAdditive(context, Brightness);
				}

				sprite.Position = position;
			}
		}

		/// <summary>
		/// Requires Pin in the Bundled state. Stretches the hinge texture from just behind the pin
		/// to the far edge of the body, along the pin-to-body direction, as wide as the scaled
		/// body.
		/// </summary>
		private void DrawHinge(GraphicsContext context)
		{
			if (bubble.State == BubbleState.Bundled)
			{
				var dir = Vector2.Normalize(Body.Position + RenderOffset() - Pin.Position);
				// Ends half the scaled body height beyond the body centre.
				var end = Body.Position + RenderOffset() + dir * Body.Size.Y * Body.Scale.Y * 0.5f;
				// Starts 0.2 of the unscaled body height on the near side of the pin.
				var start = Pin.Position - dir * Body.Size.Y * 0.2f;

				if (context.Pass == GraphicsPass.AlphaBlend)
				{
					context.SpriteBatch.Draw(hingeTexture, start, end, Body.Size.X * Body.Scale.X, Body.Color);
				}
				else if (context.Pass == GraphicsPass.Additive && Brightness > 0)
				{
					context.SpriteBatch.Draw(hingeTexture, start, end, Body.Size.X * Body.Scale.X, Body.Color * Brightness);
				}
			}
		}

		/// <summary>
		/// Places the sprites directly at the Idle pose so the first frames do not ease in from the
		/// origin, then picks a random expression other than Idle.
		/// </summary>
		private void InitExpression()
		{
			leftEye.Position = GetPosition(-30, 0);
			leftEye.Size = GetSize(38);
			leftEye.Rotation = GetRotation(0);
			rightEye.Position = GetPosition(30, 0);
			rightEye.Size = GetSize(38);
			rightEye.Rotation = GetRotation(0);
			leftEyeball.Position = GetPosition(-30, 7);
			leftEyeball.Size = GetSize(10);
			leftEye.Rotation = GetRotation(0);
			rightEyeball.Position = GetPosition(30, 7);
			rightEyeball.Size = GetSize(10);
			rightEyeball.Rotation = GetRotation(0);
			mouth.Position = GetPosition(0, 83);
			mouth.Size = GetSize(30, 10);
			mouth.Rotation = GetRotation(0);

			// Only index 0 matters to the order: it is the starting entry that ChangeExpression
			// then moves away from.
			Expressions = new Action[] { Idle, Surprise, Confused, Eat, Orz, Cute, LookDown, Pride, BigMouth };
			CurrentExpression = Expressions[0];
			ChangeExpression();
		}

		/// <summary>
		/// These targets match the pose set directly in InitExpression.
		/// </summary>
		private void Idle()
		{
			leftEyePosition = GetPosition(-30, 0);
			leftEyeSize = GetSize(38);
			leftEyeRotation = GetRotation(0);
			rightEyePosition = GetPosition(30, 0);
			rightEyeSize = GetSize(38);
			rightEyeRotation = GetRotation(0);
			leftEyeballPosition = GetPosition(-30, 7);
			leftEyeballSize = GetSize(10);
			leftEyeRotation = GetRotation(0);
			rightEyeballPosition = GetPosition(30, 7);
			rightEyeballSize = GetSize(10);
			rightEyeballRotation = GetRotation(0);
			mouthPosition = GetPosition(0, 83);
			mouthSize = GetSize(30, 10);
			mouthRotation = GetRotation(0);
		}

		/// <summary>
		/// The eyeball targets of 20 units are twice the Idle size.
		/// </summary>
		private void Surprise()
		{
			leftEyePosition = GetPosition(-43, -36);
			leftEyeSize = GetSize(38);
			leftEyeRotation = GetRotation(0);
			rightEyePosition = GetPosition(19, -36);
			rightEyeSize = GetSize(38);
			rightEyeRotation = GetRotation(0);
			leftEyeballPosition = GetPosition(-47, -41);
			leftEyeballSize = GetSize(20);
			leftEyeRotation = GetRotation(0);
			rightEyeballPosition = GetPosition(15, -40);
			rightEyeballSize = GetSize(20);
			rightEyeballRotation = GetRotation(0);
			mouthPosition = GetPosition(-9, 58);
			mouthSize = GetSize(30, 43);
			mouthRotation = GetRotation(268);
		}

		/// <summary>
		/// Each eye and its eyeball share one centre here, on both sides.
		/// </summary>
		private void Confused()
		{
			leftEyePosition = GetPosition(-18, 15);
			leftEyeSize = GetSize(38);
			leftEyeRotation = GetRotation(0);
			rightEyePosition = GetPosition(22, 2.6f);
			rightEyeSize = GetSize(38);
			rightEyeRotation = GetRotation(0);
			leftEyeballPosition = GetPosition(-18, 15);
			leftEyeballSize = GetSize(10);
			leftEyeRotation = GetRotation(0);
			rightEyeballPosition = GetPosition(22, 2.6f);
			rightEyeballSize = GetSize(10);
			rightEyeballRotation = GetRotation(0);
			mouthPosition = GetPosition(-5, 90);
			mouthSize = GetSize(30, 10);
			mouthRotation = GetRotation(-2);
		}

		/// <summary>
		/// The mouth target is 7 by 21 units, turned 121.7 degrees; mirroring turns that to 58.3
		/// degrees.
		/// </summary>
		private void Orz()
		{
			leftEyePosition = GetPosition(-52, -7);
			leftEyeSize = GetSize(38);
			leftEyeRotation = GetRotation(0);
			rightEyePosition = GetPosition(1.7f, -11.5f);
			rightEyeSize = GetSize(38);
			rightEyeRotation = GetRotation(0);
			leftEyeballPosition = GetPosition(-46.5f, -18);
			leftEyeballSize = GetSize(10);
			leftEyeRotation = GetRotation(0);
			rightEyeballPosition = GetPosition(-6, -21);
			rightEyeballSize = GetSize(10);
			rightEyeballRotation = GetRotation(0);
			mouthPosition = GetPosition(-13, 84);
			mouthSize = GetSize(7, 21);
			mouthRotation = GetRotation(121.7f);
		}

		/// <summary>
		/// With radius 50 and Scale 1, the mouth target is 48 by 66 world units against a body 100
		/// across.
		/// </summary>
		private void Eat()
		{
			leftEyePosition = GetPosition(-57, -31);
			leftEyeSize = GetSize(38);
			leftEyeRotation = GetRotation(0);
			rightEyePosition = GetPosition(1, -77);
			rightEyeSize = GetSize(38);
			rightEyeRotation = GetRotation(0);
			leftEyeballPosition = GetPosition(-57.4f, -31);
			leftEyeballSize = GetSize(10);
			leftEyeRotation = GetRotation(0);
			rightEyeballPosition = GetPosition(1, -77);
			rightEyeballSize = GetSize(10);
			rightEyeballRotation = GetRotation(0);
			mouthPosition = GetPosition(23, 29);
			mouthSize = GetSize(96, 132);
			mouthRotation = GetRotation(65);
		}

		/// <summary>
		/// The eye targets are 45 units here, against 38 in Idle.
		/// </summary>
		private void Cute()
		{
			leftEyePosition = GetPosition(-40, 45);
			leftEyeSize = GetSize(45);
			leftEyeRotation = GetRotation(0);
			rightEyePosition = GetPosition(61, -1.8f);
			rightEyeSize = GetSize(45);
			rightEyeRotation = GetRotation(0);
			leftEyeballPosition = GetPosition(-33, 41);
			leftEyeballSize = GetSize(18);
			leftEyeRotation = GetRotation(0);
			rightEyeballPosition = GetPosition(58, -1);
			rightEyeballSize = GetSize(18);
			rightEyeballRotation = GetRotation(0);
			mouthPosition = GetPosition(32, 72);
			mouthSize = GetSize(30, 14);
			mouthRotation = GetRotation(145.7f);
		}

		/// <summary>
		/// The eye and eyeball targets are symmetric about the centre line, so mirroring changes
		/// only the mouth angle, from 92 to 88 degrees.
		/// </summary>
		private void LookDown()
		{
			leftEyePosition = GetPosition(-50, 12);
			leftEyeSize = GetSize(53);
			leftEyeRotation = GetRotation(0);
			rightEyePosition = GetPosition(50, 12);
			rightEyeSize = GetSize(53);
			rightEyeRotation = GetRotation(0);
			leftEyeballPosition = GetPosition(-53, 28);
			leftEyeballSize = GetSize(20);
			leftEyeRotation = GetRotation(0);
			rightEyeballPosition = GetPosition(53, 28);
			rightEyeballSize = GetSize(20);
			rightEyeballRotation = GetRotation(0);
			mouthPosition = GetPosition(0, 90);
			mouthSize = GetSize(4, 43);
			mouthRotation = GetRotation(92);
		}

		/// <summary>
		/// The eye targets are 58 units, the largest of any expression.
		/// </summary>
		private void Pride()
		{
			leftEyePosition = GetPosition(-53, -28);
			leftEyeSize = GetSize(58);
			leftEyeRotation = GetRotation(0);
			rightEyePosition = GetPosition(23, -33);
			rightEyeSize = GetSize(58);
			rightEyeRotation = GetRotation(0);
			leftEyeballPosition = GetPosition(-52, -14);
			leftEyeballSize = GetSize(20);
			leftEyeRotation = GetRotation(0);
			rightEyeballPosition = GetPosition(25, -20);
			rightEyeballSize = GetSize(20);
			rightEyeballRotation = GetRotation(0);
			mouthPosition = GetPosition(-7, 40);
			mouthSize = GetSize(4, 43);
			mouthRotation = GetRotation(110);
		}

		/// <summary>
		/// With radius 50 and Scale 1, the mouth target is 43 by 66.5 world units.
		/// </summary>
		private void BigMouth()
		{
			leftEyePosition = GetPosition(-45, -40);
			leftEyeSize = GetSize(50);
			leftEyeRotation = GetRotation(0);
			rightEyePosition = GetPosition(52, -47);
			rightEyeSize = GetSize(50);
			rightEyeRotation = GetRotation(0);
			leftEyeballPosition = GetPosition(-37, -47);
			leftEyeballSize = GetSize(12);
			leftEyeRotation = GetRotation(0);
			rightEyeballPosition = GetPosition(61, -54);
			rightEyeballSize = GetSize(12);
			rightEyeballRotation = GetRotation(0);
			mouthPosition = GetPosition(9, 43);
			mouthSize = GetSize(86, 133);
			mouthRotation = GetRotation(99);
		}
	}
}
