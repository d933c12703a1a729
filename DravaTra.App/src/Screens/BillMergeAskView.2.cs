using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.App.Screens;

/// <summary>
/// Uit-tafel: the diner scanned a ticket while the waiter has a fresh unsent
/// bill, so the station asks — merge it, or open it over. Closing the sheet
/// answers "open", and a closed sheet never strands the scan.
/// </summary>
public sealed class BillMergeAskView : UserControl, IPosSheet
{
    private readonly PosTaking _taking;

    private readonly BillMergeAsk _ask;

    private bool _answered;

    private BillMergeAskView(PosTaking taking, BillMergeAsk ask)
    {
        _taking = taking;
        _ask = ask;
        var open = Ux.Button(ask.OpenLabel, Ux.Id("pos-bill-scan-open"), () => Answer(false));
        var merge = Ux.Button(ask.MergeLabel, Ux.Id("pos-bill-scan-merge"), () => Answer(true),
            ButtonKind.Primary, enabled: true);
        merge.Margin = new Thickness(8, 0, 0, 0);
        Content = PosSheet.Frame(
            OrdersStrings.OpenBillsTitle,
            Ux.Text(ask.Text, "Garvora.Text.Body"),
            () => Answer(false),
            closeId: "pos-bill-scan-ask",
            footer: Ux.Row(open, merge),
            null,
            null,
            false);
    }

    /// <summary>
    /// The first answer wins; a second click or a close after answering is ignored.
    /// </summary>
    private void Answer(bool merge)
    {
        if (_answered)
        {
            return;
        }

        _answered = true;
        // The answer is started and not awaited, so the sheet does not wait for the merge or open
        // to finish.
        _taking.AnswerBillMergeAsync(merge);
    }

    /// <summary>Bind one sheet per pending ask, for the life of the (each) mode view.</summary>
    public static void Attach(PosShell shell, PosTaking taking)
    {
        BillMergeAskView? open = null;
        // Each change is handled on the UI thread; at most one sheet is open at a time.
        taking.BillMerge.Changed += ask => shell.Dispatcher.BeginInvoke(() =>
        {
            // A new or cleared ask replaces the open sheet. It is marked answered first, so
            // closing it does not send "open" for a stale ask.
            if (open is { } opened && !ReferenceEquals(opened._ask, ask))
            {
                open = null;
                opened._answered = true;
                shell.Close(opened);
            }

            // A null ask only closes; the same ask arriving again does not open a second sheet.
            if (ask is null || open is not null)
            {
                return;
            }

            open = new BillMergeAskView(taking, ask);
            shell.Open(open, "bill-merge-ask", SheetPlacement.Center, width: 480);
        });
    }
}
