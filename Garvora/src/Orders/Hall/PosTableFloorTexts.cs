using Garvora.UI.Localization;

namespace Garvora.Orders.Hall;

/// <summary>Texts of the table sheet's scheme. English by default; Russian built in.</summary>
public sealed record PosTableFloorTexts
{
    public string Scheme { get; init; } = "Scheme";
    public string List { get; init; } = "List";
    public string Back { get; init; } = "Back";
    public string EmptyHall { get; init; } = "No table of this hall is placed on the scheme yet.";
    public string NotOnScheme { get; init; } = "Not on the scheme";
    /// <summary>The bill chooser's caption; {0} is the table.</summary>
    public string OrdersOfTable { get; init; } = "Bills of table {0}";

    public static PosTableFloorTexts Ru { get; } = new()
    {
        Scheme = "Схема", List = "Список", Back = "Назад",
        EmptyHall = "На схеме этого зала ещё нет ни одного стола.", NotOnScheme = "Нет на схеме",
        OrdersOfTable = "Счета стола {0}",
    };

    public static PosTableFloorTexts For(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : new();
}
