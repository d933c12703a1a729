/*
 * Checks the customer-facing screen model. TicketOf splits the till's lines into items, a
 * discount, fees and a total. CustomerScreenPictures.Build picks blocks, theme and idle video for
 * a phase from a fixed settings section. CustomerScreenStage moves from payment to a timed thanks
 * phase and then to idle as Next and Tick are given explicit times. CustomerScreen.Pick chooses a
 * monitor from a fixed set of three.
 */
using System.Text.Json.Nodes;
using DravaTra.Display;

namespace DravaTra.Tests.Design;

/// <summary>The customer screen's picture plan: the ticket read from the till's lines, the blocks and theme the site's settings give, the phase, the monitor.</summary>
public sealed class CustomerScreenTests
{
    /// <summary>
    /// Version 1, revision 4, the midnight theme, and an idle video whose ftp poster URL the build
    /// drops.
    /// </summary>
    private static readonly JsonObject Section = new()
    {
        ["v"] = 1, ["rev"] = 4, ["layout"] = new JsonObject { ["side"] = "right" }, ["theme"] = new JsonObject { ["mode"] = "midnight" },
        ["idle"] = new JsonObject { ["mode"] = "video", ["video"] = new JsonObject { ["url"] = "https://cdn.example/a.mp4", ["posterUrl"] = "ftp://x" } },
        ["thanks"] = new JsonObject { ["seconds"] = 3 },
    };

    /// <summary>
    /// Item lines carry a quantity after ×, the discount line a percent label and a minus sign,
    /// then come a fee line and the total.
    /// </summary>
    private static readonly IReadOnlyList<string> Lines = ["Latte × 2  9.00 €", "Cake × 1  3.50 €", "Discount · 10%  −0.90 €", "Service  1.00 €", "Total 12.60 €"];

    [Fact]
    public void The_ticket_is_read_from_the_lines_the_till_sends()
    {
        var t = CustomerDisplay.TicketOf(Lines)!;
        // A quantity of 1 shows as empty and others as "n × ".
        Assert.Equal([("2 × ", "Latte", "9.00 €"), ("", "Cake", "3.50 €")], t.Items.Select(i => (i.Qty, i.Name, i.Amount)));
        // Saved is the discount amount without its minus sign.
        Assert.Equal("0.90 €", t.Saved);
        Assert.Equal(new CustomerScreenTicket.Line("Service", "1.00 €"), t.Fees.Single());
        Assert.Equal(new CustomerScreenTicket.Line("Total", "12.60 €"), t.Total);
        var test = CustomerScreen.TestReceipt("Item {n}", "EUR", new CustomerDisplay.Labels("Total", "Service", "Tip", "Discount · {label} −{percent}%"));
        // The generated test receipt holds two items.
        Assert.Equal(2, CustomerDisplay.TicketOf(test)!.Items.Count);
        // An empty list gives no ticket.
        Assert.Null(CustomerDisplay.TicketOf([]));
    }

    [Fact]
    public void The_site_settings_choose_the_blocks_of_the_phase_the_theme_and_the_idle_video()
    {
        var input = CustomerScreenInput.Of(Lines, false, true, Section, null, " Cafe ", "en");
        // The resolver maps midnight to the dark base theme.
        var p = CustomerScreenPictures.Build(input, "payment", "windows", "light", "light", id => id == "midnight" ? "dark" : null, "Thanks");
        Assert.False(p.Legacy);
        // The place name is trimmed, and Rev is the section's rev of 4.
        Assert.Equal(("midnight", "dark", "Cafe", 4), (p.ThemeId, p.ThemeBase, p.PlaceName, p.View.Rev));
        // The payment phase adds payQr after the ticket blocks.
        Assert.Equal(["header", "ticketLines", "savings", "fees", "total", "payQr"], p.View.VisibleBlocks);
        Assert.Equal(new CustomerScreenVideo("https://cdn.example/a.mp4", null), p.View.IdleVideo);
        // The landscape 1920×1080 screen uses the configured right side; the portrait 800×1280
        // screen goes full.
        Assert.Equal(("right", "full"), (p.SideFor(1920, 1080), p.SideFor(800, 1280)));
        var plain = CustomerScreenPictures.Build(CustomerScreenInput.Of(Lines, false, false, null, null, null, "en"), "idle", "windows", "light", "light", _ => null, "Thanks");
        // Without a section the picture is the legacy one, with no lines in its idle view.
        Assert.True(plain.Legacy);
        Assert.Empty(plain.View.Lines);
        // A section with v = 2 is refused.
        Assert.Null(CustomerScreenRules.Sanitize(new JsonObject { ["v"] = 2 }));
    }

    [Fact]
    public void After_payment_the_thank_you_shows_for_its_seconds_then_the_screen_goes_idle()
    {
        var stage = new CustomerScreenStage();
        var now = DateTimeOffset.UnixEpoch;
        // The 3 is the thanks seconds. Unpaid lines put the stage in payment.
        stage.Next(CustomerScreenInput.Of(Lines, false, true, null, null, null, null), true, 3, now);
        Assert.Equal("payment", stage.Phase);
        var paid = CustomerScreenInput.Of(["Paid 12.60 €"], true, false, null, null, null, null,
            change: CustomerScreenInput.ChangeOf(20, 7.4, v => v.ToString("0.00"), "Received", "Change {amount}"));
        Assert.Equal("Received 20.00 · Change 7.40", paid.Ticket!.Change!.Line());
        // The first paid input at now sets the thanks deadline to now + 3 s. The repeat a second
        // later does not push it out.
        stage.Next(paid, true, 3, now);
        stage.Next(paid, true, 3, now.AddSeconds(1));
        Assert.Equal(("thanks", now.AddSeconds(3)), (stage.Phase, stage.ThanksUntil));
        // Tick returns true only when the phase changes: at 2 s it is still thanks, at 3 s it
        // turns idle.
        Assert.False(stage.Tick(now.AddSeconds(2)));
        Assert.True(stage.Tick(now.AddSeconds(3)));
        Assert.Equal("idle", stage.Phase);
    }

    [Fact]
    public void The_screen_takes_the_chosen_monitor_else_another_one_without_touch_and_none_when_mirrored()
    {
        // DISPLAY1 sits at the origin, DISPLAY2 to its right at x = 1920, and DISPLAY3 to its left
        // at x = -1280.
        PosMonitor[] all = [new("\\\\.\\DISPLAY1", 0, 0, 1920, 1080, true, true), new("\\\\.\\DISPLAY2", 1920, 0, 1280, 800, false, false),
            new("\\\\.\\DISPLAY3", -1280, 0, 1280, 1024, false, true)];
        // With no monitor chosen, DISPLAY2 is offered as ShowHere.
        Assert.Equal((all[1], CustomerScreenState.ShowHere), CustomerScreen.Pick(all, all[0].Id, true, null, false, false));
        // The chosen id matches in any case, so DISPLAY3 is picked and Shown.
        Assert.Equal((all[2], CustomerScreenState.Shown), CustomerScreen.Pick(all, all[0].Id, true, "\\\\.\\display3", false, false));
        // With the last flag set, as when mirrored, no monitor is used and the state is
        // SingleScreen.
        Assert.Equal(CustomerScreenState.SingleScreen, CustomerScreen.Pick(all, all[0].Id, true, null, false, true).State);
        // Turning the screen off gives Off.
        Assert.Equal(CustomerScreenState.Off, CustomerScreen.Pick(all, all[0].Id, false, null, false, false).State);
        // Numbers follow left-to-right position: DISPLAY3 at x = -1280 is 1, DISPLAY1 is 2, and
        // DISPLAY2 is 3.
        Assert.Equal([2, 3, 1], all.Select(m => CustomerScreen.Number(all, m)));
        // Swap returns the two given monitors in exchanged order.
        Assert.Equal((all[1], all[0]), CustomerScreen.Swap(all, all[0].Id, all[1].Id));
        // With no saved home, the till's home is DISPLAY1.
        Assert.Equal(all[0], CustomerScreen.PosHome(all, null));
        // A null setting counts as enabled when the default is true, while an explicit false wins.
        Assert.True(CustomerScreenPictures.Enabled(null, true) && !CustomerScreenPictures.Enabled(false, true));
    }
}
