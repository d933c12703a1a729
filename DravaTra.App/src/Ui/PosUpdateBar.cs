using Garvora.Core.Update;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace DravaTra.App.Ui;

/// <summary>
/// The window's top banner for a pending update (<see cref="UpdateState.Visible"/>). Two blocks —
/// <list type="bullet">
/// <item><description><b>text:</b> the update banner line, also the group's accessible text.</description></item>
/// <item><description><b>actions:</b> Available — Install and Later; Failed — Retry and close;
/// GroupPolicy — Copy command and close.</description></item>
/// </list>
/// </summary>
internal static class PosUpdateBar
{
    /// <summary>
    /// The banner for the current <paramref name="updates"/> state, or null when nothing is
    /// pending — the caller re-asks after every state change, so Visible decides.
    /// </summary>
    public static UIElement? Build(UpdateController updates, Action install)
    {
        var s = updates.State;
        // There is no banner when the state is hidden or Banner has no text for it.
        if (!s.Visible || PosUpdateTexts.Banner(s) is not { } text) return null;

        var card = new DockPanel { Margin = new Thickness(12, 8, 12, 4) };

        var actions = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        // Any stage not listed, such as Commanded, shows the banner with no actions.
        switch (s.Stage)
        {
            case UpdateStage.Available:
                // The one primary of this surface.
                actions.Children.Add(Gap(Ux.Button(PosAppStrings.UpdateInstall, "pos-update-install", install,
                    ButtonKind.Primary, fill: true)));
                actions.Children.Add(Gap(Ux.Button(PosAppStrings.UpdateLater, "pos-update-later",
                    updates.Later, fill: true)));
                break;
            case UpdateStage.Failed:
                actions.Children.Add(Gap(Ux.Button(PosAppStrings.UpdateRetry, "pos-update-retry", install,
                    ButtonKind.Primary, fill: true)));
                actions.Children.Add(Gap(Ux.Button(PosAppStrings.UpdateClose, "pos-update-close",
                    updates.Dismiss, fill: true)));
                break;
            case UpdateStage.GroupPolicy:
                // The copied command comes from the state captured when the banner was built.
                actions.Children.Add(Gap(Ux.Button(PosAppStrings.WinBridgeCopy, "pos-update-copy", () =>
                {
                    try { Clipboard.SetText(s.Command ?? ""); }
                    // The clipboard may be held by another process. Copying is assistive:
                    // the banner text stays visible on failure.
                    catch (COMException) { }
                }, fill: true)));
                actions.Children.Add(Gap(Ux.Button(PosAppStrings.UpdateClose, "pos-update-close",
                    updates.Dismiss, fill: true)));
                break;
        }
        // The actions are docked right and added first, so the banner, as the last child, fills
        // the rest of the row.
        DockPanel.SetDock(actions, Dock.Right);
        card.Children.Add(actions);

        BannerTone tone = s.Stage switch
        {
            UpdateStage.Commanded => BannerTone.Success,
            UpdateStage.Failed => BannerTone.Error,
            _ => BannerTone.Info,
        };
        card.Children.Add(Ux.Banner(text, tone));
        // The banner text is also passed as the group's accessible text.
        return Ux.Group("pos-update-banner", card, text);
    }

    private static FrameworkElement Gap(FrameworkElement b)
    {
        // The left margin alone puts 8 units between neighbouring buttons.
        b.Margin = new Thickness(8, 0, 0, 0);
        return b;
    }
} // class PosUpdateBar
