using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;

namespace DravaTra.App.Screens;

public sealed class PosCommandsSheet : UserControl, IPosSheet
{
    // Register commands shown as a card sheet.
    //
    // `companion` is an extra command. It is placed right after the command
    // whose id is its AfterId, or first when that command is not listed.
    //
    // `why`/`show` explain a disabled command: a command with a reason is
    // wrapped so that pressing it shows the reason. `hold` attaches a
    // press-and-hold handler to each command button. When these are null,
    // plain buttons are used.
    public PosCommandsSheet(
        PosShell shell,
        Func<IReadOnlyList<PosCommandState>> commands,
        Func<string, string> label,
        Func<string, string> testId,
        Action<string> run,
        string sheetTestId,
        PosCommandCompanion? companion = null,
        Func<PosCommandState, string>? why = null,
        Action<string>? show = null,
        Action<string, ButtonBase, Action>? hold = null)
    {
        var col = new StackPanel();
        var list = commands();

        // If no listed command has the companion's AfterId, the companion goes first.
        if (companion is not null)
        {
            if (!list.Any(c => c.Id == companion.AfterId))
            {
                AddCompanion(companion);
            }
        }

        foreach (var c in list)
        {
            var id = c.Id;
            // The badge count is added to the label only when it is positive.
            var b = Ux.Button(
                label(id) + (c.Badge > 0 ? $" · {c.Badge}" : ""),
                testId(id),
                () => { shell.Close(this); run(id); },
                ButtonKind.Normal,
                c.Enabled);
            b.HorizontalAlignment = HorizontalAlignment.Stretch;
            b.HorizontalContentAlignment = HorizontalAlignment.Left;
            b.Margin = new Thickness(0, 0, 0, 8);

            if (hold is not null)
            {
                // The hold handler gets a way to close the sheet itself.
                hold(id, b, () => shell.Close(this));
            }

            // A command is wrapped only when why returns a reason and show is set. A command's
            // reason is used whether or not it is enabled.
            AddGuarded(b, why is null ? null : why(c));

            // If several commands share this id, the companion is added after each of them.
            if (companion is not null && companion.AfterId == id)
            {
                AddCompanion(companion);
            }
        }

        // Adds the button, wrapped so that its reason can be shown when it has one.
        void AddGuarded(Button b, string? reason)
        {
            if (reason is not null && show is not null)
            {
                col.Children.Add(PosCommandExplain.Wrap(
                    b, reason, () => { shell.Close(this); show(reason); }));
            }
            else
            {
                col.Children.Add(b);
            }
        }

        void AddCompanion(PosCommandCompanion cc)
        {
            var b = Ux.Button(
                cc.Label,
                cc.TestId,
                () => { shell.Close(this); cc.Run(); },
                ButtonKind.Normal,
                cc.Enabled);
            b.HorizontalAlignment = HorizontalAlignment.Stretch;
            b.HorizontalContentAlignment = HorizontalAlignment.Left;
            b.Margin = new Thickness(0, 0, 0, 8);
            // A companion's reason is used only while it is disabled.
            AddGuarded(b, cc.Enabled ? null : cc.Why);
        }

        Content = PosSheet.Frame(PosAppStrings.WinCmdMore, col, () => shell.Close(this), sheetTestId);
        AutomationProperties.SetName(this, PosAppStrings.WinCmdMore);
    }
}
