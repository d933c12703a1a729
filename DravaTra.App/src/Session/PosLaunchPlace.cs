using System.Text.RegularExpressions;
using Garvora.Auth;
using DravaTra.Catalog;

namespace DravaTra.App.Session;

/// <summary>Точка и экран кассы, выбранные вошедшим с телефона. Id экрана принимается только в допустимом формате, иначе отбрасывается.</summary>
public sealed partial record PosLaunchPlace(string? LocationId, string? WorkspaceId)
{
    /// <summary>Допустимый формат id экрана кассы.</summary>
    [GeneratedRegex("^[A-Za-z][A-Za-z0-9_-]{0,47}$")]
    private static partial Regex IdRe();

    /// <summary>Место из identity входа: id точки — непустой, экран — по формату (иное — null). Без точки места нет.</summary>
    public static PosLaunchPlace? From(DeviceCodeIdentity? identity)
    {
        var loc = identity?.LocationId;
        if (string.IsNullOrWhiteSpace(loc))
        {
            return null;
        }
        var ws = identity!.WorkspaceId;
        // A workspace id that breaks the format becomes null, while the location is still kept.
        // For example "1pos" fails because it must start with a letter, and ids longer than 48
        // characters fail.
        var wsOk = ws is not null && IdRe().IsMatch(ws) ? ws : null;
        // The location id is trimmed, so "  m1 " becomes "m1".
        return new PosLaunchPlace(loc.Trim(), wsOk);
    }

    /// <summary>Применяет точку смены и выбор экрана для этой точки.</summary>
    public void Apply(Action<string> setShiftLocation, Action<string, string> setWorkspaceChoice)
    {
        setShiftLocation(LocationId!);
        setWorkspaceChoice(LocationId!, WorkspaceId!);
    }

    /// <summary>Вердикт по открытому экрану: null, если экран не выбирался или открыт выбранный; иначе текст о том, что выбранный экран недоступен.</summary>
    public string? Verdict(PosActiveWorkspace active, string locale) =>
        WorkspaceId is null || active.Workspace?.Id == WorkspaceId
            ? null
            : PosLaunchPlaceTexts.ForLocale(locale).Missing(WorkspaceId, active.Workspace?.Name);
}

/// <summary>Фразы вердиктов по выбранному на телефоне экрану кассы. Три локали, фолбэк — английский.</summary>
public sealed record PosLaunchPlaceTexts
{
    /// <summary>
    /// Missing fills in {id} and {name} by plain text replacement.
    /// </summary>
    public string NotFound { get; init; } =
        "POS screen “{id}” chosen on the phone is not available at this location — opened “{name}”.";
    public string NotFoundNoPlace { get; init; } =
        "POS screen “{id}” chosen on the phone is not available at this location — the POS opened as usual.";

    public static readonly PosLaunchPlaceTexts En = new();
    public static readonly PosLaunchPlaceTexts Ru = new()
    {
        NotFound = "Экрана кассы «{id}», выбранного на телефоне, на этой точке нет — открыт «{name}».",
        NotFoundNoPlace = "Экрана кассы «{id}», выбранного на телефоне, на этой точке нет — касса открыта как обычно.",
    };
    public static readonly PosLaunchPlaceTexts Ka = new()
    {
        NotFound = "ტელეფონზე არჩეული სალაროს ეკრანი „{id}“ ამ ობიექტზე არ არის — გაიხსნა „{name}“.",
        NotFoundNoPlace = "ტელეფონზე არჩეული სალაროს ეკრანი „{id}“ ამ ობიექტზე არ არის — სალარო ჩვეულებრივად გაიხსნა.",
    };

    public static PosLaunchPlaceTexts ForLocale(string? locale)
    {
        // The locale is cut to its language part, so "ru_RU" gives "ru" and "KA-ge" gives "ka". A
        // null, empty or unknown locale, or one that starts with a dash, gives English.
        var culture = (locale ?? "").Replace('_', '-');
        var dash = culture.IndexOf('-');
        return (dash > 0 ? culture[..dash] : culture).ToLowerInvariant() switch
        {
            "ru" => Ru,
            "ka" => Ka,
            _ => En,
        };
    }

    /// <summary>Текст вердикта; <paramref name="openedName"/> — null/пусто, когда экран не был открыт.</summary>
    public string Missing(string id, string? openedName) => openedName is { Length: > 0 } shown
        ? NotFound.Replace("{id}", id).Replace("{name}", shown)
        : NotFoundNoPlace.Replace("{id}", id);
}
