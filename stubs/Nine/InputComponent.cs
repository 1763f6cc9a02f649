// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Nine
{
    /// <summary>
    /// Compares MonoGame's mouse and keyboard state with the last update's and raises the changes
    /// on every live Input: keys, then left button down, pointer move, button up, wheel. Inputs
    /// are held through weak references only, so a dropped owner's Input stops hearing input
    /// once collected; Inputs created during an update hear from the next one.
    /// </summary>
    public class InputComponent : GameComponent
    {
        private static readonly List<WeakReference<Input>> inputs = new List<WeakReference<Input>>();

        private bool started;
        private MouseState lastMouse;
        private KeyboardState lastKeyboard;

        /// <summary>Creates the component; add it to the game's Components.</summary>
        public InputComponent()
            : base(null)
        {
        }

        internal static void Register(Input input)
        {
            lock (inputs)
            {
                // Dead references are dropped here too, for games that never update input.
                if (inputs.Count >= 64 && inputs.Count % 64 == 0)
                {
                    inputs.RemoveAll(reference => !reference.TryGetTarget(out _));
                }

                inputs.Add(new WeakReference<Input>(input));
            }
        }

        /// <summary>Raises this frame's changes; the first update only records the state.</summary>
        public override void Update(GameTime gameTime)
        {
            var mouse = Mouse.GetState();
            var keyboard = Keyboard.GetState();
            var last = lastMouse;
            var lastKeys = lastKeyboard;
            lastMouse = mouse;
            lastKeyboard = keyboard;
            if (!started)
            {
                started = true;
                return;
            }

            Input[] targets;
            lock (inputs)
            {
                inputs.RemoveAll(reference => !reference.TryGetTarget(out _));
                targets = inputs.Select(reference => { reference.TryGetTarget(out var input); return input; }).Where(input => input != null).ToArray();
            }

            foreach (var key in keyboard.GetPressedKeys().Where(lastKeys.IsKeyUp))
            {
                Raise(targets, input => input.RaiseKey(true, new KeyboardEventArgs(key)));
            }

            foreach (var key in lastKeys.GetPressedKeys().Where(keyboard.IsKeyUp))
            {
                Raise(targets, input => input.RaiseKey(false, new KeyboardEventArgs(key)));
            }

            var held = mouse.LeftButton == ButtonState.Pressed;
            var wasHeld = last.LeftButton == ButtonState.Pressed;
            var button = held ? MouseButtons.Left : MouseButtons.None;

            // Down comes before the move, so a drag starts where the press landed.
            if (held && !wasHeld)
            {
                Raise(targets, MouseEventKind.Down, new MouseEventArgs(MouseButtons.Left, mouse.X, mouse.Y, 0));
            }

            // A move in the frame that lets go was made while the button was held.
            if (mouse.X != last.X || mouse.Y != last.Y)
            {
                Raise(targets, MouseEventKind.Move, new MouseEventArgs(held || wasHeld ? MouseButtons.Left : MouseButtons.None, mouse.X, mouse.Y, 0));
            }

            if (!held && wasHeld)
            {
                Raise(targets, MouseEventKind.Up, new MouseEventArgs(MouseButtons.Left, mouse.X, mouse.Y, 0));
            }

            if (mouse.ScrollWheelValue != last.ScrollWheelValue)
            {
                Raise(targets, MouseEventKind.Wheel, new MouseEventArgs(button, mouse.X, mouse.Y, mouse.ScrollWheelValue - last.ScrollWheelValue));
            }
        }

        private static void Raise(Input[] targets, MouseEventKind kind, MouseEventArgs e)
        {
            Raise(targets, input => input.RaiseMouse(kind, e));
        }

        private static void Raise(Input[] targets, Action<Input> raise)
        {
            foreach (var input in targets)
            {
                raise(input);
            }
        }
    }
}
