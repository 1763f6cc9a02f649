/*
 * Shows, hides and pulses a set of buttons by tweening their Position, Alpha and Scale through one
 * AnimationPlayer, and draws every registered button. Buttons enter through Add, which leaves them
 * disabled and transparent. ShowButton and ShowButtons enable them, append them to the shown list
 * and play entrance animations, and HideButton and HideButtons disable them and fade them out.
 * Focus lives in one field that is mirrored onto each button's Focused flag, and its index is
 * reported against the shown list. Animations advance only inside Draw, so nothing moves unless
 * Draw runs each frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Nine;
using Nine.Animations;
using Nine.Graphics;
using Nine.Graphics.ParticleEffects;

namespace Bubbles
{
    public class Menu : IGameObject
    {
        Button focusedButton;
        public event EventHandler<EventArgs> FocusChanged;

        /// <summary>
        /// Position of the focused button within the shown list, found by a linear search. It is
        /// null when nothing is focused or when the focused button is not currently shown, for
        /// example after HideButtons has cleared the list.
        /// </summary>
        public int? FocusedIndex
        {
            get
            {
                for (var i = 0; i < showedButtons.Count; i++)
                {
                    if (showedButtons[i] == focusedButton)
                        return i;
                }
                return null;
            }
        }

        public Button FocusedButton
        {
            get { return focusedButton; }
            // Clears Focused on every registered button, shown or not, before marking the new one,
            // so at most one button carries the flag. FocusChanged is not raised when focus moves
            // away from null, such as on the first assignment. It is raised when focus is set to
            // null, and also when the same button is assigned again.
            set
            {
                var lastButton = focusedButton;
                focusedButton = value;
                for (var i = 0; i < buttons.Count; i++)
                {
                    buttons[i].Focused = false;
                }

                if (focusedButton != null)
                {
                    focusedButton.Focused = true;
                }

                if (FocusChanged != null && lastButton != null)
                {
                    FocusChanged(this, EventArgs.Empty);
                }
            }
        }

        public Menu()
        {
            
        }

        /// <summary>
        /// Per-channel animation host. Each button gets its own channel keyed on the button, and
        /// the tap pulse uses a channel keyed on the menu.
        /// </summary>
        Input input = new Input();
        List<Button> showedButtons = new List<Button>();
        List<Button> buttons = new List<Button>();
        AnimationPlayer animations = new AnimationPlayer();
        /// <summary>
        /// Base length in seconds of show and hide tweens; the scale bounces split it into two
        /// halves of 0.25s each.
        /// </summary>
        float duration = 0.5f;

        /// <summary>
        /// Registers a button for drawing only; it stays disabled and at Alpha 0 until a Show call
        /// enables and fades it in.
        /// </summary>
        public void Add(Button button)
        {
            button.Enabled = false;
            button.Alpha = 0;
            this.buttons.Add(button);
        }

        // The button whose tap pulse is running, and the scale it had before the pulse.
        Button pulsedButton;
        Vector2 pulsedScale;

        /// <summary>
        /// Tap pulse: shrinks to 0.6 over 0.1s, then returns over 0.1s to the scale the button had
        /// before. The animation is keyed on the menu itself, so every click shares one channel; a
        /// click during a pulse first gives the pulsed button its scale back.
        /// </summary>
        public void Click(Button button)
        {
            var time = 0.2f;
            // Forces full opacity so the pulse is visible even if the button was mid-fade.
            button.Alpha = 1;
            if (pulsedButton != null)
            {
                pulsedButton.Scale = pulsedScale;
            }
            pulsedButton = button;
            // Captured before the tween starts, so a later click can restore it. The second
            // tween's target also reads Scale at this moment.
            pulsedScale = button.Scale;
            var ch = animations[this];

            var pulse = new SequentialAnimation(
                new TweenAnimation<Vector2>
                {
                    Target = button,
                    TargetProperty = "Scale",
                    Duration = TimeSpan.FromSeconds(time * 0.5f),
                    Curve = Nine.Curves.Sin,
                    To = Vector2.One * 0.6f,
                },
                new TweenAnimation<Vector2>
                {
                    Target = button,
                    TargetProperty = "Scale",
                    Duration = TimeSpan.FromSeconds(time * 0.5f),
                    Curve = Nine.Curves.Sin,
                    To = button.Scale,
                }
            );
            // Clearing the record on completion stops a later click from resetting the scale of a
            // button that is no longer pulsing.
            pulse.Completed += (o, e) => pulsedButton = null;
            ch.Play(pulse);
        }

        /// <summary>
        /// Single-button entrance. Index is fixed at 0, and the button is enabled at once even
        /// while its delay runs. After the delay, Position, Alpha and Scale tween together: Alpha
        /// rises to 1 over 0.5s while Scale goes from 0 to 1 in 0.25s and then to the requested
        /// scale in 0.25s.
        /// </summary>
        public void ShowButton(float delay, float sepration, float x, float y, float scale, Button b)
        {
            b.Enabled = true;
            b.Index = 0;

            showedButtons.Add(b);

            var ch = animations[b];
            // With From fixed and a zero By offset, the Position tween holds the button at the
            // computed point rather than moving it.
            ch.Play(new SequentialAnimation(
                new DelayAnimation(delay),
                new LayeredAnimation(
                    new TweenAnimation<Vector2>
                    {
                        Target = b,
                        TargetProperty = "Position",
                        Duration = TimeSpan.FromSeconds(duration),
                        Curve = Nine.Curves.Exponential,
                        From = new Vector2(x - sepration * 0 * 0.5f, y),
                        By = Vector2.Zero,
                    },
                    new TweenAnimation<float>
                    {
                        Target = b,
                        TargetProperty = "Alpha",
                        Duration = TimeSpan.FromSeconds(duration),
                        Curve = Nine.Curves.Exponential,
                        To = 1,
                    },
                    new SequentialAnimation(
                        new TweenAnimation<Vector2>
                        {
                            Target = b,
                            TargetProperty = "Scale",
                            Duration = TimeSpan.FromSeconds(duration * 0.5f),
                            Curve = Nine.Curves.Sin,
                            From = Vector2.Zero,
                            To = Vector2.One,
                        },
                        new TweenAnimation<Vector2>
                        {
                            Target = b,
                            TargetProperty = "Scale",
                            Duration = TimeSpan.FromSeconds(duration * 0.5f),
                            Curve = Nine.Curves.Sin,
                            To = Vector2.One * scale,
                        }
                    )
                )
            ));
        }

        /// <summary>
        /// Lays the buttons out in a row centred on x and staggers their entrances by i * 0.4 /
        /// Length seconds after delay, so the whole stagger stays under 0.4s. For example, 3
        /// buttons with x = 400 and separation 100 land at 300, 400 and 500, starting at delay + 0,
        /// +0.133 and +0.267s. Scale overshoots to 1.3 and then settles at 1. An empty array does
        /// nothing.
        /// </summary>
        public void ShowButtons(float delay, float seperation, float x, float y, params Button[] buttons)
        {
            for (var i = 0; i < buttons.Length; i++)
            {
                var b = buttons[i];
                b.Enabled = true;
                b.Index = i;

                showedButtons.Add(b);

                var ch = animations[b];
                ch.Play(new SequentialAnimation(
                    new DelayAnimation(i * 0.4f / buttons.Length + delay),
                    new LayeredAnimation(
                    new TweenAnimation<Vector2>
                    {
                        Target = b,
                        TargetProperty = "Position",
                        Duration = TimeSpan.FromSeconds(duration),
                        Curve = Nine.Curves.Exponential,
                        From = new Vector2(x + i * seperation - seperation * (buttons.Length - 1) * 0.5f, y),
                        By = Vector2.Zero,
                    },
                    new TweenAnimation<float>
                    {
                        Target = b,
                        TargetProperty = "Alpha",
                        Duration = TimeSpan.FromSeconds(duration),
                        Curve = Nine.Curves.Exponential,
                        To = 1,
                    },
                    new SequentialAnimation(
                        new TweenAnimation<Vector2>
                        {
                            Target = b,
                            TargetProperty = "Scale",
                            Duration = TimeSpan.FromSeconds(duration * 0.5f),
                            Curve = Nine.Curves.Sin,
                            From = Vector2.Zero,
                            To = Vector2.One * 1.3f,
                        },
                        new TweenAnimation<Vector2>
                        {
                            Target = b,
                            TargetProperty = "Scale",
                            Duration = TimeSpan.FromSeconds(duration * 0.5f),
                            Curve = Nine.Curves.Sin,
                            To = Vector2.One,
                        }
                    )
                    )
                ));
            }
        }

        /// <summary>
        /// Same as the three-argument overload, with no completion callback.
        /// </summary>
        public void HideButtons(float delay, int index)
        {
            HideButtons(delay, index, null);
        }

        /// <summary>
        /// Hides one shown button after a fixed 0.1s delay; an index outside the shown list makes
        /// the List indexer throw. The button stays in the shown list, so FocusedIndex still finds
        /// it and a later HideButtons animates it again.
        /// </summary>
        public void HideButton(int index)
        {
            var b = showedButtons[index];

            b.Enabled = false;

            var ch = animations[b];

            ch.Play(new SequentialAnimation(
                new DelayAnimation(0.1f),
                new LayeredAnimation(
                    new TweenAnimation<float>
                    {
                        Target = b,
                        TargetProperty = "Alpha",
                        Duration = TimeSpan.FromSeconds(duration),
                        Curve = Nine.Curves.Exponential,
                        Easing = Easing.Out,
                        To = 0,
                    },
                    new SequentialAnimation(
                        new TweenAnimation<Vector2>
                        {
                            Target = b,
                            TargetProperty = "Scale",
                            Duration = TimeSpan.FromSeconds(duration * 0.5f),
                            Curve = Nine.Curves.Sin,
                            To = Vector2.One * 1.3f,
                        },
                        new TweenAnimation<Vector2>
                        {
                            Target = b,
                            TargetProperty = "Scale",
                            Duration = TimeSpan.FromSeconds(duration * 0.5f),
                            Curve = Nine.Curves.Sin,
                            To = Vector2.Zero,
                        }
                    )
                )
            ));
        }

        /// <summary>
        /// Disables every shown button and fades each out: Alpha drops to 0 with an ease-out, while
        /// Scale bulges to 1.3 and shrinks to zero.
        /// </summary>
        public void HideButtons(float delay, int index, Action onComplete)
        {
            IAnimation anim = null, indexAnim = null;
            for (var i = 0; i < showedButtons.Count; i++)
            {
                var b = showedButtons[i];

                b.Enabled = false;

                var ch = animations[b];

                // Buttons leave at i * 0.05s after delay, and the one at index waits Count *
                // 0.05s, which is later than all the others. With 4 buttons, delay 0 and index 1,
                // the delays are 0, 0.2, 0.1 and 0.15s, so button 1 goes last. If index matches no
                // button, none is held back.
                ch.Play(new SequentialAnimation(
                    new DelayAnimation(i == index ? showedButtons.Count * 0.05f + delay : i * 0.05f + delay),
                    anim = new LayeredAnimation(
                        new TweenAnimation<float>
                        {
                            Target = b,
                            TargetProperty = "Alpha",
                            Duration = TimeSpan.FromSeconds(duration),
                            Curve = Nine.Curves.Exponential,
                            Easing = Easing.Out,
                            To = 0,
                        },
                        new SequentialAnimation(
                            new TweenAnimation<Vector2>
                            {
                                Target = b,
                                TargetProperty = "Scale",
                                Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                Curve = Nine.Curves.Sin,
                                To = Vector2.One * 1.3f,
                            },
                            new TweenAnimation<Vector2>
                            {
                                Target = b,
                                TargetProperty = "Scale",
                                Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                Curve = Nine.Curves.Sin,
                                To = Vector2.Zero,
                            }
                        )
                    )
                ));
                // The hide animation of the index button is kept so the callback can attach to it.
                // Otherwise anim is left holding the last button's animation.
                if (i == index)
                {
                    indexAnim = anim;
                }
            }

            // onComplete fires when the last button to go, the one at index or else the last in the
            // list, completes its hide animation. With no shown buttons, it never fires.
            anim = indexAnim ?? anim;
            // The handler can be attached after Play because no animation advances until Draw
            // calls animations.Update.
            if (onComplete != null && anim != null)
            {
                anim.Completed += (o, e) =>
                {
                    onComplete();
                };
            }

            // Emptying the list means later Show calls start a fresh row, and FocusedIndex no
            // longer sees these buttons.
            showedButtons.Clear();
        }

        /// <summary>
        /// Intentionally left empty: all animation advances in Draw.
        /// </summary>
        public void Update(GameTime gameTime)
        {
        }

        public void Draw(GameTime gameTime, GraphicsContext context)
        {
            // Tweens advance once per drawn frame, so their timing follows Draw calls rather than
            // Update calls.
            animations.Update(gameTime);

            context.SpriteBatch.Begin(transformMatrix: Level.RenderTransform);

            // Every registered button is drawn, not only the shown ones; hidden buttons differ
            // only by their Alpha, Scale and Enabled state.
            foreach (var b in this.buttons)
            {
                b.Draw(gameTime, context);
            }

            context.SpriteBatch.End();
        }
    }
}
