/*
 * Checks the design-mode rule functions one decision at a time. It covers the order of the entry
 * gates, Esc unwinding, key chords, roles and log text, register freshness and profile names on
 * the save sheet, and natural sorting in the money windows. Every call is a static rule method
 * given hand-built facts, so nothing carries over between tests.
 */
using DravaTra.App.Design.Save;
using DravaTra.App.Design.Shell;
using DravaTra.App.Design.Windows.Money;
using DravaTra.Design.Session;

namespace DravaTra.Tests.Design;

/// <summary>The design-mode rules of the app (DravaTra.App sources without WPF, linked into this project).</summary>
public sealed class DesignModeRulesTests
{
    /// <summary>
    /// The defaults describe the plainest entry: publishing allowed, sheet unlocked, empty ticket,
    /// no draft, not paying and not busy. The record's second positional argument is always passed
    /// as false here.
    /// </summary>
    private static PosDesignEntryFacts Facts(bool canPublish = true, bool locked = false, PosDesignTicketState ticket = PosDesignTicketState.Empty,
        bool draft = false, bool paying = false, bool busy = false) => new(paying, false, busy, canPublish, locked, ticket, draft);

    // 8.1: entering design mode: blocked while paying or busy, the sheet first, then the unsaved ticket, the draft, open.
    [Fact]
    public void Entering_design_mode_goes_through_its_gates_in_order()
    {
        // With paying and busy both set, the payment block is reported, so paying is checked
        // before the device.
        Assert.Equal(PosDesignEntryStep.BlockedPayment, PosDesignShellRules.Entry(Facts(paying: true, busy: true)));
        Assert.Equal(PosDesignEntryStep.BlockedDevice, PosDesignShellRules.Entry(Facts(busy: true)));
        Assert.Equal(PosDesignEntryStep.Sheet, PosDesignShellRules.Entry(Facts()));
        // With the sheet already passed, a locked sheet stops entry at SheetLocked, and the same
        // facts report that approval is needed.
        Assert.Equal(PosDesignEntryStep.SheetLocked, PosDesignShellRules.Entry(Facts(locked: true), sheetPassed: true));
        Assert.True(PosDesignShellRules.NeedsApproval(Facts(locked: true)));

        // Every later gate is armed at once: a locked sheet, a ticket from Ticket(2, false), and a
        // draft. Each following Entry call clears one more flag, so the next gate answers.
        var full = Facts(locked: true, ticket: PosDesignShellRules.Ticket(2, false), draft: true);
        // Once approved and past the sheet, the ticket gate answers first; after ticketHandled the
        // draft offers Resume; with all four flags true entry opens.
        Assert.Equal(PosDesignEntryStep.Unsaved, PosDesignShellRules.Entry(full, approved: true, sheetPassed: true));
        Assert.Equal(PosDesignEntryStep.Resume, PosDesignShellRules.Entry(full, approved: true, ticketHandled: true, sheetPassed: true));
        Assert.Equal(PosDesignEntryStep.Open, PosDesignShellRules.Entry(full, true, true, true, true));
        Assert.Equal(PosDesignTicketState.Open, PosDesignShellRules.CoreState(full, true).Ticket);
    }

    // 8.1: Esc unwinds one layer at a time; keys map to actions; only owner and manager may design.
    [Fact]
    public void Esc_keys_roles_and_logs_of_design_mode()
    {
        // The four flags are tested from the first down: any set flag wins over those after it.
        // Each case clears the leading flag, so the next layer answers, and with none set Esc
        // leaves at once.
        Assert.Equal(PosDesignEscStep.CloseSheet, PosDesignShellRules.Esc(true, true, true, true));
        Assert.Equal(PosDesignEscStep.ClearSelection, PosDesignShellRules.Esc(false, false, true, true));
        Assert.Equal(PosDesignEscStep.AskExit, PosDesignShellRules.Esc(false, false, false, true));
        Assert.Equal(PosDesignEscStep.ExitNow, PosDesignShellRules.Esc(false, false, false, false));

        // A chord built from three modifier flags and "Z" maps to redo. A key with no mapping,
        // such as Space, gives null.
        Assert.Equal("redo", PosDesignShellRules.KeyAction(PosDesignShellRules.Chord(true, false, true, "Z")));
        Assert.Equal("properties", PosDesignShellRules.KeyAction("Enter"));
        Assert.Null(PosDesignShellRules.KeyAction("Space"));

        // "Manager" with a capital letter is accepted, and "cashier" is refused.
        Assert.True(PosDesignShellRules.CanDesignRole("Manager"));
        Assert.False(PosDesignShellRules.CanDesignRole("cashier"));
        // The space in the class value becomes an underscore, and a null value is written as "-".
        Assert.Equal("design.gate class=a_b", PosDesignShellRules.GateLog("a b"));
        Assert.Equal("-", PosDesignShellRules.Safe(null));
        // Only w1 comes back: p1's source is a padded, upper-case " POS ", and k is in the given
        // set of known ids.
        Assert.Equal(["w1"], PosDesignShellRules.NewIncoming([("w1", "web"), ("p1", " POS "), ("k", "kiosk")], new HashSet<string> { "k" }));
    }

    // 8.6: saving to other registers: each register's freshness by last-seen age; profile names fit 40 code points.
    [Fact]
    public void Save_sheet_ranks_registers_by_freshness_and_names_profiles()
    {
        // A fixed instant makes every last-seen age below exact in days.
        var now = DateTimeOffset.FromUnixTimeMilliseconds(1_700_000_000_000);
        // r1 was seen one day ago and r2 twenty days ago; r3 is an empty object and r4 is a bare
        // number rather than an object.
        var regs = PosDesignSaveRules.Registers(System.Text.Json.Nodes.JsonNode.Parse($$$"""
            {"registers":{"r1":{"name":" Bar ","lastSeenAt":"{{{now.AddDays(-1):O}}}","device":{"form":"touch"}},
                          "r2":{"lastSeenAt":"{{{now.AddDays(-20):O}}}","device":{"form":"tv"}},
                          "r3":{},"r4":5}}
            """)!.AsObject());
        // r4 is dropped because its value is not an object; the other three keep their order.
        Assert.Equal(["r1", "r2", "r3"], regs.Select(r => r.Id));
        // The name is trimmed to "Bar", and the form comes from device.form.
        Assert.Equal(("Bar", "touch"), (regs[0].Name, regs[0].Form));
        Assert.Null(regs[1].Form);
        // An age of one day is Fresh, twenty days is Stale, and no lastSeenAt at all is Hidden.
        Assert.Equal([PosDesignFreshness.Fresh, PosDesignFreshness.Stale, PosDesignFreshness.Hidden], regs.Select(r => PosDesignSaveRules.Freshness(r, now)));
        // With now moved thirteen days on, r1's age is fourteen days and reads as Idle, which sits
        // between Fresh and Stale by age.
        Assert.Equal(PosDesignFreshness.Idle, PosDesignSaveRules.Freshness(regs[0], now.AddDays(13)));

        // Both parts are trimmed and joined with " · ".
        Assert.Equal("Front screen · Bar", PosDesignSaveRules.ProfileName(" Front screen ", " Bar "));
        // The 50-character screen name is cut so the whole name is 40 long. The 6-character suffix
        // " · Bar" stays whole, which leaves 34 characters for the screen name.
        var name = PosDesignSaveRules.ProfileName(new string('s', 50), "Bar");
        Assert.Equal(40, name.Length);
        Assert.EndsWith(" · Bar", name);
    }

    // 8.8: the money windows sort bill and receipt numbers naturally.
    [Fact]
    public void Money_window_lists_compare_numbers_naturally()
    {
        string[] rows = ["T10", "t9", "T009a", "T100"];
        // Digit runs compare by their number, and letter case does not decide the order. "T009a"
        // sorts right after "t9" because its number is also 9, and it carries the extra "a".
        Assert.Equal(["t9", "T009a", "T10", "T100"], rows.Order(Comparer<string>.Create(PosMoneyWindowLists.NaturalCompare)));
        // A null filter shows every column.
        Assert.True(PosMoneyWindowLists.Shows(null, "total"));
    }
}
