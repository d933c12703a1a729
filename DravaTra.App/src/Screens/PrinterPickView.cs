/*
 * Asks the user to choose a printer for a location in one modal dialog. The dialog opens at once
 * with a loading line. A background task fetches the location's printer listing and re-renders the
 * sections on the dialog's dispatcher when it arrives. Tapping a row records that printer and
 * closes the dialog with true. An optional Configure button closes it with false and then opens
 * the printers screen through the shell. The result is null for cancel or Configure, and otherwise
 * a PrinterPick holding the tapped printer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garvora.Orders.Bill;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Taking;
using Garvora.UI.Controls;
using Garvora.UI.Theme;
using System.Windows;
using WinMedia = System.Windows.Media;
using System.Windows.Automation;
using System.Windows.Controls;

namespace DravaTra.App.Screens;

// The screen-level printer picker (pos.printers), built as one GarvoraDialog.
internal static class PrinterPickView
{
    // The owning shell is not a visual ancestor of a control inside a Window, but it is the modal's
    // host — the Configure hop needs it to open the printers screen.
    private static PosShell? ShellOf(DependencyObject? from)
    {
        // Each step takes the visual parent for Visual nodes and the logical parent otherwise, so
        // the walk continues past nodes that are outside the visual tree.
        for (var c = from; c != null; c = c is WinMedia.Visual ? WinMedia.VisualTreeHelper.GetParent(c) : LogicalTreeHelper.GetParent(c))
            if (c is PosShell shell) return shell;
        return null;
    }

    public static async Task<PrinterPick?> PickAsync(DependencyObject anchor, PosSession s, string locationId, PosShell? shell = null, string? configureKind = "pos.precheck")
    {
        var t = DravaTra.Taking.PosPrintRoutingTexts.For(s.Locale);
        var pref = PosBillPrinters.Pref(s, locationId);
        var groups = PosBillPrinters.Groups(s, locationId);
        var body = new StackPanel();
        var sections = new StackPanel();
        var hint = Ux.Caption(t.PickHint);
        hint.TextWrapping = TextWrapping.Wrap;
        body.Children.Add(hint);
        body.Children.Add(sections);

        // The chosen printer, and whether the Configure button closed the dialog.
        PrinterTarget? chosen = null;
        var configure = false;
        var dlg = new GarvoraDialog
        {
            Title = t.PickTitle,
            Content = new ScrollViewer { Content = body, MaxHeight = 520, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
            PrimaryText = t.PickByRole,
            PrimaryTestId = "pos-printer-pick-role",
            SecondaryTestId = "pos-printer-pick-cancel",
        }.TestId("pos-printer-pick-modal");

        // Fill the printer sections from the listing once it has arrived — before that the dialog
        // carries a loading line it can drop.
        void Render(IReadOnlyList<LocationPrinter>? available)
        {
            // Render runs twice, first with null and then with the listing, so it clears the
            // earlier rows before rebuilding.
            sections.Children.Clear();
            var rows = available ?? System.Array.Empty<LocationPrinter>();
            var sectionsList = PrinterGroups.Sections(pref, groups, rows.Select(p => p.Target).ToList(), t.PickDevice, t.PickOthers);
            foreach (var section in sectionsList)
            {
                var rowsPanel = new StackPanel { Margin = new Thickness(0, 10, 0, 0) };
                rowsPanel.Children.Add(Ux.Section(section.Title));
                foreach (var printer in section.Printers)
                {
                    var target = printer;
                    rowsPanel.Children.Add(Ux.Wide(Ux.ListItem(PosBillPrinters.Label(printer, rows, t.Offline), "pos-printer-pick-" + printer.DeviceId, () => { chosen = target; dlg.RequestClose(true); })));
                }
                // The section test id uses device for this terminal, the group id (or group when
                // it has none) for a group, and all otherwise. For example:
                // pos-printer-pick-section-device.
                var key = section.Kind switch { PrinterChoiceKind.ThisTerminal => "device", PrinterChoiceKind.Group => section.GroupId ?? "group", _ => "all" };
                sections.Children.Add(Ux.Group("pos-printer-pick-section-" + key, rowsPanel, section.Title));
            }
            // Null means the listing is still loading. A delivered listing that yields no sections
            // shows the no-printers line instead.
            if (available == null) sections.Children.Add(Ux.Caption(t.PickLoading));
            else if (sectionsList.Count == 0) sections.Children.Add(Ux.Caption(t.NoPrinters));
        }

        Render(null);
        // An explicitly passed shell wins, and the tree search is only a fallback. Without a
        // shell, no Configure button is added.
        shell = shell ?? ShellOf(anchor);
        if (configureKind != null && shell != null)
        {
            var configureTexts = new PosPrintDocsTexts(s.Text);
            var delete = Ux.Button(configureTexts.Configure, "pos-printer-pick-configure", () => { configure = true; dlg.RequestClose(false); }, ButtonKind.Quiet);
            delete.HorizontalAlignment = HorizontalAlignment.Left;
            GarvoraTheme.TouchTarget(delete);
            delete.Margin = new Thickness(0, 10, 0, 0);
            body.Children.Add(delete);
        }
        _ = Task.Run(async () =>
        {
            IReadOnlyList<LocationPrinter>? got;
            try { got = await PosBillPrinters.ListAsync(s, locationId, s.Life); }
            catch (System.OperationCanceledException) { return; }
            catch (System.Exception) { got = System.Array.Empty<LocationPrinter>(); }
            // Render touches WPF controls, so it is posted to the dialog's dispatcher instead of
            // running on the pool thread.
            await dlg.Dispatcher.BeginInvoke(() => Render(got));
        });
        if (!await GarvoraDialogs.ShowAsync(anchor, dlg))
        {
            // configureKind is non-null here because configure can only become true through the
            // button, and the button is added only when configureKind is non-null.
            if (configure && shell != null) PrintDocsView.Open(shell, configureKind!);
            return null; // no resolved printer, or the Configure detour — nothing to print to here
        }
        // A true result without a row tap leaves chosen null, and it is passed on as is.
        return new PrinterPick(chosen);
    }
}
