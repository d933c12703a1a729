namespace Garvora.Core.Update;

/// <summary>Состояние проверки обновлений для строки в настройках.</summary>
public enum UpdateRowStage
{
    Idle,
    Checking,
    UpToDate,
    Available,
}
