namespace Garvora.Core.Update;

/// <summary>Состояние обновления для плашки окна.</summary>
public sealed record UpdateState(UpdateStage Stage, string? Version = null, long SizeBytes = 0, double Progress = 0,
    string? Command = null, UpdateFailure Failure = UpdateFailure.Installer, bool Visible = false);
