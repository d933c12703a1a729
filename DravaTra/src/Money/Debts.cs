namespace DravaTra.Money;

/// <summary>Guest tab rules: balances from the ledger, guest search, phone rules and the limit.</summary>
public static class Debts
{
    /// <summary>Digits only; a Russian trunk "8" of an 11-digit number becomes "7".</summary>
    public static string NormalizePhone(string? text)
    {
        var digits = new string((text ?? "").Where(char.IsAsciiDigit).ToArray());
        return digits.Length == 11 && digits[0] == '8' ? "7" + digits[1..] : digits;
    }

    /// <summary>A full international number: 10 to 15 digits.</summary>
    public static bool PhoneValid(string? text) => NormalizePhone(text).Length is >= 10 and <= 15;

    /// <summary>Balances by phone, highest first; the latest name given wins.</summary>
    public static IReadOnlyList<DebtBalance> Balances(IEnumerable<DebtRecord> records) =>
        records.GroupBy(r => NormalizePhone(r.Phone))
            .Select(g => new DebtBalance(g.Key, g.LastOrDefault(r => !string.IsNullOrWhiteSpace(r.Name))?.Name,
                Math.Round(g.Sum(r => r.Amount), 2, MidpointRounding.AwayFromZero)))
            .OrderByDescending(b => b.Balance).ThenBy(b => b.Phone, StringComparer.Ordinal).ToList();

    public static double BalanceOf(IEnumerable<DebtRecord> records, string phone)
    {
        var p = NormalizePhone(phone);
        return Math.Round(records.Where(r => NormalizePhone(r.Phone) == p).Sum(r => r.Amount), 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>Debtors matching <paramref name="query"/> (digits against the phone, text against the name); up to <paramref name="limit"/>.</summary>
    public static IReadOnlyList<DebtBalance> Matches(IEnumerable<DebtBalance> debtors, string? query, int limit = int.MaxValue)
    {
        var q = (query ?? "").Trim();
        var digits = NormalizePhone(q);
        return debtors.Where(d => q.Length == 0
                || digits.Length >= 3 && NormalizePhone(d.Phone).Contains(digits, StringComparison.Ordinal)
                || (d.Name ?? "").Contains(q, StringComparison.CurrentCultureIgnoreCase))
            .Take(limit).ToList();
    }

    /// <summary>
    /// Debtors and directory guests together (a directory guest with a tab shows once, with the
    /// tab's balance and the directory's name when the tab has none), matched against the query.
    /// </summary>
    public static IReadOnlyList<DebtBalance> DirectoryMatches(IReadOnlyList<DirectoryGuest> directory,
        IReadOnlyList<DebtBalance> balances, string? query, int limit = int.MaxValue)
    {
        var byPhone = balances.ToDictionary(b => NormalizePhone(b.Phone), StringComparer.Ordinal);
        var all = new List<DebtBalance>(balances);
        foreach (var g in directory)
        {
            var p = NormalizePhone(g.Phone);
            if (p.Length == 0) continue;
            if (byPhone.TryGetValue(p, out var b))
            {
                if (b.Name is null && g.Name is not null) all[all.IndexOf(b)] = byPhone[p] = b with { Name = g.Name };
            }
            else all.Add(byPhone[p] = new DebtBalance(p, g.Name, 0));
        }
        return Matches(all, query, limit);
    }

    /// <summary>True when a limit is set and balance plus this sale goes over it (compared in minor units).</summary>
    public static bool LimitExceeded(double balance, double amount, long? limitMinor) =>
        limitMinor is { } limit && (long)Math.Round((balance + amount) * 100, MidpointRounding.AwayFromZero) > limit;

    public static DebtLimitGate Gate(bool exceeded, bool canApprove) =>
        !exceeded ? DebtLimitGate.None : canApprove ? DebtLimitGate.Approvable : DebtLimitGate.NeedsManager;

    /// <summary>Whether <paramref name="amount"/> can repay a debt of <paramref name="balance"/> (compared in minor units).</summary>
    public static DravaTra.Card.RepayCheck RepayCheckOf(double amount, double balance) =>
        !(amount > 0) ? DravaTra.Card.RepayCheck.NoAmount
        : Math.Round(amount * 100, MidpointRounding.AwayFromZero) > Math.Round(balance * 100, MidpointRounding.AwayFromZero)
            ? DravaTra.Card.RepayCheck.TooMuch : DravaTra.Card.RepayCheck.Ok;
}
