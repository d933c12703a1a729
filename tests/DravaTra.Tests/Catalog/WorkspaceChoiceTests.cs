/*
 * Checks that a workspace chosen for a location reaches the controller's view.
 * PosLaunchPlace.Apply stores the choice through its callback into the prefs map.
 * ReapplyViewSettings makes the controller resolve the view again through its WorkspaceChoice
 * lookup, and Verdict then finds no mismatch between the place and the shown workspace.
 */
using System.Text.Json.Nodes;
using DravaTra.App.Session;
using DravaTra.Catalog;
using DravaTra.Controller;

namespace DravaTra.Tests.Catalog;

public sealed class WorkspaceChoiceTests
{
    [Fact]
    public void A_workspace_picked_for_the_location_is_the_one_the_view_shows_and_the_launch_place_finds_no_mismatch()
    {
        var file = JsonNode.Parse("""
            {"workspaces":{"hall":{"name":"Hall","layout":{"base":{"zones":{}}}},"bar":{"name":"Bar","layout":{"base":{"zones":{}}}}},
             "workspaceRouting":{"defaultWorkspaceId":"hall"}}
            """)!.AsObject();
        var prefs = new Dictionary<string, string>();     // the prefs' workspaceChoice map
        // WorkspaceChoice reads the same dictionary the launch place writes, so a new choice
        // reaches the view once the view is resolved again.
        var ctl = new PosOrderController(new PosControllerServices { StationId = "st1", WorkspaceChoice = loc => prefs.GetValueOrDefault(loc) },
            new PosControllerOptions { Locale = "en" });
        ctl.ApplyLiveViewSettings("L1", PosViewSettings.Compose(file, null, "st1", null));
        // With no choice stored yet, the routing default "hall" is shown.
        Assert.Equal("hall", ctl.ViewFor("L1")!.Workspace.Workspace!.Id);

        // A device sign-in assigned "bar": it is kept as the choice, then the view is resolved again.
        var place = new PosLaunchPlace("L1", "bar");
        place.Apply(_ => { }, (loc, ws) => prefs[loc] = ws);
        ctl.ReapplyViewSettings("L1");
        Assert.Equal("bar", ctl.ViewFor("L1")!.Workspace.Workspace!.Id);
        Assert.Null(place.Verdict(ctl.ViewFor("L1")!.Workspace, "en"));
    }
}
