using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using DravaTra.App.Ui;
using DravaTra.Host;

namespace DravaTra.App.Screens;

/// <summary>The keyboard-shortcuts sheet: a two-column Action / Key table plus, when it has rows, the keypad
/// layout. Built transiently from the same binding the handler reads.</summary>
public sealed class PosHotkeysSheet : UserControl, IPosSheet
{
    /// <summary>
    /// Kept so that Enter can close this sheet through OnEnter.
    /// </summary>
    private readonly PosShell _shell;

    /// <summary>Builds the table from the host's binding rows. The keypad table is added only when it has rows.</summary>
    public PosHotkeysSheet(PosShell shell, PosHotkeysTexts t,
        IReadOnlyList<(string Key, string Action)> rows,
        IReadOnlyList<(string Key, string Action)> keypad, string keypadTitle)
    {
        _shell = shell;
        var body = new StackPanel();

        // The Action/Key table is always added. With no rows it shows only its header row.
        body.Children.Add(Table(t, rows));
        if (keypad.Count > 0)
        {
            var kp = Ux.Section(keypadTitle);
            // The 16 top margin separates the keypad heading from the table above it.
            kp.Margin = new Thickness(0, 16, 0, 4);
            body.Children.Add(kp);
            body.Children.Add(Table(t, keypad));
        }

        // Passing this lets the shell close this sheet and not some other open sheet.
        Content = PosSheet.Frame(t.Title, body, () => shell.Close(this), "pos-hotkeys-sheet");
        AutomationProperties.SetName(this, t.Title);
    }

    /// <summary>Enter closes the sheet.</summary>
    public bool OnEnter() { _shell.Close(this); return true; }

    /// <summary>Two columns — Action (elastic) then Key. A real Grid aligns the auto Key column across
    /// rows; a WrapPanel would (wrongly) size both columns to the same width.</summary>
    private static Grid Table(PosHotkeysTexts t, IReadOnlyList<(string Key, string Action)> rows)
    {
        var g = new Grid();
        void Cell(UIElement el, int row, int col) { Grid.SetRow(el, row); Grid.SetColumn(el, col); g.Children.Add(el); }

        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // Row 0 is the header, so data row i goes into grid row i + 1.
        g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Cell(Ux.Caption(t.Action), 0, 0);
        // The 16 left margin matches the pills below, so the Key header lines up with them.
        Cell(Ux.Caption(t.Key).With(h => h.Margin = new Thickness(16, 0, 0, 0)), 0, 1);

        for (int i = 0; i < rows.Count; i++)
        {
            var (key, action) = rows[i];
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var actionName = Ux.Text(action, "Garvora.Text.Body", wrap: true).With(tb =>
            {
                tb.Margin = new Thickness(0, 6, 0, 6);
                tb.VerticalAlignment = VerticalAlignment.Center;
                // Key and action are named together so assistive tools read each row as one unit,
                // as "key — action".
                AutomationProperties.SetName(tb, key + " — " + action);
            });
            Cell(actionName, i + 1, 0);

            var pill = Ux.Pill(key, BannerTone.Info).With(p =>
            {
                p.Margin = new Thickness(16, 4, 0, 4);
                // Right alignment keeps pills of different widths flush with the column's edge.
                p.HorizontalAlignment = HorizontalAlignment.Right;
                p.VerticalAlignment = VerticalAlignment.Center;
            });
            Cell(pill, i + 1, 1);
        }
        return g;
    }
}
