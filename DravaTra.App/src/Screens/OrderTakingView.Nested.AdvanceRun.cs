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
    /// amount and method form, the save and the retry offer. The steps run in <see cref="AdvanceStateMachine"/>.
    /// </summary>
    [AsyncStateMachine(typeof(AdvanceStateMachine))]
    private Task RunAdvanceAsync()
    {
        AdvanceStateMachine machine = default;
        machine.builder = AsyncTaskMethodBuilder.Create();
        machine.owner = this;
        machine.resumePoint = -1;
        machine.builder.Start(ref machine);
        return machine.builder.Task;
    }

    /// <summary>
    /// Auto layout lets the runtime reorder these fields, so nothing may depend on their order.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private partial struct AdvanceStateMachine
    {
        public int resumePoint;
        public AsyncTaskMethodBuilder builder;
        public SC owner;
        // The method picker, its texts and the chosen method.
        private AdvanceMethodChips? picker;
        private AdvanceQuote? quote;
        // The open shift's id, or null when no shift is open.
        private string? shiftId;
        private TextBox? amountBox;
        // The error caption under the amount box.
        private TextBlock? errorText;
        private StackPanel? form;
        private double amount;
        // The draft key and audit, built once so every retry sends the same ones.
        private string? draftKey;
        private ReceiptAudit? audit;
        private TaskAwaiter explainAwaiter;
        private TaskAwaiter<AdvancePrepare> prepareAwaiter;
        private TaskAwaiter<CashShiftRecord> shiftAwaiter;
        private TaskAwaiter<bool> dialogAwaiter;
        private TaskAwaiter<AdvanceResult> saveAwaiter;
    }

    /// <summary>The advance flow's method picker; <c>RedrawChips</c> redraws its chips.</summary>
    private sealed class AdvanceMethodChips : AdvanceMethodPicker
    {
        internal void RedrawChips() => Render();
    }
}
