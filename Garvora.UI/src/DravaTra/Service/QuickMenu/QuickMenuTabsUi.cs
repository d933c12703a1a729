using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Garvora.UI.Localization;

namespace DravaTra.Service.QuickMenu;

/// <summary>
/// The quick-menu tab row of the tile dialogs: one chip per tab ("★n · count/24"), the picked one checked, and the
/// note under the row when the picked tab is full. The row remembers its pick, so a refill without one keeps it.
/// </summary>
public static class QuickMenuTabsUi
{
    /// <summary>Fills the row with the tabs' chips; a press picks the tab (<paramref name="pick"/> hears it) and checks its chip.</summary>
    public static void Fill(WrapPanel row, IReadOnlyList<IReadOnlyList<string>> tabs, Action<int> pick, bool busy = false,
        int? active = null, bool headingSafeName = false)
    {
        var t = PosQuickTileSaveTexts.ForLocale(GarvoraLanguage.Current);
        var picked = Math.Clamp(active ?? (row.Tag as int? ?? 0), 0, Math.Max(0, tabs.Count - 1));
        row.Tag = picked;
        row.Children.Clear();
        for (var i = 0; i < tabs.Count; i++)
        {
            var n = i;
            var text = PosQuickTileSaveTexts.Fill(PosQuickTileSaveTexts.Fill(PosQuickTileSaveTexts.Fill(t.TabOption,
                "n", (i + 1).ToString(CultureInfo.CurrentCulture)), "count", tabs[i].Count.ToString(CultureInfo.CurrentCulture)),
                "max", PosQuickTileSave.PerTab.ToString(CultureInfo.CurrentCulture));
            var chip = new ToggleButton
            {
                Content = text, IsChecked = i == picked, IsEnabled = !busy, Tag = tabs[i].Count, Margin = new Thickness(0, 0, 8, 8),
            };
            AutomationProperties.SetAutomationId(chip, "pos-quick-tab-chip-" + (i + 1).ToString(CultureInfo.InvariantCulture));
            AutomationProperties.SetName(chip, headingSafeName ? "★" + (i + 1).ToString(CultureInfo.CurrentCulture) : text);
            chip.Click += (_, _) =>
            {
                row.Tag = n;
                foreach (var other in row.Children.OfType<ToggleButton>()) other.IsChecked = ReferenceEquals(other, chip);
                pick(n);
            };
            row.Children.Add(chip);
        }
    }

    /// <summary>
    /// Shows under the row whether the picked tab is full, once the row is laid out, and keeps the note in step as other
    /// chips are picked (<paramref name="changed"/> hears each pick). While <paramref name="busy"/> the note stays as it is.
    /// </summary>
    public static async Task FillFullWatchedAsync(ContentControl full, WrapPanel row, Action<int> pick, bool busy, int tab, Action changed)
    {
        var t = PosQuickTileSaveTexts.ForLocale(GarvoraLanguage.Current);
        void Show(int picked) => full.Content = row.Children.OfType<ToggleButton>().ElementAtOrDefault(picked) is { Tag: int count }
            && count >= PosQuickTileSave.PerTab
                ? new TextBlock { Text = PosQuickTileSaveTexts.Fill(t.Full, "n", (picked + 1).ToString(CultureInfo.CurrentCulture)), TextWrapping = TextWrapping.Wrap }
                : null;
        await row.Dispatcher.InvokeAsync(() => Show(tab), DispatcherPriority.Loaded);
        if (busy) return;
        foreach (var (chip, n) in row.Children.OfType<ToggleButton>().Select((c, i) => (c, i)))
            chip.Click += (_, _) =>
            {
                Show(n);
                pick(n);
                changed();
            };
    }
}
