/*
 * A centred picker sheet offers a system-default row and one row per entry in
 * GarvoraLanguages.All, and marks the row whose code equals the current override. Tapping a row
 * closes the sheet and then calls Apply. Apply normalises the code and stores it. Only when the
 * choice differs from the previous override does it log the change and re-render the current
 * screen.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Garvora.Core.Support;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using Garvora.UI.Localization;
using Garvora.UI.Strings;

namespace DravaTra.App.Screens;

/// <summary>
/// Per-device language override for the whole UI. Each switch relocalizes live and
/// re-renders the current screen in place.
/// </summary>
public sealed class PosLanguageSheet : UserControl, IPosSheet
{
    private PosLanguageSheet(PosShell shell)
    {
        var current = GarvoraLanguage.Override;
        var col = new StackPanel();

        // The system row passes a null code, so it is the one marked when no override is set,
        // because current is then null as well.
        void Row(string label, string? code, string testId)
        {
            var option = Ux.ListItem(label, testId,
                () =>
                {
                    // Closing comes first, so the re-render that Apply starts runs after the sheet
                    // has been handed back to the shell.
                    shell.Close(this);
                    Apply(shell, code);
                },
                current == code);
            option.HorizontalAlignment = HorizontalAlignment.Stretch;
            option.HorizontalContentAlignment = HorizontalAlignment.Left;
            option.Margin = new Thickness(0, 0, 0, 2);
            AutomationProperties.SetName(option, label);
            col.Children.Add(option);
        }

        // If Of knows nothing of the system language, Name is null and the label ends with the
        // bare separator.
        Row(UiStrings.LanguageSystem + " · " + GarvoraLanguage.Of(GarvoraLanguage.System)?.Name, null,
            "language-option-system");
        foreach (var info in GarvoraLanguages.All) Row(info.Name, info.Code, "language-option-" + info.Code);

        var hint = Ux.Caption(UiStrings.LanguageHint);
        hint.TextWrapping = TextWrapping.Wrap;
        hint.Margin = new Thickness(0, 8, 0, 0);
        col.Children.Add(hint);

        Content = PosSheet.Frame(
            UiStrings.LanguageTitle,
            col,
            () => shell.Close(this),
            "language-picker",
            null,
            "language-picker-close");
        AutomationProperties.SetName(this, UiStrings.LanguageTitle);
    }

    public static void Open(PosShell shell)
    {
        shell.Open(new PosLanguageSheet(shell), "language-picker", SheetPlacement.Center, 420.0);
    }

    public static void Apply(PosShell shell, string? code)
    {
        // Any code that GarvoraLanguage.Of does not recognise becomes null, which is the same as
        // picking the system row.
        var chosen = GarvoraLanguage.Of(code)?.Code;
        var previous = GarvoraLanguage.Override;
        // Choose runs even when nothing changed, so picking the current row again skips only the
        // log and the re-render below.
        GarvoraLanguage.Choose(chosen);
        if (chosen == previous) return;
        shell.Window.Log.Info("pos.language", "язык интерфейса: " + (chosen ?? "как на устройстве"));
        // The re-render task is discarded, so Apply returns before the screen has been redrawn.
        _ = shell.Window.ShowCurrentAsync();
    }
}
