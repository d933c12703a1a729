using Garvora.UI.Localization;

namespace DravaTra.Controller;

/// <summary>Wording of the pay-later (instalments) flow: the command, its refusal and the QR dialog lines.</summary>
public sealed record BnplPayTexts
{
    public string Command { get; init; } = "Pay in instalments";
    public string NoProviders { get; init; } = "No instalment provider is connected at this point.";
    public string Title { get; init; } = "Pay in instalments by QR";
    public string ScanHint { get; init; } = "The guest scans the code and picks an instalment plan in the bank app.";

    /// <summary>{methods} is replaced with the provider's plan names.</summary>
    public string MethodsLine { get; init; } = "Available: {methods}";

    /// <summary>Replaces one <c>{key}</c> placeholder (ordinal).</summary>
    public static string Fill(string template, string key, string value) => DravaTra.Money.MoneyTexts.Fill(template, key, value);

    /// <summary>The table for a UI locale; English for anything but Russian.</summary>
    public static BnplPayTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly BnplPayTexts En = new();

    private static readonly BnplPayTexts Ru = new()
    {
        Command = "Оплата частями",
        NoProviders = "На этой точке не подключён ни один сервис оплаты частями.",
        Title = "Оплата частями по QR",
        ScanHint = "Гость сканирует код и выбирает план оплаты в приложении банка.",
        MethodsLine = "Доступно: {methods}",
    };
}
