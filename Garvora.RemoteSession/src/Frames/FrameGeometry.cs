namespace Garvora.RemoteSession.Frames
{
    using System;

    /// <summary>The transmitted frame's geometry, derived from the window's pixel size.</summary>
    public readonly record struct FrameGeometry(int WinW, int WinH, double Scale, int W, int H)
    {
        /// <summary>Quality at or below which the frame is sent one scale tier lower.</summary>
        public const int LowQuality = 30;

        /// <summary>Geometry for a window at quality tier <paramref name="quality"/>; null for a
        /// zero-size window.</summary>
        public static FrameGeometry? Of(int winW, int winH, int quality)
        {
            // A zero or negative side returns null, so no zero-size frame is ever planned.
            if (winW <= 0 || winH <= 0) return null;
            var scale = Host.FramePlanner.FrameScale(winW, winH, 1280);
            // Step one tier lower when low quality was requested.
            if (quality <= LowQuality) scale *= 0.75;
            // Each side is kept to at least one pixel. For example, scale 0.8 at quality 30
            // becomes 0.6, so a 1000×500 window gives 600×300.
            var w = Math.Max(1, (int)Math.Round(winW * scale));
            var h = Math.Max(1, (int)Math.Round(winH * scale));
            return new FrameGeometry(winW, winH, scale, w, h);
        }
    }
}
