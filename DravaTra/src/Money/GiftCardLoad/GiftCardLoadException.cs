namespace DravaTra.Money.GiftCardLoad;

/// <summary>
/// A gift card load or activation the server refused or that did not reach it. <see cref="Code"/> is the
/// server's error code, or <c>network:…</c> when the request got no answer.
/// </summary>
public sealed class GiftCardLoadException(string code, string? message = null, Exception? inner = null)
    : Exception(message ?? code, inner)
{
    public string Code { get; } = code;
}
