using System.Text.Json.Nodes;

namespace DravaTra.Catalog;

/// <summary>
/// The taking screen's geometry: which side the ticket stands on and how wide it is, how the screen lays out, and the
/// interface size. The site sets it; a register may choose its own scale and side (<see cref="WithDevice"/>).
/// </summary>
public sealed record PosTakingGeometry(PosTicketSide TicketSide, PosTakingGeometry.Width TicketWidth,
    PosTakingGeometry.Mode LayoutMode, PosUiScale UiScale)
{
    /// <summary>How wide the ticket column is.</summary>
    public enum Width { Normal, Narrow, Wide }

    /// <summary>How the screen lays out: decided by the room, ticket beside the menu, ticket under the menu, or paged.</summary>
    public enum Mode { Auto, Side, Stacked, Paginated }

    public static PosTakingGeometry Default { get; } = new(PosTicketSide.Right, Width.Normal, Mode.Auto, PosUiScale.Md);

    /// <summary>Reads a geometry object (<c>ticketSide</c>, <c>ticketWidth</c>, <c>layoutMode</c>, <c>uiScale</c>); unknown words keep the defaults.</summary>
    public static PosTakingGeometry Of(JsonObject? g) => g is null ? Default : new(
        ViewJson.Enum<PosTicketSide>(g["ticketSide"]) ?? Default.TicketSide,
        ViewJson.Enum<Width>(g["ticketWidth"]) ?? Default.TicketWidth,
        ViewJson.Enum<Mode>(g["layoutMode"]) ?? Default.LayoutMode,
        ViewJson.Str(g["uiScale"]) switch { "lg" or "large" => PosUiScale.Lg, _ => Default.UiScale });

    /// <summary>The register's own scale and side over the site's; null keeps the site's.</summary>
    public PosTakingGeometry WithDevice(PosUiScale? scale, PosTicketSide? side) =>
        this with { UiScale = scale ?? UiScale, TicketSide = side ?? TicketSide };
}
