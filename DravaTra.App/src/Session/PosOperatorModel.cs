using System;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Garvora.Core.Models;
using Garvora.Device;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Taking;
using DravaTra.App.Strings;

namespace DravaTra.App.Session;

/// <summary>The PIN pad: wires the shared <see cref="PinPadUiState"/> terminal loop to
/// the operator session and the approval prompt it raises.</summary>
public sealed class PosOperatorModel
{
    private readonly PosSession _session;

    /// <summary>The one input the pad reads: request, digits, busy/error.</summary>
    public StateCell<PinPadUiState> Pad { get; }

    /// <summary>Static digit limit rendered by the PIN dots.</summary>
    public const int PinMin = 4;
    public const int PinMax = 6;

    public PosOperatorModel(PosSession session)
    {
        _session = session;
        Pad = new StateCell<PinPadUiState>(new PinPadUiState(null, ""));
    }

    private TaskCompletionSource<ReceiptApproval?>? _approval;
    private RemoteApprovalFlow? _remote;

    /// <summary>The remote half of a waiting approval — opened on the first
    /// <see cref="RequestApprovalAsync(ApprovalKind, string?)"/>.</summary>
    public RemoteApprovalFlow Remote => _remote ??= CreateRemote();

    /// <summary>The pad's language, for anything that renders outside its bindings.</summary>
    public RemoteApprovalTexts RemoteTexts => RemoteApprovalTexts.ForLocale(_session.Locale);

    private RemoteApprovalFlow CreateRemote()
    {
        var remote = new RemoteApprovalFlow(
            new RemoteApprovalApi(MoneyApi.Of(_session.StaffApi),
                (path, ct) => _session.StaffApi.GetAsync(path, ct)));
        remote.Approved += OnRemoteApproved;
        // Close resolves a still-waiting approval as dismissed. After OnRemoteApproved has cleared
        // it, there is nothing left to resolve.
        remote.Finished += Close;
        return remote;
    }

    /// <summary>Append one digit, up to <see cref="PinMax"/>.</summary>
    public void Digit(char d)
    {
        var st = Pad.Value;
        // Input is ignored while a verification is in flight. char.IsAsciiDigit rejects non-ASCII
        // digit characters.
        if (st.Busy || st.Value.Length >= PinMax || !char.IsAsciiDigit(d)) return;
        Pad.Value = st with { Value = st.Value + d, Error = null };
    }

    /// <summary>Full badge keypad: keep at most six contiguous ASCII letters or digits.
    /// Punctuation and runs longer than six are ignored.</summary>
    public void Key(char c)
    {
        var st = Pad.Value;
        if (st.Busy || !StaffBadge.AcceptsKey(c)) return;
        var next = StaffBadge.InputValue(st.Value + c);
        // If the badge filter dropped the key, leave the state untouched so a shown error stays
        // visible.
        if (next == st.Value) return;
        Pad.Value = st with { Value = next, Error = null };
    }

    /// <summary>Submit is offered as soon as the entry classifies as a badge or a pin.</summary>
    public static bool CanSubmit(PinPadUiState st)
        => !st.Busy && StaffBadge.Classify(st.Value) is not null;

    public void Backspace()
    {
        var st = Pad.Value;
        // Guards the range below, which throws on an empty string.
        if (st.Busy || st.Value.Length == 0) return;
        Pad.Value = st with { Value = st.Value[..^1], Error = null };
    }

    /// <summary>Dismiss the pad without acting.</summary>
    public void Close()
    {
        // The lock pad cannot be dismissed. It leaves only through a successful unlock submit or
        // ReleaseLockForSignOut. This also makes the remote flow's Finished → Close a no-op while
        // locked.
        if (IsLocked) return;
        _remote?.Abandon();
        Pad.Value = new PinPadUiState(null, "");
        // The field is cleared before the result is set, so a caller that immediately requests a
        // new approval is not overwritten.
        var waiting = _approval;
        _approval = null;
        waiting?.TrySetResult(null);
    }

    /// <summary>Check the digits against the local PIN; act on the request once the
    /// operator is established.</summary>
    public async Task SubmitAsync()
    {
        var req = Pad.Value.Request;
        // Busy blocks a second submit while the first verification is awaited.
        if (req is null || Pad.Value.Busy) return;
        var entry = StaffBadge.Classify(Pad.Value.Value);
        if (entry is null) return;
        // Busy is set before the await, so keys and backspace are ignored until a result arrives.
        Pad.Value = Pad.Value with { Busy = true, Error = null };

        PinOperator? ok;
        try
        {
            ok = entry.Kind == PinPadEntryKind.Badge
                ? await _session.Controller.VerifyBadgeAsync(
                    entry.Value, _session.Life)
                : await _session.Controller.VerifyPinAsync(entry.Value, _session.Life);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // An unreachable verifier is not a denial — surface the failure
            // instead of deadlocking the pad on busy=true.
            Pad.Value = Pad.Value with { Busy = false, Error = PosAppStrings.PosPinNetworkError };
            return;
        }

        // Digits are cleared so the next attempt starts empty. The message names badge or PIN
        // according to what was entered.
        if (ok is null)
        {
            Pad.Value = Pad.Value with
            {
                Busy = false, Value = "",
                Error = entry.Kind == PinPadEntryKind.Badge
                    ? PosAppStrings.ServiceBadgeInvalid
                    : PosAppStrings.PosPinInvalid,
            };
            return;
        }

        // The pad may have been locked or replaced while the verification was awaited.
        if (!ReferenceEquals(Pad.Value.Request, req)) return;
        switch (req)
        {
            case PinPadRequest.Switch:
                _session.SetOperator(ok);
                Pad.Value = new PinPadUiState(null, "");
                break;
            case PinPadRequest.Lock:
                _session.SetOperator(ok);
                // Clearing the stored lock owner keeps RestoreLock from raising the lock pad again
                // on relaunch. Whoever unlocks becomes the operator.
                _session.Prefs.ScreenLockedBy = null;
                Pad.Value = new PinPadUiState(null, "");
                break;
            case PinPadRequest.Approve approve:
                // Only an operator allowed to approve may stamp the approval.
                if (!PosPermissions.ForOperator(ok.Role, ok.Pos, _session.Permissions).CanApprove)
                {
                    Pad.Value = Pad.Value with
                    {
                        Busy = false, Value = "", Error = PosAppStrings.PosPinNoApproveRights,
                    };
                    return;
                }
                // Abandon the remote half before completing, so a supervisor app cannot also
                // answer this prompt. The approval is taken first: Abandon's Finished → Close
                // would otherwise resolve it as dismissed.
                var waiting = _approval;
                _approval = null;
                _remote?.Abandon();
                Pad.Value = new PinPadUiState(null, "");
                waiting?.TrySetResult(new ReceiptApproval
                {
                    BySub = ok.Sub,
                    ByName = ok.Name,
                    ByRole = ok.Role,
                    Kind = ApprovalKinds.Wire(approve.Kind),
                    Detail = approve.Detail,
                    At = DateTimeOffset.UtcNow.ToString("O"),
                    Ticket = ok.Ticket,
                });
                break;
            case PinPadRequest.MenuPeriod:
                // A null result closes the pad; an error keeps it open with the digits cleared.
                var error = MenuPeriodPin is { } editMp
                    ? await editMp(ok)
                    : null;
                Pad.Value = error is null
                    ? new PinPadUiState(null, "")
                    : Pad.Value with { Busy = false, Value = "", Error = error };
                break;
            case PinPadRequest.ItemEdit itemEdit:
                var itemError = ItemEditPin is { } editItem
                    ? await editItem(ok)
                    : null;
                Pad.Value = itemError is null
                    ? new PinPadUiState(null, "")
                    : Pad.Value with { Busy = false, Value = "", Error = itemError };
                break;
            case PinPadRequest.BarcodeBind barcodeBind:
                var bindError = BarcodeBindPin is { } bindPin
                    ? await bindPin(ok)
                    : null;
                Pad.Value = bindError is null
                    ? new PinPadUiState(null, "")
                    : Pad.Value with { Busy = false, Value = "", Error = bindError };
                break;
        }
    }

    /// <summary>Runs after the item-edit PIN was accepted; returns an error to show,
    /// or null to close the pad.</summary>
    public Func<PinOperator, Task<string?>>? ItemEditPin { get; set; }

    public Func<PinOperator, Task<string?>>? MenuPeriodPin { get; set; }

    /// <summary>Open the menu-period PIN pad.</summary>
    public void RequestMenuPeriodPin()
    {
        Open(new PinPadRequest.MenuPeriod());
    }

    /// <summary>Open the per-item editor's PIN pad for the item whose action surface the
    /// operator just tapped.</summary>
    public void RequestItemEditPin(string itemName) => Open(new PinPadRequest.ItemEdit(itemName));

    /// <summary>External product bind in the admin edit surface; returns an error to show,
    /// or null to close the pad.</summary>
    public Func<PinOperator, Task<string?>>? BarcodeBindPin { get; set; }

    /// <summary>Open the pad for an external bind scan.</summary>
    public void RequestBarcodeBindPin(string code)
    {
        Open(new PinPadRequest.BarcodeBind(code));
    }

    /// <summary>Ask a manager to approve a destructive sale on the PIN pad; resolves to
    /// the sealed stamp, or null when dismissed.
    /// <c>detail</c> travels as a request parameter and names the pending sale.</summary>
    public Task<ReceiptApproval?> RequestApprovalAsync(ApprovalKind kind, string? detail = null)
        => RequestApprovalAsync(kind, detail, new RemoteApprovalScope(), null);

    /// <summary>Ask for approval with a scope and an optional subject order, for
    /// supervisor apps that did not take the action themselves.</summary>
    public Task<ReceiptApproval?> RequestApprovalAsync(
        ApprovalKind kind, string? detail, RemoteApprovalScope scope,
        (string LocationId, string OrderId)? subjectOrder = null)
    {
        // One prompt at a time.
        _approval?.TrySetResult(null);
        // The previous prompt is always resolved as dismissed first, even when locked and no new
        // prompt opens.
        if (IsLocked) return Task.FromResult<ReceiptApproval?>(null);

        // Continuations run asynchronously, so an awaiting caller never resumes inside
        // TrySetResult while Close, Lock or SubmitAsync is still changing the pad state.
        var tcs = new TaskCompletionSource<ReceiptApproval?>(TaskCreationOptions.RunContinuationsAsynchronously);

        // Lack-limit approvals are answered on the pad only; every other kind is
        // also offered to a supervisor app. The new prompt is held only after that, since
        // an Abandon there closes the pad through Finished → Close.
        if (kind == ApprovalKind.LackLimit) _remote?.Abandon();
        else StartRemote(kind, detail, scope, subjectOrder);
        _approval = tcs;

        Pad.Value = new PinPadUiState(new PinPadRequest.Approve(kind, detail), "");
        return tcs.Task;
    }

    /// <summary>Prefer the explicit target location, then fall back to this terminal's
    /// current location.</summary>
    private void StartRemote(ApprovalKind kind, string? detail,
        RemoteApprovalScope scope, (string LocationId, string OrderId)? subjectOrder)
    {
        // An empty subject location falls back to the terminal's own location, just as a missing
        // one does.
        var locationId = subjectOrder?.LocationId is { Length: > 0 } subject
            ? subject
            : _session.Controller.Taking.Value.Location?.Id;
        if (string.IsNullOrWhiteSpace(locationId))
        {
            // With no location there is no remote path, so drop any flow still running for an
            // earlier prompt. The approval is then answered on the pad only.
            _remote?.Abandon();
            return;
        }

        // The order anchor is read lazily by the remote flow, under its own token. The ticket may
        // be null when no operator is set.
        Remote.Start(new RemoteApprovalFlow.Ask(
            locationId, ApprovalKinds.Wire(kind), detail, Operator?.Ticket, Context));

        Task<RemoteApprovalContext> Context(System.Threading.CancellationToken ct)
            => RemoteContextAsync(scope, subjectOrder, ct);
    }

    /// <summary>The ticket stage of the remote path: read the current order anchor —
    /// bounded, because a dead binding must degrade to "answer here"
    /// rather than strand the destructive action on the PIN pad.</summary>
    private async Task<RemoteApprovalContext> RemoteContextAsync(
        RemoteApprovalScope scope, (string LocationId, string OrderId)? subjectOrder,
        CancellationToken ct)
    {
        if (subjectOrder is { } subject)
        {
            var folder = _session.Monitor.OrderFolder(subject.LocationId);
            var subjectOrderId = subject.OrderId;
            // This path passes the fetched file itself, which is null when the read failed.
            var subjectAnchor = await AnchorAsync(folder, subject.OrderId, ct);
            return RemoteApprovalTicket.OrderContext(
                subjectOrderId, subjectAnchor, folder, scope);
        }

        var taking = _session.Controller.Taking.Value;
        var order = taking.TargetOrder;
        if (order is null)
            return RemoteApprovalTicket.Context(taking, 0, null, scope);

        var domain = _session.Monitor.OrderFolder(order.LocationId);
        // A failed or timed-out anchor read becomes revision 0.
        var anchor = (await AnchorAsync(domain, order.OrderId, ct))?.OrderRevision ?? 0;
        return RemoteApprovalTicket.Context(taking, anchor, domain, scope);
    }

    /// <summary>One bounded read of an order's current anchor. A failure other than the
    /// caller's own cancellation yields null, which the caller treats as unreachable.</summary>
    private async Task<OrderFile?> AnchorAsync(string folder, string orderId, CancellationToken ct)
    {
        // The 4-second limit is linked to the caller's token. If the timer fires, the resulting
        // cancellation is caught below as a plain failure and yields null. Only the caller's own
        // cancellation propagates.
        using var bounded = CancellationTokenSource.CreateLinkedTokenSource(ct);
        bounded.CancelAfter(TimeSpan.FromSeconds(4));
        try
        {
            return await _session.Monitor.OrdersRepository.FetchOrderDetailsAsync(
                folder, orderId, bounded.Token);
        }
        catch (Exception) when (!ct.IsCancellationRequested)
        {
            return null;
        }
    }

    /// <summary>The receipt audit for the current operator and an optional approval;
    /// null when there is neither.</summary>
    public ReceiptAudit? BuildAudit(ReceiptApproval? approval = null)
    {
        var op = Operator;
        // An audit with neither operator nor approval carries nothing, so none is built.
        if (op is null && approval is null) return null;
        return new ReceiptAudit
        {
            Operator = op is null
                ? null
                : new ReceiptOperator
                {
                    Sub = op.Sub,
                    Name = op.Name,
                    Role = op.Role,
                    Ticket = op.Ticket,
                },
            Approval = approval,
        };
    }

    private void OnRemoteApproved(ReceiptApproval approval)
    {
        // Nothing waits on the remote flow itself: RequestApprovalAsync already held
        // the pad open, so the handshake result completes that same loop — as if the
        // operator had keyed the verifier's PIN instead.
        var waiting = _approval;
        _approval = null;
        Pad.Value = new PinPadUiState(null, "");
        waiting?.TrySetResult(approval);
    }

    /// <summary>The current operator, for the receipt audit.</summary>
    public PinOperator? Operator => _session.Operator.Value.Operator;

    /// <summary>Raise the pad to switch the operator.</summary>
    public void OpenSwitch() => Open(PinPadRequest.Switch.Instance);

    /// <summary>UI locale code for <see cref="ReceiptAudit"/>.</summary>
    public string Locale => _session.Locale;

    /// <summary>True while the till is locked.</summary>
    public bool IsLocked => Pad.Value.Request is PinPadRequest.Lock;

    /// <summary>Lock from this app: record who locked in the prefs, then show the
    /// lock pad here.</summary>
    public void Lock(string? note = null)
    {
        var who = PosPcCommands.LockOwner(Operator?.Name, _session.Me.Value?.Name);
        // For example, owner "Ann" and note "break" give "Ann · break".
        if (!string.IsNullOrWhiteSpace(note))
            who = who + " · " + note;
        _session.Prefs.ScreenLockedBy = who;
        // Abandon any supervisor-app approval open while you take a break
        // (see RemoteApprovalFlow.Abandon): Finished carries on to Close, but
        // the pad is locked then and won't close — the prompt would outlive
        // this moment by its full remote countdown otherwise.
        _remote?.Abandon();
        // Fail the countdown: a locked sale cannot be approved until unlock.
        var waiting = _approval;
        _approval = null;
        // The lock state is set before the waiting caller is released, so it observes a locked
        // pad.
        Pad.Value = new PinPadUiState(new PinPadRequest.Lock(who), "");
        waiting?.TrySetResult(null);
    }

    private void Open(PinPadRequest request)
    {
        // A locked pad is never replaced by another request.
        if (IsLocked) return;
        Pad.Value = new PinPadUiState(request, "");
    }

    /// <summary>Relaunch: the lock pad returns only when the prefs say locked.</summary>
    public void RestoreLock()
    {
        var who = _session.Prefs.ScreenLockedBy;
        // Does nothing without a stored owner or when the pad is already locked.
        if (who is null || IsLocked) return;
        Pad.Value = new PinPadUiState(new PinPadRequest.Lock(who), "");
    }

    /// <summary>Sign-out: breaks out of a lock and hides the pad.</summary>
    public void ReleaseLockForSignOut()
    {
        // Clear the lock row and hide the pad.
        _session.Prefs.ScreenLockedBy = null;
        Pad.Value = new PinPadUiState(null, "");
    }

    /// <summary>Close the pad and open the staff credential flow.</summary>
    public void OpenManage()
    {
        // While locked, Close leaves the pad as it is, yet the credential flow still opens.
        Close();
        _session.StaffCredentials.Open();
    }

    /// <summary>Forget this till's operator.</summary>
    public void Reset()
    {
        _session.SetOperator(null);
    }
}
