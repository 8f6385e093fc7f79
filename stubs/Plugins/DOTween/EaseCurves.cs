// Replacement for DOTween (DG.Tweening): the ease functions (standard Penner curves) the tweens use.
using System;

namespace DG.Tweening
{
    internal static class EaseCurves
    {
        const float BackOvershoot = 1.70158f;

        /// <summary>Maps linear progress t (0..1) to eased progress.</summary>
        public static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InOutSine:
                    return -(float)(Math.Cos(Math.PI * t) - 1.0) / 2f;
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) / 2f;
                case Ease.InExpo:
                    return (float)Math.Pow(2.0, 10.0 * t - 10.0);
                case Ease.OutBack:
                    float u = t - 1f;
                    return 1f + (BackOvershoot + 1f) * u * u * u + BackOvershoot * u * u;
                default: // OutQuad, DOTween's default ease
                    return 1f - (1f - t) * (1f - t);
            }
        }
    }
}
