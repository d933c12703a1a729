using Garvora.Scan;

namespace DravaTra.Scan;

/// <summary>
/// A scanned or typed code as the register looks it up. A HID scanner types key positions, so a burst typed under
/// a Russian keyboard layout arrives as Cyrillic letters: those are turned back into the Latin characters of the
/// same keys. Spaces and control characters are dropped.
/// </summary>
public static class PosScanInput
{
    private const string Ru = "йцукенгшщзхъфывапролджэячсмитьбюЙЦУКЕНГШЩЗХЪФЫВАПРОЛДЖЭЯЧСМИТЬБЮёЁ";
    private const string Us = "qwertyuiop[]asdfghjkl;'zxcvbnm,.QWERTYUIOP{}ASDFGHJKL:\"ZXCVBNM<>`~";

    /// <summary>The code of a scan. <paramref name="layout"/> <c>ru</c> always maps back; null maps only a HID burst that holds Cyrillic; anything else keeps the text.</summary>
    public static string CodeOf(ScanEvent e, string? layout = null)
    {
        var text = Clean(e.Raw);
        var map = layout == "ru" || layout is null && e.Via == "hid" && text.Any(c => Ru.Contains(c));
        return map ? Latin(text) : text;
    }

    /// <summary>A code typed by hand: spaces and control characters dropped, Cyrillic letters read as the keys they are on.</summary>
    public static string CodeOfManual(string? raw)
    {
        var text = Clean(raw ?? "");
        return text.Any(c => Ru.Contains(c)) && text.All(c => c < 128 || Ru.Contains(c)) ? Latin(text) : text;
    }

    private static string Clean(string s) => new(s.Where(c => !char.IsControl(c) && !char.IsWhiteSpace(c)).ToArray());

    private static string Latin(string s) => new(s.Select(c => Ru.IndexOf(c) is var i and >= 0 ? Us[i] : c).ToArray());
}
