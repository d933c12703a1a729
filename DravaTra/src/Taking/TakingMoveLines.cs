/*
 * Drives the move-lines sheet through one StateCell. OpenAsync sets it to a loading state with the
 * bill's sent lines, then fills in targets or an error from orders/move-targets. ConfirmAsync
 * marks it Busy while posting orders/move-lines, then either clears it and reloads the bill
 * through StartAddItems or writes the error back. Dismiss clears it unless a move is running.
 * Refusals, server error codes and exceptions become a MoveLinesOutcome that
 * MoveLinesTexts.OutcomeError words, and caught exceptions also go to the onError callback.
 */
using System.Text.Json.Nodes;
using DravaTra.Controller;
using DravaTra.Host;
using Garvora.Device;
using Garvora.Orders.Data;
using Garvora.Orders.Logic;
using Garvora.UI.Controls;

namespace DravaTra.Taking;

/// <summary>
/// Moving lines of the open bill to another open bill or a free table (the sheet's model). Opening reads the targets
/// from the money API (<c>orders/move-targets</c>); confirming moves the lines (<c>orders/move-lines</c>), reloads the
/// bill and closes the sheet. <see cref="State"/> is null while the sheet is closed.
/// </summary>
public sealed class TakingMoveLines
{
    private readonly PosOrderController _ctl;
    private readonly MoveLinesTexts _texts;
    /// <summary>
    /// Gives the no-access wording that every OutcomeError call takes as its second argument.
    /// </summary>
    private readonly Func<string> _noAccess;
    private readonly Action<string> _flash;
    private readonly Action<Exception> _onError;

    private TakingMoveLines(PosOrderController ctl, MoveLinesTexts texts, Func<string> noAccess, Action<string> flash, Action<Exception> onError)
    {
        _ctl = ctl;
        _texts = texts;
        _noAccess = noAccess;
        _flash = flash;
        _onError = onError;
    }

    /// <summary>
    /// The constructor is private, so this factory is the only way to build the model.
    /// </summary>
    public static TakingMoveLines For(PosOrderController controller, MoveLinesTexts texts, Func<string> noAccess, Action<string> flash,
        Action<Exception> onError) => new(controller, texts, noAccess, flash, onError);

    /// <summary>
    /// Null means the sheet is closed. OpenAsync returns early while it is non-null, so a second
    /// tap never reloads a sheet already open.
    /// </summary>
    public StateCell<MoveLinesUi?> State { get; } = new(null);

    /// <summary>Lines can move from a stored, live bill that has lines.</summary>
    public bool CanOpen => _ctl.Taking.Value is { TargetOrder: { } o, DraftMode: false } t && o.Status != "draft" && t.AllLines.Any();

    /// <summary>
    /// Only sent, non-companion lines are offered, each marked movable; companion lines are left
    /// out, as they follow their owner.
    /// </summary>
    private static IReadOnlyList<MovableLine> Movable(TakingUi t) =>
        [.. t.SentLines.Where(l => !l.IsCompanion).Select(l => new MovableLine(l.LineId, l.Name, l.Quantity, true))];

    /// <summary>Opens the sheet with the bill's lines and loads the targets; without a saved bill, or with unsent lines, it says why.</summary>
    public async Task OpenAsync()
    {
        // OutcomeError may return null, so the flash falls back to an empty message.
        if (!CanOpen)
        {
            _flash(_texts.OutcomeError(new MoveLinesOutcome.Refused("nobill"), _noAccess()) ?? "");
            return;
        }
        if (State.Value is not null) return;
        var t = _ctl.Taking.Value;
        // With any unsent line the sheet stays closed and the "unsent" refusal is flashed.
        if (t.UnsentCount > 0)
        {
            _flash(_texts.OutcomeError(new MoveLinesOutcome.Refused("unsent"), _noAccess()) ?? "");
            return;
        }
        var order = t.TargetOrder!;
        // The lines show at once while the targets load, so the sheet can draw before the reply
        // comes back.
        State.Value = new MoveLinesUi { Loading = true, Lines = Movable(t) };
        // Without a host connection the sheet stays open with the offline wording and no request
        // is sent.
        if (_ctl.HostPost is not { } post || !_ctl.HostOnline)
        {
            State.Value = State.Value with { Loading = false, Error = _texts.Offline };
            return;
        }
        try
        {
            var r = await post.PostAsync("orders/move-targets", new JsonObject { ["orderId"] = order.OrderId, ["locationId"] = order.LocationId });
            static string? S(JsonNode? n) => DravaTra.Catalog.ViewJson.Str(n);
            // The current bill is dropped from the open bills, and so are entries without an
            // orderId. A missing label falls back to "#" plus the number, e.g. orderNumber 12
            // gives "#12".
            var bills = (r?["openBills"] as JsonArray ?? []).OfType<JsonObject>()
                .Where(o => S(o["orderId"]) is { } id && id != order.OrderId)
                .Select(o => new MoveTarget.Order(S(o["orderId"])!, S(o["label"]) ?? "#" + S(o["orderNumber"]))).ToList();
            // Tables without an id are skipped, and a missing name shows the id instead.
            var tables = (r?["freeTables"] as JsonArray ?? []).OfType<JsonObject>()
                .Where(o => S(o["id"]) is not null).Select(o => new MoveTarget.Table(S(o["id"])!, S(o["name"]) ?? S(o["id"])!)).ToList();
            // The sheet may have been dismissed during the await; then State is null and the reply
            // is dropped.
            if (State.Value is { } ui) State.Value = ui with { Loading = false, Targets = new MoveTargets(bills, tables) };
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _onError(e);
            // The same null check as above, so an error never reopens a dismissed sheet.
            if (State.Value is { } ui) State.Value = ui with { Loading = false, Error = _texts.OutcomeError(OutcomeOf(e), _noAccess()) };
        }
    }

    /// <summary>Closes the sheet unless a move is running.</summary>
    public void Dismiss()
    {
        if (State.Value is { Busy: true }) return;
        State.Value = null;
    }

    /// <summary>
    /// Moves the picked lines to the target (approved by a manager when the person may not void); done, the bill is read
    /// again and the sheet closes.
    /// </summary>
    public async Task ConfirmAsync(IReadOnlyList<LineMoveRef> refs, MoveTarget target, CancellationToken ct)
    {
        // Nothing happens unless the sheet is open and idle and the bill still has a stored order.
        if (State.Value is not { Busy: false, Loading: false } ui || _ctl.Taking.Value.TargetOrder is not { } order) return;
        MoveLinesOutcome outcome;
        Money.ReceiptApproval? approval = null;
        // The cases run in order: no picked lines, then no connection, then approval. Approval is
        // asked only when VoidPermissions reports CanVoid false and a MoveApproval prompt exists.
        // The prompt names the picked lines joined by ", ", and a null answer cancels the move.
        if (refs.Count == 0) outcome = new MoveLinesOutcome.Refused("empty");
        else if (_ctl.HostPost is not { } post || !_ctl.HostOnline) outcome = new MoveLinesOutcome.Offline();
        else if (_ctl.VoidPermissions?.Invoke() is { CanVoid: false } && _ctl.MoveApproval is { } ask
            && (approval = await ask(string.Join(", ", ui.Lines.Where(l => refs.Any(r => r.LineId == l.LineId)).Select(l => l.Name))))
            is null)
            outcome = new MoveLinesOutcome.Cancelled();
        else
        {
            // Busy makes Dismiss and a second confirm do nothing until the move ends, and it
            // clears any earlier error.
            State.Value = ui with { Busy = true, Error = null };
            try
            {
                // Each confirm gets a fresh opId from the current time in milliseconds. A target
                // of any other kind sends "to" as null.
                var body = new JsonObject
                {
                    ["orderId"] = order.OrderId, ["locationId"] = order.LocationId,
                    ["lines"] = new JsonArray([.. refs.Select(r => (JsonNode)new JsonObject { ["lineId"] = r.LineId, ["quantity"] = r.Quantity })]),
                    ["to"] = target switch
                    {
                        MoveTarget.Order o => new JsonObject { ["orderId"] = o.OrderId },
                        MoveTarget.Table tb => new JsonObject { ["tableId"] = tb.Id, ["tableName"] = tb.Name },
                        _ => null,
                    },
                    ["opId"] = Uuid7.Generate(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()),
                    ["approval"] = PosOrderController.ApprovalJson(approval),
                };
                var reply = await post.PostAsync("orders/move-lines", body, ct);
                // An "error" string in the reply is mapped by MoveOutcome. Any other reply,
                // including a null one, counts as Moved.
                outcome = reply?["error"] is JsonValue code && code.TryGetValue<string>(out var c) ? PosOrderController.MoveOutcome(c) : new MoveLinesOutcome.Moved();
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _onError(e);
                outcome = OutcomeOf(e);
            }
        }
        var error = _texts.OutcomeError(outcome, _noAccess());
        // For an outcome that closes the sheet, a null error flashes Done and an empty one flashes
        // nothing. The bill is then reloaded through StartAddItems with the current table's id.
        if (MoveLinesTexts.ClosesSheet(outcome))
        {
            State.Value = null;
            if (error is null) _flash(_texts.Done); else if (error.Length > 0) _flash(error);
            _ctl.StartAddItems(order, _ctl.Taking.Value.Table?.Id);
            return;
        }
        // Otherwise the sheet stays open, Busy is lifted and an empty error is stored as null.
        if (State.Value is { } now) State.Value = now with { Busy = false, Error = string.IsNullOrEmpty(error) ? null : error };
    }

    /// <summary>
    /// The order of the arms matters: a 403 or 409 wins over any error code the exception carries.
    /// Network failures read as offline, and anything else reads as failed.
    /// </summary>
    private static MoveLinesOutcome OutcomeOf(Exception e) => e switch
    {
        StaffApiException { Status: 403 } => new MoveLinesOutcome.Forbidden(),
        StaffApiException { Status: 409 } => new MoveLinesOutcome.Stale(),
        StaffApiException { ErrorCode: { Length: > 0 } code } => PosOrderController.MoveOutcome(code),
        HttpRequestException => new MoveLinesOutcome.Offline(),
        _ => new MoveLinesOutcome.Failed(),
    };
}
