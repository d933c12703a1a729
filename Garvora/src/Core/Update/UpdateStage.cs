namespace Garvora.Core.Update;

/// <summary>Стадия обновления программы.</summary>
public enum UpdateStage
{
    /// <summary>Обновлений нет или ещё не проверяли.</summary>
    None,
    Available,
    Downloading,
    Downloaded,
    Applying,
    /// <summary>Установщик запущен и ждёт закрытия окна.</summary>
    Offer,
    /// <summary>Обновление поставлено, вступит в силу после перезапуска.</summary>
    Restart,
    /// <summary>Установку принял внешний установщик (Store).</summary>
    Commanded,
    /// <summary>Нужны права: кассир должен выполнить команду.</summary>
    NeedsPin,
    /// <summary>Установка запрещена групповой политикой.</summary>
    GroupPolicy,
    Failed,
    /// <summary>Прошлая установка удалась — работает новая версия.</summary>
    Success,
}
