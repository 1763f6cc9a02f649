// Part of a small stand-in for Farseer Physics, written from this game's calls only.
namespace FarseerPhysics.Common
{
    /// <summary>Solver settings shared by every world.</summary>
    public static class Settings
    {
        /// <summary>Velocity iterations of the contact and joint solver per step.</summary>
        public static int VelocityIterations = 8;

        /// <summary>Position-correction iterations per step.</summary>
        public static int PositionIterations = 3;

        // Overlap left alone by position correction, share of the rest removed per iteration,
        // and the largest correction per point and iteration.
        internal const float LinearSlop = 0.005f;
        internal const float Baumgarte = 0.2f;
        internal const float MaxLinearCorrection = 0.2f;

        // Slower approaches do not bounce, so bodies come to rest.
        internal const float VelocityThreshold = 1.0f;

        // Steps are split so that no sub-step is longer than MaxSubStep or moves a body further
        // than MaxSubStepTravel, using at most MaxSubSteps sub-steps.
        internal const float MaxSubStep = 1f / 60f;
        internal const float MaxSubStepTravel = 0.2f;
        internal const int MaxSubSteps = 8;
    }
}
