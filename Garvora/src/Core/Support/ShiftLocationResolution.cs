using Garvora.Core.Models;

namespace Garvora.Core.Support;

/// <summary>
/// Какая точка у кассы сейчас: одна найдена, нужно выбрать из нескольких или точек нет вовсе.
/// </summary>
public abstract record ShiftLocationResolution
{
    private ShiftLocationResolution() { }

    /// <summary>Точка определена.</summary>
    public sealed record Resolved(LocationInfo Location) : ShiftLocationResolution;

    /// <summary>Несколько точек и ни одна не выбрана: кассир выбирает из <paramref name="Candidates"/>.</summary>
    public sealed record Choose(IReadOnlyList<LocationInfo> Candidates) : ShiftLocationResolution;

    /// <summary>Точек нет (или их список не получен).</summary>
    public sealed record NoLocation : ShiftLocationResolution;

    /// <summary>
    /// Первая из известных точек по порядку: точка экрана заказа, точка смены из настроек кассы,
    /// фильтр списка заказов (когда это id точки, а не «все»). Иначе единственная точка бренда,
    /// выбор из нескольких или «нет точки». Id, которых нет среди <paramref name="all"/>, пропускаются.
    /// </summary>
    public static ShiftLocationResolution Resolve(string? takingLocationId, string? shiftLocationId,
        string? locationFilter, IReadOnlyList<LocationInfo> all)
    {
        foreach (var id in (ReadOnlySpan<string?>)[takingLocationId, shiftLocationId, locationFilter])
        {
            if (string.IsNullOrEmpty(id)) continue;
            if (all.FirstOrDefault(l => l.Id == id) is { } hit) return new Resolved(hit);
        }
        return all.Count switch
        {
            0 => new NoLocation(),
            1 => new Resolved(all[0]),
            _ => new Choose(all),
        };
    }
}
