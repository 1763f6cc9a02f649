/*
 * Models a hanging rope as a chain of small circular physics bodies and draws it as a smooth
 * textured strip. The constructor builds the chain from Start to End. Attach and Detach join or
 * release a body at the far end. Draw reads the body positions on each alpha-blend pass to rebuild
 * a curve. Time since detaching is counted only inside Draw, so AttachedBody stays set for about
 * two seconds after Detach before it is cleared.
 */
using System;
using System.Collections.Generic;
using Nine;
using Nine.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics.Factories;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Controllers;
using FarseerPhysics.Dynamics.Contacts;

namespace Bubbles
{
	public class Rope : IGameObject
	{
		public const float AttachDistance = 0.025f;
		/// <summary>
		/// Target spacing of physics bodies; for example, a 5-unit rope gets 4 segments of 1.25.
		/// </summary>
		public const float PhysicalSegmentLength = 1.25f;
		/// <summary>
		/// Target spacing of drawn points; a 5-unit rope gives 20 visual segments, which is 21
		/// strip points.
		/// </summary>
		public const float VisualSegmentLength = 0.25f;
		public const float JointRadius = 0.125f;
		public const float AnchorSize = 0.25f;

		public Texture2D Texture;
		public Level Level;

		public Vector2 Start;
		public Vector2 End;
		public Body StartBody;
		public Body EndBody;
		public Body AttachedBody;

		public float Thickness;

		public int MaxBubbleWeight;

		/// <summary>
		/// Chain bodies in order, static start body first; Draw maps index x to path control point
		/// x, so the list must not change size after the first Draw.
		/// </summary>
		public List<Body> BodyList;
		

		/// <summary>
		/// Null when nothing is attached, which Draw uses to run the detach timer.
		/// </summary>
		Joint endJoint;

		Path ropePath;

		List<Vector3> lineStrip;
		int visualSegmentCount;

		Texture2D anchor;

		public bool ShowEnd = true;
		public bool ShowStart = true;
		public bool SuppressDraw = false;

		public float VerticleOffset = 0;

		float detachTimer = 0;

		public Rope (Level level, Vector2 start, Vector2 end)
		{
			Level = level;
			Start = start;
			End = end;

			Texture = level.SharedContent.LoadTexture ("Textures/Rope");
			anchor = level.SharedContent.LoadTexture("Textures/Anchor");

			Thickness = 0.05f;

			BodyList = new List<Body>();

			// The static start body collides with nothing and anchors the rope at Start; it is
			// both StartBody and EndBody until segments are appended.
			Fixture fixture = FixtureFactory.CreateCircle (Level.World, JointRadius, 1);
			fixture.Body.BodyType = BodyType.Static;
			fixture.Body.Position = start;
			fixture.CollidesWith = CollisionCategory.None;

			BodyList.Add(StartBody = EndBody = fixture.Body);

			Vector2 diff = Vector2.Subtract(start, end);
			float length = diff.Length();

			// Rounding spans the exact length with segments near PhysicalSegmentLength: a 4-unit
			// rope gives Round(3.2)=3 segments of about 1.333.
			int numSegments = (int)Math.Round(length / PhysicalSegmentLength);
			float segmentLength = length / numSegments;
			visualSegmentCount = (int)Math.Round(length / VisualSegmentLength);

			for (int x=0;x<numSegments;x++)
			{
				fixture = FixtureFactory.CreateCircle (Level.World, JointRadius, 1);
				fixture.Body.LinearDamping = 0.5f;
				fixture.Body.BodyType = BodyType.Dynamic;
				// Body x sits at fraction (x+1)/numSegments, so the last body lands exactly on
				// end.
				fixture.Body.Position = Vector2.Lerp (start, end, (float)(x + 1) / numSegments);
				fixture.CollidesWith = CollisionCategory.None;

				// Each new body is joined to the previous EndBody before EndBody advances to it.
				Level.World.AddJoint (new DistanceJoint (EndBody, fixture.Body, Vector2.Zero, Vector2.Zero) { Length = segmentLength });
				BodyList.Add(EndBody = fixture.Body);
			}

			// Only the last body collides with other objects (every listed category, not Cat2),
			// and its fixture carries this rope as user data.
			EndBody.FixtureList[0].UserData = this;
			EndBody.FixtureList[0].CollidesWith = CollisionCategory.Cat1
												| CollisionCategory.Cat3
												| CollisionCategory.Cat4
												| CollisionCategory.Cat5
												| CollisionCategory.Cat6
												| CollisionCategory.Cat7
												| CollisionCategory.Cat8
												| CollisionCategory.Cat9
												| CollisionCategory.Cat10
												| CollisionCategory.Cat11
												| CollisionCategory.Cat12
												| CollisionCategory.Cat13
												| CollisionCategory.Cat14
												| CollisionCategory.Cat15
												| CollisionCategory.Cat16
												| CollisionCategory.Cat17
												| CollisionCategory.Cat18
												| CollisionCategory.Cat19
												| CollisionCategory.Cat20
												| CollisionCategory.Cat21
												| CollisionCategory.Cat22
												| CollisionCategory.Cat23
												| CollisionCategory.Cat24
												| CollisionCategory.Cat25
												| CollisionCategory.Cat26
												| CollisionCategory.Cat27
												| CollisionCategory.Cat28
												| CollisionCategory.Cat29
												| CollisionCategory.Cat30
												| CollisionCategory.Cat31;
		}

		public void Attach (Body body, float radius)
		{
			if (body == null)
				throw new ArgumentNullException ();

			// Dropping the previous joint keeps at most one end joint.
			if (endJoint != null)
				Level.World.RemoveJoint (endJoint);

			AttachedBody = body;

			// For example, radius 0.5 gives 0.025 + 0.5 + 0.125 = 0.65.
			float attachDistance = AttachDistance + radius + JointRadius;
			// Placement uses the stored Start and End points, not current body positions.
			body.Position = End + Vector2.Normalize(End - Start) * attachDistance;
			Level.World.AddJoint (endJoint = new DistanceJoint (EndBody, body, Vector2.Zero, Vector2.Zero) { Length = attachDistance });
		}

		public void Detach ()
		{
			if (endJoint != null)
			{
				detachTimer = 0;
				Level.DestroyJoint (endJoint);
				endJoint = null;
			}
		}

		public void Update(GameTime gameTime)
		{

		}

		public void Draw(GameTime gameTime, GraphicsContext context)
		{
			if (SuppressDraw)
				return;

			if (context.Pass != GraphicsPass.AlphaBlend)
				return;

			// The timer advances only on alpha-blend Draw calls.
			if (endJoint == null)
			{
				detachTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

				if (detachTimer > 2f)
					AttachedBody = null;
			}

			// The path is created once with one control point per body; later frames overwrite
			// those points in place.
			if (ropePath == null)
			{
				ropePath = new Path();

				for(int x=0;x<BodyList.Count;x++)
					ropePath.Add(BodyList[x].Position);
			}
			else
			{
				for(int x=0;x<BodyList.Count;x++)
					ropePath.ControlPoints[x] = BodyList[x].Position;
			}

			// Points are sampled at visualSegmentCount+1 even parameters from 0 to 1, shifted by
			// VerticleOffset in Y, at z=0.
			if (lineStrip == null)
			{
				lineStrip = new List<Vector3>();
				for(int x=0;x<=visualSegmentCount;x++)
					lineStrip.Add(new Vector3(ropePath.GetPosition((float)x / visualSegmentCount) +
												 Vector2.UnitY * VerticleOffset,0f));
			}
			else
			{
				for(int x=0;x<=visualSegmentCount;x++)
					lineStrip[x] = new Vector3(ropePath.GetPosition((float)x / visualSegmentCount) +
													 Vector2.UnitY * VerticleOffset,0f);
			}

			// The ribbon has width Thickness; anchor billboards mark its last and first points
			// when enabled.
			context.PrimitiveBatch.DrawConstrainedBillboard (Texture, lineStrip, Thickness, null, null, Color.White);
			if (ShowEnd)
				context.PrimitiveBatch.DrawBillboard (anchor, lineStrip[lineStrip.Count-1], AnchorSize, Color.White);
			if (ShowStart)
				context.PrimitiveBatch.DrawBillboard (anchor, lineStrip[0], AnchorSize, Color.White);
		}
	}
}
