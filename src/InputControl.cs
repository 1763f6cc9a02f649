/*
 * Turns player input into level actions each frame. Touch pinches and double taps zoom, taps go to
 * the level, device tilt pushes the focused bubble, and the arrow keys step the selection. A left
 * press near a sleeping bubble selects it and starts a jump; moving reshapes a clamped strength
 * vector that Draw shows as an arrow, and release launches the bubble and hands it to the camera.
 * A press that hits no bubble pans the camera instead, and in debug mode presses drag dynamic
 * bodies with a mouse joint.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

using Nine;

using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics.Handlers;
#endregion

namespace Bubbles
{
    public class InputControl
    {
        #region Constants

        /// <summary>
        /// Pan multiplier: camera displacement equals screen-pixel drag divided by zoom, times 1.5.
        /// </summary>
        const float Drag = 0.0150f * 100;
        const float IndicatorLengthScaler = 1.25f;
        const float StrengthScaler = 2.26768f;
        const float IndicatorMaxStrength = 5f;
        const float IndicatorArrowThickness = 1f;
        const float IndicatorBodyThickness = 0.25f;
        const float IndicatorBodySeperation = 0.25f;
        const float IndicatorBodyLength = 1.0f;
        /// <summary>
        /// Smallest allowed aim elevation above horizontal: π/100 radians, about 1.8 degrees.
        /// </summary>
        const float IndicatorMinRoll = MathHelper.PiOver2 / 50;

        /// <summary>
        /// Extra pick distance added to a bubble's radius when choosing it with the mouse.
        /// </summary>
        const float MinPickRadius = 2.5f;
        const float HoldTime = 1.0f;

        #endregion

        public Level Level;
        public Nine.Input Input;

        public bool ControlEnabled = true;
        public bool DebugEnabled = false;
        public Color IndicatorColor = Color.White;

        /// <summary>
        /// Pan anchors: the screen position at the press and the camera position at that moment;
        /// moves are measured from these.
        /// </summary>
        private Vector2 startMouse = Vector2.Zero;
        private Vector2 startPosition = Vector2.Zero;

        /// <summary>
        /// True when the last left press hit a bubble (or, in debug, a body); it decides whether
        /// moves and release aim or pan.
        /// </summary>
        bool selecting;

        FixedMouseJoint fixedMouseJoint;

        bool navigatingLastFrame;

        Vector2 shootingDirection;

        Sprite selector;

        Sprite indicatorSolid;
        Texture2D indicatorBody;
        Texture2D indicatorArrow;

        /// <summary>
        /// Aim vector from the selected bubble in world units, kept inside the allowed angle and at
        /// most IndicatorMaxStrength long.
        /// </summary>
        Vector2 strengthIndicator;
        float dragTimer = 0;

        public InputControl(Level level)
        {
            this.Level = level;
            indicatorArrow = level.SharedContent.LoadTexture("Textures/IndicatorArrow");
            indicatorBody = level.SharedContent.LoadTexture("Textures/IndicatorBody");

            selector = new Sprite(Level.SharedContent.LoadTexture("Textures/Selection"));

            Input = new Nine.Input();
            Input.KeyDown += Input_KeyDown;
            Input.KeyUp += Input_KeyUp;
            Input.MouseDown += input_MouseDown;
            Input.MouseMove += input_MouseMove;
            Input.MouseUp += input_MouseUp;
            Input.MouseWheel += Input_MouseWheel;

            // Only these three gesture types are handled in UpdateTouchInput.
            TouchPanel.EnabledGestures = GestureType.Pinch | GestureType.Tap | GestureType.DoubleTap;
        }

        public void Update(GameTime gameTime)
        {
            // With input disabled, the whole update is skipped, including touch and tilt.
            if (!Input.Enabled)
                return;

            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (ControlEnabled)
            {
                UpdateTouchInput();
            }

            UpdateGamePadInput(elapsedTime);

            dragTimer += elapsedTime;

            Bubble bubble = Level.FocusedObject as Bubble;
            if (bubble != null && ControlEnabled && Level.State == LevelState.Playing)
            {
                Vector2 force = new Vector2();
                // The tilt force is the device's Y acceleration clamped to [-1, 1], negated and
                // multiplied by 5, so it is at most 5 units sideways; its sign is flipped for the
                // two orientations tested below.
                force.X = -MathHelper.Clamp(Accelerometer.GetState().Acceleration.Y, -1, 1);
                force.X *= 5;
                if (((Level.Game.Window.CurrentOrientation == DisplayOrientation.LandscapeLeft) || (Level.Game.Window.CurrentOrientation == DisplayOrientation.Portrait)))
                    force.X *= -1;
                // Force is applied while horizontal speed is under 4, or when it opposes the
                // motion or there is no motion (product ≤ 0). Tilt can therefore always brake but
                // cannot push past 4: with vx = 5, a force of +3 is skipped and a force of -3 is
                // applied.
                if (Math.Abs(bubble.Body.LinearVelocity.X) < 4 || (force.X * bubble.Body.LinearVelocity.X <= 0))
                    bubble.Body.ApplyForce(force);
            }
        }

        void UpdateGamePadInput(float elapsedTime)
        {
        }

        void UpdateTouchInput()
        {
            // Each call handles at most one pinch, tap or double tap and then returns, leaving
            // later gestures queued for the next frame.
            while (TouchPanel.IsGestureAvailable)
            {
                GestureSample gesture = TouchPanel.ReadGesture();
                switch (gesture.GestureType)
                {
                    case GestureType.Pinch:
                        // p2 and p4 are the touch points one step earlier, so delta is positive
                        // when the fingers spread apart.
                        Vector2 p1 = gesture.Position;
                        Vector2 p2 = gesture.Position - gesture.Delta;
                        Vector2 p3 = gesture.Position2;
                        Vector2 p4 = gesture.Position2 - gesture.Delta2;

                        float d1 = Vector2.Distance(p1, p3);
                        float d2 = Vector2.Distance(p2, p4);

                        float delta = d1 - d2;

                        // Convert to normalized zoom
                        float zoom = NormalizeZoom(Level.Camera.Zoom);
                        float maxZoom = NormalizeZoom(Level.Camera.MaxZoom);
                        float minZoom = NormalizeZoom(Level.Camera.MinZoom);

                        // The zoom range is linear in normalized space. With MinZoom 0.5 and
                        // MaxZoom 2 it spans -1 to 1, so a 10-pixel spread at sensitivity 1 adds
                        // 10 × 2 × 0.01 = 0.2.
                        zoom += delta * (maxZoom - minZoom) * 0.01f * Level.Camera.Sensitivity;
                        zoom = MathHelper.Clamp(zoom, minZoom, maxZoom);
                        Level.ZoomTo(DenormalizeZoom(zoom));

                        return;

                    case GestureType.DoubleTap:
                        // Compares against the midpoint of the raw zoom limits and jumps to the
                        // opposite end.
                        if (Level.Camera.Zoom > (Level.Camera.MinZoom + Level.Camera.MaxZoom) * 0.5f)
                            Level.ZoomTo(Level.Camera.MinZoom);
                        else
                            Level.ZoomTo(Level.Camera.MaxZoom);
                        return;

                    case GestureType.Tap:
                        Level.Tap(gesture.Position);
                        return;
                }
            }
        }

        public void Draw(GameTime gameTime, GraphicsContext context)
        {
            // Debug mode is switched off on every draw, so enabling it lasts only until the next
            // frame is drawn.
            DebugEnabled = false;

            var shadowOffset = new Vector3(0.05f, 0.05f, 0f);

            if (Level.SelectedObject != null && Level.SelectedObject.CanJump)
            {
                // The selector grows with the bubble's radius relative to its base radius and
                // spins at 5 radians per second.
                selector.Scale = Vector2.One * Level.SelectedObject.Radius / Level.SelectedObject.BaseRadius;
                selector.Size = Vector2.One * 120 * GameSettings.WorldScale;
                selector.Rotation = (float)gameTime.TotalGameTime.TotalSeconds * 5;
                selector.Position = Level.SelectedObject.Position;
                // Gray copy offset by shadowOffset, drawn first as a drop shadow under the
                // white one.
                selector.Position += new Vector2(shadowOffset.X, shadowOffset.Y);
                selector.Color = Color.Gray;
                selector.Draw(context);
                selector.Position = Level.SelectedObject.Position;
                selector.Color = Color.White;
                selector.Draw(context);
            }

            if (Level.SelectedObject != null)
            {
                // The indicator is drawn only while the left button is held, polled directly from
                // the mouse state.
                if (Mouse.GetState().LeftButton == ButtonState.Pressed)
                {
                    Vector2 start = Level.SelectedObject.Position;
                    Vector2 end = Level.SelectedObject.Position + strengthIndicator;
                    Vector2 direction = end - start;
                    float length = direction.Length();
                    // If the vector is shorter than the arrow head, nothing is drawn and Draw ends
                    // here.
                    if (length < IndicatorArrowThickness)
                        return;

                    direction.X /= length;
                    direction.Y /= length;

                    // For example, a strength of (3, -4) has length 5 and direction (0.6, -0.8);
                    // the head covers the last unit, so the shaft length becomes 4.
                    var headStart = end - direction * IndicatorArrowThickness;

                    length = Vector2.Subtract(headStart, start).Length();

                    context.PrimitiveBatch.DrawConstrainedBillboard(indicatorArrow, shadowOffset + new Vector3(headStart, 0), shadowOffset + new Vector3(end, 0),
                                                      IndicatorArrowThickness, null, null, Color.Gray);

                    context.PrimitiveBatch.DrawConstrainedBillboard(indicatorArrow, new Vector3(headStart, 0), new Vector3(end, 0),
                                                      IndicatorArrowThickness, null, null, IndicatorColor);
                    // The shaft starts Radius + 0.25 out from the bubble centre and is drawn only
                    // if that still leaves room before the head. Each piece is drawn first in gray
                    // at shadowOffset, then in IndicatorColor.
                    if (length > Level.SelectedObject.Radius + IndicatorBodySeperation)
                    {
                        start += direction * (Level.SelectedObject.Radius + IndicatorBodySeperation);
                        Matrix transform = Matrix.CreateScale(length * IndicatorBodyLength, 1, 1);
                        context.PrimitiveBatch.DrawConstrainedBillboard(indicatorBody, shadowOffset + new Vector3(start, 0), shadowOffset + new Vector3(headStart, 0),
                                                         IndicatorBodyThickness, transform, null, Color.Gray);
                        context.PrimitiveBatch.DrawConstrainedBillboard(indicatorBody, new Vector3(start, 0), new Vector3(headStart, 0),
                                                         IndicatorBodyThickness, transform, null, IndicatorColor);
                    }
                }
            }
        }

        void Input_KeyDown(object sender, KeyboardEventArgs e)
        {
            if (e.Key == Keys.Left)
            {
                // Passes direction -1 for Left and +1 for Right to the level's search, starting
                // from the current selection.
                Level.SelectedObject = Level.FindSleepingBubbleInDirection(Level.SelectedObject, -1);
            }
            else if (e.Key == Keys.Right)
            {
                Level.SelectedObject = Level.FindSleepingBubbleInDirection(Level.SelectedObject, 1);
            }
        }

        void Input_KeyUp(object sender, KeyboardEventArgs e)
        {
        }

        void input_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != Nine.MouseButtons.Left)
                return;

            // During the intro, the first left click creates the startup bubbles and starts play,
            // and is not used for picking.
            if (Level.State == LevelState.Intro)
            {
                Level.CreateStartupBubbles(Level.LevelData);
                Level.State = LevelState.Playing;
                return;
            }

            // Bubble picking and debug dragging use world coordinates, while panning keeps the raw
            // screen position.
            Vector2 p = Level.ScreenToWorld(e.Position);

            if (DebugEnabled)
            {
                selecting = DebugMouseDown(p);
            }
            else
            {
                selecting = MouseDown(p);
            }

            if (!selecting)
            {
                // PAN
                Level.FocusedObject = null;
                startMouse.X = e.X;
                startMouse.Y = e.Y;
                startPosition.X = Level.Camera.X;
                startPosition.Y = Level.Camera.Y;
            }

            // Reset camera speed
            Level.CameraSpeed = Level.MaxCameraSpeed;
        }

        void input_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != Nine.MouseButtons.Left)
                return;

            if (selecting)
            {
                if (DebugEnabled)
                {
                    DebugMouseMove(Level.ScreenToWorld(e.Position));
                }
                else
                {
                    MouseMove(Level.ScreenToWorld(e.Position));
                }
            }

            if (!selecting)
            {
                // Dragging 100 pixels right at zoom 2 puts the camera 100 / 2 × 1.5 = 75 units
                // left of where the pan began.
                Level.FlyTo(new Vector2(startPosition.X - ((e.X - startMouse.X) / Level.Camera.Zoom) * Drag, startPosition.Y - ((e.Y - startMouse.Y) / Level.Camera.Zoom) * Drag));
            }
        }

        void input_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != Nine.MouseButtons.Left)
                return;

            if (selecting)
            {
                if (DebugEnabled)
                {
                    DebugMouseUp();
                }
                else
                {
                    MouseUp();
                }
            }
        }

        void Input_MouseWheel(object sender, MouseEventArgs e)
        {
            // Convert to normalized zoom
            float zoom = NormalizeZoom(Level.Camera.Zoom);
            float maxZoom = NormalizeZoom(Level.Camera.MaxZoom);
            float minZoom = NormalizeZoom(Level.Camera.MinZoom);

            // Uses the same normalized step as pinch, with wheel units scaled by 0.0001: a wheel
            // delta of 120 over a normalized range of 2 at sensitivity 1 adds 0.024.
            zoom += e.WheelDelta * (maxZoom - minZoom) * 0.0001f * Level.Camera.Sensitivity;
            zoom = MathHelper.Clamp(zoom, minZoom, maxZoom);
            Level.ZoomTo(DenormalizeZoom(zoom));
        }

        /// <summary>
        /// Maps zoom onto a scale where zooming in and out by the same factor is symmetric: 2
        /// becomes 1, 0.5 becomes -1, and 1 becomes 0 in either branch. Zoom must be positive.
        /// </summary>
        float NormalizeZoom(float zoom)
        {
            if (zoom >= 1)
                return zoom - 1;
            else
                return 1 - 1 / zoom;
        }

        /// <summary>
        /// Inverse of NormalizeZoom: 1 returns 2, and -1 returns 1 / 2 = 0.5.
        /// </summary>
        float DenormalizeZoom(float zoom)
        {
            if (zoom >= 0)
                return 1 + zoom;
            else
                return 1f / (1 - zoom);
        }

        Fixture QueryFixture(Vector2 p)
        {
            // With control disabled nothing can be picked, so debug presses fall through to
            // panning.
            if (!ControlEnabled)
                return null;

            AABB aabb;
            // QueryAABB reports only fixtures whose bounds overlap this tiny box around the point;
            // TestPoint then checks the exact shape.
            Vector2 d = new Vector2(0.00001f, 0.00001f);
            aabb.LowerBound = p - d;
            aabb.UpperBound = p + d;

            Fixture savedFixture = null;
            Level.World.QueryAABB(fixture =>
            {
                Body body = fixture.Body;

                // Only dynamic bodies can be grabbed, and the first one containing the point is
                // returned.
                if (body.BodyType == BodyType.Dynamic)
                {
                    bool inside = fixture.TestPoint(ref p);
                    if (inside)
                    {
                        savedFixture = fixture;

                        // We are done, terminate the query.
                        return false;
                    }
                }

                // Continue the query.
                return true;
            }, ref aabb);

            return savedFixture;
        }

        #region Debug Mode Control

        // MOUSE JOINT
        //  Attempts to drag the selected object around
        bool DebugMouseDown(Vector2 p)
        {
            // Keep the current drag (if any).
            if (fixedMouseJoint != null)
            {
                // A press while a joint still exists keeps dragging the same body.
                return true;
            }

            Fixture fixture = QueryFixture(p);
            if (fixture != null)
            {
                Body body = fixture.Body;

                // Create the mouse joint with our defined values
                fixedMouseJoint = new FixedMouseJoint(body, p);

                // Pull strength scales with mass, giving a limit of 1000 per unit of mass.
                fixedMouseJoint.MaxForce = 1000.0f * body.Mass;
                Level.World.AddJoint(fixedMouseJoint);

                // Wake up the body to make the joint work
                body.Awake = true;

                // Returning true marks the press as a selection, so moves go to DebugMouseMove
                // instead of panning.
                return true;
            }

            return false;
        }

        void DebugMouseUp()
        {
            // If a mouse joint has been established, destroy it
            if (fixedMouseJoint != null)
            {
                Level.World.RemoveJoint(fixedMouseJoint);
                fixedMouseJoint = null;
            }
        }

        void DebugMouseMove(Vector2 p)
        {
            if (fixedMouseJoint != null)
            {
                // Update the mouse joints position upon movement
                fixedMouseJoint.Target = p;
            }
        }

        #endregion

        #region Normal Mode Control

        bool MouseDown(Vector2 p)
        {
            // Any earlier selection is dropped before picking, so a press elsewhere leaves nothing
            // selected.
            Level.SelectedObject = null;

            Bubble bubble = Level.FindNearestSleepingBubble(p);
            // Distance is compared squared against radius + 2.5, so a bubble of radius 1 is picked
            // from up to 3.5 units away. A picked bubble that cannot jump still counts as a hit,
            // so the press neither pans nor aims.
            if (bubble != null && Vector2.DistanceSquared(bubble.Position, p) < (bubble.Radius + MinPickRadius) * (bubble.Radius + MinPickRadius))
            {
                if (bubble.CanJump)
                {
                    dragTimer = 0;
                    bubble.BeginJump();
                    
                    bubble.Expression.Flash();

                    Level.SelectedObject = bubble;
                    // Builds the indicator at once from the press point, so releasing without
                    // moving still has a defined vector.
                    MouseMove(p);
                }

                return true;
            }

            return false;
        }

        void MouseUp()
        {
            if (Level.SelectedObject != null)
            {
                // If the indicator is 0.1 long or less, release only focuses the bubble and does
                // not launch it.
                if (strengthIndicator.Length() > 0.1f)
                {
                    // The launch vector is the indicator times 2.26768, so it is at most 5 ×
                    // 2.26768 ≈ 11.34 long.
                    Level.SelectedObject.EndJump(strengthIndicator * StrengthScaler);
                    Level.CameraSpeed = Level.MaxCameraSpeed;
                    Level.CameraChaseOffset = Level.Camera.Position - Level.SelectedObject.Position;
                }
                // Focus on the bubble, always move towards it
                Level.FocusedObject = Level.SelectedObject;
                Level.SelectedObject = null;
            }
        }

        // Given a position, projects the strength indicator in that direction
        void MouseMove(Vector2 p)
        {
            if (Level.SelectedObject != null)
            {
                // construct an indicator going towards the mouse position
                UpdateStrengthIndicator(p - Level.SelectedObject.Position);
            }
        }

        
        void UpdateStrengthIndicator(Vector2 v)
        {
            strengthIndicator = v;
            float length = strengthIndicator.Length();
            // The angle is taken with Y negated, so negative Y counts as up: (1, -1) gives +45
            // degrees.
            float roll = (float)Math.Atan2(-strengthIndicator.Y, strengthIndicator.X);
            // Make sure we don't aim too low
            if (roll < IndicatorMinRoll && roll >= -MathHelper.PiOver2)
            {

                // Aims from straight down up to just above horizontal on the right snap to the
                // minimum elevation, keeping their length; for example, (6, 8) becomes about
                // (10.0, -0.31).
                roll = IndicatorMinRoll;
                strengthIndicator.X = (float)Math.Cos(roll) * length;
                strengthIndicator.Y = -(float)Math.Sin(roll) * length;
            }
            else if (roll > MathHelper.Pi - IndicatorMinRoll || roll < -MathHelper.PiOver2)
            {
                // Aims past straight down on the left, or flatter than the minimum on the left
                // side, snap to the mirrored angle π - IndicatorMinRoll.
                roll = MathHelper.Pi - IndicatorMinRoll;
                strengthIndicator.X = (float)Math.Cos(roll) * length;
                strengthIndicator.Y = -(float)Math.Sin(roll) * length;
            }
            // Scale it just so we have a limited range
            if (length > IndicatorMaxStrength && length > 0)
            {
                // Longer vectors are scaled to length 5 with the same direction, so (10.0, -0.31)
                // becomes about (5.0, -0.16); a zero vector stays zero.
                strengthIndicator = strengthIndicator * IndicatorMaxStrength / length;
            }
        }
        #endregion
    }
}
