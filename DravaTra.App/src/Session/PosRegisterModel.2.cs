/*
 * Tracks the register status for the session's active location and lets an approved operator
 * unlock it. Start launches a loop that binds the controller to each new location and, while the
 * cloud is reachable, refreshes it on a fixed interval until the session lifetime token is
 * cancelled. UnlockAsync reads the screen the controller publishes, asks the operator for
 * approval, then returns a retired register to service or acknowledges a lock, recording a risk
 * entry on success.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Garvora.Core.Models;
using Garvora.Device;
using DravaTra.App.Strings;
using DravaTra.Data;
using DravaTra.Host;
using DravaTra.Money;

namespace DravaTra.App.Session;

public sealed class PosRegisterModel
{
    private readonly PosSession _session;
    private readonly PosOperatorModel _operator;
    private readonly PosShiftModel _shift;
    private readonly PosRegisterController _ctl;

    /// <summary>አሁን የተያዘው ሥፍራ (መቆጣጠሪያው የታሰረበት)።</summary>
    private string? _bound;

    public PosRegisterModel(PosSession session, PosOperatorModel op, PosShiftModel shift)
    {
        _session = session;
        _operator = op;
        _shift = shift;
        // The controller pairs a repository with a file cache under the data root, keyed by this
        // device's id; Screen exposes its state cell directly.
        _ctl = new PosRegisterController(
            new PosRegistersRepository(_session.Storage, _session.Auth.Sessions),
            new FilePosRegisterCache(_session.DataRoot),
            _session.DeviceId);
        Error = new StateCell<string?>(null);
    }

    /// <summary>የምዝገባው ምስል — ተቆጣጣሪው ያወጣው።</summary>
    public StateCell<PosRegisterScreen?> Screen => _ctl.Screen;

    /// <summary>መክፈቻ ያልተሳካበት ምክንያት፦ በአጠገቡ ይታያል።</summary>
    public StateCell<string?> Error { get; }

    /// <summary>የተያዘው ሥፍራ መታወቂያ።</summary>
    private string? LocationId => _session.Controller.Taking.Value.Location?.Id ?? _session.CurrentLocation?.Id;

    /// <summary>የመመዝገቢያው መሣሪያ ስም።</summary>
    private string? Title => _session.Actions.Register?.DeviceName;

    /// <summary>የዚ መመዝገቢያ ማንነት ለመቆጣጠሪያው።</summary>
    private PosRegisterSelf Self() =>
        new(_session.DeviceId, Title, _session.Autonomy.Active is null ? null : _session.DeviceId,
            _shift.State.Value.Current is { Status: "open" } s ? s.Cashier?.Name : null);

    /// <summary>መከታተሉን ይጀምራል።</summary>
    public void Start() => _ = LoopAsync(_session.Life);

    /// <summary>
    /// ሥፍራውን ያስራል፤ ደመናው ሲደረስ በየጊዜው ያድሳል።
    /// </summary>
    private async Task LoopAsync(CancellationToken ct)
    {
        // Cancellation thrown by Task.Delay or RefreshAsync lands in the outer catch, so the loop
        // ends quietly when the session ends.
        try
        {
            while (!ct.IsCancellationRequested)
            {
                var loc = LocationId;
                if (!string.IsNullOrEmpty(loc))
                {
                    // Bind runs only when the location changes, so a steady location is not
                    // rebound each pass; switching A to B binds B once.
                    if (_bound != loc)
                    {
                        _bound = loc;
                        _ctl.Bind(loc);
                    }

                    // When offline, binding still happens but no refresh is attempted.
                    if (_session.CloudReachable())
                    {
                        // Any failure is swallowed unless it is cancellation of this token, so one
                        // bad refresh does not stop later passes.
                        try
                        {
                            // Self is rebuilt each pass so the cashier name follows whichever
                            // shift is currently open.
                            await _ctl.RefreshAsync(loc, Self(), ct);
                        }
                        catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
                        {
                            // ለጊዜያዊ ኔትወርክ ስህተት — ከታች ሌላ ጊዜ ይሞክረዋል
                        }
                    }
                }

                // The wait runs after every pass, including failed or skipped refreshes.
                await Task.Delay(PosRegisterControl.PollEvery, ct);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// ፍቃድ ጠይቆ መመዝገቢያውን ወደ አገልግሎት ይመልሳል ወይም መቆለፉን ያረጋግጣል።
    /// </summary>
    public async Task UnlockAsync()
    {
        var loc = LocationId;
        // Without a location nothing happens, and any earlier error stays shown.
        if (string.IsNullOrEmpty(loc))
        {
            return;
        }

        Error.Value = null;
        var approval = await _operator.RequestApprovalAsync(ApprovalKind.PosUnlock, null);
        // A null approval means the request was declined; nothing changes.
        if (approval is null)
        {
            return;
        }

        // Retired registers go back to service; every other state takes the lock-acknowledgement
        // path.
        if (Screen.Value!.State == PosRegisterState.Retired)
        {
            var ok = await _ctl.ReturnToServiceAsync(loc, _session.Life);
            if (!ok)
            {
                // Only this path reports an error to the user.
                Error.Value = PosAppStrings.PosUnlockError;
                return;
            }

            _session.Controller.RecordRisk("register_retire", loc, 0, "− " + Title,
                null, null, null,
                TakingApprovals.ToTaking(approval),
                0, null);
        }
        else
        {
            var ack = await _ctl.AcknowledgeLockAsync(loc, _session.Life);
            // A failed acknowledgement records nothing and sets no error.
            if (ack)
            {
                _session.Controller.RecordRisk("register_lock", loc, 0, "− " + Title,
                    null, null, null,
                    TakingApprovals.ToTaking(approval),
                    0, null);
            }
        }
    }
}
