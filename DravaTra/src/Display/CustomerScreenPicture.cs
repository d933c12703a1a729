using System.Text.Json.Nodes;

namespace DravaTra.Display;

/// <summary>The idle video and its poster, as web addresses.</summary>
public sealed record CustomerScreenVideo(string Url, string? PosterUrl);

/// <summary>
/// What the customer screen draws from the settings: their revision, the ticket column's side, the plain lines, the
/// text scale, the idle mode and media, the ticket, the settings themselves, the logo and name, how the ticket is
/// drawn (<c>ticket</c>: by blocks; <c>lines</c>: as plain lines), the blocks shown in this phase, whether lines have
/// photos, and the phase.
/// </summary>
public sealed record CustomerScreenView(int Rev, string Side, IReadOnlyList<string> Lines, double TextScale, string IdleMode,
    CustomerScreenTicket? Ticket, CustomerScreenConfig? Config, CustomerScreenVideo? IdleVideo, string? LogoUrl, string Name,
    string Render, IReadOnlyList<string> VisibleBlocks, bool ItemImages, string Phase);

/// <summary>
/// One picture of the customer screen: the view, whether it is drawn as before the settings existed
/// (<see cref="Legacy"/>), the theme, the phase, the place's name, the idle text and the thank-you text.
/// </summary>
public sealed record CustomerScreenPicture(CustomerScreenView View, bool Legacy, string? ThemeId, string? ThemeBase, string Phase,
    string PlaceName, string IdleText, string ThanksText)
{
    /// <summary>Below this width a ticket column would be too narrow: the ticket takes the whole screen.</summary>
    public const double SideMinWidth = 1000;

    /// <summary>The plain picture of the lines, as the screen was before it had settings.</summary>
    public static CustomerScreenPicture LegacyOf(IReadOnlyList<string> lines)
    {
        var phase = lines.Count > 0 ? "ticket" : "idle";
        return new CustomerScreenPicture(new CustomerScreenView(0, "full", [.. lines], 1, "logo", null, null, null, null, "", "lines", [], false, phase),
            true, null, null, phase, "", "", "");
    }

    /// <summary>Where the ticket goes on a screen of this size: the set side, but the whole screen when it is narrow or upright.</summary>
    public string SideFor(double width, double height) =>
        View.Side is "left" or "right" && width >= SideMinWidth && width >= height ? View.Side : "full";
}
