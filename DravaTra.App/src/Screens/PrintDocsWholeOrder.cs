using System;
using System.Collections.Generic;
using Garvora.Core.Models;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using System.Windows.Automation;
using System.Windows.Controls;

namespace DravaTra.App.Screens;

// PRINT DOCUMENTS · WHOLE ORDER MENU (pos.print-docs.whole-order).
// A menu over the whole order: one wide button per document this order can print.
public sealed class PrintDocsWholeOrder : UserControl, IPosSheet
{
    private readonly PosShell _shell;

    // The documents on offer for this order, in order. Empty when nothing is printable.
    internal static List<Doc> Docs(PosShell shell, OrderSummary o)
    {
        var s = shell.Session;
        var w = new PosPrintDocsWords(s.Locale);
        var list = new List<Doc>();
        // Each print task is discarded, so the menu never waits on printing and nothing here sees
        // its outcome.
        if (PosPaperDocs.OrderTicketOn(s, o)) list.Add(new Doc("pos-whole-order-ticket", w.OrderTicket, w.OrderTicketHint, () => _ = PosPaperDocs.OrderTicketAsync(s, o)));
        if (PosPaperDocs.ExpoOn(s, o)) list.Add(new Doc("pos-whole-order-expo", w.Expo, w.ExpoHint, () => _ = PosPaperDocs.ExpoAsync(s, o)));
        if (PosPaperDocs.DeliverySlipOn(s, o)) list.Add(new Doc("pos-whole-order-delivery-slip", w.Slip, w.SlipHint, () => _ = PosPaperDocs.DeliverySlipAsync(s, o)));
        // The WiFi slip prints the location's network. Choosing it opens the WiFi dialog
        // instead of printing right away.
        if (PosPaperDocs.WifiOn(s, o.LocationId)) list.Add(new Doc("pos-whole-order-wifi", w.WifiButton, w.WifiHint, () => PrintDocsWifiSlip.Open(shell, o.LocationId)));
        return list;
    }

    // The whole order's entry button, or no button when nothing is printable.
    internal static System.Windows.Controls.Button? MenuButton(PosShell shell, OrderSummary o)
    {
        // This builds the same list the menu shows, so the entry button exists only when the menu
        // would have at least one document.
        if (Docs(shell, o).Count == 0) return null;
        var w = new PosPrintDocsWords(shell.Session.Locale);
        var b = Ux.Button(w.WholeOrder, "pos-whole-order-button", () => Open(shell, o), ButtonKind.Tonal);
        b.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        return b;
    }

    public static void Open(PosShell shell, OrderSummary o)
    {
        shell.Open(new PrintDocsWholeOrder(shell, o), "pos-whole-order-menu", SheetPlacement.Center, 440);
    }

    internal PrintDocsWholeOrder(PosShell shell, OrderSummary o)
    {
        _shell = shell;
        var w = new PosPrintDocsWords(shell.Session.Locale);
        var body = new StackPanel();
        foreach (var d in Docs(shell, o))
        {
            var doc = d;
            // The menu closes before the document runs, so the WiFi dialog opens with the menu
            // already gone rather than stacked on it.
            var b = Ux.Button(doc.Text, doc.Id, () => { _shell.Close(this); doc.Run(); }, ButtonKind.Tonal);
            b.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            b.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
            b.Margin = new System.Windows.Thickness(0, 6, 0, 0);
            // The hint is set both as help text and as a visible caption, so screen readers get it
            // with the button itself.
            AutomationProperties.SetHelpText(b, doc.Hint);
            body.Children.Add(b);
            body.Children.Add(Ux.Caption(doc.Hint));
        }
        Content = PosSheet.Frame(w.WholeOrderTitle, body, () => _shell.Close(this), "pos-whole-order-menu");
        AutomationProperties.SetName(this, w.WholeOrderTitle);
    }

    public bool OnBack() { _shell.Close(this); return true; }
    public bool OnEnter() => false; // choosing a document is tapping its button
    public void OnClosed() { }

    // One document on offer for the whole order, in order.
    internal sealed record Doc(string Id, string Text, string Hint, Action Run);
}
