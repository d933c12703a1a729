namespace Garvora.Core.SupportDiag;

/// <summary>Контекст кассы в пакете диагностики: бренд, точка, пользователь, устройство.</summary>
public sealed record DiagContextInfo(string? Brand, string? LocationId, string? UserId, string? DeviceId);
