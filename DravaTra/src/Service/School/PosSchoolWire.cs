using Garvora.Orders.Data;

namespace DravaTra.Service.School;

/// <summary>
/// One search of the school payment screen. A number (an invoice or account number: no spaces, a digit, and either a
/// letter or fewer than ten digits) is looked up first and a hit opens the account; otherwise, unless the location
/// searches by number only, families are found by a child's name or a phone. A server that refuses name search
/// (<c>name_search_denied</c>) is reported, so the screen switches to numbers.
/// </summary>
public static class PosSchoolWire
{
    public static async Task<SchoolSearchResult> SearchAsync(string query, SchoolSearchDeps deps, CancellationToken ct)
    {
        var q = query.Trim();
        if (q.Length == 0) return new SchoolSearchResult(null, [], 0, false);
        if (deps.NumberOnly || IsNumber(q))
        {
            var accounts = await deps.ByNumber(q, ct).ConfigureAwait(false);
            if (accounts.Count > 0 || deps.NumberOnly) return new SchoolSearchResult(accounts.FirstOrDefault(), [], 0, false);
        }
        try
        {
            var (families, total) = await deps.Families(q, ct).ConfigureAwait(false);
            return new SchoolSearchResult(null, families, total, false);
        }
        catch (StaffApiException e) when (e.ErrorCode == "name_search_denied")
        {
            return new SchoolSearchResult(null, [], 0, true);
        }
    }

    /// <summary>Whether the text reads as an invoice or account number rather than a name or a phone.</summary>
    public static bool IsNumber(string q) =>
        !q.Any(char.IsWhiteSpace) && !q.StartsWith('+') && q.Any(char.IsAsciiDigit)
        && (q.Any(char.IsLetter) || q.Count(char.IsAsciiDigit) < 10) && q.Length <= 32;
}

/// <summary>What a search found: an account straight away, or families to pick from (and how many matched in all), or
/// that name search is refused.</summary>
public sealed record SchoolSearchResult(SchoolPosAccount? Account, IReadOnlyList<SchoolContactFamily> Families, int FamiliesTotal, bool NameSearchDenied);
