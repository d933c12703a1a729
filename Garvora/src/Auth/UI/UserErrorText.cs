using System.Text.RegularExpressions;

namespace Garvora.Auth.UI;

/// <summary>Tells a message a person can read from a technical one that belongs in the support details.</summary>
public static partial class UserErrorText
{
    /// <summary>
    /// True for text that reads as a machine's: empty, JSON or markup, a stack trace, an exception or
    /// type name, an HTTP or error status, a snake_case or SCREAMING code, a long hex or id token, or a URL.
    /// </summary>
    public static bool LooksTechnical(string? text)
    {
        var t = text?.Trim() ?? "";
        return t.Length == 0 || t[0] is '{' or '[' or '<' || Technical().IsMatch(t);
    }

    [GeneratedRegex(@"\bat \S+\(|Exception\b|\bSystem\.\w|\b[A-Z][a-z]+\.[A-Z]\w+\.|\bHTTP\s*\d{3}\b|\b(?:status|code|error)\s*[:=]?\s*\d{3}\b|\b[a-z]+_[a-z_]+\b|^[A-Z0-9_]{4,}$|\b0x[0-9a-f]+|\b[0-9a-f]{16,}\b|https?://|\bnull\b|\\n")]
    private static partial Regex Technical();
}
