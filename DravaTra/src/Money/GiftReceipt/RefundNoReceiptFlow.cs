using DravaTra.Catalog;
using DravaTra.Sync;
using Garvora.Device;
using Garvora.Orders.Bill;

namespace DravaTra.Money.GiftReceipt;

/// <summary>
/// A refund without a receipt: the cashier picks menu items (or types free amounts), the quantities and
/// prices, the method and reason; a manager approves when the operator may not refund; the refund receipt
/// is recorded, the money paid out and the fiscal refund printed. An interrupted refund resumes under the
/// same operation id, so no step runs twice.
/// </summary>
public sealed class RefundNoReceiptFlow(RefundNoReceiptPorts ports)
{
    private IReadOnlyDictionary<string, string> _inventory = new Dictionary<string, string>();
    private string? _opBase;
    private ReceiptApproval? _approval;

    public StateCell<RefundNoReceiptUi> State { get; } = new(new RefundNoReceiptUi(null));

    public RefundNoReceiptTexts T => RefundNoReceiptTexts.ForLocale(ports.Locale());

    /// <summary>The form can be sent: lines that are all complete, a total above zero, nothing running.</summary>
    public bool CanSubmit => State.Value.Form is { Busy: false } f && f.Lines.Count > 0 && f.Lines.All(l => l.Valid)
                             && RefundNoReceipt.Total(f.Lines, f.Currency) > 0;

    /// <summary>Opens an empty form over the current menu; a manager must approve unless the operator may void.</summary>
    public void Open()
    {
        if (State.Value.Form is not null) return;
        _opBase = null;
        _approval = null;
        var form = new NoReceiptRefundForm(ports.Currency(), RefundNoReceipt.Catalog(ports.Menu()),
            ports.Permissions() is not { CanVoid: true });
        State.Value = State.Value with { Form = form };
        _ = LoadInventoryAsync();
    }

    /// <summary>Closes the form, unless a submit is running.</summary>
    public void Close()
    {
        if (State.Value.Form is not { Busy: false } f) return;
        State.Value = new RefundNoReceiptUi(null, null, f.Progress is null ? null : T.Incomplete);
    }

    public void ClearDone() => State.Value = State.Value with { Done = null, Warning = null };

    /// <summary>Changes the form; nothing changes while a submit runs or once the refund is recorded.</summary>
    public void Edit(Func<NoReceiptRefundForm, NoReceiptRefundForm> edit)
    {
        if (State.Value.Form is not { Busy: false, Progress: null } f) return;
        var next = edit(f) with { Error = null };
        if (next.Lines.Count > f.Lines.Count && next.Lines[^1] is { Free: false, ItemId: { } id } && _inventory.Values.Contains(id))
            next = next with { Restock = true };
        State.Value = State.Value with { Form = next };
    }

    /// <summary>A scanned code picks its item (by POS code or the inventory's codes); an unknown code goes into the search.</summary>
    public void Scan(string? code)
    {
        var c = (code ?? "").Trim();
        if (c.Length == 0 || State.Value.Form is not { } f) return;
        var itemId = _inventory.GetValueOrDefault(c);
        var item = f.Catalog.FirstOrDefault(i => string.Equals(i.Code, c, StringComparison.OrdinalIgnoreCase) || i.Id == itemId);
        Edit(x => item is null ? x with { Query = c } : RefundNoReceipt.Pick(x, item));
    }

    /// <summary>Sends the refund, or resumes the one recorded already.</summary>
    public async Task SubmitAsync()
    {
        if (!CanSubmit || State.Value.Form is not { } f) return;
        var t = T;
        if (ports.LocationId() is not { } loc) { Fail(t.NoLocation); return; }
        if (ports.OpenShiftId() is not { } shift) { Fail(t.NoShift); return; }
        if (!ports.Online() && !ports.StationMode()) { Fail(t.Offline); return; }
        if (f.Progress is null && f.NeedsSenior && _approval is null)
        {
            var total = BillMoney.Format(RefundNoReceipt.Total(f.Lines, f.Currency), f.Currency);
            if (await ports.RequestApproval(t.Title + " · " + total).ConfigureAwait(false) is not { } approval) return;
            if (approval.ByRole is { Length: > 0 } role && !ports.PermissionsOfRole(role).CanVoid) { Fail(t.ApproverNoRight); return; }
            _approval = approval;
        }
        _opBase ??= ports.NewOpBase();
        Update(x => x with { Busy = true, Error = null });
        var request = new NoReceiptRefundRequest(loc, shift, _opBase, f.Lines, f.Method, f.Restock && f.Lines.Any(l => !l.Free),
            string.IsNullOrWhiteSpace(f.Reason) ? null : f.Reason.Trim(), f.Currency, ports.Country(), ports.BuildAudit(_approval), f.Progress);
        try
        {
            var done = await ports.Submit(request, new Progress(this), ports.Life).ConfigureAwait(false);
            var message = MoneyTexts.Fill(t.Done, "amount", BillMoney.Format(Math.Abs(done.Refund.Total), f.Currency))
                          + (done.Fiscal is { } fiscal ? " · " + ports.FiscalMessage(fiscal) : "");
            _opBase = null;
            _approval = null;
            State.Value = new RefundNoReceiptUi(null, message, done.CashDone && done.FiscalDone ? null : t.Incomplete);
            await ports.Recorded(f.Method).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            ports.Log(e, "refund without receipt");
            Update(x => x with { Busy = false, Error = t.Failed + ": " + e.Message });
        }
    }

    private async Task LoadInventoryAsync()
    {
        try { _inventory = await ports.Inventory(ports.Life).ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException) { ports.Log(e, "inventory codes"); }
    }

    private void Fail(string error) => Update(x => x with { Error = error });

    private void Update(Func<NoReceiptRefundForm, NoReceiptRefundForm> edit)
    {
        if (State.Value.Form is { } f) State.Value = State.Value with { Form = edit(f) };
    }

    /// <summary>Each step the controller reports lands on the form, so a resume knows where to go on.</summary>
    private sealed class Progress(RefundNoReceiptFlow flow) : IProgress<NoReceiptRefundProgress>
    {
        public void Report(NoReceiptRefundProgress value) => flow.Update(x => x with { Progress = value });
    }
}
