namespace EvviVan
{
    /// <summary>
    /// Penner-style easing: t is the time since the start, b the begin value, c the change and d
    /// the duration. t is clamped to 0..d, and a duration of 0 or less gives the end value.
    /// </summary>
    public static class Easing
    {
        public enum EasingType
        {
            linear,
            easeOutQuad
        }

        public static float Ease(EasingType type, float t, float b, float c, float d)
        {
            if (d <= 0f || t >= d)
            {
                return b + c;
            }
            if (t <= 0f)
            {
                return b;
            }
            switch (type)
            {
                case EasingType.easeOutQuad:
                    t /= d;
                    return -c * t * (t - 2f) + b;
                default:
                    return c * t / d + b;
            }
        }
    }
}
