namespace Garvora.Core.Models;

/// <summary>The card terminal's answer to voiding a transaction or releasing a hold: approved or not, and the terminal's message.</summary>
public sealed record TerminalVoidResult(bool Approved, string? Message);
