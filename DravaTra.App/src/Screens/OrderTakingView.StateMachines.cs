/*
 * Runs two multi-step till flows as async state machines nested in the order-taking view, and
 * declares the fields of a third. The first takes an advance payment against the target order: it
 * checks preconditions, loads a quote, finds the open cash shift, shows an amount-and-method form,
 * saves the payment and offers a retry. The second runs a payment-method adjustment for an order,
 * clears or keeps the related debt, reports the outcome and can rerun the same attempt. Each
 * machine keeps its place in resumePoint and parks the pending awaiter in a field before handing
 * itself to the builder. The continuation calls MoveNext again, which reads the awaiter back and
 * jumps to the matching step. At the end each machine sets resumePoint to -2, clears its reference
 * fields and completes the builder with a result or the exception.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using Garvora.Core.Models;
using Garvora.Orders.Pay;
using DravaTra.Controller;
using DravaTra.Money;
using DravaTra.Money.Advance;
using DravaTra.Money.PaymentAdjust;
using DravaTra.Taking;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using Garvora.UI.Controls;
using Garvora.UI.Input;

using SC = DravaTra.App.Screens.OrderTakingView;
using Ux = DravaTra.App.Ui.Ux;
using Tone = DravaTra.App.Ui.BannerTone;
namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    private partial struct AdvanceStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine {
        void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
            // Step labels are separate from resume point values and are used only inside this
            // method. For example, resume point 5 maps to StepConfirmed (6), not to StepConfirm
            // (5).
            const int StepBegin = 0, StepPrepared = 1, StepExplained = 2, StepShift = 3, StepForm = 4,
                StepConfirm = 5, StepConfirmed = 6, StepSave = 7, StepSaved = 8, StepRetryAnswered = 9, StepFinished = 10;
            // resumePoint is the resume point: -1 while running and -2 once finished.
            int state = this.resumePoint;
            SC view = this.owner;
            try {
                global::System.Runtime.CompilerServices.TaskAwaiter explain = default;
                global::System.Runtime.CompilerServices.TaskAwaiter<AdvancePrepare> prepare = default;
                global::System.Runtime.CompilerServices.TaskAwaiter<bool> dialog = default;
                global::System.Runtime.CompilerServices.TaskAwaiter<AdvanceResult> save = default;
                int step;
                // Resume points 0, 2 and 4 all wait on ExplainAdvanceAsync, so they share one
                // branch that restores explainAwaiter. Point 3 is left for StepShift to restore
                // itself. Any value not listed starts the flow at StepBegin.
                switch (state) {
                case 0:
                case 2:
                case 4:
                    explain = this.explainAwaiter;
                    this.explainAwaiter = default;
                    // Resetting state to -1 keeps it from matching a resume point later in this
                    // pass, because StepShift compares state with 3.
                    this.resumePoint = state = -1;
                    step = StepExplained;
                    break;
                case 1:
                    prepare = this.prepareAwaiter;
                    this.prepareAwaiter = default;
                    this.resumePoint = state = -1;
                    step = StepPrepared;
                    break;
                case 3:
                    step = StepShift;
                    break;
                case 5:
                    dialog = this.dialogAwaiter;
                    this.dialogAwaiter = default;
                    this.resumePoint = state = -1;
                    step = StepConfirmed;
                    break;
                case 6:
                    save = this.saveAwaiter;
                    this.saveAwaiter = default;
                    this.resumePoint = state = -1;
                    step = StepSaved;
                    break;
                case 7:
                    dialog = this.dialogAwaiter;
                    this.dialogAwaiter = default;
                    this.resumePoint = state = -1;
                    step = StepRetryAnswered;
                    break;
                default:
                    step = StepBegin;
                    break;
                }
                // Steps run one after another in the same call until an awaiter is not yet
                // complete, which makes the method return, or until StepFinished. Tasks that are
                // already complete never cause a re-entry.
                while (step != StepFinished) {
                    switch (step) {
                    case StepBegin: {
                        // A new picker is made on every run. It carries the texts (t), the chosen
                        // method and the chip controls that StepForm builds and StepSave reads.
                        this.picker = new SC.AdvanceMethodChips();
                        this.picker.t = view.Adv;
                        CashShiftUiState shiftState = view._shell.Models.Shift.State.Value;
                        // In draft mode there is no usable target, even when TargetOrder is set.
                        bool hasTarget = view._ui.TargetOrder != null && !view._ui.DraftMode;
                        // PreBlock gets four facts: whether unsent items exist, whether there is a
                        // target, whether the network is online, and whether a shift is open. Only
                        // AdvanceBlock.None lets the flow go on to load a quote.
                        AdvanceBlock block = PosAdvances.PreBlock(view._ui.UnsentCount > 0, hasTarget, view.Session.Network.IsOnline(), shiftState.HasOpenShift);
                        // Both conditions must hold. If PreBlock returns None but no OrderSummary
                        // target exists, the call below passes NoOrder instead, so the user always
                        // gets an explanation.
                        if (block == AdvanceBlock.None && view._ui.TargetOrder is OrderSummary target) {
                            view.Session.ShowFlash(this.picker.t.Loading);
                            prepare = view.Ctl.PrepareAdvanceAsync(target, view.Session.Life).GetAwaiter();
                            if (!prepare.IsCompleted) {
                                this.resumePoint = state = 1;
                                this.prepareAwaiter = prepare;
                                // The resume point and the awaiter are stored before
                                // AwaitUnsafeOnCompleted, and the method then returns. When
                                // prepare completes, MoveNext re-enters through case 1 and
                                // continues at StepPrepared.
                                this.builder.AwaitUnsafeOnCompleted<global::System.Runtime.CompilerServices.TaskAwaiter<AdvancePrepare>, AdvanceStateMachine>(ref prepare, ref this);
                                return;
                            }
                            step = StepPrepared;
                            break;
                        }
                        explain = view.ExplainAdvanceAsync(block == AdvanceBlock.None ? AdvanceBlock.NoOrder : block).GetAwaiter();
                        if (!explain.IsCompleted) {
                            this.resumePoint = state = 0;
                            this.explainAwaiter = explain;
                            this.builder.AwaitUnsafeOnCompleted<global::System.Runtime.CompilerServices.TaskAwaiter, AdvanceStateMachine>(ref explain, ref this);
                            return;
                        }
                        step = StepExplained;
                        break;
                    }
                    case StepPrepared: {
                        // GetResult rethrows any failure of PrepareAdvanceAsync into the outer
                        // catch, which faults the returned task.
                        AdvancePrepare prepared = prepare.GetResult();
                        // Thanks to short-circuit evaluation, quote is assigned only when Block is
                        // None. For example, Block None with a null Quote leads to the NothingDue
                        // explanation below.
                        if (prepared.Block == AdvanceBlock.None && (this.quote = prepared.Quote) != null) {
                            step = StepShift;
                            break;
                        }
                        explain = view.ExplainAdvanceAsync(prepared.Block == AdvanceBlock.None ? AdvanceBlock.NothingDue : prepared.Block).GetAwaiter();
                        if (!explain.IsCompleted) {
                            this.resumePoint = state = 2;
                            this.explainAwaiter = explain;
                            this.builder.AwaitUnsafeOnCompleted<global::System.Runtime.CompilerServices.TaskAwaiter, AdvanceStateMachine>(ref explain, ref this);
                            return;
                        }
                        step = StepExplained;
                        break;
                    }
                    case StepExplained:
                        // Reading the result makes a failed explanation fault the whole flow
                        // rather than pass unnoticed.
                        explain.GetResult();
                        step = StepFinished;
                        break;
                    case StepShift: {
                        try {
                            global::System.Runtime.CompilerServices.TaskAwaiter<CashShiftRecord> shift;
                            // Only on a fresh pass is the shift lookup started. On resume the
                            // awaiter saved in shiftAwaiter is read back and cleared before GetResult.
                            if (state != 3) {
                                // The lookup uses the quote's LocationId, so quote must be set.
                                // The only way here is from StepPrepared with a non-null quote.
                                shift = view.Ctl.CurrentShiftAsync(this.quote.LocationId, view.Session.Life).GetAwaiter();
                                if (!shift.IsCompleted) {
                                    this.resumePoint = state = 3;
                                    this.shiftAwaiter = shift;
                                    this.builder.AwaitUnsafeOnCompleted<global::System.Runtime.CompilerServices.TaskAwaiter<CashShiftRecord>, AdvanceStateMachine>(ref shift, ref this);
                                    return;
                                }
                            } else {
                                shift = this.shiftAwaiter;
                                this.shiftAwaiter = default;
                                this.resumePoint = state = -1;
                            }
                            CashShiftRecord record = shift.GetResult();
                            // Only an open shift yields an id. A null record or a closed shift
                            // leaves shiftId null, and the payment is then refused below.
                            this.shiftId = record != null && record.IsOpen ? record.Id : null;
                        }
                        catch (System.Exception ex) when (!(ex is global::System.OperationCanceledException)) {
                            Garvora.Core.Support.CoreLogExtensions.Warn(view.Session.Log, "advance", "смена для аванса", ex);
                            this.shiftId = null;
                        }
                        // An empty id counts the same as no open shift.
                        if (!string.IsNullOrEmpty(this.shiftId)) {
                            step = StepForm;
                            break;
                        }
                        explain = view.ExplainAdvanceAsync(AdvanceBlock.Shift).GetAwaiter();
                        if (!explain.IsCompleted) {
                            this.resumePoint = state = 4;
                            this.explainAwaiter = explain;
                            this.builder.AwaitUnsafeOnCompleted<global::System.Runtime.CompilerServices.TaskAwaiter, AdvanceStateMachine>(ref explain, ref this);
                            return;
                        }
                        step = StepExplained;
                        break;
                    }
                    case StepForm: {
                        // The amount box starts out holding the full remaining sum, formatted with
                        // the invariant culture so the decimal point is always '.'. For example,
                        // 1500 becomes "1500" and 99.5 becomes "99.5".
                        this.amountBox = Ux.Input(Ux.Id("pos-advance-amount"), this.picker.t.AmountLabel, this.quote.Remaining.ToString("0.##", CultureInfo.InvariantCulture), false, true, 16, null);
                        // Cash is the default. StepSave sends picker.method, so whatever the chips
                        // set at confirm time is what gets charged.
                        this.picker.method = "cash";
                        this.picker.cardNote = Ux.Caption(this.picker.t.CardNote);
                        this.picker.cardNote.TextWrapping = TextWrapping.Wrap;
                        this.picker.cardNote.Visibility = Visibility.Collapsed;
                        // The chips host can neither take focus nor be a tab stop, so keyboard
                        // focus does not stop on the wrapper itself.
                        this.picker.chips = new ContentControl {
                            IsTabStop =
                                false,
                            Focusable = false
                        };
                        // RedrawChips is called only after method, cardNote and chips have all
                        // been assigned on the picker.
                        this.picker.RedrawChips();
                        // The error caption is built already holding the TooMuch text and starts
                        // hidden. StepConfirmed rewrites its text and makes it visible when the
                        // amount check fails.
                        this.errorText = SC.Toned(Ux.Caption(this.picker.t.TooMuch), "Pos.DangerText");
                        this.errorText.Visibility = Visibility.Collapsed;
                        TextBlock hint = Ux.Caption(this.picker.t.Hint);
                        hint.TextWrapping = TextWrapping.Wrap;
                        // The form is built once per run and kept in a field. Each time the
                        // confirm dialog opens again it shows the same controls, so the typed
                        // amount and any error stay in place.
                        this.form = Ux.Column(8, hint);
                        // The prepaid row appears only when something was already paid. A Prior of
                        // 0 leaves it out.
                        if (this.quote.Prior > 0)
                            this.form.Children.Add(Ux.Group("pos-advance-prior", Ux.Split(Ux.Text(this.picker.t.Prepaid, "Garvora.Text.Body", null, false, true), Ux.Text(Ux.Price(this.quote.Prior, this.quote.Currency), "Garvora.Text.Body", null, false, false)), this.picker.t.Prepaid));
                        this.form.Children.Add(Ux.Group("pos-advance-remaining", Ux.Caption(this.picker.t.Remaining + " " + Ux.Price(this.quote.Remaining, this.quote.Currency)), this.picker.t.Remaining));
                        this.form.Children.Add(Ux.Section(this.picker.t.AmountLabel));
                        this.form.Children.Add(this.amountBox);
                        this.form.Children.Add(this.errorText);
                        this.form.Children.Add(Ux.Section(this.picker.t.Method));
                        this.form.Children.Add(this.picker.chips);
                        this.form.Children.Add(this.picker.cardNote);
                        step = StepConfirm;
                        break;
                    }
                    case StepConfirm:
                        // The dialog's content is this.form. After a failed check the flow comes
                        // back to this step and shows the same instance again.
                        dialog = GarvoraDialogs.ShowAsync(view, new GarvoraDialog {
                            Title = this.picker.t.Title,
                            Content = this.form,
                            PrimaryText = this.picker.t.Confirm,
                            SecondaryText = this.picker.t.Cancel,
                            PrimaryTestId = Ux.Id("pos-advance-confirm"),
                            SecondaryTestId = Ux.Id("pos-advance-cancel")
                        }.TestId("pos-advance-dialog")).GetAwaiter();
                        if (!dialog.IsCompleted) {
                            this.resumePoint = state = 5;
                            this.dialogAwaiter = dialog;
                            this.builder.AwaitUnsafeOnCompleted<global::System.Runtime.CompilerServices.TaskAwaiter<bool>, AdvanceStateMachine>(ref dialog, ref this);
                            return;
                        }
                        step = StepConfirmed;
                        break;
                    case StepConfirmed: {
                        // A false result from the dialog ends the flow with nothing saved.
                        if (!dialog.GetResult()) {
                            step = StepFinished;
                            break;
                        }
                        this.amount = PosAdvances.ParseAmount(this.amountBox.Text);
                        // Any result other than Ok reopens the confirm dialog without saving.
                        // TooMuch shows its own text, and every other failure reuses the amount
                        // label as the message.
                        AdvanceAmountCheck check = PosAdvances.Check(this.amount, this.quote.Remaining);
                        if (check != AdvanceAmountCheck.Ok) {
                            this.errorText.Text = check == AdvanceAmountCheck.TooMuch ? this.picker.t.TooMuch : this.picker.t.AmountLabel;
                            this.errorText.Visibility = Visibility.Visible;
                            step = StepConfirm;
                            break;
                        }
                        // The draft key and audit are made only after a valid confirm. A retry
                        // jumps back to StepSave, not here, so it sends the same key, amount,
                        // method and audit again.
                        this.draftKey = PosAdvances.NewDraftKey(TimeProvider.System);
                        this.audit = view._shell.Models.Operator.BuildAudit(null);
                        step = StepSave;
                        break;
                    }
                    case StepSave:
                        view.Session.ShowFlash(this.picker.t.Saving);
                        // A flash is shown before each save attempt, retries included.
                        save = view.Ctl.TakeAdvanceAsync(this.quote, this.amount, this.picker.method, this.shiftId, this.draftKey, this.picker.t.LineName, this.audit, view.Session.Life).GetAwaiter();
                        if (!save.IsCompleted) {
                            this.resumePoint = state = 6;
                            this.saveAwaiter = save;
                            this.builder.AwaitUnsafeOnCompleted<global::System.Runtime.CompilerServices.TaskAwaiter<AdvanceResult>, AdvanceStateMachine>(ref save, ref this);
                            return;
                        }
                        step = StepSaved;
                        break;
                    case StepSaved: {
                        AdvanceResult result = save.GetResult();
                        // For a refused save, a non-blank error is appended after ": ". A blank
                        // one leaves just the Error text.
                        if (result.Refused) {
                            view.Session.ShowFlash(this.picker.t.Error + (string.IsNullOrWhiteSpace(result.Error) ? "" : ": " + result.Error));
                            step = StepFinished;
                            break;
                        }
                        // A signalled save counts as a fiscal failure only when a fiscal outcome
                        // exists, is not Ok and was not skipped. A missing receipt or a skipped
                        // fiscal step is reported as Taken.
                        if (result.Signalled) {
                            FiscalOutcome fiscal = result.Receipt?.Fiscal;
                            view.Session.ShowFlash(fiscal != null && !fiscal.Ok && !fiscal.Skipped ? PosAdvanceTexts.Fill(this.picker.t.FiscalFailed, fiscal.Error) : this.picker.t.Taken);
                            step = StepFinished;
                            break;
                        }
                        // A result that is neither refused nor signalled leads to a dialog
                        // offering a retry.
                        TextBlock notice = Ux.Caption(PosAdvanceTexts.Fill(this.picker.t.NotSignalled, result.Error));
                        notice.TextWrapping = TextWrapping.Wrap;
                        dialog = GarvoraDialogs.ShowAsync(view, new GarvoraDialog {
                            Title = this.picker.t.Title,
                            Content = Ux.Group("pos-advance-not-signalled", notice, this.picker.t.Title),
                            PrimaryText = this.picker.t.Retry,
                            SecondaryText = this.picker.t.Close,
                            PrimaryTestId = Ux.Id("pos-advance-retry"),
                            SecondaryTestId = Ux.Id("pos-advance-retry-close")
                        }.TestId("pos-advance-retry-dialog")).GetAwaiter();
                        if (!dialog.IsCompleted) {
                            this.resumePoint = state = 7;
                            this.dialogAwaiter = dialog;
                            this.builder.AwaitUnsafeOnCompleted<global::System.Runtime.CompilerServices.TaskAwaiter<bool>, AdvanceStateMachine>(ref dialog, ref this);
                            return;
                        }
                        step = StepRetryAnswered;
                        break;
                    }
                    case StepRetryAnswered:
                        // Choosing Retry runs StepSave again, with its flash and a second
                        // TakeAdvanceAsync call. Close ends the flow.
                        step = dialog.GetResult() ? StepSave : StepFinished;
                        break;
                    }
                }
            }
            catch (System.Exception ex) {
                // A failure clears every reference field and marks the machine finished before the
                // task is faulted.
                this.resumePoint = -2;
                this.picker = null;
                this.quote = null;
                this.shiftId = null;
                this.amountBox = null;
                this.errorText = null;
                this.form = null;
                this.draftKey = null;
                this.audit = null;
                this.builder.SetException(ex);
                return;
            }
            // The normal end clears the same fields that the failure path clears.
            this.resumePoint = -2;
            this.picker = null;
            this.quote = null;
            this.shiftId = null;
            this.amountBox = null;
            this.errorText = null;
            this.form = null;
            this.draftKey = null;
            this.audit = null;
            this.builder.SetResult();
        }
        [global::System.Diagnostics.DebuggerHidden]
        void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine) {
            // The builder gets the boxed copy of this machine, which it uses for later
            // continuations.
            this.builder.SetStateMachine(stateMachine);
        }
    }
    /// <summary>
    /// Auto layout lets the runtime order the fields of this struct.
    /// </summary>
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
    private struct PaymentAdjustStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine {
        /// <summary>
        /// Resume point 0 means waiting on the adjustment run, 1 means waiting on the resume
        /// dialog, and -2 means finished.
        /// </summary>
        public int resumePoint;
        public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder builder;
        /// <summary>
        /// The debt is copied into the closure on the first entry. Later code changes only
        /// closure.debt, so this field keeps its starting value.
        /// </summary>
        public PaymentAdjustDebt debt;
        public PaymentAdjustAttempt attempt;
        public SC owner;
        public string locationId;
        /// <summary>
        /// The closure carries the working copies of debt and attempt, the texts and the cached
        /// delegates that the ports and continuations use.
        /// </summary>
        private SC.PaymentAdjustClosure closure;
        public string orderNumber;
        public string receiptId;
        public DravaTra.Money.ReceiptApproval approval;
        private PaymentAdjustPorts ports;
        private global::System.Runtime.CompilerServices.TaskAwaiter<PaymentAdjustStage> runAwaiter;
        private global::System.Runtime.CompilerServices.TaskAwaiter<bool> resumeAwaiter;
        void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
            int state = this.resumePoint;
            SC view = this.owner;
            try {
                global::System.Runtime.CompilerServices.TaskAwaiter<PaymentAdjustStage> run = default;
                global::System.Runtime.CompilerServices.TaskAwaiter<bool> resume = default;
                // Setup runs only on the first entry. Resume points 0 and 1 come back with closure
                // and ports already in place.
                if (state != 0 && state != 1) {
                    this.closure = new SC.PaymentAdjustClosure();
                    this.closure.debt = this.debt;
                    this.closure.attempt = this.attempt;
                    this.closure.Owner = this.owner;
                    this.closure.locationId = this.locationId;
                    this.closure.t = view.AdjustTexts;
                    // An order source or signal sink supplied by the view takes the place of the
                    // closure's own. Correction always goes through closure.CorrectAsync, and the
                    // last two slots are passed as null.
                    this.ports = new PaymentAdjustPorts(view.AdjustOrderSource ?? this.closure.FetchOrderAsync, view.AdjustSignalSink ?? this.closure.SignalAsync, this.closure.CorrectAsync, null, null);
                }
                bool again;
                // Each pass runs the adjustment once. Only a Retry answer in the resume dialog
                // sets again and starts another pass.
                do {
                    again = false;
                    if (state != 1) {
                        if (state != 0) {
                            // The progress delegate is created on the first pass and cached in the
                            // closure, so later passes reuse the same instance.
                            run = PosPaymentAdjustRun.RunAsync(this.closure.attempt, this.ports, this.closure.progress ?? (this.closure.progress = this.closure.ReportProgress), view.Session.Life).GetAwaiter();
                            if (!run.IsCompleted) {
                                this.resumePoint = state = 0;
                                this.runAwaiter = run;
                                this.builder.AwaitUnsafeOnCompleted<global::System.Runtime.CompilerServices.TaskAwaiter<PaymentAdjustStage>, PaymentAdjustStateMachine>(ref run, ref this);
                                return;
                            }
                        } else {
                            run = this.runAwaiter;
                            this.runAwaiter = default;
                            this.resumePoint = state = -1;
                        }
                        PaymentAdjustStage stage = run.GetResult();
                        // On Done the debt, if any, is removed and a risk entry is recorded with
                        // the verdict's amount and a "from→to" method pair.
                        if (stage == PaymentAdjustStage.Done) {
                            if (this.closure.debt != null) {
                                view.Ctl.RemovePaymentAdjustDebt(this.closure.debt.OpId);
                            }
                            AdjustVerdict verdict = this.closure.attempt.Verdict;
                            view.Ctl.RecordRisk("payment_adjust", this.closure.locationId, verdict.Amount, verdict.FromMethod + "→" + verdict.ToMethod, this.closure.attempt.OrderId, this.orderNumber, this.receiptId, this.approval, 0, this.closure.attempt.Reason, verdict.ReasonCode);
                            // The mirror call is not awaited. Its reload continuation runs on the
                            // default scheduler, which is the thread pool rather than the UI
                            // thread.
                            _ = view.Ctl.PaymentAdjustMirrorAsync(PosPaymentAdjust.ReceiptMirrorBody(this.closure.locationId, this.closure.attempt.OpId, this.receiptId, verdict), view.Session.Life).ContinueWith(this.closure.reload ?? (this.closure.reload = this.closure.ReloadAfterMirror), TaskScheduler.Default);
                            view.Session.ShowFlash(this.closure.attempt.Pair == null ? this.closure.t.Done : this.closure.t.RuDone);
                            // This break leaves the do-while loop, so the flow completes with
                            // SetResult.
                            break;
                        }
                        // A definite attempt with no documents done drops the debt. Nulling
                        // closure.debt then stops the receipt reloads further down.
                        if (this.closure.debt != null && this.closure.attempt.DocsDone.Count == 0 && this.closure.attempt.Definite) {
                            view.Ctl.RemovePaymentAdjustDebt(this.closure.debt.OpId);
                            this.closure.debt = null;
                        }
                        // Every outcome other than Done is stored before any message is chosen.
                        this.closure.StoreAttempt(true);
                        string message;
                        switch (stage) {
                        case PaymentAdjustStage.Compensated:
                            // When a pair is present, the failure text is filled with the
                            // attempt's error under the "error" key, using an empty string when
                            // the error is null.
                            message = this.closure.attempt.Pair == null ? this.closure.t.NotApplied : PosPaymentAdjustTexts.Fill(this.closure.t.RuFailed, "error", this.closure.attempt.Error ?? "");
                            break;
                        case PaymentAdjustStage.CorrectionDone:
                            message = this.closure.t.RuFirstDone;
                            break;
                        case PaymentAdjustStage.ReceiptIndefinite:
                            message = this.closure.attempt.Pair == null ? this.closure.t.NotApplied : this.closure.t.RuUnconfirmed;
                            break;
                        default:
                            message = this.closure.t.NotApplied;
                            break;
                        }
                        // Here && binds tighter than ||. So CorrectionDone is always resumable,
                        // while either indefinite stage is resumable only if some documents are
                        // done. For example, ReceiptIndefinite with 2 documents done is resumable,
                        // but with 0 it only flashes the message.
                        bool resumable = stage == PaymentAdjustStage.CorrectionDone || (stage == PaymentAdjustStage.CorrectionIndefinite || stage == PaymentAdjustStage.ReceiptIndefinite) && this.closure.attempt.DocsDone.Count > 0;
                        if (!resumable) {
                            view.Session.ShowFlash(message);
                            if (this.closure.debt != null) {
                                // The receipt reload is started but not awaited.
                                view._shell.Models.Receipts.LoadAsync();
                            }
                            break;
                        }
                        GarvoraDialog resumeDialog = new GarvoraDialog();
                        resumeDialog.Title = "🔄 " + this.closure.t.RuResumeTitle;
                        // The dialog shows the same stage message as a warning banner, with the
                        // resume hint below it.
                        resumeDialog.Content = Ux.Column(8, Ux.Banner(message, Tone.Warning, Ux.Id("pos-payment-adjust-resume-text")), Ux.Caption(this.closure.t.RuResumeHint));
                        resumeDialog.PrimaryText = this.closure.t.RuResume;
                        resumeDialog.SecondaryText = this.closure.t.Close;
                        resumeDialog.PrimaryTestId = Ux.Id("pos-payment-adjust-resume");
                        resumeDialog.SecondaryTestId = Ux.Id("pos-payment-adjust-resume-close");
                        GarvoraDialog modal = resumeDialog.TestId("pos-payment-adjust-resume-modal");
                        resume = GarvoraDialogs.ShowAsync(view, modal).GetAwaiter();
                        if (!resume.IsCompleted) {
                            this.resumePoint = state = 1;
                            this.resumeAwaiter = resume;
                            this.builder.AwaitUnsafeOnCompleted<global::System.Runtime.CompilerServices.TaskAwaiter<bool>, PaymentAdjustStateMachine>(ref resume, ref this);
                            return;
                        }
                    } else {
                        resume = this.resumeAwaiter;
                        this.resumeAwaiter = default;
                        this.resumePoint = state = -1;
                    }
                    // On Retry, continue jumps to the loop condition. State is -1 by then, so the
                    // next pass starts RunAsync again with the same attempt.
                    if (resume.GetResult()) {
                        again = true;
                        continue;
                    }
                    // A declined resume is logged with the operation id, its stage and the number
                    // of documents done.
                    Garvora.Core.Support.CoreLogExtensions.Warn(view.Session.Log, "payment-adjust", "правка " + this.closure.attempt.OpId + " не доведена: " + this.closure.attempt.Stage + " (документов " + this.closure.attempt.DocsDone.Count + ")", null);
                    if (this.closure.debt != null) {
                        view._shell.Models.Receipts.LoadAsync();
                    }
                } while (again);
            }
            catch (System.Exception ex) {
                // A failure clears the closure and ports and marks the machine finished before the
                // task is faulted.
                this.resumePoint = -2;
                this.closure = null;
                this.ports = null;
                this.builder.SetException(ex);
                return;
            }
            // The normal end clears the same two fields that the failure path clears.
            this.resumePoint = -2;
            this.closure = null;
            this.ports = null;
            this.builder.SetResult();
        }
        [global::System.Diagnostics.DebuggerHidden]
        void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine) {
            // The builder gets the boxed copy of this machine, which it uses for later
            // continuations.
            this.builder.SetStateMachine(stateMachine);
        }
    }
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
    private partial struct BirthdayUsedStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine {
        /// <summary>
        /// This machine holds the same resume point and builder pair that the two machines above
        /// use to suspend and complete.
        /// </summary>
        public int resumePoint;
        public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder builder;
        public SC owner;
        public BirthdayChipView view;
        private PosBirthdayTexts texts;
        private int period;
        private string phone;
        private string locationId;
        /// <summary>
        /// There is one awaiter field for each awaited result type: a plain task, a bool, and a
        /// BirthdayGiftOutcome.
        /// </summary>
        private global::System.Runtime.CompilerServices.TaskAwaiter flowAwaiter;
        private global::System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter;
        private global::System.Runtime.CompilerServices.TaskAwaiter<BirthdayGiftOutcome> releaseAwaiter;
    }
}
