/*
 * Loads three XNA Curve assets and wraps each as a Nine ICurve in static fields, so animations
 * anywhere in the game can share them. Initialize must run before any field is read, because until
 * then they are null.
 */
using Microsoft.Xna.Framework.Content;
using Nine;

namespace Bubbles
{
    static class CustomCurves
    {
        public static bool IsInitialized;

        public static ICurve ElasticSink;
        public static ICurve ElasticRelease;
        public static ICurve ButtonScaleIn;

        public static void Initialize(ContentManager content)
        {
            ElasticSink = Nine.Curves.CreateCustom(content.Load<Microsoft.Xna.Framework.Curve>("Curves/ElasticSink"));
            ElasticRelease = Nine.Curves.CreateCustom(content.Load<Microsoft.Xna.Framework.Curve>("Curves/ElasticRelease"));
            ButtonScaleIn = Nine.Curves.CreateCustom(content.Load<Microsoft.Xna.Framework.Curve>("Curves/ButtonScaleIn"));

            // This is set only after all three loads return, so if a load throws, the flag stays
            // false.
            IsInitialized = true;
        }
    }
}
