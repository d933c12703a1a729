using System.Globalization;
using System.Text.Json.Nodes;
using Garvora.Core.Support;
using Garvora.Orders.Pay;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Money.FiscalFirst;

namespace DravaTra.App.Session;

public sealed partial class PosCheckout
{
    /// <summary>
    /// The guest paid the printed fiscal-first receipt: the payment is booked by its own method. A card was
    /// charged outside the till, so it is booked as keyed on a stand-alone terminal, with no second charge.
    /// </summary>
    public void OnFiscalFirstConfirmed(Action onDone, CashShiftRecord? shift) =>
        _ = FiscalFirstStepAsync(onDone, ff => ff.Method == "card"
            ? Host.ConfirmManualCardAsync(Choice("card", shift?.Id))
            : Host.ConfirmAsync(Choice(ff.Method, shift?.Id)));

    /// <summary>The card of the printed receipt is charged on the terminal again; the approval books the payment.</summary>
    public void OnFiscalFirstRetryTerminal(Action onDone, PayingState paying) =>
        _ = FiscalFirstStepAsync(onDone, async _ => await Host.ConfirmAsync(Choice("card", await OpenShiftIdAsync(paying.Order.LocationId))));

    /// <summary>
    /// The printed receipt is paid by the other method (cash for card, card otherwise). When <paramref name="nextView"/>
    /// is set, a settled payment goes on to a new ticket as an ordinary one would.
    /// </summary>
    public void OnFiscalFirstOtherMethodConfirmed(Action onDone, bool nextView) =>
        _ = FiscalFirstStepAsync(onDone, async ff =>
        {
            await Host.ConfirmAsync(Choice(CheckoutHost.FiscalFirstOtherTo(ff), await OpenShiftIdAsync(ff.LocationId)));
            if (nextView && Host.State.Value.Progress is PaymentProgress.Done) Host.CloseResult();
        });

    /// <summary>
    /// The guest does not pay: the printed receipt is taken back on the KKT by a "sell_return" correction of its
    /// amount and method; the sheet then closes and the bill stays open. A refused correction is flashed.
    /// </summary>
    public void OnFiscalFirstRefundConfirmed(Action onDone, CashShiftRecord? shift) =>
        _ = FiscalFirstStepAsync(onDone, async ff =>
        {
            var body = new JsonObject
            {
                ["opId"] = "ff-refund-" + ff.OrderId, ["correctionType"] = "self", ["operation"] = "sell_return",
                ["baseDate"] = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), ["baseNumber"] = ff.FiscalNo,
                ["shiftId"] = shift?.Id, ["orderId"] = ff.OrderId,
                ["items"] = new JsonArray(new JsonObject { ["name"] = PosFiscalFirstTexts.ForLocale(Session.Locale).Refund, ["price"] = ff.Amount, ["quantity"] = 1 }),
                ["payments"] = new JsonArray(new JsonObject { ["type"] = ff.Method, ["amount"] = ff.Amount }),
            };
            var outcome = await PosPaymentAdjustFiscalOps.CorrectionAsync(Session.FiscalOps, ff.LocationId, body, Session.Life);
            if (!outcome.Ok) { Session.ShowFlash(Session.Controller.Texts.FiscalFailed + ": " + outcome.Error); return; }
            Host.Dismiss();
            await Session.Monitor.RefreshAsync();
        });

    /// <summary>One fiscal-first step on the waiting receipt of the open sheet: the bar is busy meanwhile, failures are logged and flashed, and the sheet is called back at the end.</summary>
    private async Task FiscalFirstStepAsync(Action onDone, Func<FiscalFirstPending, Task> step)
    {
        if (Host.State.Value is not { FiscalFirst: { } ff, FiscalFirstBusy: false }) return;
        Host.State.Value = Host.State.Value with { FiscalFirstBusy = true };
        try { await step(ff); }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Session.Log.Warn("checkout", "fiscal-first", e);
            Session.ShowFlash(e.Message);
        }
        finally
        {
            Host.State.Value = Host.State.Value with { FiscalFirstBusy = false };
            onDone();
        }
    }

    private PayChoice Choice(string method, string? shiftId) => new(0, method, shiftId, ((ICheckoutPorts)this).Actor?.Sub);

    private async Task<string?> OpenShiftIdAsync(string locationId) =>
        (await Host.LoadOpenShiftsAsync(locationId)).FirstOrDefault(x => x.Closed == null)?.Id;
}
