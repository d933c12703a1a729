using System.Globalization;
using Garvora.Core.Support;

namespace DravaTra.Remote.Identify;

/// <summary>
/// The support line of "About this device": the account's remote-support code and this register's device number.
/// The device number is a stable five-digit number of the device id, given only once the register has a
/// location; the line says when the account could not be confirmed.
/// </summary>
public sealed class PosAboutCode(PosAboutSources sources)
{
    /// <summary>The cached code, with no network round trip for the code itself.</summary>
    public async Task<PosSupportLine> CachedAsync(CancellationToken ct = default) =>
        await LineAsync(sources.CachedCode() ?? "", ct).ConfigureAwait(false);

    /// <summary>The account's current code; throws when the cloud cannot give it.</summary>
    public async Task<PosSupportLine> LoadAsync(CancellationToken ct = default) =>
        await LineAsync(await sources.LoadCode(ct).ConfigureAwait(false), ct).ConfigureAwait(false);

    /// <summary>Five digits from the device id (FNV-1a), the same on every run.</summary>
    private static string DeviceNumber(string deviceId)
    {
        var h = 2166136261u;
        foreach (var c in deviceId.Trim().ToLowerInvariant()) h = (h ^ c) * 16777619u;
        return (h % 100000).ToString("00000", CultureInfo.InvariantCulture);
    }

    private async Task<PosSupportLine> LineAsync(string code, CancellationToken ct)
    {
        string? owner;
        try { owner = await sources.OwnerId(ct).ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException) { owner = null; }
        var device = string.IsNullOrWhiteSpace(sources.DeviceId) || string.IsNullOrEmpty(sources.LocationId()) ? null : DeviceNumber(sources.DeviceId);
        return new PosSupportLine(code, device, string.IsNullOrEmpty(owner));
    }
}
