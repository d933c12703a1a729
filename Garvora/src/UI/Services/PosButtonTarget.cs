namespace Garvora.UI.Services;

/// <summary>What a custom button's reference points at: its live title and whether it can be offered now.</summary>
public sealed record PosButtonTarget(string Title, bool Offerable);
