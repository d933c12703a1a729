using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Host;
using DravaTra.Scan;
using DravaTra.Taking;
using Garvora.Device;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;
using Garvora.UI.Input;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    // ── age check ──

    private PosAgeCheck? _ageCheck;
    private bool _ageHost;
    private bool _ageConfirmed;
    private readonly HashSet<string> _ageAsked = new(StringComparer.Ordinal);

    /// <summary>The age check of restricted lines (the question and its notices).</summary>
    public PosAgeCheck AgeCheck => _ageCheck ??= new PosAgeCheck(() =>
    {
        if (_ageHost) return;
        _ageHost = true;
        Taking.Changed += OnTakingForAge;
    });

    /// <summary>A location's age check settings (categories and items sold from an age); set by the session.</summary>
    public Func<string?, AgeCheckSettings>? AgeCheckSettingsOf { get; set; }

    /// <summary>A location's alcohol register settings (alcohol lines ask the age); set by the session.</summary>
    public Func<string?, EgaisSettings>? EgaisSettingsOf { get; set; }

    /// <summary>The cashier checked the age (<paramref name="method"/>: <c>birth_date</c> with the years, or <c>id_checked</c>): the ticket's restricted lines may be sold.</summary>
    public void ConfirmAge(string method, int? years = null)
    {
        if (AgeCheck.Prompt.Value is not { } prompt) return;
        _ageConfirmed = true;
        AgeCheck.Prompt.Value = null;
        if (Taking.Value.Location?.Id is { } loc)
            RecordRisk("age_check", loc, 0, method + (years is { } y ? " · " + y.ToString(CultureInfo.InvariantCulture) : "") + " · " + prompt.MinAge + "+",
                Taking.Value.TargetOrder?.OrderId);
        AgeCheck.Notice(Words.AgeConfirmed(_locale, prompt.MinAge));
    }

    /// <summary>The guest may not buy the restricted lines: they leave the ticket.</summary>
    public void RefuseAgeSale()
    {
        if (AgeCheck.Prompt.Value is not { } prompt) return;
        AgeCheck.Prompt.Value = null;
        foreach (var line in prompt.Lines) RemoveUnsent(line.LineId);
        if (Taking.Value.Location?.Id is { } loc) RecordRisk("age_refused", loc, 0, string.Join(", ", prompt.Lines.Select(l => l.Label)));
        AgeCheck.Notice(Words.AgeRefused(_locale, prompt.Lines.Count));
    }

    /// <summary>The check is put off: the question closes and comes back when the ticket is sent.</summary>
    public void AgeCheckLater() => AgeCheck.Prompt.Value = null;

    private void OnTakingForAge(TakingUi t)
    {
        if (t.Lines.Count == 0 && t.TargetOrder is null)
        {
            _ageConfirmed = false;
            lock (_gate) _ageAsked.Clear();
        }
        if (_ageConfirmed || AgeCheck.Prompt.Value is not null) return;
        var restricted = RestrictedLines(t);
        bool fresh;
        lock (_gate) fresh = restricted.Any(r => _ageAsked.Add(r.Line.LineId));
        if (fresh) AskAge(restricted);
    }

    /// <summary>Before a send: unconfirmed restricted lines stop it and the question opens again (only with the screen attached).</summary>
    private bool AgeGateStops(TakingUi t)
    {
        if (!_ageHost || _ageConfirmed) return false;
        var restricted = RestrictedLines(t);
        if (restricted.Count == 0) return false;
        AskAge(restricted);
        Update(s => s with { Error = Words.AgePending(_locale) });
        return true;
    }

    private void AskAge(IReadOnlyList<(TicketLine Line, int Age)> restricted) =>
        AgeCheck.Prompt.Value = new AgeCheckPrompt(Guid.NewGuid().ToString("N"), restricted.Max(r => r.Age),
            [.. restricted.Select(r => new AgeCheckLine(r.Line.LineId, r.Line.Name))]);

    /// <summary>The unsent lines sold from an age at the ticket's location, each with its age.</summary>
    private IReadOnlyList<(TicketLine Line, int Age)> RestrictedLines(TakingUi t)
    {
        var loc = t.Location?.Id;
        var settings = AgeCheckSettingsOf?.Invoke(loc) ?? AgeCheckSettings.Off;
        var egais = EgaisSettingsOf?.Invoke(loc) ?? EgaisSettings.Off;
        if (!settings.On && !egais.On) return [];
        var list = new List<(TicketLine, int)>();
        foreach (var line in t.Lines.Where(l => !l.KitchenLocked))
        {
            var age = 0;
            if (settings.On && (settings.ItemIds.Contains(line.ItemId)
                || t.Categories.Any(c => settings.CategoryIds.Contains(c.Id) && c.Items.Any(i => i.Id == line.ItemId))))
                age = settings.MinAge;
            if (egais.On && (line.Item?.ItemType ?? MenuItem(line.ItemId)?.ItemType) is "alcohol" or "beer" or "spirits")
                age = Math.Max(age, egais.MinAge);
            if (age > 0) list.Add((line, age));
        }
        return list;
    }

    // ── serial numbers ──

    private bool _serialHost;
    private readonly HashSet<string> _serialAsked = new(StringComparer.Ordinal);

    /// <summary>The line whose serial number the screen asks for now; null when none.</summary>
    public StateCell<string?> SerialAsk { get; } = new(null);

    /// <summary>Takes scans while a dialog reads codes itself (serial entry, size picker); null: the ticket takes them.</summary>
    public Func<string, ScanFeedback?>? ScanIntercept { get; set; }

    /// <summary>The screen is there to ask: a new line of a serial-tracked item asks its number.</summary>
    public void AttachSerialHost()
    {
        if (_serialHost) return;
        _serialHost = true;
        Taking.Changed += t =>
        {
            if (SerialAsk.Value is not null) return;
            foreach (var line in t.Lines)
            {
                if (line.SerialNumber is not null || line.KitchenLocked || !PosSerial.IsActive(line) || SerialTrackingOf(line.ItemId) is null) continue;
                bool fresh;
                lock (_gate) fresh = _serialAsked.Add(line.LineId);
                if (!fresh) continue;
                SerialAsk.Value = line.LineId;
                return;
            }
        };
    }

    /// <summary>Serial numbers may be changed now (a ticket open and not being sent).</summary>
    public bool SerialCanEdit => Taking.Value is { Active: true, Submitting: false };

    /// <summary>The cashier closed the serial entry without a number: the line is not asked again.</summary>
    public void SerialDismiss(string lineId)
    {
        lock (_gate) _serialAsked.Add(lineId);
        if (SerialAsk.Value == lineId) SerialAsk.Value = null;
    }

    /// <summary>How the item's serial is tracked (serial or IMEI, required, warranty) as the product catalogue says; null when it is not.</summary>
    public PosSerialTracking? SerialTrackingOf(string itemId)
    {
        if (ProductOf(itemId) is not { } p) return null;
        return p["serialTracking"] switch
        {
            JsonObject s when Flag(s["on"]) || Str(s["kind"]) is not null =>
                new PosSerialTracking(Str(s["kind"]) ?? "serial", Flag(s["required"]), DravaTra.Catalog.ViewJson.Int(s["warrantyMonths"])),
            JsonValue v when v.TryGetValue<string>(out var kind) && kind is "serial" or "imei" => new PosSerialTracking(kind, false, null),
            JsonValue v when v.TryGetValue<bool>(out var on) && on => new PosSerialTracking("serial", false, null),
            _ => null,
        };
    }

    /// <summary>The other line of the ticket that already has this number; null when none.</summary>
    public string? SerialTakenInTicket(string lineId, string serial) =>
        Taking.Value.AllLines.FirstOrDefault(l => l.LineId != lineId && string.Equals(l.SerialNumber, serial, StringComparison.OrdinalIgnoreCase))?.LineId;

    /// <summary>The sale of this number not returned since (the piece was sold already); null when none or offline.</summary>
    public async Task<SerialSale?> SerialSoldNotReturnedAsync(string serial, CancellationToken ct)
    {
        if (!Online) return null;
        var reply = await CallAsync("serials/sold", new JsonObject { ["serial"] = serial, ["locationId"] = Taking.Value.Location?.Id }, ct).ConfigureAwait(false);
        return reply["receipt"] is JsonObject r && Str(r["id"]) is { } id
            ? new SerialSale(serial, new SerialSaleReceipt(id, (long?)Num(r["number"]), Str(r["issuedAt"])))
            : null;
    }

    /// <summary>
    /// Sets (or clears, with null) a line's serial. An unsent line of several pieces splits: one piece takes the number,
    /// the rest stays as a new line (<see cref="LineEditResult.RestLineId"/>, asked next). A sent line changes on the server, online only.
    /// </summary>
    public async Task<LineEditResult> ApplyLineSerialAsync(string lineId, string? serial, CancellationToken ct)
    {
        var t = Taking.Value;
        if (t.Lines.FirstOrDefault(l => l.LineId == lineId) is { KitchenLocked: false } line)
        {
            if (!SerialCanEdit) return new LineEditResult(LineEditOutcome.Rejected, "locked");
            string? rest = null;
            Update(s =>
            {
                if (s.Lines.FirstOrDefault(l => l.LineId == lineId) is not { } cur) return s;
                var lines = s.Lines.ToList();
                var i = lines.FindIndex(l => l.LineId == lineId);
                if (serial is not null && cur.Quantity > 1 && !cur.SoldByWeight)
                {
                    rest = NewLineId();
                    lines[i] = cur with { Quantity = 1, SerialNumber = serial };
                    lines.Insert(i + 1, cur with { LineId = rest, Quantity = cur.Quantity - 1, SerialNumber = null });
                }
                else lines[i] = cur with { SerialNumber = serial };
                return s with { Lines = lines };
            });
            if (rest is not null) lock (_gate) _sessionLines.Add(rest);
            return new LineEditResult(LineEditOutcome.Ok, null, rest);
        }
        if (t.SentLines.All(l => l.LineId != lineId) || t.TargetOrder is not { } order) return new LineEditResult(LineEditOutcome.Failed, "gone");
        if (!Online) return new LineEditResult(LineEditOutcome.NeedsNetwork);
        try
        {
            await CallAsync("orders/line-serial", new JsonObject { ["orderId"] = order.OrderId, ["lineId"] = lineId, ["serial"] = serial }, ct)
                .ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            return new LineEditResult(e is Garvora.Orders.Data.StaffApiException { Status: >= 400 and < 500 } ? LineEditOutcome.Rejected : LineEditOutcome.Failed, e.Message);
        }
        Update(s => s with { Lines = [.. s.Lines.Select(l => l.LineId == lineId ? l with { SerialNumber = serial } : l)] });
        return new LineEditResult(LineEditOutcome.Ok);
    }

    /// <summary>The line the serial command works on: the selected one when it is tracked, else the first tracked line without a number.</summary>
    public string? SerialTargetLine(string? selectedLineId)
    {
        var lines = Taking.Value.Lines.Where(l => PosSerial.IsActive(l) && SerialTrackingOf(l.ItemId) is not null).ToList();
        return lines.FirstOrDefault(l => l.LineId == selectedLineId)?.LineId ?? lines.FirstOrDefault(l => l.SerialNumber is null)?.LineId;
    }

    /// <summary>The item's product in the account's catalogue as kept (by item id, or a product naming the item).</summary>
    private JsonObject? ProductOf(string itemId)
    {
        if (_services.Products?.PeekAsync() is not { IsCompletedSuccessfully: true } peek || peek.Result is not { } map) return null;
        return map.GetValueOrDefault(itemId) ?? map.Values.FirstOrDefault(o => Str(o["itemId"]) == itemId);
    }
}
