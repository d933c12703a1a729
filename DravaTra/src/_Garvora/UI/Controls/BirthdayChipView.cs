using DravaTra.Design.Texts;
using Garvora.Orders.Live;

namespace Garvora.UI.Controls;

/// <summary>
/// What the birthday chip shows: its state, and with it the reward and how far the birthday is (available), the gift
/// given (applied), or when, by whom and for which period the gift was already used (used).
/// </summary>
public sealed record BirthdayChipView(BirthdayChipKind Kind, BirthdayReward? Reward = null, int Delta = 0,
    BirthdayGiftApplied? Applied = null, string? At = null, string? ByName = null, int? Period = null)
{
    /// <summary>No chip: no guest, no gift for this guest, or the check has not answered yet.</summary>
    public static BirthdayChipView Unavailable { get; } = new(BirthdayChipKind.Unavailable);
}
