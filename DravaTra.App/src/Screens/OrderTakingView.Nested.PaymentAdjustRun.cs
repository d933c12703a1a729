using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Windows.Threading;
using DravaTra.Money;
using DravaTra.Money.PaymentAdjust;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>
    /// Runs a payment adjust to its end and offers the resume when it stops short. The steps run in
    /// <see cref="PaymentAdjustStateMachine"/>; the ports and the debt live in its <see cref="PaymentAdjustClosure"/>.
    /// </summary>
    [AsyncStateMachine(typeof(PaymentAdjustStateMachine))]
    private Task RunPaymentAdjustAsync(string locationId, string receiptId, string? orderNumber,
        PaymentAdjustAttempt attempt, ReceiptApproval? approval, PaymentAdjustDebt? debt)
    {
        PaymentAdjustStateMachine machine = default;
        machine.builder = AsyncTaskMethodBuilder.Create();
        machine.owner = this;
        machine.locationId = locationId;
        machine.receiptId = receiptId;
        machine.orderNumber = orderNumber!;
        machine.attempt = attempt;
        machine.approval = approval!;
        machine.debt = debt!;
        machine.resumePoint = -1;
        machine.builder.Start(ref machine);
        return machine.builder.Task;
    }

    /// <summary>
    /// The adjust run's ports and debt (<see cref="PaymentAdjustSend"/>) under the names the run
    /// calls them by; <c>progress</c> and <c>reload</c> keep the progress and reload delegates made once.
    /// </summary>
    private sealed class PaymentAdjustClosure : PaymentAdjustSend
    {
        public Action<int>? progress;
        public Func<Task, DispatcherOperation>? reload;

        public OrderTakingView Owner { get => view; set => view = value; }

        internal void StoreAttempt(bool tried) => SaveAttempt(tried);

        internal Task<JsonObject> FetchOrderAsync(string id, CancellationToken ct) => LoadOrderAsync(id, ct);

        internal Task<bool> SignalAsync(string id, JsonObject op, CancellationToken ct) => SendAsync(id, op, ct);

        internal Task<AdjustCorrectionOutcome> CorrectAsync(JsonObject body, CancellationToken ct) => CorrectionAsync(body, ct);

        internal void ReportProgress(int step) => OnAdjustProgress(step);

        internal DispatcherOperation ReloadAfterMirror(Task previous) => ReloadReceipts(previous);
    }
}
