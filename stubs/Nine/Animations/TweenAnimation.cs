// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using System;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace Nine.Animations
{
    /// <summary>
    /// How a tween applies its curve: In as it is, Out mirrored so the motion slows into the end,
    /// InOut as In for the first half and Out for the second.
    /// </summary>
    public enum Easing
    {
        /// <summary>The curve as it is.</summary>
        In,

        /// <summary>The curve mirrored in time and value.</summary>
        Out,

        /// <summary>In for the first half, Out for the second.</summary>
        InOut,
    }

    /// <summary>
    /// Moves a float, int or Vector2 from From to To (or From + By) over Duration, shaped by
    /// Curve and Easing. Each update stores the result in Value and, when Target is set, writes
    /// it to Target's public field or property named TargetProperty. An unset From is read from
    /// the target (or Value) at Play. With AutoReverse a round goes to the end and back.
    /// </summary>
    public class TweenAnimation<T> : Animation where T : struct
    {
        private T start;
        private T end;
        private double elapsed;
        private FieldInfo field;
        private PropertyInfo property;

        /// <summary>Gets or sets the object whose member is driven; null drives only Value.</summary>
        public object Target { get; set; }

        /// <summary>Gets or sets the name of the public field or property of Target to drive.</summary>
        public string TargetProperty { get; set; }

        /// <summary>Gets or sets the start value; unset means the current value at Play.</summary>
        public T? From { get; set; }

        /// <summary>Gets or sets the end value.</summary>
        public T? To { get; set; }

        /// <summary>Gets or sets the change from the start value; used when To is unset.</summary>
        public T? By { get; set; }

        /// <summary>Gets or sets the time from start to end.</summary>
        public TimeSpan Duration { get; set; }

        /// <summary>Gets or sets the progress curve; unset is a straight line.</summary>
        public ICurve Curve { get; set; }

        /// <summary>Gets or sets how the curve is applied.</summary>
        public Easing Easing { get; set; }

        /// <summary>Gets or sets whether each round returns from the end to the start.</summary>
        public bool AutoReverse { get; set; }

        /// <summary>Gets the value last computed.</summary>
        public T Value { get; private set; }

        internal override void OnPlay()
        {
            field = null;
            property = null;
            if (Target != null)
            {
                field = Target.GetType().GetField(TargetProperty);
                property = field == null ? Target.GetType().GetProperty(TargetProperty) : null;
                if (field == null && property == null)
                {
                    throw new ArgumentException(Target.GetType().Name + " has no public field or property " + TargetProperty);
                }
            }

            start = From ?? (field != null ? (T)field.GetValue(Target) : property != null ? (T)property.GetValue(Target) : Value);
            end = To ?? (By.HasValue ? Add(start, By.Value) : start);
        }

        internal override void StartRound()
        {
            elapsed = 0;
        }

        internal override double AdvanceRound(double seconds)
        {
            elapsed += seconds;
            var duration = Duration.TotalSeconds;
            var length = AutoReverse ? duration * 2 : duration;
            var done = elapsed >= length;

            // Time runs 0 to 1, and with AutoReverse back to 0.
            var time = done || duration <= 0 ? (AutoReverse ? 0 : 1) : (float)(elapsed / duration);
            Value = Lerp(start, end, Ease(time > 1 ? 2 - time : time));
            if (field != null)
            {
                field.SetValue(Target, Value);
            }
            else if (property != null)
            {
                property.SetValue(Target, Value);
            }

            return done ? elapsed - length : -1;
        }

        private float Ease(float time)
        {
            var curve = Curve ?? Curves.Linear;
            switch (Easing)
            {
                case Easing.Out:
                    return 1 - curve.Evaluate(1 - time);
                case Easing.InOut:
                    return time < 0.5f ? curve.Evaluate(time * 2) * 0.5f : 1 - curve.Evaluate(2 - time * 2) * 0.5f;
                default:
                    return curve.Evaluate(time);
            }
        }

        private static T Lerp(T a, T b, float amount)
        {
            if (a is float)
            {
                return (T)(object)MathHelper.Lerp((float)(object)a, (float)(object)b, amount);
            }

            if (a is int)
            {
                return (T)(object)(int)Math.Round((int)(object)a + ((int)(object)b - (int)(object)a) * (double)amount);
            }

            if (a is Vector2)
            {
                return (T)(object)Vector2.Lerp((Vector2)(object)a, (Vector2)(object)b, amount);
            }

            throw new NotSupportedException("TweenAnimation supports float, int and Vector2.");
        }

        private static T Add(T a, T b)
        {
            if (a is float)
            {
                return (T)(object)((float)(object)a + (float)(object)b);
            }

            if (a is int)
            {
                return (T)(object)((int)(object)a + (int)(object)b);
            }

            return (T)(object)((Vector2)(object)a + (Vector2)(object)b);
        }
    }
}
