/*
 * Holds the weigh sheet's labels as init-only properties whose defaults are the English wording;
 * two prebuilt instances replace all eleven labels for the other languages, and a locale lookup
 * picks one of the three.
 */
namespace DravaTra.Scale;

/// <summary>The weigh sheet's wording: English by default, Russian and Georgian.</summary>
public sealed class PosWeighTexts
{
    public string Title { get; init; } = "Weighing";
    public string Reading { get; init; } = "Weight";
    public string Unstable { get; init; } = "Settling…";
    public string Confirm { get; init; } = "Use this weight";
    public string Manual { get; init; } = "Weight, kg";
    public string Add { get; init; } = "Add";
    public string Auto { get; init; } = "Auto-confirm";
    public string AutoHint { get; init; } = "A steady weight is added by itself";
    public string AutoPending { get; init; } = "Steady — adding…";
    public string NoScale { get; init; } = "No scale connected — type the weight";
    public string Cancel { get; init; } = "Cancel";

    /// <summary>
    /// For hands out these shared instances as they are, so every caller with the same language
    /// gets the same object; init-only properties keep its labels from changing afterwards.
    /// </summary>
    private static readonly PosWeighTexts En = new();

    private static readonly PosWeighTexts Ru = new()
    {
        Title = "Взвешивание", Reading = "Вес", Unstable = "Вес устанавливается…", Confirm = "Взять этот вес",
        Manual = "Вес, кг", Add = "Добавить", Auto = "Автоподтверждение", AutoHint = "Устойчивый вес добавится сам",
        AutoPending = "Вес устойчив — добавляем…", NoScale = "Весы не подключены — введите вес", Cancel = "Отмена",
    };

    private static readonly PosWeighTexts Ka = new()
    {
        Title = "აწონვა", Reading = "წონა", Unstable = "წონა სტაბილდება…", Confirm = "ამ წონის აღება",
        Manual = "წონა, კგ", Add = "დამატება", Auto = "ავტოდადასტურება", AutoHint = "სტაბილური წონა თავად დაემატება",
        AutoPending = "წონა სტაბილურია — ემატება…", NoScale = "სასწორი არ არის — შეიყვანეთ წონა", Cancel = "გაუქმება",
    };

    /// <summary>
    /// Only the part before the first hyphen or underscore counts, in any case: "ru-RU" and "RU_ua"
    /// give Ru, "ka-GE" gives Ka, while null, empty and any other language give English.
    /// </summary>
    public static PosWeighTexts For(string? locale) =>
        (locale ?? "en").Split('-', '_')[0].ToLowerInvariant() switch { "ru" => Ru, "ka" => Ka, _ => En };
}
