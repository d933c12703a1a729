using Garvora.Core.Models;
using Garvora.Device;
using Garvora.Orders.Data;

namespace DravaTra.Money;

/// <summary>
/// The staff credentials sheet: a manager signs in on the pad with a PIN or badge (<see cref="StaffBadge.Classify"/>),
/// then picks an employee and sets their PIN, sets their badge or removes it. Only one request runs at a time
/// (<see cref="StaffCredentialsUi.Busy"/>); a request that ends after the sheet closed or reopened changes nothing.
/// Saving goes through the setters with the manager's session ticket; a setter answers with the done note or its
/// refusal, and a refusal it throws (<see cref="StaffApiException"/>) is decoded into one <see cref="StaffCredentialsMsg"/>.
/// </summary>
public sealed class StaffCredentialsFlow(
    Func<string, Task<PinOperator?>> verifyPin,
    Func<string, Task<PinOperator?>> verifyBadge,
    Func<string, string, string?, Task<StaffCredentialsMsg>> setPin,
    Func<string, string?, string?, Task<StaffCredentialsMsg>> setBadge,
    Func<Task<IReadOnlyList<EmployeeEntry>>> employees)
{
    private static readonly string[] ManagerRoles = ["owner", "admin", "manager"];
    private int _generation;

    public StateCell<StaffCredentialsUi> Ui { get; } = new(new StaffCredentialsUi());

    /// <summary>Opens the sheet at the sign-in step; whoever signed in before is forgotten.</summary>
    public void Open()
    {
        Interlocked.Increment(ref _generation);
        Ui.Value = new StaffCredentialsUi { Open = true };
    }

    /// <summary>Closes the sheet and forgets the manager, the list and everything typed.</summary>
    public void Close()
    {
        Interlocked.Increment(ref _generation);
        Ui.Value = new StaffCredentialsUi();
    }

    /// <summary>A key of the sign-in pad: letters and digits only, at most six.</summary>
    public void AuthKey(char c) => Ui.Update(s => s.Busy || s.Actor is not null || !StaffBadge.AcceptsKey(c) ? s
        : s with { AuthValue = StaffBadge.InputValue(s.AuthValue + c), Error = null });

    public void AuthBackspace() => Ui.Update(s => s.Busy || s.Actor is not null || s.AuthValue.Length == 0 ? s
        : s with { AuthValue = s.AuthValue[..^1], Error = null });

    /// <summary>
    /// Checks the code on the pad; a manager (owner, admin or manager role) signs in and the staff list loads.
    /// An unknown code, another role or a failed check leaves no one signed in, with the pad cleared.
    /// </summary>
    public async Task AuthenticateAsync()
    {
        var s = Ui.Value;
        if (!s.CanAuthenticate || StaffBadge.Classify(s.AuthValue) is not { } entry) return;
        int gen = _generation;
        Ui.Value = s with { Busy = true, Error = null, Note = null };
        bool badge = entry.Kind == PinPadEntryKind.Badge;
        PinOperator? op;
        try { op = await (badge ? verifyBadge : verifyPin)(entry.Value).ConfigureAwait(false); }
        catch (Exception e)
        {
            Apply(gen, s => s with { Busy = false, AuthValue = "", Error = e is StaffApiException ? StaffCredentialsMsg.AuthUnavailable : StaffCredentialsMsg.AuthNetwork });
            return;
        }
        StaffCredentialsMsg? refusal = op is null ? badge ? StaffCredentialsMsg.AuthBadgeInvalid : StaffCredentialsMsg.AuthInvalid
            : !ManagerRoles.Contains(op.Role?.Trim(), StringComparer.OrdinalIgnoreCase) ? StaffCredentialsMsg.AuthDenied : null;
        if (refusal is not null)
        {
            Apply(gen, s => s with { Busy = false, AuthValue = "", Error = refusal });
            return;
        }
        Apply(gen, s => s with { Actor = op, AuthValue = "" });
        try
        {
            var list = await employees().ConfigureAwait(false);
            Apply(gen, s => s with { Busy = false, Employees = list });
        }
        catch (Exception)
        {
            Apply(gen, s => s with { Busy = false, Error = StaffCredentialsMsg.ErrGeneric });
        }
    }

    /// <summary>Picks the employee to edit; what was typed for the previous one is dropped.</summary>
    public void Pick(string sub) => Ui.Update(s => s.Busy || s.Actor is null ? s
        : s with { TargetSub = sub, PinInput = "", BadgeInput = "", Error = null, Note = null });

    public void SetPinInput(string value) => Ui.Update(s => s with { PinInput = value });

    public void SetBadgeInput(string value) => Ui.Update(s => s with { BadgeInput = value });

    /// <summary>Sets the picked employee's PIN to the four to six digits typed.</summary>
    public Task SavePinAsync()
    {
        var s = Ui.Value;
        return !s.CanSavePin ? Task.CompletedTask
            : SaveAsync(false, ticket => setPin(s.TargetSub!, s.PinInput, ticket), StaffCredentialsMsg.PinSaved);
    }

    /// <summary>Sets the picked employee's badge to the code typed or scanned, in capitals as the pad reads badges.</summary>
    public Task SaveBadgeAsync()
    {
        var s = Ui.Value;
        return !s.CanSaveBadge ? Task.CompletedTask
            : SaveAsync(true, ticket => setBadge(s.TargetSub!, s.BadgeInput.Trim().ToUpperInvariant(), ticket), StaffCredentialsMsg.BadgeSaved);
    }

    /// <summary>Removes the picked employee's badge.</summary>
    public Task ClearBadgeAsync()
    {
        return Ui.Value is { Busy: false, TargetSub: { } target }
            ? SaveAsync(true, ticket => setBadge(target, null, ticket), StaffCredentialsMsg.BadgeCleared)
            : Task.CompletedTask;
    }

    private async Task SaveAsync(bool badge, Func<string?, Task<StaffCredentialsMsg>> call, StaffCredentialsMsg done)
    {
        var s = Ui.Value;
        if (s.Actor is not { } actor) return;
        int gen = _generation;
        Ui.Value = s with { Busy = true, Error = null, Note = null };
        try
        {
            // The setter answers with its message: the done note, or the refusal it decoded.
            var msg = await call(actor.Ticket).ConfigureAwait(false);
            Apply(gen, s => msg != done ? s with { Busy = false, Error = msg }
                : s with { Busy = false, Note = done, PinInput = badge ? s.PinInput : "", BadgeInput = badge ? "" : s.BadgeInput });
        }
        catch (Exception e)
        {
            Apply(gen, s => s with { Busy = false, Error = ErrorOf(e, badge) });
        }
    }

    /// <summary>
    /// The message for a refused save: the server's code first (taken, invalid, rights, scope), then the status
    /// (401 no rights, 403 another workspace, 409 taken, 400/422 invalid; for a badge 404/501 or "Unknown command"
    /// means the server has no badges); anything else is the general error.
    /// </summary>
    public static StaffCredentialsMsg ErrorOf(Exception e, bool badge)
    {
        if (e is not StaffApiException api) return StaffCredentialsMsg.ErrGeneric;
        var code = (api.ErrorCode ?? "").ToLowerInvariant();
        bool Has(params string[] words) => words.Any(code.Contains);
        StaffCredentialsMsg taken = badge ? StaffCredentialsMsg.ErrBadgeTaken : StaffCredentialsMsg.ErrPinTaken;
        StaffCredentialsMsg invalid = badge ? StaffCredentialsMsg.ErrBadgeInvalid : StaffCredentialsMsg.ErrPinInvalid;
        if (badge && (api.Status is 404 or 501 || api.Message.Contains("Unknown command", StringComparison.OrdinalIgnoreCase)))
            return StaffCredentialsMsg.ErrBadgeUnavailable;
        if (Has("taken", "in_use", "duplicate", "exists")) return taken;
        if (Has("invalid", "format", "length")) return invalid;
        if (Has("scope", "workspace", "tenant")) return StaffCredentialsMsg.ErrOutOfScope;
        if (Has("right", "permission", "role")) return StaffCredentialsMsg.ErrNoRights;
        return api.Status switch
        {
            401 => StaffCredentialsMsg.ErrNoRights,
            403 => StaffCredentialsMsg.ErrOutOfScope,
            409 => taken,
            400 or 422 => invalid,
            _ => StaffCredentialsMsg.ErrGeneric,
        };
    }

    /// <summary>Applies a request's result unless the sheet was closed or reopened meanwhile.</summary>
    private void Apply(int gen, Func<StaffCredentialsUi, StaffCredentialsUi> change) =>
        Ui.Update(s => gen == Volatile.Read(ref _generation) ? change(s) : s);
}
