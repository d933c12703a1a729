namespace DravaTra.Scan;

/// <summary>Look settings as the short codes the screen's status strings carry: the value's name in kebab case (<c>Right</c> → <c>right</c>, <c>ImageFit.Padded</c> → <c>padded</c>).</summary>
public static class PosLookCodes
{
    public static string Code<T>(T value) where T : struct, Enum
    {
        var name = value.ToString();
        var sb = new System.Text.StringBuilder(name.Length + 4);
        for (var i = 0; i < name.Length; i++)
        {
            if (char.IsUpper(name[i]) && i > 0 && name[i - 1] != ',' && name[i - 1] != ' ') sb.Append('-');
            sb.Append(char.ToLowerInvariant(name[i]));
        }
        return sb.ToString();
    }
}
