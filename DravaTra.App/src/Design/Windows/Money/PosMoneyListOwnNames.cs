using System;
using System.Collections.Generic;

namespace DravaTra.App.Design.Windows.Money;

/// <summary>Caption and sort-label names of the receipt and open-bill lists.</summary>
public static class PosMoneyListOwnNames
{
    /// <summary>The caption of <paramref name="field"/> in <paramref name="listId"/>, in <paramref name="lang"/>; null when unordained.</summary>
    public static string? Field(string listId, string field, string lang)
        => Pick(listId + "." + field, lang);

    /// <summary>The name of sort <paramref name="sort"/> in <paramref name="listId"/>, in <paramref name="lang"/>; null when unordained.</summary>
    public static string? Sort(string listId, string sort, string lang)
        => Pick(listId + ":" + sort, lang);

    /// <summary>
    /// Only the first part of the language counts, lower-cased. "ru-RU" and "RU_ru" pick Russian,
    /// "ka" or "ge" pick Georgian, and anything else, null and empty included, picks English. Each
    /// entry must hold its three names in that order: English, Russian, Georgian. A key absent from
    /// Own gives null, which lets the caller fall back.
    /// </summary>
    private static string? Pick(string key, string lang)
        => Own.TryGetValue(key, out var names)
            ? names[(lang ?? "").ToLowerInvariant().Split('-', '_')[0] switch
            {
                "ru" => 1,
                "ka" or "ge" => 2,
                _ => 0,
            }]
            : null;

    /// <summary>The caption and feed sort the host has already drawn, markup and all.</summary>
    public static readonly IReadOnlySet<string> Ready = new HashSet<string>(StringComparer.Ordinal)
    {
        "openBills.kind", "openBills.total", "receipts.total", "receipts.number", "receipts.issuedAt",
        "receipts.cashier", "receipts.table", "receipts.refundState",
        "openBills:opened", "openBills:total", "receipts:total",
    };

    /// <summary>Own captions and sort names, in English, Russian and Georgian.</summary>
    private static readonly Dictionary<string, string[]> Own = new(StringComparer.Ordinal)
    {
        ["openBills.label"] = ["Name", "Название", "დასახელება"],
        ["openBills.timer"] = ["Time", "Время", "დრო"],
        ["openBills.current"] = ["Current mark", "Отметка текущего", "მიმდინარის ნიშანი"],
        ["openBills:feed"] = ["As in the feed", "Как в ленте", "როგორც ლენტაში"],
        ["openBills:label"] = ["By name", "По названию", "დასახელებით"],
        ["receipts:newest"] = ["Newest first", "Сначала новые", "ჯერ ახალი"],
        ["receipts:oldest"] = ["Oldest first", "Сначала старые", "ჯერ ძველი"],
    };
}
