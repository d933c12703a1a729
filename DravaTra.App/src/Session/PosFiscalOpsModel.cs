/*
 * Drives a fiscal operations panel by publishing an immutable FiscalOpsUiState through State,
 * replacing it with `with` copies rather than editing it. Each command method resolves the shift's
 * store, may ask the user to confirm, and sends one fiscal command through RunAsync. RunAsync
 * turns the result into a toned message line. Cash-outs by an operator who cannot approve also
 * need a supervisor approval that travels with the request. RefreshStatusAsync reads the shift
 * state from the status reply, and the Z, open-shift and cancel commands start a refresh after
 * they finish.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using Garvora.Core.Support;
using Garvora.Device;
using DravaTra.Catalog;
using DravaTra.Money;

namespace DravaTra.App.Session;

/// <summary>
/// State of the fiscal operations panel: the store the shift is on, the
/// fiscal status, and the outcome of the last command.
/// </summary>
public sealed record FiscalOpsUiState
{
    /// <summary>
    /// Rewritten on every LocationId() call: filled when the shift's store resolves, and cleared
    /// when it does not.
    /// </summary>
    public string? LocationId { get; init; }
    public string? LocationName { get; init; }

    /// <summary>A command is in flight. The rest of the panel locks.</summary>
    public bool Busy { get; init; }

    /// <summary>
    /// Status stays null unless the status reply is Ok and carries a JSON object; StatusError is
    /// set only when the reply is not Ok.
    /// </summary>
    public bool StatusLoading { get; init; }
    public FiscalStatusView? Status { get; init; }
    public string? StatusError { get; init; }

    /// <summary>Outcome of the last command — success or failure, in words.</summary>
    public FiscalOpLine? Result { get; init; }
}

public sealed class PosFiscalOpsModel
{
    private PosSession _session;
    private readonly PosOperatorModel _op;
    /// <summary>
    /// Called with title, message and confirm-button text; a false result aborts the command before
    /// anything is sent.
    /// </summary>
    private readonly Func<string, string, string, Task<bool>> _confirm;

    public PosFiscalOpsModel(PosSession session, PosOperatorModel op,
        Func<string, string, string, Task<bool>> confirm)
    {
        _session  = session;
        _op       = op;
        _confirm  = confirm;
        State     = new StateCell<FiscalOpsUiState>(new FiscalOpsUiState());
    }

    public StateCell<FiscalOpsUiState> State { get; }

    /// <summary>
    /// Each set publishes a whole new record through State, so every change is written as a `with`
    /// copy of the current value.
    /// </summary>
    private FiscalOpsUiState S
    {
        get => State.Value;
        set => State.Value = value;
    }

    /// <summary>The shift's language.</summary>
    private string Lang => _session.Locale;
    /// <summary>
    /// Panel text by key in the shift's language; T gives the same language's fixed texts.
    /// </summary>
    private string P(string key) => PosFiscalGuide.Panel(key, Lang);
    private PosFiscalOpsTexts T => PosFiscalOpsTexts.For(Lang);

    /// <summary>The store the shift is on; null and an error line once the
    /// terminal lost its assignment.</summary>
    private string? LocationId()
    {
        // Resolving also writes the store into state, and Currency reads it from there. A failure
        // clears the store and puts the no-location error in Result, so callers only need to stop
        // on null.
        if (_session.ResolveLocation() is ShiftLocationResolution.Resolved r)
        {
            S = S with { LocationId = r.Location.Id, LocationName = r.Location.DisplayName };
            return r.Location.Id;
        }
        S = S with
        {
            LocationId = null, LocationName = null,
            Result = new FiscalOpLine(FiscalOpTone.Error, T.NoLocation),
        };
        return null;
    }

    private string Currency
    {
        get
        {
            string? id = S.LocationId;
            // An empty string means no store, and the cash amount then shows without a currency
            // suffix.
            return id is null ? "" : _session.CurrencyOf(id);
        }
    }

    public async Task RefreshStatusAsync()
    {
        string? id = LocationId();
        if (id is null) return;

        // The previous Status is kept while loading; only the error is cleared.
        S = S with { StatusLoading = true, StatusError = null };

        FiscalOpResult r;
        try
        {
            // Cancellation of the session's lifetime still propagates. Any other exception becomes
            // a local Unknown, so the panel shows an error instead of throwing.
            r = await _session.FiscalOps.SendAsync(FiscalCommand.Status, id, ct: _session.Life);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            r = new FiscalOpResult.Unknown(e.Message, FiscalOpVia.Local);
        }

        // An Ok reply whose data is not an object leaves both Status and StatusError null.
        S = S with
        {
            StatusLoading = false,
            Status = r is FiscalOpResult.Ok { Data: JsonObject o } ? StatusOf(o) : null,
            StatusError = r is FiscalOpResult.Ok ? null : P("statusError"),
        };
    }

    // ---- operations -------------------------------------------------------

    public Task XReportAsync() => RunAsync(
        FiscalCommand.XReport, body: null, confirmed: false, approval: null,
        done: ok => ok.Number is { } n
            ? PosFiscalGuide.Fill(P("xDoneNumber"), ("n", n))
            : P("xDone"),
        failed: P("xFailed"));

    public async Task ZReportAsync()
    {
        // Passes confirmed: true only after the user agreed. zUnknown selects Z-specific wording
        // when the outcome is uncertain.
        if (!await _confirm(P("zConfirmTitle"), P("zConfirmMessage"), P("zConfirmOk"))) return;
        await RunAsync(
            FiscalCommand.ZReport, body: null, confirmed: true, approval: null,
            done: ok => ok.Number is { } n
                ? PosFiscalGuide.Fill(P("zDoneNumber"), ("n", n))
                : P("zDone"),
            failed: P("zFailed"),
            zUnknown: true);
        // The Z may have closed the day while the status read before it
        // still says open — refresh so the panel shows the current shift.
        _ = RefreshStatusAsync();
    }

    public async Task OpenShiftAsync()
    {
        await RunAsync(FiscalCommand.OpenShift, body: null, confirmed: false, approval: null,
            done: _ => T.OpenShiftDone, failed: T.OpenShiftFailed);
        // Not awaited, so the refresh runs after RunAsync has already cleared Busy.
        _ = RefreshStatusAsync();
    }

    /// <summary>+1 takes money in, −1 takes it out. <paramref name="minor"/>
    /// is the amount's own minor units — never multiplied again.</summary>
    public async Task CashAsync(int sign, long minor, string? text = null)
    {
        // Zero or negative amounts are dropped silently; direction comes only from sign.
        if (minor <= 0) return;
        // Shown amount divides by 100, so minor 12345 reads "123.45", followed by the currency
        // when one is known.
        string amount = (minor / 100.0).ToString("0.00", CultureInfo.InvariantCulture)
            + (Currency.Length > 0 ? " " + Currency : "");

        // Only a cash-out asks for confirmation; a cash-in goes straight to the approval check and
        // send.
        if (sign < 0 &&
            !await _confirm(
                PosFiscalGuide.Label("cashOutConfirmTitle", Lang) + " " + amount,
                PosFiscalGuide.Fill(PosFiscalGuide.Label("cashOutConfirmBody", Lang), ("amount", amount)),
                PosFiscalGuide.Label("cashOutConfirmOk", Lang)))
            return;

        // A cash-out by an operator who cannot approve needs a supervisor's
        // approval first.
        JsonObject? approval = null;
        if (sign < 0 && !CanApprove())
        {
            ReceiptApproval? card = await _op.RequestApprovalAsync(
                ApprovalKind.CashOut, T.CashOutApproval);
            // A null card means no approval was given, and nothing is sent.
            if (card is null) return;
            // The approval carries bySub always and ticket only when the card has a non-empty one.
            approval = new JsonObject { ["bySub"] = card.BySub };
            if (!string.IsNullOrEmpty(card.Ticket)) approval["ticket"] = card.Ticket;
        }

        // The amount goes out signed and unscaled: a cash-out of 12345 is sent as -12345.
        await RunAsync(FiscalCommand.Cash,
            body: PosFiscalOps.CashPayload(sign * minor, PosFiscalOps.CashTextOf(text)),
            confirmed: false, approval: approval,
            done: _ => PosFiscalGuide.Fill(
                P(sign > 0 ? "cashInDone" : "cashOutDone"), ("amount", amount)),
            failed: P(sign > 0 ? "cashInFailed" : "cashOutFailed"));
    }

    public async Task CancelReceiptAsync()
    {
        if (!await _confirm(P("cancelConfirmTitle"), P("cancelConfirmMessage"), P("cancelConfirmOk")))
            return;
        await RunAsync(FiscalCommand.Cancel, body: null, confirmed: true, approval: null,
            done: _ => P("cancelDone"), failed: P("cancelFailed"));
        _ = RefreshStatusAsync();
    }

    public async Task SettleAsync()
    {
        if (!await _confirm(P("settleConfirmTitle"), P("settleConfirmMessage"), P("settleConfirmOk")))
            return;

        await RunAsync(FiscalCommand.TerminalSettle, body: null, confirmed: true, approval: null,
            done: ok =>
            {
                // Skipped only when data.result.skipped is the boolean true; a missing,
                // non-boolean or false value reports a normal settle.
                bool skipped = (ok.Data as JsonObject)?["result"] is JsonObject r
                    && r["skipped"] is JsonValue v && v.TryGetValue(out bool s) && s;
                return skipped ? P("settleSkipped") : P("settleDone");
            },
            failed: P("settleFailed"));
    }

    /// <summary>
    /// Clears only the message line; status and location stay.
    /// </summary>
    public void DismissResult() => S = S with { Result = null };

    // ---- shared -----------------------------------------------------------

    private bool CanApprove() => _session.Operator.Value.Permissions is not { } p || p.CanApprove;

    /// <summary>
    /// Serialises commands through Busy. A call made while another is in flight returns with no
    /// message, even after its confirmation dialog was accepted.
    /// </summary>
    private async Task RunAsync(FiscalCommand cmd, JsonObject? body, bool confirmed,
        JsonObject? approval, Func<FiscalOpResult.Ok, string> done, string failed,
        bool zUnknown = false)
    {
        if (S.Busy) return;
        string? id = LocationId();
        if (id is null) return;

        // The old Result is cleared so a stale outcome never shows beside a new command.
        S = S with { Busy = true, Result = null };

        FiscalOpResult r;
        try
        {
            r = await _session.FiscalOps.SendAsync(cmd, id, body, confirmed, approval, _session.Life);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            r = new FiscalOpResult.Unknown(e.Message, FiscalOpVia.Local);
        }

        // Logs the command's cloud name, the result type and any error text for every outcome,
        // including local failures.
        _session.Log.Info("fiscal-ops", cmd.Cloud + ": " + r.GetType().Name
            + (r.ErrorText is { } et ? " — " + et : ""));

        S = S with { Busy = false, Result = LineOf(r, done, failed, zUnknown) };
    }

    /// <summary>
    /// Ok becomes an Ok line with the caller's text. Unknown and Z-uncertain refusals become
    /// warnings. Refused, NoRoute and any other result become errors that start with the failed
    /// text.
    /// </summary>
    internal FiscalOpLine LineOf(FiscalOpResult r, Func<FiscalOpResult.Ok, string> done,
        string failed, bool zUnknown)
    {
        switch (r)
        {
            case FiscalOpResult.Ok ok:
                return new FiscalOpLine(FiscalOpTone.Ok, done(ok));

            // The outcome is not known: the command may or may not have run.
            case FiscalOpResult.Unknown:
                return new FiscalOpLine(
                    FiscalOpTone.Warning,
                    zUnknown ? PosFiscalGuide.Label("zUnknown", Lang) : T.Unknown);

            // The command ran and the printer said no. The error is a
            // machine label — translate it, never show it raw to the cashier.
            case FiscalOpResult.Refused rf:
                // For a Z, some refusal errors mean the day may or may not be closed, so they are
                // shown as the same warning as Unknown.
                if (zUnknown && PosFiscalGuide.IsZOutcomeUnknown(rf.Error))
                    return new FiscalOpLine(FiscalOpTone.Warning,
                        PosFiscalGuide.Label("zUnknown", Lang));
                return RefusedLine(rf, failed);

            case FiscalOpResult.NoRoute:
                return new FiscalOpLine(FiscalOpTone.Error, failed + ": " + T.NoRoute);

            default:
                return new FiscalOpLine(FiscalOpTone.Error, failed);
        }
    }

    /// <summary>A refusal comes back as a machine label. The cashier gets
    /// words from the guide — never the raw label.</summary>
    private FiscalOpLine RefusedLine(FiscalOpResult.Refused r, string failed)
    {
        // Policy gates get their own words.
        string? gate = r.Code switch
        {
            "staff_pos_edit_required" => T.NeedPosEdit,
            "staff_void_required" => T.NeedVoid,
            "cash_out_approval_required" => T.NeedCashOutApproval,
            "unknown_command" => T.OldBridge,
            "station_managed" => T.StationManaged,
            _ => null,
        };
        // Policy gates are matched on Code before the guide is consulted on Error. An unmatched
        // code falls through to the guide.
        if (gate is not null)
            return new FiscalOpLine(FiscalOpTone.Error, failed + ": " + gate);

        FiscalFailureGuide g = PosFiscalGuide.Guide(r.Error, Lang);
        // The guide object travels with the line, beyond its title, for the panel to use.
        return new FiscalOpLine(FiscalOpTone.Error, failed + ": " + g.Title, g);
    }

    private FiscalStatusView StatusOf(JsonObject o)
    {
        // The state counts only when it is a JSON string; the number is taken from any node's text
        // form.
        string? state = (o["ops"]?["shift"] as JsonObject)?["state"] is JsonValue v
            && v.TryGetValue(out string? s) ? s : null;
        string? number = (o["ops"]?["shift"] as JsonObject)?["number"]?.ToString();

        // With state "open" and number "42", the text is the shiftOpenNumber label filled with 42.
        // With "open" and no number it is the plain open label, and any other or missing state is
        // unknown.
        string shift = state switch
        {
            "open" => number is { Length: > 0 }
                ? PosFiscalGuide.Fill(P("shiftOpenNumber"), ("n", number)) : P("shiftOpen"),
            "expired" => P("shiftExpired"),
            "closed" => P("shiftClosed"),
            _ => P("shiftUnknown"),
        };

        // Null when lastZNumber is absent or empty, so the panel can omit that line.
        string? lastZ = (o["lastZNumber"] as JsonValue)?.ToString() is { Length: > 0 } z
            ? PosFiscalGuide.Fill(P("lastZNumber"), ("n", z)) : null;

        // True only for a boolean true; a string "true" or a missing field counts as closed.
        bool receiptOpen = (o["receiptOpen"] as JsonValue)?.TryGetValue(out bool ro) == true && ro;

        return new FiscalStatusView(shift, lastZ, receiptOpen,
            state == "expired");
    }
}
