namespace Garvora.Core.SupportDiag;

/// <summary>Запрос поддержки на журнал кассы.</summary>
public sealed record DiagRequest(string Id, string? OperatorName, bool WantsBridge, string? Note, DateTimeOffset? ExpiresAt);

/// <summary>Что показывает лист согласия: запрос и идёт ли уже отправка.</summary>
public sealed record DiagPrompt(DiagRequest Request, bool Sending);
