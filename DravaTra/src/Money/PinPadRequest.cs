namespace DravaTra.Money;

/// <summary>Why the PIN pad is up: switch operator, unlock, approve a gated action, or one of the editors' PIN checks.</summary>
public abstract record PinPadRequest
{
    public sealed record Switch : PinPadRequest
    {
        public static Switch Instance { get; } = new();
    }

    /// <summary>The till is locked; <see cref="LockedBy"/> names who locked it (with the note).</summary>
    public sealed record Lock(string LockedBy) : PinPadRequest;

    public sealed record Approve(ApprovalKind Kind, string? Detail) : PinPadRequest;

    public sealed record MenuPeriod : PinPadRequest;

    public sealed record ItemEdit(string ItemName) : PinPadRequest;

    public sealed record BarcodeBind(string Code) : PinPadRequest;
}
