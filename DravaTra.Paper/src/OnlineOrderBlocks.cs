using Garvora.Orders.Bill;

namespace DravaTra.Paper;

/// <summary>
/// The effective block flags of an online-order ticket — the
/// <see cref="PrintDocApplied" /> override filled over
/// <see cref="Defaults" />, so a null override yields the defaults
/// (every flag true except trackQr/route/handover, which default off).
/// </summary>
public sealed record OnlineOrderBlocks(
    bool Source = true,
    bool State = true,
    bool Guest = true,
    bool Address = true,
    bool Notes = true,
    bool Items = true,
    bool ItemDetails = true,
    bool Cutlery = true,
    bool Payment = true,
    bool Promo = true,
    bool TrackQr = false,
    bool Route = false,
    bool Handover = false)
{
    /// <summary>Everything on except trackQr/route/handover — the default
    /// <see cref="OnlineOrderBlocks" /> and the base every partial
    /// override is filled over.</summary>
    public static readonly OnlineOrderBlocks Defaults = new();

    /// <summary>The effective flags of a document's
    /// <see cref="PrintDocApplied" /> override, unspecified flags taking
    /// their <see cref="Defaults" /> value.</summary>
    public static OnlineOrderBlocks Of(PrintDocApplied ap)
    {
        var blocks = Defaults;
        // A null override returns the shared Defaults instance, whose positional properties are
        // init-only, so callers cannot alter it. Otherwise each flag takes ap.Block's result for
        // its key, with that flag's default passed as the fallback.
        return ap is null ? blocks : new OnlineOrderBlocks(
            Source: ap.Block(@"source", blocks.Source),
            State: ap.Block(@"state", blocks.State),
            Guest: ap.Block(@"guest", blocks.Guest),
            Address: ap.Block(@"address", blocks.Address),
            Notes: ap.Block(@"notes", blocks.Notes),
            Items: ap.Block(@"items", blocks.Items),
            ItemDetails: ap.Block(@"itemDetails", blocks.ItemDetails),
            Cutlery: ap.Block(@"cutlery", blocks.Cutlery),
            Payment: ap.Block(@"payment", blocks.Payment),
            Promo: ap.Block(@"promo", blocks.Promo),
            TrackQr: ap.Block(@"trackQr", blocks.TrackQr),
            Route: ap.Block(@"route", blocks.Route),
            Handover: ap.Block(@"handover", blocks.Handover));
    }
}
