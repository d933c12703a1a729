namespace Garvora.Core.Support;

/// <summary>Строка «О программе» для звонка в поддержку: код аккаунта, устройство и нет ли аккаунта.</summary>
public sealed record PosSupportLine(string Text, string? Device = null, bool AccountMissing = false);
