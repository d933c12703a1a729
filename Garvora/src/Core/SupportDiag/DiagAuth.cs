namespace Garvora.Core.SupportDiag;

/// <summary>Адрес API, токен и адрес админки для вызовов диагностики.</summary>
public sealed record DiagAuth(string ApiBase, string? IdToken, string? AdminWebBase);
