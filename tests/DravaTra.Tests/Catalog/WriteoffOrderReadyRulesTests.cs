/*
 * Checks the write-off and order-ready-call rules. Write-off needs lines and no order, and
 * PosCommandWhy names which of the two blocked it. The order-ready call, once its orderReady.on
 * fact is set, is enabled even on an empty ticket.
 */
using DravaTra.Catalog;
using Garvora.Orders.Live;

namespace DravaTra.Tests.Catalog;

public sealed class WriteoffOrderReadyRulesTests
{
    [Fact]
    public void Write_off_is_on_for_lines_without_an_order_and_says_why_it_is_off()
    {
        var lines = new PosCommandContext { Taking = true, HasLines = true };
        // Each variant changes one fact of the base, so each off state has a single cause for
        // PosCommandWhy to report.
        var order = lines with { HasOrder = true };
        var empty = lines with { HasLines = false };

        Assert.True(PosScreenCommands.State("posWriteoff", lines)?.Enabled);
        Assert.False(PosScreenCommands.State("posWriteoff", order)?.Enabled);
        Assert.False(PosScreenCommands.State("posWriteoff", empty)?.Enabled);
        Assert.Equal(PosCommandWhyKind.WriteoffBlocked, PosCommandWhy.Of("posWriteoff", order));
        Assert.Equal(PosCommandWhyKind.WriteoffEmpty, PosCommandWhy.Of("posWriteoff", empty));
    }

    [Fact]
    public void Order_ready_call_opens_on_an_empty_ticket()
    {
        var empty = new PosCommandContext { Taking = true }.With("orderReady.on", true);
        Assert.True(PosScreenCommands.State("orderReadyCall", empty)?.Enabled);
    }
}
