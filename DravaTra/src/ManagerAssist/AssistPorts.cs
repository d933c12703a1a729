using System.Text.Json.Nodes;

namespace DravaTra.ManagerAssist;

/// <summary>The staff API calls a manager call goes through (<c>{ApiBase}/…</c> with the signed-in person's token).</summary>
public sealed record AssistPorts(
    Func<string, CancellationToken, Task<JsonNode?>> Get,
    Func<string, JsonNode?, CancellationToken, Task<JsonNode?>> Post);
