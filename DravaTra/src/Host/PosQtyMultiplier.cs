using System.Globalization;

namespace DravaTra.Host;

/// <summary>The quantity multiplier: the presets, a typed multiplier, and setting a line to a typed quantity.</summary>
public static class PosQtyMultiplier
{
    /// <summary>The largest multiplier or line quantity typed.</summary>
    public const int Max = 999;

    public static IReadOnlyList<int> Presets { get; } = [2, 3, 4, 5, 6, 10];

    /// <summary>A typed multiplier of 2..<see cref="Max"/>; null otherwise.</summary>
    public static int? Parse(string? text) => Int(text) is { } n && n >= 2 ? n : null;

    /// <summary>A typed line quantity of 1..<see cref="Max"/>; null otherwise.</summary>
    public static int? ParseLine(string? text) => Int(text);

    private static int? Int(string? text) =>
        int.TryParse((text ?? "").Trim().TrimStart('×', 'x', 'X', '*'), NumberStyles.None, CultureInfo.InvariantCulture, out var n) && n is >= 1 and <= Max ? n : null;

    /// <summary>The step that brings a line to the target quantity (fractions of the current one are rounded first).</summary>
    public static int LineDelta(double current, int target) => target - (int)Math.Round(current, MidpointRounding.AwayFromZero);
}
