/*
 * Holds one command's label, test id, enabled flag and action to run.
 */
namespace DravaTra.App.Screens;

/// <summary>
/// Why is optional and defaults to null.
/// </summary>
public sealed record PosCommandCompanion(
    string AfterId,
    string Label,
    string TestId,
    bool Enabled,
    Action Run,
    string? Why = null);
