// Stands in for the phone's tilt sensor (the XNA/MonoGame Accelerometer). There is no sensor here:
// it always reads zero acceleration, so tilt never pushes.

namespace Microsoft.Xna.Framework.Input
{
    public static class Accelerometer
    {
        public static void Initialize()
        {
        }

        public static AccelerometerState GetState()
        {
            return new AccelerometerState();
        }
    }

    public struct AccelerometerState
    {
        public Vector3 Acceleration { get; }
    }
}
