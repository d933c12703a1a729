namespace DravaTra.OrderLifecycle;

/// <summary>Rules of cancelling and reopening an order: which orders count as closed, the reason a cancel needs, the PIN.</summary>
public static class PosOrderLifecycle
{
    /// <summary>The longest cancel reason kept.</summary>
    public const int ReasonMax = 200;

    /// <summary>Paid, completed, cancelled and closed orders are closed: only they can be reopened.</summary>
    public static bool IsClosed(string? status) =>
        OrderStatuses.Normalize(status) is "paid" or "completed" or "cancelled" or "closed";

    /// <summary>The reason with its spaces collapsed and cut to <see cref="ReasonMax"/>; null when nothing is left (a cancel needs one).</summary>
    public static string? NormalizeReason(string? text)
    {
        var s = string.Join(' ', (text ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
        return s.Length == 0 ? null : s.Length > ReasonMax ? s[..ReasonMax].TrimEnd() : s;
    }

    /// <summary>Cancelling asks a manager's PIN unless the person may void by themselves now.</summary>
    public static bool CancelNeedsPin(bool canVoidNow) => !canVoidNow;

    /// <summary>The ready-made reasons offered as chips, in the language of the texts.</summary>
    public static IReadOnlyList<string> CancelReasonChips(PosLifecycleTexts t) =>
        [t.ReasonGuestLeft, t.ReasonMistake, t.ReasonDuplicate, t.ReasonNoStock];
}
