namespace DravaTra.Catalog;

/// <summary>How the device class is told: by the screen's short side and touch input; and its wire id.</summary>
public static class PosFormFactors
{
    /// <summary>Screens whose short side (DIP) is below this are phones.</summary>
    public const int PhoneMaxShortDip = 600;

    /// <summary>Phone below <see cref="PhoneMaxShortDip"/>; otherwise a touch register when touch input counts, else a desktop.</summary>
    public static PosFormFactor Of(int shortSideDip, bool touch) =>
        shortSideDip > 0 && shortSideDip < PhoneMaxShortDip ? PosFormFactor.Phone
        : touch ? PosFormFactor.Touch
        : PosFormFactor.Desktop;

    /// <summary>The register's own choice wins; without one the hardware is asked.</summary>
    public static bool TouchInput(bool? touchOverride, Func<bool> hasTouch) => touchOverride ?? hasTouch();

    /// <summary>The id layouts and the cloud use: <c>desktop</c>, <c>touch</c>, <c>phone</c>.</summary>
    public static string Id(PosFormFactor formFactor) => formFactor switch
    {
        PosFormFactor.Phone => "phone",
        PosFormFactor.Touch => "touch",
        _ => "desktop",
    };

    /// <summary>The form factor of a wire id; null for anything else.</summary>
    public static PosFormFactor? Parse(string? id) => id switch
    {
        "phone" => PosFormFactor.Phone,
        "touch" => PosFormFactor.Touch,
        "desktop" => PosFormFactor.Desktop,
        _ => null,
    };
}
