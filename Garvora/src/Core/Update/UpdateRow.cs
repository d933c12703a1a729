namespace Garvora.Core.Update;

/// <summary>Строка обновления в настройках: проверка, текущая и доступная версии.</summary>
public sealed record UpdateRow(UpdateRowStage Stage, string Current, string? Available = null, long SizeBytes = 0);
