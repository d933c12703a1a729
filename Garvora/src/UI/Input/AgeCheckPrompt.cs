namespace Garvora.UI.Input;

/// <summary>A ticket line that needs the age check, by its label.</summary>
public sealed record AgeCheckLine(string LineId, string Label);

/// <summary>The age check the ticket asks for: its token (one per prompt), the minimum age and the lines that need it.</summary>
public sealed record AgeCheckPrompt(string Token, int MinAge, IReadOnlyList<AgeCheckLine> Lines);
