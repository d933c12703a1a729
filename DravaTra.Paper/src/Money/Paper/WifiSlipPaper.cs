using System.Text;
using Garvora.Core.Support;
using Garvora.Orders.Bill;

namespace DravaTra.Money.Paper;

/// <summary>The guest Wi-Fi slip: network name, password and a QR phones join with.</summary>
public static class WifiSlipPaper
{
    /// <summary>A network name of 1–32 characters; no password (open network) or 8–63 characters.</summary>
    public static bool Valid(string? ssid, string? password) =>
        ssid?.Trim().Length is >= 1 and <= 32 && (string.IsNullOrEmpty(password) || password.Length is >= 8 and <= 63);

    /// <summary>The join QR text: "WIFI:T:WPA;S:name;P:pass;;" (open networks "T:nopass"), special characters escaped.</summary>
    public static string QrText(string ssid, string? password) =>
        string.IsNullOrEmpty(password)
            ? $"WIFI:T:nopass;S:{Escape(ssid)};;"
            : $"WIFI:T:WPA;S:{Escape(ssid)};P:{Escape(password)};;";

    public static PrintDocument Build(WifiSlipData d, PrintDocApplied? ap)
    {
        var ru = (d.Lang ?? "").StartsWith("ru", StringComparison.OrdinalIgnoreCase);
        var items = new List<PaperItem> { new((ru ? "Сеть" : "Network") + ": " + d.Ssid) };
        if (!string.IsNullOrEmpty(d.Password)) items.Add(new((ru ? "Пароль" : "Password") + ": " + d.Password));
        return new PaperInput
        {
            Title = "Wi-Fi",
            Subtitle = d.Name,
            Items = items,
            Qr = QrText(d.Ssid, d.Password),
            Footer = ru ? "Наведите камеру на код, чтобы подключиться" : "Point your camera at the code to join",
        }.Build(ap);
    }

    private static string Escape(string s)
    {
        var b = new StringBuilder(s.Length);
        foreach (var c in s)
        {
            if (c is '\\' or ';' or ',' or ':' or '"') b.Append('\\');
            b.Append(c);
        }
        return b.ToString();
    }
}
