using DravaTra.Taking;

namespace DravaTra.Design.Texts;

/// <summary>
/// A birthday gift given: the redemption's reference, the birthday period (the year it counts for) and the guest's phone
/// (to release it), the
/// reward, and where it went: a ticket discount rule or a line.
/// </summary>
public sealed record BirthdayGiftApplied(string RedeemRef, int Period, string Phone, BirthdayReward Reward, PosCheckDiscountRule? Rule, string? LineId);
