using DravaTra.Taking;

namespace DravaTra.Design.Texts;

/// <summary>
/// A birthday gift given: the redemption's reference, the birthday period and the guest's phone (to release it), the
/// reward, and where it went: a ticket discount rule or a line.
/// </summary>
public sealed record BirthdayGiftApplied(string RedeemRef, string Period, string Phone, BirthdayReward Reward, PosCheckDiscountRule? Rule, string? LineId);
