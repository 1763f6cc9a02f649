/*
 * Shared game constants: the version string, application and ad unit identifiers, world and tile
 * scaling, and physics coefficients for bubbles and walls, plus one mutable static player index.
 */
namespace Bubbles
{
    using System;
    using Microsoft.Xna.Framework;

    public static class GameSettings
    {
        public const string Version = "1.8";

        public const string ApplicationId = "00000000-0000-0000-0000-000000000000";
        public const string AdUnitId = "YOUR_AD_UNIT_ID";

        public const float WorldScale = 0.025f;
        /// <summary>
        /// This is the reciprocal of WorldScale: 1 / 0.025 = 40, so multiplying by one undoes the
        /// other.
        /// </summary>
        public const float InvertWorldScale = 40f;
        public const float TileScale = 0.175f;
        public const float CoinSeperation = 1.25f;
        public const float CameraTrackSeperation = 5.0f;

        public const float BubbleRestitution = 0.4f;
        public const float BubbleFriction = 2.234f;
        public const float BubbleLinearDamping = 0.1523f;
        public const float BubbleAngularDamping = 4.213476f;

        public const float WallRestitution = 0.020572f;
        public const float WallFriction = 20;
        public const float WallLinearDamping = 0f;
        public const float WallAngularDamping = 0f;

        /// <summary>
        /// This field is static and nullable, so it can be reassigned or set to null at run time;
        /// it starts as PlayerIndex.One.
        /// </summary>
        public static PlayerIndex? PlayerIndex = Microsoft.Xna.Framework.PlayerIndex.One;
    }
}
