using System.Text.Json.Nodes;

namespace DravaTra.Money.PaymentAdjust;

/// <summary>
/// The two correction documents of an adjust in Russia: the first takes the original payment back,
/// the second books it again with the new tenders. <see cref="Failure"/> ("empty", "method",
/// "mismatch") says why they could not be built.
/// </summary>
public sealed record AdjustPair(IReadOnlyList<JsonObject> Docs, string? Failure)
{
    public bool Ok => Failure is null && Docs.Count == 2;

    public static AdjustPair Failed(string why) => new([], why);
}
