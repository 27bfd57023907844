/*
 * Shared physics and camera constants. Gravity works out to 20 × 0.585 = 11.7.
 */
namespace Snakes
{
    public class GameParameters
    {
        public const float Gravity = 20 * 0.585f;
        public const float CameraDistance = 20.0f;
        public const float CrosshairDistance = 2.0f;
    }
}
