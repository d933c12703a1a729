using System.Globalization;
using System.Text.Json.Nodes;
using Garvora.Orders.Signals;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    private KdsDraftConfig? _kdsConfig;
    private string? _kdsSent;
    private int _kdsVersion;

    /// <summary>
    /// Sends the ticket's unsent lines to the kitchen screens as a live draft (what is being typed), when the account
    /// turned drafts on and a path to the screens is open. The same draft is not sent twice; the sends are spaced by the
    /// draft settings' debounce. Also called after a reconnect, so the screens catch up.
    /// </summary>
    public void KickKdsDraft()
    {
        if (_services.KdsDraft is not { } channel || !channel.Online()) return;
        var version = Interlocked.Increment(ref _kdsVersion);
        _ = SendKdsDraftAsync(channel, version, force: true);
    }

    private void OnTakingForKds(TakingUi t)
    {
        if (_services.KdsDraft is not { } channel || !channel.Online() || _kdsConfig is { Enabled: false }) return;
        var version = Interlocked.Increment(ref _kdsVersion);
        _ = SendKdsDraftAsync(channel, version, force: false);
    }

    private async Task SendKdsDraftAsync(PosKdsDraftChannel channel, int version, bool force)
    {
        try
        {
            // No settings file yet: nothing is kept, so the next send reads the settings again.
            _kdsConfig ??= await channel.LoadConfig(_life.Token).ConfigureAwait(false);
            if (_kdsConfig is not { Enabled: true }) return;
            if (_kdsConfig.DebounceMs > 0) await Task.Delay(_kdsConfig.DebounceMs, _life.Token).ConfigureAwait(false);
            if (version != Volatile.Read(ref _kdsVersion)) return;
            var draft = KdsDraftOf(Taking.Value);
            if (draft is null) return;
            var text = draft.ToJsonString();
            if (!force && text == _kdsSent) return;
            _kdsSent = text;
            draft["sentAt"] = DateTimeOffset.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            await channel.Send(draft, _life.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) { }
        catch (Exception e)
        {
            Report(e, "kds draft");
        }
    }

    /// <summary>The live draft of a ticket: location, station, order and the unsent lines; null without an open ticket.</summary>
    private JsonObject? KdsDraftOf(TakingUi t) => !t.Active || t.Location is null ? null : new JsonObject
    {
        ["locationId"] = t.Location.Id,
        ["stationId"] = _services.StationId,
        ["stationName"] = _services.StationName,
        ["orderId"] = t.TargetOrder?.OrderId,
        ["table"] = t.Table?.Name,
        ["rush"] = t.KitchenRush,
        ["lines"] = new JsonArray([.. t.Lines.Where(l => !l.KitchenLocked).Select(l => (JsonNode)new JsonObject
        {
            ["lineId"] = l.LineId,
            ["itemId"] = l.ItemId,
            ["name"] = l.Name,
            ["quantity"] = l.Quantity,
            ["options"] = l.OptionsText(),
            ["note"] = l.Note,
            ["course"] = l.Course,
            ["guestNo"] = l.GuestNo,
        })]),
    };
}
