using System.Text.Json.Nodes;
using DravaTra.Catalog;
using Garvora.Device;

namespace DravaTra.Data;

/// <summary>
/// This register's place in the location's registers list: the "out of service" screen (remote
/// lock or retirement) and the cashier screen's diagonal set for it, from the cloud or the last
/// kept copy; the register's own report, sent when it changed (at most every 30 s) or every ten
/// minutes; unlocking, returning to service and setting the diagonal.
/// </summary>
public sealed class PosRegisterController(PosRegistersRepository repo, FilePosRegisterCache cache, string deviceId, Func<long>? clock = null)
{
    public static readonly TimeSpan ReportGap = TimeSpan.FromSeconds(30), ReportEvery = TimeSpan.FromMinutes(10);

    private readonly Dictionary<string, (string Json, long AtMs)> _reported = new(StringComparer.Ordinal);
    private JsonObject? _doc;
    private long Now => clock?.Invoke() ?? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public StateCell<PosRegisterScreen> Screen { get; } = new(PosRegisterScreen.None);

    /// <summary>The cashier screen's diagonal set for this register in the list; null when none.</summary>
    public StateCell<PosScreenDiagEntry?> CashierScreenDiag { get; } = new(null);

    /// <summary>Shows the location's last kept list at once.</summary>
    public void Bind(string locationId)
    {
        _reported.Clear();
        Apply(cache.Doc(locationId) is { } text ? PosRegisterControl.Parse(text) : null);
    }

    /// <summary>Reads the list from the cloud (keeping a copy) and sends this register's report when due.</summary>
    public async Task RefreshAsync(string locationId, PosRegisterSelf own, CancellationToken ct = default)
    {
        if (await repo.ReadAsync(locationId, ct).ConfigureAwait(false) is { } text && PosRegisterControl.Parse(text) is { } doc)
        {
            cache.Save(locationId, text);
            Apply(doc);
        }
        var report = PosRegistersRepository.ReportOf(own).ToJsonString();
        var last = _reported.GetValueOrDefault(locationId);
        var due = last.Json is null || Now - last.AtMs >= ReportEvery.TotalMilliseconds
            || last.Json != report && Now - last.AtMs >= ReportGap.TotalMilliseconds;
        if (!due) return;
        await repo.WriteAsync(locationId, deviceId, "report", PosRegistersRepository.ReportOf(own), ct).ConfigureAwait(false);
        _reported[locationId] = (report, Now);
    }

    /// <summary>How long until a changed report may go (the 30 s gap); null when nothing waits.</summary>
    public TimeSpan? SettingsRetryIn(string locationId, PosRegisterSelf own)
    {
        var last = _reported.GetValueOrDefault(locationId);
        if (last.Json is null || last.Json == PosRegistersRepository.ReportOf(own).ToJsonString()) return null;
        var left = last.AtMs + (long)ReportGap.TotalMilliseconds - Now;
        return left > 0 ? TimeSpan.FromMilliseconds(left) : TimeSpan.Zero;
    }

    /// <summary>Sets (null: clears) the cashier screen's diagonal, signed by <paramref name="bySub"/>.</summary>
    public async Task<bool> SetScreenDiagAsync(string locationId, PosRegisterSelf own, double? inches, string? bySub, string? byName, CancellationToken ct = default)
    {
        try
        {
            await repo.WriteAsync(locationId, deviceId, "screen-diag",
                new JsonObject { ["in"] = inches, ["by"] = new JsonObject { ["sub"] = bySub, ["name"] = byName }, ["report"] = PosRegistersRepository.ReportOf(own) }, ct)
                .ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { return false; }
        CashierScreenDiag.Value = inches is { } d ? new PosScreenDiagEntry(d, "device") : null;
        return true;
    }

    /// <summary>Brings a retired register back into service.</summary>
    public Task<bool> ReturnToServiceAsync(string locationId, CancellationToken ct = default) => ClearAsync(locationId, "return", ct);

    /// <summary>Acknowledges the remote lock: the register is in service again.</summary>
    public Task<bool> AcknowledgeLockAsync(string locationId, CancellationToken ct = default) => ClearAsync(locationId, "ack-lock", ct);

    private async Task<bool> ClearAsync(string locationId, string action, CancellationToken ct)
    {
        try { await repo.WriteAsync(locationId, deviceId, action, new JsonObject(), ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException) { return false; }
        if (PosRegisterControl.EntryOf(_doc, deviceId) is { } entry)
        {
            entry.Remove("lock");
            if (action == "return") { entry.Remove("retired"); entry["status"] = "active"; }
            cache.Save(locationId, _doc!.ToJsonString());
        }
        Screen.Value = PosRegisterScreen.None;
        return true;
    }

    private void Apply(JsonObject? doc)
    {
        _doc = doc;
        var entry = PosRegisterControl.EntryOf(doc, deviceId);
        Screen.Value = PosRegisterControl.ScreenOf(entry);
        CashierScreenDiag.Value = entry?["screenDiag"]?["in"] is JsonValue v && v.TryGetValue<double>(out var inches)
            ? new PosScreenDiagEntry(inches, (string?)entry["screenDiag"]?["via"] ?? "cloud") : null;
    }
}
