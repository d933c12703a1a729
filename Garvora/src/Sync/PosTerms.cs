using Garvora.UI.Localization;

namespace Garvora.Sync;

/// <summary>The words a business type uses for its people; <see cref="Guest"/> is the one for the customer.</summary>
public sealed record PosTerm(string Guest);

/// <summary>
/// The customer word by business type, in the UI language (English when the language has no
/// word): a guest in food service and hotels, a client in services, a patient in clinics, a
/// customer in shops. Null for a type without its own word, so the caller keeps its default.
/// </summary>
public static class PosTerms
{
    private static readonly Dictionary<string, string> Kinds = new(StringComparer.OrdinalIgnoreCase)
    {
        ["restaurant"] = "guest", ["cafe"] = "guest", ["bar"] = "guest", ["coffee"] = "guest", ["fastfood"] = "guest",
        ["canteen"] = "guest", ["bakery"] = "guest", ["hotel"] = "guest", ["hostel"] = "guest",
        ["salon"] = "client", ["beauty"] = "client", ["spa"] = "client", ["barber"] = "client", ["fitness"] = "client",
        ["services"] = "client", ["repair"] = "client",
        ["clinic"] = "patient", ["dental"] = "patient", ["vet"] = "patient",
        ["retail"] = "customer", ["shop"] = "customer", ["grocery"] = "customer", ["pharmacy"] = "customer",
    };

    private static readonly Dictionary<string, Dictionary<string, string>> Words = new()
    {
        ["en"] = new() { ["guest"] = "guest", ["client"] = "client", ["patient"] = "patient", ["customer"] = "customer" },
        ["ru"] = new() { ["guest"] = "гость", ["client"] = "клиент", ["patient"] = "пациент", ["customer"] = "покупатель" },
        ["ka"] = new() { ["guest"] = "სტუმარი", ["client"] = "კლიენტი", ["patient"] = "პაციენტი", ["customer"] = "მყიდველი" },
    };

    public static PosTerm? Of(string? businessType)
    {
        if (string.IsNullOrWhiteSpace(businessType) || !Kinds.TryGetValue(businessType.Trim().Replace("-", "").Replace("_", ""), out var kind))
            return null;
        var words = Words.GetValueOrDefault(GarvoraLanguage.Current) ?? Words[GarvoraLanguage.Fallback];
        return new PosTerm(words[kind]);
    }
}
