using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using DravaTra.Money;
using DravaTra.Money.Advance;

using SC = DravaTra.App.Screens.OrderTakingView;
namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>
    /// Takes an advance on the target order: the explanation when none can be taken, else the
    /// amount and method form, the save and the retry offer. The steps run in <see cref="avd"/>.
    /// </summary>
    [AsyncStateMachine(typeof(avd))]
    private Task RunAdvanceAsync()
    {
        avd machine = default;
        machine.nqv = AsyncTaskMethodBuilder.Create();
        machine.nqw = this;
        machine.nqu = -1;
        machine.nqv.Start(ref machine);
        return machine.nqv.Task;
    }

    /// <summary>
    /// Auto layout lets the runtime reorder these fields, so nothing may depend on their order.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private partial struct avd
    {
        public int nqu;
        public AsyncTaskMethodBuilder nqv;
        public SC nqw;
        // The method picker, its texts and the chosen method.
        private ahf? nqx;
        private AdvanceQuote? nqy;
        // The open shift's id, or null when no shift is open.
        private string? nqz;
        private TextBox? nra;
        // The error caption under the amount box.
        private TextBlock? nrb;
        private StackPanel? nrc;
        private double nrd;
        // The draft key and audit, built once so every retry sends the same ones.
        private string? nre;
        private ReceiptAudit? nrf;
        private TaskAwaiter nrg;
        private TaskAwaiter<AdvancePrepare> nrh;
        private TaskAwaiter<CashShiftRecord> nri;
        private TaskAwaiter<bool> nrj;
        private TaskAwaiter<AdvanceResult> nrk;
    }

    /// <summary>The advance flow's method picker; <c>lgt</c> redraws its chips.</summary>
    private sealed class ahf : AdvanceMethodPicker
    {
        internal void lgt() => Render();
    }
}
