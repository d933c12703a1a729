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
    /// <see cref="avi"/>; the ports and the debt live in its <see cref="alc"/>.
    /// </summary>
    [AsyncStateMachine(typeof(avi))]
    private Task RunPaymentAdjustAsync(string locationId, string receiptId, string? orderNumber,
        PaymentAdjustAttempt attempt, ReceiptApproval? approval, PaymentAdjustDebt? debt)
    {
        avi machine = default;
        machine.nsu = AsyncTaskMethodBuilder.Create();
        machine.nsv = this;
        machine.locationId = locationId;
        machine.receiptId = receiptId;
        machine.orderNumber = orderNumber!;
        machine.attempt = attempt;
        machine.approval = approval!;
        machine.debt = debt!;
        machine.nst = -1;
        machine.nsu.Start(ref machine);
        return machine.nsu.Task;
    }

    /// <summary>
    /// The adjust run's ports and debt (<see cref="PaymentAdjustSend"/>) under the names the run
    /// calls them by; <c>lxw</c> and <c>lxx</c> keep the progress and reload delegates made once.
    /// </summary>
    private sealed class alc : PaymentAdjustSend
    {
        public Action<int>? lxw;
        public Func<Task, DispatcherOperation>? lxx;

        public OrderTakingView lxv { get => view; set => view = value; }

        internal void lxy(bool tried) => SaveAttempt(tried);

        internal Task<JsonObject> lxz(string id, CancellationToken ct) => LoadOrderAsync(id, ct);

        internal Task<bool> lya(string id, JsonObject op, CancellationToken ct) => SendAsync(id, op, ct);

        internal Task<AdjustCorrectionOutcome> lyb(JsonObject body, CancellationToken ct) => CorrectionAsync(body, ct);

        internal void lyc(int step) => OnAdjustProgress(step);

        internal DispatcherOperation lyd(Task previous) => ReloadReceipts(previous);
    }
}
