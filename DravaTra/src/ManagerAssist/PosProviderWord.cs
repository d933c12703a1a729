namespace DravaTra.ManagerAssist;

/// <summary>What the person who served a line is called in a business: a master in a salon, a waiter in a restaurant…</summary>
public static class PosProviderWord
{
    public static string For(string? businessType, string? locale)
    {
        var kind = (businessType ?? "").Trim().ToLowerInvariant() switch
        {
            "beauty" or "salon" or "barbershop" or "spa" or "nails" => 0,
            "clinic" or "medical" or "dental" or "veterinary" => 1,
            "fitness" or "gym" or "sport" => 2,
            "restaurant" or "cafe" or "bar" or "coffee" or "fastfood" or "hotel" => 3,
            _ => 4,
        };
        string[] words = (locale ?? "en").Split('-', '_')[0].ToLowerInvariant() switch
        {
            "ru" => ["Мастер", "Специалист", "Тренер", "Официант", "Сотрудник"],
            "ka" => ["ოსტატი", "სპეციალისტი", "მწვრთნელი", "მიმტანი", "თანამშრომელი"],
            _ => ["Master", "Specialist", "Trainer", "Waiter", "Staff"],
        };
        return words[kind];
    }
}
