using System.Text.Json.Nodes;
using DravaTra.Design.Model;

namespace DravaTra.Display;

/// <summary>Building the customer screen's picture from the till's input and the site's settings.</summary>
public static class CustomerScreenPictures
{
    /// <summary>Whether this till shows the customer screen: its own choice, else the site's, else not.</summary>
    public static bool Enabled(bool? own, bool? site) => own ?? site ?? false;

    /// <summary>
    /// The picture of <paramref name="phase"/> for <paramref name="input"/>: without settings (or with a section this
    /// till cannot read) the plain lines as before; else the blocks the settings show in this phase, the ticket column's
    /// side, the idle screen and thank-you, in the settings' theme (<c>pos</c> or an unknown one: the till's,
    /// <paramref name="themeId"/> on <paramref name="themeBase"/>).
    /// </summary>
    public static CustomerScreenPicture Build(CustomerScreenInput input, string phase, string platform, string themeId, string themeBase,
        Func<string, string?> baseOf, string thanksFallback)
    {
        var ticketPhase = phase is "ticket" or "payment";
        var resolved = (input.Site ?? CustomerScreenSiteSource.Empty).Resolve(input.WorkspaceId, platform);
        if (resolved.Config is not { } c) return CustomerScreenPicture.LegacyOf(ticketPhase ? input.Lines : []);
        var (theme, themeBaseId) = c.Theme != "pos" && baseOf(c.Theme) is { } b ? (c.Theme, b) : (themeId, themeBase);
        var visible = c.Order.Append("thanks")
            .Where(id => !c.Hidden.Contains(id) && CustomerScreenCatalog.Block(id)?.Phases.Contains(phase) == true).ToList();
        var mode = PosDesignJson.Str(c.Idle["mode"]) ?? "logo";
        var video = mode == "video" && c.Idle["video"] is JsonObject v && PosDesignJson.Str(v["url"]) is { } url
            ? new CustomerScreenVideo(url, PosDesignJson.Str(v["posterUrl"])) : null;
        var place = input.PlaceName?.Trim() ?? "";
        var idleText = PosDesignJson.Str(c.Idle["text"]) is { Length: > 0 } t ? t : place;
        var scale = c.TextSize switch { "sm" => 0.85, "lg" => 1.2, "xl" => 1.4, _ => 1 };
        var view = new CustomerScreenView(c.Rev, c.Side, ticketPhase ? input.Lines : [], scale, mode, input.Ticket, c, video, input.LogoUrl,
            c.Name, input.Ticket is null ? "lines" : "ticket", visible, c.ItemImages, phase);
        return new CustomerScreenPicture(view, false, theme, themeBaseId, phase, place, idleText,
            c.Thanks.Text.Length > 0 ? c.Thanks.Text : thanksFallback);
    }
}
