namespace DravaTra.Autonomy;

/// <summary>How a readiness line reads: good, a warning, an error, or a missing piece.</summary>
public enum AutonomyTone { Success, Warning, Error, Bad }

/// <summary>One line of the offline-readiness card: its text and tone.</summary>
public sealed record AutonomyLine(string Text, AutonomyTone Tone);
