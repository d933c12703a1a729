using System.Globalization;
using Garvora.Core.Resources;

namespace Garvora.Platform.Resources;

/// <summary>
/// The rules that turn machine readings into an image budget. Memory pressure: the system's
/// low-memory signal or under 10% available is critical, under 20% elevated. Decoded images may
/// take 4% of the effective memory (64–512 MiB), halved when elevated or in the background and
/// quartered when critical; menu photos get three quarters of it, of which a quarter may stay
/// warm off screen (none when critical). One decode is capped at the frame's pixels (at least
/// 1 MP, at most 8 MP; 2 MP when drawing is software-only). Decodes run in parallel on half the
/// cores (1–4; one when critical or software-only). The photo cache may fill 5% of the free disk
/// (32 MiB–1 GiB).
/// </summary>
public static class WindowsResourceRules
{
    private const long MiB = 1024 * 1024;

    public static MemoryPressure PressureOf(long? effectiveBytes, long? availableBytes, bool lowMemorySignal)
    {
        if (lowMemorySignal) return MemoryPressure.Critical;
        if (effectiveBytes is not > 0 || availableBytes is null) return MemoryPressure.Normal;
        var share = (double)availableBytes.Value / effectiveBytes.Value;
        return share < 0.10 ? MemoryPressure.Critical : share < 0.20 ? MemoryPressure.Elevated : MemoryPressure.Normal;
    }

    public static WindowsRenderFacts ClassifyRender(int tier, bool softwareOnly, double? scale, long? videoMemoryBytes, long? framePixels) =>
        new(Math.Clamp(tier, 0, 2), softwareOnly || tier <= 0, scale is > 0 ? scale : null,
            videoMemoryBytes is > 0 ? videoMemoryBytes : null, framePixels is > 0 ? framePixels : null);

    /// <summary>The budget for this reading; <paramref name="revision"/> is stamped into it.</summary>
    public static ResourceBudget Budget(WindowsResourceSnapshot s, WindowsRenderFacts? render, bool foreground, long revision)
    {
        var effective = s.EffectiveLimitBytes ?? s.PhysicalBytes ?? 4096 * MiB;
        var total = Math.Clamp(effective / 25, 64 * MiB, 512 * MiB);
        if (s.Pressure == MemoryPressure.Critical) total /= 4;
        else if (s.Pressure == MemoryPressure.Elevated) total /= 2;
        if (!foreground) total /= 2;
        var menu = total * 3 / 4;
        var warm = s.Pressure == MemoryPressure.Critical ? 0 : menu / 4;
        var software = render?.SoftwareOnly == true;
        var pixels = Math.Clamp(render?.FramePixels ?? 1920L * 1080, 1_000_000, software ? 2_000_000 : 8_000_000);
        var parallel = s.Pressure == MemoryPressure.Critical || software ? 1 : Math.Clamp(Environment.ProcessorCount / 2, 1, 4);
        var disk = s.DiskFreeBytes is { } free ? Math.Clamp(free / 20, 32 * MiB, 1024 * MiB) : 256 * MiB;
        return new ResourceBudget(total, menu, warm, pixels, parallel, disk, s.Pressure, revision);
    }

    /// <summary>One log line: the budget and the reading it came from.</summary>
    public static string Describe(ResourceBudget b, WindowsResourceSample last)
    {
        static string M(long? bytes) => bytes is { } v ? (v / MiB).ToString(CultureInfo.InvariantCulture) : "?";
        var s = last.Snapshot;
        var render = last.Render is { } r ? $" рендер t{r.Tier}{(r.SoftwareOnly ? " sw" : "")} {r.FramePixels?.ToString(CultureInfo.InvariantCulture) ?? "?"}px" : "";
        return $"профиль r{b.Revision}: декод {M(b.DecodedTotalBytes)} МиБ (меню {M(b.MenuDecodedBytes)}, тёплые {M(b.WarmDecodedBytes)}), " +
               $"кадр {b.MaxDecodedPixelsPerRequest} px, потоков {b.DecodeParallel}, диск {M(b.DiskPhotoTargetBytes)} МиБ, {b.PressureMode}; " +
               $"память {M(s.AvailableBytes)}/{M(s.EffectiveLimitBytes ?? s.PhysicalBytes)} МиБ, свободно на диске {M(s.DiskFreeBytes)} МиБ" +
               render + (last.Foreground ? "" : " фон");
    }
}
