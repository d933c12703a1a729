/*
 * Builds the workstation-lock panel from the state of PosWorkstationGuard. Render clears and
 * refills one column after every guard Changed event, after each autostart attempt and after
 * saving the OS scripts. The lock and autostart switches ask the operator for approval before they
 * change the guard. Enabling the lock can chain an autostart change that reuses the approval
 * already given. Two fields keep outcomes the guard does not carry, so a rebuild does not lose
 * them. On Loaded the panel subscribes, renders cached state and starts a guard refresh; on
 * Unloaded it unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Garvora.Core.ScreenLock;
using Garvora.Core.Support;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using Garvora.UI.Controls;
using static Garvora.UI.Strings.UiStrings;

namespace DravaTra.App.Screens;

/// <summary>
/// The workstation-lock panel of the menu sheet: the on/off switch, maintenance mode, the
/// OS-level lock and the autostart entry. What it cannot do for itself it says in plain text,
/// with a button for it, and never counts on a keyboard hook it could not install.
/// </summary>
public sealed class PosWorkstationLockSheet : UserControl, IPosSheet
{
    private readonly PosShell _shell;
    /// <summary>
    /// This is the sheet body. Render empties it and rebuilds it each time.
    /// </summary>
    private readonly StackPanel _col = new();

    /// <summary>The OS-lock scripts the shop deploys where its GPO points — bundled as resources.</summary>
    private static readonly string[] OsScripts = ["pos-lock.ps1", "kiosk-lock.ps1", "GarvoraKioskLock.lib.ps1"];

    /// <summary>
    /// Holds the result message of the last script save. It is null until the first save and is
    /// redrawn by every later Render.
    /// </summary>
    private string? _osNote;
    /// <summary>
    /// Set by SetAutostartAsync when turning autostart on changed nothing. It is shown only while
    /// the autostart state is known.
    /// </summary>
    private bool _autostartRefused;

    private PosWorkstationLockSheet(PosShell shell)
    {
        _shell = shell;
        Content = PosSheet.Frame(
            PosAppStrings.WinWorkstationLockTitle, _col,
            onClose: () => shell.Close(this),
            testId: "pos-workstation-lock-sheet",
            attentionTone: null, attentionLabel: null, sticky: true);
        AutomationProperties.SetName(this, PosAppStrings.WinWorkstationLockTitle);
        // Rendering before RefreshAsync shows the cached state at once. The refresh is started
        // without awaiting, and the panel redraws when the guard raises Changed.
        Loaded += (_, _) =>
        {
            Guard.Changed += OnChanged;
            Render();
            Guard.RefreshAsync();
        };
        Unloaded += (_, _) => Guard.Changed -= OnChanged;
    }

    /// <summary>Opens the panel from the menu sheet, on the right like the other settings.</summary>
    public static void Open(PosShell shell)
        => shell.Open(new PosWorkstationLockSheet(shell), "pos-workstation-lock", SheetPlacement.Right, width: 560);

    /// <summary>The menu's entry label, carrying the current state.</summary>
    public static string MenuLabel(PosWorkstationGuard guard)
        => PosAppStrings.WinWorkstationLockMenu(
            guard.State.Input.Enabled ? PosAppStrings.WinWorkstationOn : PosAppStrings.WinWorkstationOff);

    private PosWorkstationGuard Guard => _shell.Window.Workstation;
    private void OnChanged() => Dispatcher.BeginInvoke(new Action(Render));

    /// <summary>
    /// Changes and returns the same TextBlock. A test id is attached only when one is given.
    /// </summary>
    private static TextBlock Wrap(TextBlock t, string? testId = null)
    {
        t.TextWrapping = TextWrapping.Wrap;
        t.Margin = new Thickness(0, 0, 0, 8);
        return testId is null ? t : t.TestId(testId);
    }

    private void Render()
    {
        var guard = Guard;
        var st = guard.State;
        var locked = st.Input.Enabled;
        // The limit is cut to whole minutes, so a limit of 90.5 minutes shows as "90".
        var maintenanceMinutes = ((int)PosWorkstationLock.MaintenanceLimit.TotalMinutes).ToString();

        _col.Children.Clear();
        // Maintenance level comes before the plain on/off state in the banner text.
        var state = st.Level == PosWorkstationLevel.Maintenance
            ? PosAppStrings.WinWorkstationStateMaintenance(maintenanceMinutes)
            : locked ? PosAppStrings.WinWorkstationStateLocked : PosAppStrings.WinWorkstationStateOff;
        _col.Children.Add(Ux.Banner(state, locked ? BannerTone.Info : BannerTone.Neutral, "pos-workstation-lock-state"));
        _col.Children.Add(new Border { Height = 8 });

        // Each choice throws away the task it starts. SetEnabledAsync returns at once if the lock
        // is already in that state.
        _col.Children.Add(Ux.Segmented(Ux.Id("pos-workstation-lock-toggle"), PosAppStrings.WinWorkstationLockTitle,
            (PosAppStrings.WinWorkstationOn, locked, () => _ = SetEnabledAsync(true)),
            (PosAppStrings.WinWorkstationOff, !locked, () => _ = SetEnabledAsync(false))));
        _col.Children.Add(new Border { Height = 8 });
        _col.Children.Add(Wrap(Ux.Caption(PosAppStrings.WinWorkstationLockHint), "pos-workstation-lock-hint"));
        _col.Children.Add(Wrap(Ux.Caption(PosAppStrings.WinWorkstationAdminHint)));
        // The hook-failure warning is shown only while the lock is on.
        if (locked && guard.Hook == ScreenHookState.Failed)
            _col.Children.Add(Ux.Banner(PosAppStrings.WinWorkstationHookFailed, BannerTone.Warning, "pos-workstation-hook-failed"));
        if (SecondMonitorUncovered())
            _col.Children.Add(Wrap(Ux.Caption(PosAppStrings.WinWorkstationSecondMonitor), "pos-workstation-second-monitor"));

        // While the lock is on, this button asks for maintenance. In maintenance it becomes Relock
        // and calls st.Relock directly, with no approval step.
        if (locked)
        {
            _col.Children.Add(Wrap(Ux.Caption(PosAppStrings.WinWorkstationMaintenanceHint("Ctrl+Shift+F12"))));
            var maintenance = st.Level == PosWorkstationLevel.Maintenance
                ? Ux.Button(PosAppStrings.WinWorkstationRelock, Ux.Id("pos-workstation-relock"),
                    () => st.Relock(), ButtonKind.Primary, fill: true)
                : Ux.Button(PosAppStrings.WinWorkstationMaintenance, Ux.Id("pos-workstation-maintenance"),
                    () => _ = _shell.Window.RequestMaintenanceAsync(), fill: true);
            maintenance.HorizontalAlignment = HorizontalAlignment.Left;
            maintenance.Margin = new Thickness(0, 0, 0, 12);
            _col.Children.Add(maintenance);
        }

        _col.Children.Add(Ux.Section(PosAppStrings.WinWorkstationAutostart));
        var autostart = guard.Autostart;
        // The autostart value is nullable. When it is null neither segment is selected.
        _col.Children.Add(Ux.Segmented(Ux.Id("pos-workstation-autostart"), PosAppStrings.WinWorkstationAutostart,
            (Yes, autostart == true, () => _ = SetAutostartAsync(true)),
            (No, autostart == false, () => _ = SetAutostartAsync(false))));
        // The unknown-state caption takes priority over the refused caption.
        if (autostart is null)
            _col.Children.Add(Wrap(Ux.Caption(PosAppStrings.WinWorkstationAutostartUnknown), "pos-workstation-autostart-state"));
        else if (_autostartRefused)
            _col.Children.Add(Wrap(Ux.Caption(PosAppStrings.WinWorkstationAutostartRefused), "pos-workstation-autostart-state"));

        _col.Children.Add(new Border { Height = 8 });
        _col.Children.Add(Ux.Section(PosAppStrings.WinWorkstationOsTitle));
        _col.Children.Add(Wrap(Ux.Caption(guard.OsLock == ScreenOsLockMode.Off
            ? PosAppStrings.WinWorkstationOsOff
            : PosAppStrings.WinWorkstationOsOn(ScreenOsLock.Wire(guard.OsLock))), "pos-workstation-os-state"));
        _col.Children.Add(Wrap(Ux.Caption(PosAppStrings.WinWorkstationOsHint)));
        var save = Ux.Button(PosAppStrings.WinWorkstationOsSave, Ux.Id("pos-workstation-os-save"),
            SaveOsScripts, fill: true);
        save.HorizontalAlignment = HorizontalAlignment.Left;
        _col.Children.Add(save);
        if (_osNote is not null) _col.Children.Add(Wrap(Ux.Caption(_osNote), "pos-workstation-os-note"));
    }

    /// <summary>Whether more than one monitor is attached while the customer screen is switched off:
    /// the workstation lock covers only this window, never that one.</summary>
    private bool SecondMonitorUncovered()
    {
        try
        {
            var screen = _shell.Window.CustomerScreen;
            // Returns true only when a customer screen object exists, Monitors() reports more than
            // one entry and the customer-screen preference is off. Any exception gives false, so
            // the caption is simply left out.
            return screen is not null
                   && screen.Monitors().Item1.Count > 1
                   && !_shell.Session.Prefs.CustomerScreenEnabled;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Switching the lock either way asks for approval first. Enabling it also turns autostart
    /// on when autostart is known to be off.
    /// </summary>
    private async Task SetEnabledAsync(bool on)
    {
        var guard = Guard;
        // Asking for the current state does nothing and shows no approval prompt.
        if (guard.State.Input.Enabled == on) return;
        if (!await PosWorkstationApproval.AskAsync(_shell.Models.Operator,
                on ? PosWorkstationAction.Enable : PosWorkstationAction.Disable,
                guard.State.Input.Enabled, _shell.Window.Log)) return;
        guard.SetEnabled(on);
        // Only a known-off autostart is turned on; null, meaning unknown, is left alone. Passing
        // approved: true keeps the operator from being asked a second time.
        if (on && guard.Autostart == false)
            await SetAutostartAsync(true, approved: true);
    }

    private async Task SetAutostartAsync(bool on, bool approved = false)
    {
        var guard = Guard;
        // Same early return as above, so a no-op request never asks for approval.
        if (guard.Autostart == on) return;
        if (!approved
            && !await PosWorkstationApproval.AskAsync(_shell.Models.Operator,
                on ? PosWorkstationAction.AutostartOn : PosWorkstationAction.AutostartOff,
                guard.State.Input.Enabled, _shell.Window.Log))
            return;
        var changed = await guard.SetAutostartAsync(on);
        // The flag is true only when turning on failed to change anything. Turning autostart off
        // always clears it.
        _autostartRefused = on && !changed;
        // Redraws directly so the refused caption shows up or goes away.
        Render();
    }

    /// <summary>
    /// Deploys the OS-lock scripts into the common documents folder — where a GPO points — and
    /// shows the folder they landed in. The command that runs the main script is copied to the
    /// clipboard.
    /// </summary>
    private void SaveOsScripts()
    {
        try
        {
            // The target is a fixed pos-lock folder under the common documents folder.
            // CreateDirectory does nothing if the folder already exists.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Garvora", "pos-lock");
            Directory.CreateDirectory(folder);
            var assembly = typeof(PosWorkstationLockSheet).Assembly;
            foreach (var name in OsScripts)
            {
                // Resources are looked up under the "DravaTra.App.OsLock." prefix. A missing one
                // throws FileNotFoundException, which is an IOException, so the catch below
                // handles it. Scripts copied before it stay on disk.
                using var source = assembly.GetManifestResourceStream("DravaTra.App.OsLock." + name)
                                   ?? throw new FileNotFoundException(name);
                // File.Create overwrites any earlier copy of the script.
                using var target = File.Create(Path.Combine(folder, name));
                source.CopyTo(target);
            }
            var main = Path.Combine(folder, "pos-lock.ps1");
            // A clipboard failure raises ExternalException and lands in the catch. The files are
            // already written by then, yet the note reports failure.
            Clipboard.SetText($"powershell -NoProfile -ExecutionPolicy Bypass -File \"{main}\" -Action Lock -AutoLogon");
            _osNote = PosAppStrings.WinWorkstationOsSaved(folder);
            _shell.Window.Log.Info("pos-lock", "скрипты режима ОС сохранены в общие документы");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ExternalException)
        {
            // The note shows the exception message to the operator, while the log records only the
            // exception type name.
            _osNote = PosAppStrings.WinWorkstationOsSaveFailed(ex.Message);
            _shell.Window.Log.Warn("pos-lock", "скрипты режима ОС не сохранены: " + ex.GetType().Name);
        }
        // Redraws on both paths so the new note appears.
        Render();
    }
}
