using System.Text.Json.Nodes;

namespace DravaTra.Money;

/// <summary>
/// A JSON write to the money API at <c>{ApiBase}/{path}</c> with the signed-in person's token
/// (POST through <see cref="MoneyApi.Of"/>, or any other verb the wrapped call uses). Replies are
/// JSON, null for an empty body; an error status throws.
/// </summary>
public sealed class MoneyPost(Func<string, JsonNode?, CancellationToken, Task<JsonNode?>> send)
{
    public Task<JsonNode?> PostAsync(string path, JsonNode? body, CancellationToken ct = default) => send(path, body, ct);
}
