using DravaTra.Catalog;
using Garvora.Core.Cache;

namespace Garvora.Device.App;

/// <summary>
/// This register's look over the site's geometry: the interface size and the ticket side. The
/// own choice is stored as a code (<c>md</c>/<c>lg</c>, <c>right</c>/<c>left</c>); no code follows the site.
/// </summary>
public static class PosLookChoice
{
    public static PosUiScale? ParseScale(string? code) => code?.Trim().ToLowerInvariant() switch
    {
        "md" => PosUiScale.Md,
        "lg" => PosUiScale.Lg,
        _ => null,
    };

    public static PosTicketSide? ParseSide(string? code) => code?.Trim().ToLowerInvariant() switch
    {
        "right" => PosTicketSide.Right,
        "left" => PosTicketSide.Left,
        _ => null,
    };

    public static string? Code(PosUiScale? scale) => scale switch
    {
        PosUiScale.Md => "md",
        PosUiScale.Lg => "lg",
        _ => null,
    };

    public static string? Code(PosTicketSide? side) => side switch
    {
        PosTicketSide.Right => "right",
        PosTicketSide.Left => "left",
        _ => null,
    };

    /// <summary>The size in force: the register's choice, else the site's, else normal.</summary>
    public static PosChoice<PosUiScale> Scale(PosTakingGeometry? site, PosUiScale? own) =>
        PosChoice<PosUiScale>.Of(site?.UiScale ?? PosUiScale.Md, own, Origin(site));

    /// <summary>The ticket side in force: the register's choice, else the site's, else right.</summary>
    public static PosChoice<PosTicketSide> Side(PosTakingGeometry? site, PosTicketSide? own) =>
        PosChoice<PosTicketSide>.Of(site?.TicketSide ?? PosTicketSide.Right, own, Origin(site));

    private static PosValueOrigin Origin(PosTakingGeometry? site) => site is null ? PosValueOrigin.None : PosValueOrigin.Device;
}
