// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Nine
{
    /// <summary>
    /// Raises keyboard and mouse events to one owner (a level, a menu, a camera) while Enabled.
    /// Each instance registers with InputComponent, which feeds it every frame but holds it only
    /// weakly: once its owner is dropped and collected it hears nothing more.
    /// </summary>
    public class Input
    {
        /// <summary>Creates an enabled input and registers it with InputComponent.</summary>
        public Input()
        {
            Enabled = true;
            InputComponent.Register(this);
        }

        /// <summary>Gets or sets whether events are raised; a disabled input misses them.</summary>
        public bool Enabled { get; set; }

        /// <summary>Raised once for each key that went down this frame.</summary>
        public event EventHandler<KeyboardEventArgs> KeyDown;

        /// <summary>Raised once for each key that went up this frame.</summary>
        public event EventHandler<KeyboardEventArgs> KeyUp;

        /// <summary>Raised when the left button goes down.</summary>
        public event EventHandler<MouseEventArgs> MouseDown;

        /// <summary>Raised when the pointer moves; Button is Left while the left button is held.</summary>
        public event EventHandler<MouseEventArgs> MouseMove;

        /// <summary>Raised when the left button goes up.</summary>
        public event EventHandler<MouseEventArgs> MouseUp;

        /// <summary>Raised when the wheel turns; WheelDelta holds the change (120 a notch).</summary>
        public event EventHandler<MouseEventArgs> MouseWheel;

        internal void RaiseKey(bool down, KeyboardEventArgs e)
        {
            Raise(down ? KeyDown : KeyUp, e);
        }

        internal void RaiseMouse(MouseEventKind kind, MouseEventArgs e)
        {
            Raise(kind == MouseEventKind.Down ? MouseDown : kind == MouseEventKind.Move ? MouseMove : kind == MouseEventKind.Up ? MouseUp : MouseWheel, e);
        }

        private void Raise<T>(EventHandler<T> handler, T e)
        {
            if (Enabled && handler != null)
            {
                handler(this, e);
            }
        }
    }

    internal enum MouseEventKind
    {
        Down,
        Move,
        Up,
        Wheel,
    }

    /// <summary>The mouse buttons input reports.</summary>
    public enum MouseButtons
    {
        /// <summary>No button is held.</summary>
        None,

        /// <summary>The left button.</summary>
        Left,
    }

    /// <summary>A mouse event: pointer position in back buffer pixels, button and wheel change.</summary>
    public class MouseEventArgs : EventArgs
    {
        internal MouseEventArgs(MouseButtons button, int x, int y, int wheelDelta)
        {
            Button = button;
            X = x;
            Y = y;
            WheelDelta = wheelDelta;
        }

        /// <summary>Gets the button the event is about, or that is held during a move.</summary>
        public MouseButtons Button { get; private set; }

        /// <summary>Gets the pointer X in pixels.</summary>
        public int X { get; private set; }

        /// <summary>Gets the pointer Y in pixels, growing downward.</summary>
        public int Y { get; private set; }

        /// <summary>Gets the pointer position in pixels.</summary>
        public Point Position
        {
            get { return new Point(X, Y); }
        }

        /// <summary>Gets how far the wheel turned since the last frame.</summary>
        public int WheelDelta { get; private set; }
    }

    /// <summary>A keyboard event.</summary>
    public class KeyboardEventArgs : EventArgs
    {
        internal KeyboardEventArgs(Keys key)
        {
            Key = key;
        }

        /// <summary>Gets the key that went down or up.</summary>
        public Keys Key { get; private set; }
    }
}
