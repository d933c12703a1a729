using Garvora.Core.Models;

namespace DravaTra.Money;

/// <summary>
/// The staff credentials sheet's state: the manager's sign-in code being typed and who signed in, then the
/// staff list, the employee picked and the PIN and badge typed for them, with the last note or error.
/// </summary>
public sealed record StaffCredentialsUi
{
    public bool Open { get; init; }

    /// <summary>A request (sign-in, list, save) is running; nothing else may start.</summary>
    public bool Busy { get; init; }

    /// <summary>The sign-in code typed on the pad: a PIN, or a badge code when it has a letter.</summary>
    public string AuthValue { get; init; } = "";

    /// <summary>The manager who signed in; null until then.</summary>
    public PinOperator? Actor { get; init; }

    public IReadOnlyList<EmployeeEntry> Employees { get; init; } = [];

    /// <summary>The sign-in sub of the employee whose credentials are edited; null until one is picked.</summary>
    public string? TargetSub { get; init; }

    public string PinInput { get; init; } = "";
    public string BadgeInput { get; init; } = "";
    public StaffCredentialsMsg? Error { get; init; }
    public StaffCredentialsMsg? Note { get; init; }

    /// <summary>The code on the pad is a whole PIN or badge code (<see cref="StaffBadge.Classify"/>) and no one has signed in yet.</summary>
    public bool CanAuthenticate => !Busy && Actor is null && StaffBadge.Classify(AuthValue) is not null;

    /// <summary>An employee is picked and the new PIN is four to six digits.</summary>
    public bool CanSavePin => !Busy && TargetSub is not null
        && PinInput.Length is >= StaffBadge.MinLength and <= StaffBadge.MaxLength && PinInput.All(char.IsAsciiDigit);

    /// <summary>An employee is picked and a badge code is typed.</summary>
    public bool CanSaveBadge => !Busy && TargetSub is not null && !string.IsNullOrWhiteSpace(BadgeInput);
}
