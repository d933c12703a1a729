using System.Text.Json.Nodes;

namespace DravaTra.Design.Sample;

/// <summary>A design operation refused: the refusal's code (<c>required</c>, <c>money</c>, <c>zoneNotAllowed</c> …) and the op.</summary>
public sealed record PosDesignOpError(string Code, JsonObject Op);
