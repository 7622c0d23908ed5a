/*
 * Holds face-capture settings as mutable properties with built-in defaults: minimum skin and
 * sharpness thresholds, overlay and region geometry, shot count and timing per attempt, and
 * automatic-mode flags, so any property never set keeps its initializer value.
 */
using System.Text.Json;

namespace BiomarkerDesktop.Data
{
    public sealed class FaceConfigDto
    {
        public double MinSkinPct { get; set; } = 0.12;
        public double MinSharpness { get; set; } = 12.0;

        // overlay / ROI
        public float CenterRoiRatio { get; set; } = 0.6f;

        public int OverlayPadding { get; set; } = 24;
        public int OverlayThickness { get; set; } = 8;
        public float OverlayAspect { get; set; } = 0.75f;

        // overlay 중심 Y 오프셋 비율
        public float OverlayYOffsetPct { get; set; } = -0.06f;

        public int ShotsPerAttempt { get; set; } = 10;
        public int ShotIntervalMs { get; set; } = 200;
        public int FaceStableMs { get; set; } = 700;

        public bool AutoMode { get; set; } = true;
        public bool RequireFaceInFrame { get; set; } = true;
    }
}
