/*
 * Gives the command bar two hall entries, the table timeline and bill merge; each closes the
 * ticket sheet and opens its own view.
 */
using System.Windows;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Hall.Timeline;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    private PosHallTimelineTexts HallT => PosHallTimelineTexts.ForLocale(Session.Locale);

    private PosCommandHandler HallCommands() => new(HallFacts, HallLabel, HallRun);

    /// <summary>
    /// Both hall flags are set unconditionally.
    /// </summary>
    private static PosCommandContext HallFacts(PosCommandContext c)
        => c.With("hall.timeline", true).With("hall.merge", true);

    private string? HallLabel(string id) => id switch
    {
        "tableTimeline" => $"🗓️ {HallT.Timeline}",
        "merge" => $"🔀 {HallT.MergeOpen}",
        _ => null,
    };

    /// <summary>
    /// Returns true only for the two ids it handles, so other handlers can take the rest.
    /// </summary>
    private bool HallRun(string id)
    {
        switch (id)
        {
            case "tableTimeline":
                CloseTicketSheet();
                TableTimelineView.Open(_shell, _taking);
                return true;
            case "merge":
                CloseTicketSheet();
                OpenMerge();
                return true;
            default:
                return false;
        }
    }
}
