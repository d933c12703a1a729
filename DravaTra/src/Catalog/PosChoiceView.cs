namespace DravaTra.Catalog;

/// <summary>
/// How a choice (order type, service mode, table, quantity) is drawn: its style (<c>segments</c>, <c>split</c>,
/// <c>sheet</c>, <c>pinned</c>, <c>button</c>) and how long the pick is remembered (<c>shift</c>; null: not at all).
/// </summary>
public sealed record PosChoiceView(string Style, string? Remember);
