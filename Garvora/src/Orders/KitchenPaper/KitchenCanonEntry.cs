using System.Text.Json.Nodes;

namespace Garvora.Orders.KitchenPaper;

/// <summary>A station's entry in the order's cloud record of kitchen prints: the batch count <see cref="N"/> and the printed lines <see cref="L"/> (<c>{id, q, nm, u}</c>).</summary>
public sealed record KitchenCanonEntry(double N, IReadOnlyList<JsonObject> L);
