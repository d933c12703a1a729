namespace Garvora.Core.Orders;

/// <summary>The words of the handoff lines (cutlery, curbside pickup) in one language.</summary>
public sealed record HandoffLabels(string Cutlery, string NoCutlery, string Curbside, string Spot, string Arrived)
{
    /// <summary>The labels of <paramref name="language"/> ("ru", "ka"; English for anything else, e.g. "en-GB").</summary>
    public static HandoffLabels ForLanguage(string? language) => OrderWords.Lang(language) switch
    {
        "ru" => new("Приборы", "Без приборов", "Выдача к машине", "место", "Гость на месте"),
        "ka" => new("დანა-ჩანგალი", "დანა-ჩანგლის გარეშე", "მანქანასთან მიტანა", "ადგილი", "სტუმარი ადგილზეა"),
        _ => new("Cutlery", "No cutlery", "Curbside pickup", "spot", "Guest has arrived"),
    };
}
