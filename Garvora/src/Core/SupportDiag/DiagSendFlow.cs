using System.Text;

namespace Garvora.Core.SupportDiag;

/// <summary>Общие шаги доставки диагностики.</summary>
public static class DiagSendFlow
{
    /// <summary>
    /// Короткий код причины из ошибки или сообщения: «timeout» для истёкшего ожидания, иначе строчные
    /// буквы, цифры и «_» не длиннее 48 знаков.
    /// </summary>
    public static string Reason(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return "unknown";
        var lower = raw.Trim().ToLowerInvariant();
        if (lower.Contains("timed out", StringComparison.Ordinal) || lower.Contains("timeout", StringComparison.Ordinal))
            return "timeout";
        var sb = new StringBuilder();
        foreach (var c in lower)
        {
            if (sb.Length == 48) break;
            var ok = c is >= 'a' and <= 'z' or >= '0' and <= '9';
            if (ok) sb.Append(c);
            else if (sb.Length > 0 && sb[^1] != '_') sb.Append('_');
        }
        var code = sb.ToString().Trim('_');
        return code.Length == 0 ? "unknown" : code;
    }
}
