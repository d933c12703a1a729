/*
 * Runs a PosDesignSession over an in-memory settings file: open a workspace part, apply steps,
 * resolve the effective layout, undo, redo, export a draft and exit. While a session is open, the
 * process-wide PosWriteGate refuses outside writes. For that reason these tests share the
 * "design-write-gate" collection with the save tests, and each one disposes its session through
 * using.
 */
using System.Text.Json.Nodes;
using DravaTra.Design.Model;
using DravaTra.Design.Sample;
using DravaTra.Design.Session;

namespace DravaTra.Tests.Design;

/// <summary>A design session's steps on a workspace: blocks and commands moved, hidden, resized, refused; undo, the pad's fit, own buttons.</summary>
[Collection("design-write-gate")]
public sealed class DesignModelTests
{
    private static readonly PosDesignContext Ctx = new() { DeviceId = "till-1", DeviceName = "Bar", FormFactor = "touch", Now = "2024-05-01T10:00:00.000Z" };

    /// <summary>
    /// One workspace, "default" at rev 3, whose base layout holds a three-key function pad on a 2×2
    /// grid and ten hidden elements.
    /// </summary>
    private static JsonObject File() => new()
    {
        ["appearance"] = new JsonObject(),
        ["workspaces"] = new JsonObject
        {
            ["default"] = new JsonObject
            {
                ["id"] = "default", ["name"] = "Main", ["rev"] = 3,
                ["layout"] = new JsonObject
                {
                    ["v"] = 1,
                    ["base"] = new JsonObject
                    {
                        ["zones"] = new JsonObject { ["functionPad"] = new JsonArray("discount", "splitBill", "parkTicket") },
                        ["hidden"] = new JsonArray("rush", "lineDiscount", "qtyMultiplier", "stickyVariant", "compItem", "openAmountItem",
                            "priceCheck", "customerLookup", "equalSplit", "openOrders"),
                        ["pad"] = new JsonObject { ["cols"] = 2, ["rows"] = 2 },
                    },
                },
            },
        },
    };

    /// <summary>
    /// Each call builds a fresh file, so no test sees another's edits. The part names the layout to
    /// edit, which is either base or a form such as touch.
    /// </summary>
    private static PosDesignSession Open(string part = "base") =>
        PosDesignSession.Open(new PosDesignStart(File(), "default", part, Ctx, "loc-1", null,
            new PosScreenDesignOptions { FormFactor = "touch", FunctionPad = true }), new PosDesignEntryState(PosDesignTicketState.Empty, false, false, true, false), null);

    [Fact]
    public void A_session_moves_and_hides_elements_undoes_them_and_holds_outside_writes_until_it_ends()
    {
        using var s = Open();
        // Opening the session closes the gate, so opening the drawer is refused until Exit.
        Assert.True(PosWriteGate.Current.Refuses(PosWritePoint.OpenDrawer));
        // A null result means the step was accepted; index 0 puts newOrder first in ticketBar.
        Assert.Null(s.Apply(PosDesignOp.Move("newOrder", "ticketBar", 0)));
        Assert.Null(s.Apply(PosDesignOp.Hide("precheck")));
        var d = s.Resolve();
        Assert.Equal("newOrder", d.Order("ticketBar")[0]);
        Assert.Contains("precheck", d.Hidden);
        // rush was hidden in the file itself, which shows that Resolve merges the stored layout
        // with the applied steps.
        Assert.Contains("rush", d.Hidden);
        // The resolved zones also place elements the file never names, with clearTicket landing in
        // ticketMore.
        Assert.Equal("ticketMore", d.Zones.First(z => z.Value.Contains("clearTicket")).Key);
        Assert.True(s.Dirty);
        // The two undos take back the hide and then the move. With no steps left, Dirty turns
        // false.
        Assert.True(s.Undo() && s.Undo());
        Assert.False(s.Dirty);
        Assert.True(s.Redo());
        // Redo restores the most recently undone step, the move, so the draft carries just that
        // one step.
        Assert.Single(s.ToDraft("device").Ops);
        s.Exit(PosDesignExitKind.Save, "device");
        // Saving and exiting reopens the gate for outside writes.
        Assert.False(PosWriteGate.Current.Refuses(PosWritePoint.OpenDrawer));
    }

    [Theory]
    [InlineData("hide", "pay", null, "required")]
    [InlineData("move", "pay", "ticketMore", "money")]
    [InlineData("move", "search", "menuBar", "zoneNotAllowed")]
    [InlineData("resize", "cashIn", "sm", "money")]
    [InlineData("resize", "discount", "lg", "onPad")]
    [InlineData("hide", "nothingLikeThis", null, "unknownElement")]
    public void A_refused_step_leaves_the_workspace_as_it_was(string op, string id, string? arg, string code)
    {
        using var s = Open();
        // Any op name other than hide or move is treated as a resize.
        var step = op switch { "hide" => PosDesignOp.Hide(id), "move" => PosDesignOp.Move(id, arg!), _ => PosDesignOp.Resize(id, arg!) };
        Assert.Equal(code, s.Apply(step)?.Code);
        // A refused step is not recorded, so the step list stays empty.
        Assert.Empty(s.Ops);
    }

    [Fact]
    public void The_pad_fills_its_grid_spans_two_columns_and_refuses_a_key_it_has_no_room_for()
    {
        using var s = Open();
        // int.MaxValue appends priceCheck at the end, and it takes the fourth and last cell of the
        // 2×2 pad.
        Assert.Null(s.Apply(PosDesignOp.PadAssign("priceCheck", int.MaxValue)));
        // With all four cells taken, a further appended key is refused with "limit".
        Assert.Equal("limit", s.Apply(PosDesignOp.PadAssign("equalSplit", int.MaxValue))?.Code);
        // At index 0 the key is accepted: it takes discount's place, and discount moves to the
        // hidden list.
        Assert.Null(s.Apply(PosDesignOp.PadAssign("equalSplit", 0)));
        var pad = s.Resolve().Pad!;
        Assert.Equal(["equalSplit", "splitBill", "parkTicket", "priceCheck"], pad.Cells.Select(c => c.Id));
        Assert.Contains("discount", s.Resolve().Hidden);
        // Cells are placed in order without backfilling. a takes (0,0); b, spanning 2, cannot fit
        // at (0,1), so it takes row 1 from column 0. c then overflows, even though (0,1) is still
        // empty.
        var (cells, overflow) = PosScreenDesigns.PadCells(["a", "b", "c"], new JsonObject { ["b"] = 2 }, 2, 2);
        Assert.Equal([(0, 0, 1), (1, 0, 2)], cells.Select(c => (c.Row, c.Col, c.Span)));
        Assert.Equal(["c"], overflow);
        var fit = new PosDesignZoneFit("functionPad", [.. cells.Select(c => c.Id)], overflow);
        // The fit counts 2 keys shown out of 3 asked for.
        Assert.Equal((2, 3), (fit.Shown, fit.Total));
    }

    [Fact]
    public void A_form_part_is_copied_from_the_base_the_first_time_and_edited_alone()
    {
        // When opened on the touch form, the first edit copies base into forms.touch and changes
        // only that copy; afterwards PartFor reports touch as the part to edit.
        using var s = Open("touch");
        Assert.Null(s.Apply(PosDesignOp.Hide("discount")));
        Assert.Contains("discount", PosDesignJson.Strings(s.Current["layout"]!["forms"]!["touch"]!["hidden"]));
        Assert.DoesNotContain("discount", PosDesignJson.Strings(s.Current["layout"]!["base"]!["hidden"]));
        Assert.Equal("touch", PosDesignSession.PartFor(s.Current, "touch"));
    }

    [Fact]
    public void An_own_button_is_added_with_a_new_id_its_look_changed_and_removed_everywhere()
    {
        using var s = Open();
        // The raw JSON form of a step is accepted alongside the PosDesignOp helpers.
        var add = new JsonObject { ["op"] = "addButton", ["zone"] = "menuMore", ["button"] = new JsonObject { ["kind"] = "dish", ["ref"] = "latte" } };
        Assert.Null(s.Apply(add));
        // An unknown button kind is refused with "buttonKind".
        Assert.Equal("buttonKind", s.Apply(new JsonObject { ["op"] = "addButton", ["zone"] = "menuMore", ["button"] = new JsonObject { ["kind"] = "x", ["ref"] = "1" } })?.Code);
        // The first added button gets the id cb-1, and its label is trimmed with inner runs of
        // spaces collapsed, giving "Latte big".
        Assert.Null(s.Apply(PosDesignOp.SetLabel("cb-1", "  Latte   big ")));
        // A 17-character label is refused with "label".
        Assert.Equal("label", s.Apply(PosDesignOp.SetLabel("cb-1", "seventeen letters"))?.Code);
        var d = s.Resolve();
        Assert.Equal(new PosCustomButton("dish", "latte", "Latte big", null), d.Button("cb-1"));
        Assert.Contains("cb-1", d.Order("menuMore"));
        // Removing the button clears it from every zone and from the button list.
        Assert.Null(s.Apply(PosDesignOp.RemoveButton("cb-1")));
        Assert.DoesNotContain("cb-1", s.Resolve().Zones.SelectMany(z => z.Value));
        Assert.Empty(s.Resolve().Buttons);
    }
}
