using Garvora.Core.Update;

namespace DravaTra.UpdateStatus;

/// <summary>Сводка обновлений кассы для отчёта о регистре: версии, стадия, сбой и время последней проверки.</summary>
public sealed record UpdateReport(string Current, string? Available, UpdateStage Stage, UpdateFailure? Failure,
    DateTimeOffset? CheckedAt);
