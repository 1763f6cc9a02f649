// Stands in for the phone's touch screen. MonoGame DesktopGL keeps TouchPanel's mouse options
// (EnableMouseTouchPoint, EnableMouseGestures) but never feeds it the mouse, so this component
// hands the left button on to TouchPanel as a touch, and those options decide what it makes.

using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Android.Views
{
    public class TouchScreen : GameComponent
    {
        /// <summary>
        /// TouchPanel.AddEvent(id, state, position, isMouse), internal to MonoGame.
        /// </summary>
        private static readonly MethodInfo addEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static,
            null, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);

        private bool pressed;
        private Point position;

        public TouchScreen(Game game)
            : base(game)
        {
            // Touches arrive before anything that reads gestures updates.
            UpdateOrder = -1;
        }

        public override void Update(GameTime gameTime)
        {
            Touch(Mouse.GetState());
        }

        /// <summary>
        /// Hands one frame's left button on: the press, the release, and between them a move only
        /// when the pointer has moved, as a finger on a touch screen reports it.
        /// </summary>
        public void Touch(MouseState mouse)
        {
            bool down = mouse.LeftButton == ButtonState.Pressed;
            if (down ? !pressed || mouse.Position != position : pressed)
            {
                TouchLocationState state = !down ? TouchLocationState.Released : pressed ? TouchLocationState.Moved : TouchLocationState.Pressed;
                addEvent.Invoke(null, new object[] { 0, state, new Vector2(mouse.X, mouse.Y), true });
            }
            pressed = down;
            position = mouse.Position;
        }
    }
}
