namespace DravaTra.Autonomy;

/// <summary>How a PIN unlock of the offline till ended.</summary>
public abstract record PosUnlockResult
{
    private PosUnlockResult() { }

    /// <summary>The PIN matched: the till belongs to <paramref name="Person"/>.</summary>
    public sealed record Ok(Person Person) : PosUnlockResult;

    /// <summary>The PIN did not match; <paramref name="Left"/> tries remain before a pause.</summary>
    public sealed record WrongPin(int Left) : PosUnlockResult;

    /// <summary>Too many wrong PINs in a row: no try before <paramref name="UntilSec"/> (Unix seconds).</summary>
    public sealed record Wait(long UntilSec) : PosUnlockResult;

    /// <summary>The person is locked out until <paramref name="UntilSec"/> (Unix seconds).</summary>
    public sealed record LockedOut(long UntilSec) : PosUnlockResult;

    /// <summary>
    /// The station refuses: <c>pin_not_set</c>, <c>revoked</c>, <c>expired</c>, <c>not_yet</c>,
    /// <c>pin_format</c> or another code.
    /// </summary>
    public sealed record Refused(string Reason) : PosUnlockResult;
}
