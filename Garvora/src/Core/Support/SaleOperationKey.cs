using System.Security.Cryptography;
using System.Text;

namespace Garvora.Core.Support;

/// <summary>
/// Ключ идемпотентности продажи: повтор той же продажи (тот же отпечаток) несёт тот же ключ, чтобы
/// сервер не провёл её дважды; другая продажа или <see cref="Clear"/> дают новый ключ.
/// </summary>
public sealed class SaleOperationKey
{
    private string? _fingerprint;
    private string? _key;

    /// <summary>Ключ вида «{kind}-{guid}» для отпечатка продажи.</summary>
    public string KeyFor(string kind, string fingerprint)
    {
        if (_key is null || _fingerprint != fingerprint || !_key.StartsWith(kind + "-", StringComparison.Ordinal))
        {
            _fingerprint = fingerprint;
            _key = kind + "-" + Guid.NewGuid().ToString("N");
        }
        return _key;
    }

    /// <summary>Продажа завершена или отменена: следующая получит новый ключ.</summary>
    public void Clear() => (_fingerprint, _key) = (null, null);

    /// <summary>Отпечаток продажи подарочного сертификата: сумма в копейках, способ оплаты и почта.</summary>
    public static string GiftCardFingerprint(long amountMinor, string method, string? email) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            $"{amountMinor}|{method}|{email?.Trim().ToLowerInvariant()}")))[..16];
}
