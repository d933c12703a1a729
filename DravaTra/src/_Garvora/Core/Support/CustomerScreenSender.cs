using System.Text.Json.Nodes;
using DravaTra.Display;

namespace Garvora.Core.Support;

/// <summary>
/// Builds the frames the external customer display shows from the till's input: the same picture as the monitor's
/// (phase, theme, blocks, ticket, idle screen), numbered so a display can drop a late one. The phase advances here as
/// on the monitor, the thank-you included.
/// </summary>
public sealed class CustomerScreenSender(TimeProvider? time)
{
    private readonly TimeProvider _time = time ?? TimeProvider.System;
    private readonly CustomerScreenStage _stage = new();
    private long _seq;

    /// <summary>The frame for <paramref name="input"/> in the till's theme (<paramref name="themeId"/> on <paramref name="themeBase"/>).</summary>
    public JsonObject Next(CustomerScreenInput input, string themeId, string themeBase, Func<string, string?> baseOf)
    {
        var now = _time.GetUtcNow();
        var thanks = (input.Site ?? CustomerScreenSiteSource.Empty).Resolve(input.WorkspaceId, CustomerScreenSupport.WindowsPos).Config?.Thanks;
        _stage.Next(input, thanks?.On ?? false, thanks?.Seconds ?? 5, now);
        _stage.Tick(now);
        var p = CustomerScreenPictures.Build(input, _stage.Phase, CustomerScreenSupport.WindowsPos, themeId, themeBase, baseOf,
            CustomerScreenTexts.For(input.Locale).Thanks);
        var t = p.View.Ticket;
        static JsonArray Lines(IEnumerable<CustomerScreenTicket.Line> lines) =>
            new([.. lines.Select(l => (JsonNode)new JsonObject { ["label"] = l.Label, ["amount"] = l.Amount })]);
        return new JsonObject
        {
            ["v"] = 1,
            ["seq"] = Interlocked.Increment(ref _seq),
            ["at"] = now.ToUnixTimeMilliseconds(),
            ["phase"] = p.Phase,
            ["legacy"] = p.Legacy,
            ["lines"] = new JsonArray([.. p.View.Lines.Select(l => (JsonNode?)l)]),
            ["theme"] = new JsonObject { ["id"] = p.ThemeId, ["base"] = p.ThemeBase },
            ["side"] = p.View.Side,
            ["textScale"] = p.View.TextScale,
            ["blocks"] = new JsonArray([.. p.View.VisibleBlocks.Select(b => (JsonNode?)b)]),
            ["ticket"] = t is null ? null : new JsonObject
            {
                ["items"] = new JsonArray([.. t.Items.Select(i => (JsonNode)new JsonObject
                    { ["qty"] = i.Qty, ["name"] = i.Name, ["amount"] = i.Amount, ["imageUrl"] = i.ImageUrl })]),
                ["savings"] = Lines(t.Savings), ["fees"] = Lines(t.Fees), ["tips"] = Lines(t.Tips), ["saved"] = t.Saved,
                ["total"] = t.Total is { } total ? new JsonObject { ["label"] = total.Label, ["amount"] = total.Amount } : null,
                ["payQr"] = t.PayQr is { } qr ? new JsonObject { ["url"] = qr.Url, ["hint"] = qr.Hint } : null,
                ["change"] = t.Change?.Line(),
            },
            ["idle"] = p.View.Config?.Idle.DeepClone(),
            ["placeName"] = p.PlaceName,
            ["idleText"] = p.IdleText,
            ["thanksText"] = p.ThanksText,
            ["logoUrl"] = p.View.LogoUrl,
        };
    }
}
