/*
 * Runs CardChargeFlow against a bridge-backed terminal, with a file journal in a per-test folder.
 * The bridge is steered by DeclineNext, LoseNext and ReconcileUnknown. An approved charge reaches
 * the approved callback and stays journaled until Settled. A charge that cannot be reconciled goes
 * to the cashier through the manual callback, and a pending journal entry is recovered on the next
 * flow's start.
 */
using DravaTra.Card;
using DravaTra.Stubs.Bridge;
using Garvora.Core.Support;

namespace DravaTra.Tests.Venue;

public sealed class CardChargeTests : IDisposable
{
    private readonly BridgeStandIn _bridge = new("loc-1");
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "card-journal-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The approved and manual callbacks append here, so asserts can count each outcome.
    /// </summary>
    private readonly List<(string OpId, CardTerminalPayment Payment)> _approved = [];
    private readonly List<(string OpId, bool Paid)> _manual = [];

    private CardChargeFlow Flow(ITerminalTransport? terminal = null) => new(terminal ?? new StandInTerminal(_bridge.Port), new FileJournalStorage(_dir),
        (_, op, payment, _) => _approved.Add((op, payment)), (e, paid, _) => _manual.Add((e.OpId, paid)));

    /// <summary>
    /// 1250 minor units, in EUR, for one order at location "loc-1".
    /// </summary>
    private static CardChargeRequest Request() => new("loc-1", "ord-1", "12", 1250, "EUR", "Ingenico Move/5000", "Ingenico", "", ReaderTipRequest.Off);

    /// <summary>
    /// Reads the location's pending entry with a new storage, giving null when nothing is
    /// journaled.
    /// </summary>
    private string? Journal() => new FileJournalStorage(_dir).Read("loc-1");

    [Fact]
    public async Task A_charge_approved_on_the_terminal_goes_to_its_owner_and_leaves_the_journal_once_recorded()
    {
        var flow = Flow();
        await flow.StartAsync(Request());

        var (op, payment) = Assert.Single(_approved);
        // The bridge derives the transaction id from the flow's operation id.
        Assert.Equal(("trx-" + op, 1250L, false), (payment.TransactionId, payment.AmountMinor, payment.Manual));
        Assert.False(flow.Busy);
        // The charge stays in the journal after approval until Settled removes it.
        Assert.NotNull(Journal());
        flow.Settled("loc-1", op);
        Assert.Null(Journal());
    }

    [Fact]
    public async Task A_declined_card_or_a_missing_bridge_takes_no_money_and_can_be_retried()
    {
        var flow = Flow();
        _bridge.DeclineNext = 1;
        await flow.StartAsync(Request());
        // A decline leaves no journal entry and offers a retry button.
        Assert.Equal(new CardChargeState.Declined(Request(), "insufficient funds", true, true), flow.State.Value);
        Assert.Null(Journal());
        Assert.Equal("card-charge-retry", CardChargeSheetState.View(flow.State.Value, PosText.En)!.Buttons[0].TestId);
        await flow.RetryAsync();
        Assert.Single(_approved);

        // The pairing given here makes the client decline with NeedsNewPair before any charge
        // starts.
        var unpaired = Flow(new LanTerminalClient(() => new LanTerminalPair("10.0.0.5", 9101, "t", null, new HashSet<string> { "terminal" })));
        await unpaired.StartAsync(Request());
        Assert.Equal(LanTerminalClient.NeedsNewPair, Assert.IsType<CardChargeState.Declined>(unpaired.State.Value).Reason);
        unpaired.DismissDeclined();
        Assert.False(unpaired.Busy);
    }

    [Fact]
    public async Task A_lost_answer_is_asked_again_and_one_the_terminal_cannot_tell_goes_to_the_cashier()
    {
        var flow = Flow();
        // One lost answer is asked again, and the charge is still approved by the terminal rather
        // than marked manual.
        _bridge.LoseNext = 1;
        await flow.StartAsync(Request());
        Assert.False(Assert.Single(_approved).Payment.Manual);

        _bridge.LoseNext = 1;
        _bridge.ReconcileUnknown = true;
        await flow.StartAsync(Request());
        var recovery = Assert.IsType<CardChargeState.Recovery>(flow.State.Value);
        Assert.Equal((RecoveryStage.OperatorResolution, true), (recovery.Stage, recovery.Live));
        // While the cashier must decide, the sheet is locked.
        Assert.True(CardChargeSheetState.View(recovery, PosText.En)!.Locked);

        // The cashier's "paid" reaches the manual callback and adds a second approved payment
        // marked Manual.
        flow.OperatorResolves(true);
        Assert.Equal((recovery.Entry.OpId, true), Assert.Single(_manual));
        Assert.True(_approved[1].Payment.Manual);
    }

    [Fact]
    public async Task A_charge_left_in_the_journal_is_found_approved_at_the_next_start_and_a_damaged_journal_is_set_aside()
    {
        // The lost, unresolvable charge is left in the journal. Turning ReconcileUnknown off lets
        // the next flow find it approved.
        _bridge.LoseNext = 1;
        _bridge.ReconcileUnknown = true;
        await Flow().StartAsync(Request());
        _bridge.ReconcileUnknown = false;

        var next = Flow();
        await next.CheckPendingAsync("loc-1");
        var found = Assert.IsType<CardChargeState.Recovery>(next.State.Value);
        Assert.Equal((RecoveryStage.Checking, (bool?)true, false), (found.Stage, found.Approved, found.Live));
        Assert.Contains(CardChargeSheetState.View(found, PosText.En)!.Buttons, b => b.Action == CardChargeAction.RecoveryAcknowledged);
        // Dismissing the found approval reports it as paid and clears the journal.
        next.RecoveryDismissApproved();
        Assert.Equal((found.Entry.OpId, true), Assert.Single(_manual));
        Assert.Null(Journal());
        Assert.False(next.Busy);

        // Unreadable journal text yields a "corrupt" fault. Setting it aside leaves one
        // ".corrupt-" file and an empty journal.
        new FileJournalStorage(_dir).Write("loc-1", "{not json");
        await next.CheckPendingAsync("loc-1");
        Assert.Equal("corrupt", Assert.IsType<CardChargeState.JournalFault>(next.State.Value).Problem);
        await next.SetAsideCorruptJournalAsync();
        Assert.Null(Journal());
        Assert.Single(Directory.GetFiles(_dir, "*.corrupt-*"));
    }

    public void Dispose()
    {
        _bridge.Dispose();
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }
}
