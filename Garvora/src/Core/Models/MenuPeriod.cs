namespace Garvora.Core.Models;

/// <summary>A menu period the cashier can switch to now: its label, start time and source period id.</summary>
public sealed record MenuPeriodChoice(string Label, string At, string SourceId);

/// <summary>A menu period set by hand over the schedule; <see cref="Until"/> is when it ends (ISO time, null: until changed).</summary>
public sealed record MenuPeriodOverride(string? Label, string? SourceId, string? Until);
