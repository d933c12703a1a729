namespace Garvora.Core.Support;

/// <summary>
/// Данные гостевого листка Wi-Fi: имя сети, пароль (null — открытая сеть), язык листка и название
/// точки.
/// </summary>
public sealed record WifiSlipData(string Ssid, string? Password, string? Lang = null, string? Name = null);
