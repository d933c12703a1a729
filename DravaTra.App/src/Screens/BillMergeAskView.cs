using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.App.Screens;

// The "bill scanned while a fresh order is loose" sheet: a bill's own seat is
// open at the same table, so the bill and the loose cart are two different
// intentions; the cashier answers MERGE or OPEN, and the answer is relayed
// back through the taking. The sheet is MODAL and can't be dismissed without
// an answer.
public sealed class BillMergeAskView : UserControl, IPosSheet
{
    readonly PosTaking _taking;
    readonly BillMergeAsk _ask;
    /// <summary>
    /// Set once per sheet, so a double click, or a click after the ask was superseded, sends no
    /// answer.
    /// </summary>
    bool _answered;

    /// <summary>
    /// Private: instances are created only by Attach.
    /// </summary>
    BillMergeAskView(PosTaking taking, BillMergeAsk ask)
    {
        _taking = taking;
        _ask = ask;
        var open = Ux.Button(ask.OpenLabel, Ux.Id("pos-bill-scan-open"),
            () => Answer(false), enabled: true);
        var merge = Ux.Button(ask.MergeLabel, Ux.Id("pos-bill-scan-merge"),
            () => Answer(true), ButtonKind.Primary, enabled: true);
        merge.Margin = new Thickness(8, 0, 0, 0);
        Content = PosSheet.Frame(
            OrdersStrings.OpenBillsTitle, Ux.Text(ask.Text, "Garvora.Text.Body"),
            () => Answer(false), "pos-bill-scan-ask", Ux.Row(open, merge),
            spec: null, dismissible: false);
    }

    private void Answer(bool merge)
    {
        if (_answered) return;
        _answered = true;
        _ = _taking.AnswerBillMergeAsync(merge);
    }

    // Mount the ask wherever the cashier is: raised → open the modal; cleared
    // or replaced → close it. One modal at a time — an ask arriving while
    // another is on screen is dropped.
    public static void Attach(PosShell shell, PosTaking taking)
    {
        BillMergeAskView? open = null;
        // Changed is marshalled onto the shell's dispatcher, so `open` is only read and written on
        // the UI thread.
        taking.BillMerge.Changed += ask => shell.Dispatcher.BeginInvoke(() =>
        {
            if (open is { } current && current._ask != ask)
            {
                open = null;
                // Marked answered so the superseded sheet can no longer relay an answer.
                current._answered = true;
                shell.Close(current);
            }

            // A cleared ask only closes; re-raising the ask already on screen opens no duplicate.
            if (ask is null || open is not null) return;
            open = new BillMergeAskView(taking, ask);
            shell.Open(open, "bill-merge-ask", SheetPlacement.Center, width: 480);
        });
    }
}
