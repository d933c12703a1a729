namespace Garvora.Core.Support;

/// <summary>Начисление баллов по чеку отклонено; <see cref="Code"/> — код причины («failed», «too_old», …).</summary>
public sealed class LoyaltyClaimException(string code) : Exception("loyalty claim refused: " + code)
{
    public string Code { get; } = code;
}
