namespace Garvora.Core.Orders;

/// <summary>The rules of the guest allergy alert: the known allergen codes, the normal form, comparing and toggling.</summary>
public static class GuestAllergies
{
    /// <summary>The longest note kept.</summary>
    public const int NoteMax = 120;

    /// <summary>The allergen codes a guest can name, in the order they are offered (the 14 EU allergens).</summary>
    public static IReadOnlyList<string> Codes { get; } =
    [
        "gluten", "crustaceans", "eggs", "fish", "peanuts", "soy", "milk",
        "nuts", "celery", "mustard", "sesame", "sulphites", "lupin", "molluscs",
    ];

    /// <summary>
    /// The normal form: known codes only, lower case, once each, in <see cref="Codes"/> order; the
    /// note trimmed and cut to <see cref="NoteMax"/>, null when blank. No codes and no note is no
    /// alert (null).
    /// </summary>
    public static GuestAllergy? Normalize(GuestAllergy? value)
    {
        if (value is null) return null;
        var given = (value.Codes ?? []).Where(c => c is not null).Select(c => c.Trim().ToLowerInvariant()).ToHashSet(StringComparer.Ordinal);
        var codes = Codes.Where(given.Contains).ToList();
        var note = value.Note?.Trim() is { Length: > 0 } n ? (n.Length > NoteMax ? n[..NoteMax].TrimEnd() : n) : null;
        return codes.Count == 0 && note is null ? null : new GuestAllergy(codes, note);
    }

    /// <summary>Whether two alerts say the same once normalized (both none counts as the same).</summary>
    public static bool Same(GuestAllergy? a, GuestAllergy? b)
    {
        var x = Normalize(a);
        var y = Normalize(b);
        if (x is null || y is null) return x is null && y is null;
        return x.Codes.SequenceEqual(y.Codes, StringComparer.Ordinal) && x.Note == y.Note;
    }

    /// <summary><paramref name="codes"/> with <paramref name="code"/> added or removed, in <see cref="Codes"/> order.</summary>
    public static IReadOnlyList<string> Toggle(IReadOnlyList<string> codes, string code)
    {
        var set = codes.ToHashSet(StringComparer.Ordinal);
        if (!set.Remove(code)) set.Add(code);
        return [.. Codes.Where(set.Contains)];
    }
}
