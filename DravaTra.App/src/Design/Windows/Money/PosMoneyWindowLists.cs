using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DravaTra.Design.Look;

namespace DravaTra.App.Design.Windows.Money;

/// <summary>
/// The sorting and display formulas of the money list windows, plus the
/// views declared for each of them. Pure functions: nothing is sent and
/// nothing is changed.
/// </summary>
public static class PosMoneyWindowLists
{
    public const string Platform = "windows";

    /// <summary>
    /// The views the registry declares for these windows.
    /// </summary>
    public static IReadOnlyCollection<string> Views { get; } = new[] { "list" };

    /// <summary>
    /// Declared views per window, keyed by window id.
    /// </summary>
    public static IReadOnlyDictionary<string, IReadOnlyCollection<string>> Declared { get; } =
        new Dictionary<string, IReadOnlyCollection<string>>(StringComparer.Ordinal)
        {
            ["openBills"] = Views,
            ["receipts"] = Views,
        };

    /// <summary>A field is shown unless the look hides it; a missing
    /// look hides nothing.</summary>
    public static bool Shows(PosListLook? look, string field) =>
        look == null || look.Shows(field);

    /// <summary>
    /// The sorting bar's four keys as the formula each page applies.
    /// "feed" and every unknown key keep the provider's order; orders
    /// are copies, never the cached collection.
    /// </summary>
    public static IReadOnlyList<T> SortBills<T>(
        IReadOnlyList<T> rows,
        string? sort,
        Func<T, string> label,
        Func<T, double> total,
        Func<T, long?> openedAt)
    {
        // A null or "feed" sort hands back the provider's list itself; every other key builds a
        // new list.
        if (sort == null || sort == "feed") return rows;
        // Each row carries its provider index so that ties fall back to provider order, because
        // List.Sort alone is not stable.
        var indexed = rows.Select((r, i) => (r, i)).ToList();
        Comparer<(T r, int i)> cmp = sort switch
        {
            "label" => Comparer<(T r, int i)>.Create((a, b) =>
                Keyed(label(a.r), label(b.r), a.i, b.i, NaturalCompare)),
            "total" => Comparer<(T r, int i)>.Create((a, b) =>
            {
                // Arguments are swapped for largest total first; double.CompareTo puts NaN below
                // every number, so NaN totals land last.
                var c = total(b.r).CompareTo(total(a.r));
                return c != 0 ? c : a.i.CompareTo(b.i);
            }),
            // null openedAt always sorts last.
            "opened" => Comparer<(T r, int i)>.Create((a, b) =>
                KeyedNum(openedAt(a.r), openedAt(b.r), a.i, b.i, true)),
            _ => Comparer<(T r, int i)>.Create((a, b) => a.i.CompareTo(b.i)),
        };
        indexed.Sort(cmp);
        return indexed.Select(x => x.r).ToList();
    }

    public static IReadOnlyList<T> SortReceipts<T>(
        IReadOnlyList<T> rows,
        string? sort,
        Func<T, double> total)
    {
        // A null or "newest" sort returns the rows as given. "oldest" is just the reverse of that
        // order.
        if (sort == null || sort == "newest") return rows;
        return sort switch
        {
            "oldest" => rows.Reverse().ToList(),
            // "total": most expensive first
            "total" => rows.Select((r, i) => (r, i))
                .OrderByDescending(x => total(x.r)).ThenBy(x => x.i)
                .Select(x => x.r).ToList(),
            _ => rows,
        };
    }

    private static int Keyed(string? a, string? b, int ia, int ib, Func<string, string, int> cmp)
    {
        var ea = string.IsNullOrEmpty(a);
        var eb = string.IsNullOrEmpty(b);
        // An empty label counts as missing, so it sorts after every labelled row; missing rows
        // keep provider order among themselves.
        if (ea != eb) return ea ? 1 : -1; // nulls last
        if (ea) return ia.CompareTo(ib);
        var c = cmp(a!, b!);
        return c != 0 ? c : ia.CompareTo(ib);
    }

    /// <summary>Null keys always last, whatever the direction.</summary>
    private static int KeyedNum(long? a, long? b, int ia, int ib, bool asc)
    {
        if (a.HasValue != b.HasValue) return a.HasValue ? -1 : 1;
        if (a == null) return ia.CompareTo(ib);
        var c = asc ? a.Value.CompareTo(b!.Value) : b!.Value.CompareTo(a.Value);
        return c != 0 ? c : ia.CompareTo(ib);
    }

    /// <summary>
    /// The client's natural sort, per its locale: comparison advances
    /// digit-by-digit — contiguous digits compared as whole numbers (so
    /// "5" before "529"), other characters ignore case.
    /// </summary>
    public static int NaturalCompare(string? a, string? b)
    {
        int ix = 0, iy = 0;
        while (ix < (a?.Length ?? 0) && iy < (b?.Length ?? 0))
        {
            if (char.IsDigit(a![ix]) && char.IsDigit(b![iy]))
            {
                var sx = ix;
                var sy = iy;
                while (ix < a.Length && char.IsDigit(a[ix])) ix++;
                while (iy < b.Length && char.IsDigit(b[iy])) iy++;
                // Leading zeros are stripped, so a longer digit run is the larger number, with no
                // parsing and no overflow. For example, "007" becomes "7", which beats "12" on
                // length (1 < 2).
                var na = a[sx..ix].TrimStart('0');
                var nb = b[sy..iy].TrimStart('0');
                if (na.Length != nb.Length) return na.Length.CompareTo(nb.Length);
                // Runs of equal length compare digit by digit, so "a07" and "a7" tie and the loop
                // moves on.
                var c = string.CompareOrdinal(na, nb);
                if (c != 0) return c;
            }
            else
            {
                // Non-digits compare one character at a time under the current culture, ignoring
                // case.
                var c = string.Compare(a![ix].ToString(), b![iy].ToString(),
                    CultureInfo.CurrentCulture, CompareOptions.IgnoreCase);
                if (c != 0) return c;
                ix++;
                iy++;
            }
        }
        // When one string runs out, the one with fewer characters left comes first, so "ab" sorts
        // before "abc".
        return (a!.Length - ix).CompareTo(b!.Length - iy);
    }

    /// <summary>
    /// The row's minimum height: none for a missing look or normal
    /// density, otherwise the look's row height.
    /// </summary>
    public static double? RowMinHeight(PosListLook? look)
    {
        // The check is exact and case-sensitive: only "normal" drops the minimum height.
        if (look == null || look.Density == "normal") return null;
        return look.RowHeight;
    }
}
