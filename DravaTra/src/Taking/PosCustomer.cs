namespace DravaTra.Taking;

/// <summary>A customer's phone on the register: its digits, the masked form shown on screen, and whether a typed number will do.</summary>
public static class PosCustomer
{
    /// <summary>The phone's digits only.</summary>
    public static string Digits(string? phone) => new([.. (phone ?? "").Where(char.IsAsciiDigit)]);

    /// <summary>A typed number is usable: 7 to 15 digits.</summary>
    public static bool PhoneOk(string? phone) => Digits(phone).Length is >= 7 and <= 15;

    /// <summary>"+•••••••4567": only the last four digits stay readable (all of a short number is hidden but one).</summary>
    public static string Mask(string? phone)
    {
        var d = Digits(phone);
        if (d.Length == 0) return "";
        var keep = d.Length > 6 ? 4 : 1;
        return "+" + new string('•', d.Length - keep) + d[^keep..];
    }
}
