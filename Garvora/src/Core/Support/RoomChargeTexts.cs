namespace Garvora.Core.Support;

/// <summary>Подписи начисления на номер гостиницы: английский по умолчанию, русский и грузинский.</summary>
public sealed class RoomChargeTexts
{
    /// <summary>Заказ ушёл на счёт номера.</summary>
    public string FolioSentToTab { get; init; } = "Sent to the room bill";
    /// <summary>Счета номеров не загрузились.</summary>
    public string FolioLoadError { get; init; } = "Could not load the room bills";
    /// <summary>Гостиница отклонила начисление; <c>{reason}</c> — её причина.</summary>
    public string ChargeRejected { get; init; } = "The hotel rejected the room charge: {reason}";

    private static readonly RoomChargeTexts En = new();

    private static readonly RoomChargeTexts Ru = new()
    {
        FolioSentToTab = "Отправлено на счёт номера",
        FolioLoadError = "Не удалось загрузить счета номеров",
        ChargeRejected = "Гостиница отклонила начисление: {reason}",
    };

    private static readonly RoomChargeTexts Ka = new()
    {
        FolioSentToTab = "გაიგზავნა ნომრის ანგარიშზე",
        FolioLoadError = "ნომრების ანგარიშები ვერ ჩაიტვირთა",
        ChargeRejected = "სასტუმრომ დარიცხვა უარყო: {reason}",
    };

    /// <summary>Набор для локали интерфейса ("ru-RU", "ka_GE", "en"); прочие языки — английский.</summary>
    public static RoomChargeTexts ForLocale(string? locale) =>
        (locale ?? "en").Split('-', '_')[0].ToLowerInvariant() switch
        {
            "ru" => Ru,
            "ka" => Ka,
            _ => En,
        };
}
