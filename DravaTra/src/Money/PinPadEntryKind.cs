namespace DravaTra.Money;

/// <summary>What the PIN pad entry is: a numeric PIN or a badge code.</summary>
public enum PinPadEntryKind
{
    Pin,
    Badge,
}

/// <summary>A PIN pad entry classified by <see cref="StaffBadge.Classify"/>.</summary>
public sealed record PinPadEntry(PinPadEntryKind Kind, string Value);
