using System.Text.Json.Nodes;

namespace DravaTra.Data;

/// <summary>What to do with a new device report: the first of the process, a quiet value update, or a real change for every listener.</summary>
public enum PosDeviceOffer { First, Quiet, Changed }

/// <summary>
/// Decides whether a device report is news. Only the report's essence counts (not when it was
/// taken or the window); a change within <see cref="Settle"/> of the last published one is kept
/// quiet, so a monitor that flickers on and off is told once it settled.
/// </summary>
public sealed class PosDeviceReportGate
{
    public static readonly TimeSpan Settle = TimeSpan.FromSeconds(30);

    private string? _published;
    private DateTimeOffset _publishedAt;

    public PosDeviceOffer Offer(JsonObject? current, JsonObject next, DateTimeOffset now)
    {
        var essence = PosDeviceReport.Essence(next);
        if (current is null || _published is null) return Publish(essence, now, PosDeviceOffer.First);
        if (essence == _published || now - _publishedAt < Settle) return PosDeviceOffer.Quiet;
        return Publish(essence, now, PosDeviceOffer.Changed);
    }

    private PosDeviceOffer Publish(string essence, DateTimeOffset now, PosDeviceOffer offer)
    {
        _published = essence;
        _publishedAt = now;
        return offer;
    }
}
