using DravaTra.App.Ui.Resources;

namespace DravaTra.App.Ui;

/// <summary>
/// Pure, WPF-free sizing contract for AD slots — the QT <c>CustomerScreenImagePlan</c> mirror.
/// The slot box arrives already in physical pixels (the WPF surface owns the device-pixel
/// conversion, whose SLOT-space desired size alone defines the near-perceptually-lossless
/// acceptance), so this only rounds to the cache bucket, clamps, and delegates the
/// aspect/pixel-cap/overflow budget decision to <see cref="PhotoDecodePlan.Fit"/>.
/// </summary>
public static class CustomerScreenImagePlan
{
    /// <summary>Adjacent fractional slot sizes share one decode instead of stair-stepping
    /// (same 64-px constant as the printer bracket buckets).</summary>
    public const int Bucket = 64;

    /// <summary>Single-axis ceiling — the shared <see cref="PhotoDecodePlan"/> budget.</summary>
    public const int MaxSide = 7680;

    /// <summary>≤ a 4K screen's pixel count: an upscale beyond the display panel is invisible.</summary>
    public const long PixelCap = 8_294_400L;

    /// <summary>
    /// Bucketed decode box for a slot: DIP × <c>dpi-scale</c> → physical, rounded UP to
    /// <see cref="Bucket"/>, clamped to [<see cref="Bucket"/>, <see cref="MaxSide"/>]. A
    /// non-finite/non-positive dpi falls back to 1.0; non-positive DIP falls back to 1920 × 1080.
    /// </summary>
    public static (int W, int H) Box(double dipW, double dipH, double dpiScale)
    {
        // NaN fails the > 0 test, so it lands here too. Positive infinity is caught by IsInfinity.
        if (!(dpiScale > 0) || double.IsNaN(dpiScale) || double.IsInfinity(dpiScale))
            dpiScale = 1;
        // Invalid DIP also resets the dpi, so the fallback is exactly 1920 × 1080 physical, which
        // buckets to 1920 × 1088.
        if (!(dipW > 0) || !(dipH > 0) || double.IsNaN(dipW) || double.IsNaN(dipH)
            || double.IsInfinity(dipW) || double.IsInfinity(dipH))
        {
            dipW = 1920;
            dipH = 1080;
            dpiScale = 1;
        }
        // Example: 300 × 200 DIP at 1.5 is 450 × 300 physical, which buckets to 512 × 320.
        return (Round(dipW * dpiScale), Round(dipH * dpiScale));
    }

    static int Round(double px)
    {
        // Zero or tiny sizes still get one bucket (64). The clamp stops at 7680, which is 120
        // buckets.
        double safe = Math.Max(1, px);
        long steps = (long)Math.Ceiling(safe / Bucket);
        return (int)Math.Clamp(steps * Bucket, Bucket, MaxSide);
    }

    /// <summary>
    /// The cache key — path + bucketed box. One path displayed at hero size AND thumbnail size is
    /// TWO entries — never an upscaled/needlessly-outsized copy (Critical #2).
    /// </summary>
    public static string Key(string path, int boxW, int boxH)
        => $"{path}|{boxW}x{boxH}";

    /// <summary>
    /// The budgeted WPF <c>DecodePixelHeight</c> plan: reads the real source dimensions (the
    /// caller's WIC read), aspect-fits into the box, enforces the <see cref="PixelCap"/> /
    /// <see cref="MaxSide"/> caps, and reports the exact RGBA8 resident cost.
    /// <paramref name="sourceW"/>/<paramref name="sourceH"/> null (or non-positive) is "unknown"
    /// → raw-cost budgeting (<c>RawOverflow</c>), where the caller’s stream-length guard is the
    /// input-size budget (Critical #2, mirrored).
    /// </summary>
    public static PhotoDecodePlan Fit(int? sourceW, int? sourceH, int boxW, int boxH)
    {
        // A non-positive box is treated as 1 so the ratios below are defined.
        boxW = Math.Max(1, boxW);
        boxH = Math.Max(1, boxH);
        // Unknown source size: width 0, the box height, and the whole box at 4 bytes per pixel.
        // For example 512 × 320 costs 655,360 bytes.
        if (sourceW is not { } w || w <= 0 || sourceH is not { } h || h <= 0)
            return new PhotoDecodePlan(0, boxH, (long)boxW * 4 * boxH, false);

        // Capped at 1.0 so a source is never upscaled. One factor for both axes keeps the aspect
        // ratio: 4000 × 3000 into 1024 × 768 gives 0.256.
        double scale = Math.Min(1.0, Math.Min((double)boxW / w, (double)boxH / h));
        // Example: 7680 × 4320 into a 7680 box is 33,177,600 pixels, so the scale becomes
        // sqrt(0.25) = 0.5 and the result is 3840 × 2160.
        if ((double)w * scale * ((double)h * scale) > PixelCap)
            scale = Math.Sqrt(PixelCap / ((double)w * h));
        // At least 1 so an extreme aspect ratio never rounds a side to 0. Using long keeps the
        // byte cost from overflowing int.
        long outW = Math.Max(1, (long)Math.Round(w * scale));
        long outH = Math.Max(1, (long)Math.Round(h * scale));
        return new PhotoDecodePlan((int)outW, (int)outH, outW * 4 * outH, true);
    }
}

/// <summary>
/// Exact-key fast-path result: a cached Exact entry, a cached sticky failure
/// (logo-or-nothing fired once), or a miss (<c>Image</c> null and <c>Failed</c> false).
/// </summary>
public readonly record struct CustomerScreenImageLookup<T>(
    T? Image,
    string Key,
    bool Exact,
    bool Failed) where T : class;

/// <summary>The customer-screen decode-cache usage — <c>nabi.monitor</c> counter surface.</summary>
public readonly record struct CustomerScreenImageUsage(
    int Entries,
    long ResidentBytes,
    long PinnedBytes,
    long BudgetBytes,
    long Decodes,
    long Failed,
    long Evicted,
    long Coalesced,
    int Queued,
    double MaxDecodeMs);
