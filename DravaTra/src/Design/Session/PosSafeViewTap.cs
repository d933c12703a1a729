namespace DravaTra.Design.Session;

/// <summary>One tap towards the safe view: whether it switches now, and how many taps are left (null: too early to tell).</summary>
public sealed record PosSafeViewTap(bool Enable, int? Remaining);
