namespace DravaTra.Print;

/// <summary>
/// Подписи печати документа на фискальном регистраторе (как нефискального текста): выбор в настройках документа,
/// пояснения и отказы. Английский по умолчанию, русский и грузинский.
/// </summary>
public sealed class FiscalPrintTexts
{
    public string Option { get; init; } = "Fiscal register";
    /// <summary>Подпись конкретного регистратора; <c>{name}</c> — его имя.</summary>
    public string DeviceLabel { get; init; } = "Register: {name}";
    public string Hint { get; init; } = "The register prints this paper as a non-fiscal document";
    public string OldPos { get; init; } = "The register's bridge is too old to print documents — update the bridge";
    public string PreviewNote { get; init; } = "On the register the paper prints in its own font and width";
    public string NotAllowed { get; init; } = "This document cannot print on the register";

    private static readonly FiscalPrintTexts En = new();

    private static readonly FiscalPrintTexts Ru = new()
    {
        Option = "Фискальный регистратор", DeviceLabel = "Регистратор: {name}",
        Hint = "Регистратор печатает эту бумагу как нефискальный документ",
        OldPos = "Мост регистратора слишком старый для печати документов — обновите мост",
        PreviewNote = "На регистраторе бумага печатается его шрифтом и шириной",
        NotAllowed = "Этот документ нельзя печатать на регистраторе",
    };

    private static readonly FiscalPrintTexts Ka = new()
    {
        Option = "ფისკალური რეგისტრატორი", DeviceLabel = "რეგისტრატორი: {name}",
        Hint = "რეგისტრატორი ამ ქაღალდს ბეჭდავს არაფისკალურ დოკუმენტად",
        OldPos = "რეგისტრატორის ხიდი ძველია დოკუმენტების საბეჭდად — განაახლეთ ხიდი",
        PreviewNote = "რეგისტრატორზე ქაღალდი იბეჭდება მისი შრიფტით და სიგანით",
        NotAllowed = "ეს დოკუმენტი რეგისტრატორზე არ იბეჭდება",
    };

    /// <summary>Набор для локали интерфейса ("ru-RU", "ka"); прочие языки — английский.</summary>
    public static FiscalPrintTexts Of(string? locale) =>
        (locale ?? "en").Split('-', '_')[0].ToLowerInvariant() switch
        {
            "ru" => Ru,
            "ka" => Ka,
            _ => En,
        };

    /// <summary>Подпись регистратора с именем.</summary>
    public string Device(string name) => DeviceLabel.Replace("{name}", name, StringComparison.Ordinal);
}
