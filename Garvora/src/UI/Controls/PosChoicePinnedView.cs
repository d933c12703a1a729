namespace Garvora.UI.Controls;

/// <summary>
/// A choice shown as pinned chips plus a «More» list: the values pinned, the values in the list,
/// and the current value when it sits in the list (null otherwise).
/// </summary>
public sealed record PosChoicePinnedView(IReadOnlyList<string> Pinned, IReadOnlyList<string> More, string? MoreCurrent);
