namespace Garvora.Core.SupportDiag;

/// <summary>Сведения о приложении в пакете диагностики.</summary>
public sealed record DiagAppInfo(string Product, string Version, string? Build, string Platform,
    string OsDescription, string Arch, string? Machine);
