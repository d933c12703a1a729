namespace Garvora.Core.Support;

/// <summary>Решение «касса готова продавать»: готова или чем заблокирована.</summary>
public sealed record PosSellState(bool Ready, string Source, IReadOnlyList<string> Blockers)
{
    public string Format() => $"source={Source}" + (Blockers.Count == 0 ? "" : " blocked=" + string.Join(",", Blockers));
}

/// <summary>Готовность к продаже после запуска: решается один раз, когда известны все факты.</summary>
public static class PosSellReady
{
    /// <summary>
    /// null — ещё рано решать: нет кадра с содержимым, ввод не готов или сессия не поднялась (ни из
    /// локальной копии, ни из облака). Иначе — готова, если есть настройки, товары, экран принимает ввод
    /// и поток свободен.
    /// </summary>
    public static PosSellState? Decide(bool sessionLocal, bool settings, bool session, int items, bool contentRendered,
        bool inputReady, bool interactive, bool idle)
    {
        if (!contentRendered || !inputReady || !(sessionLocal || session)) return null;
        var blockers = new List<string>();
        if (!settings) blockers.Add("settings");
        if (items <= 0) blockers.Add("items");
        if (!interactive) blockers.Add("interactive");
        if (!idle) blockers.Add("busy");
        return new PosSellState(blockers.Count == 0, session ? "cloud" : "local", blockers);
    }
}
