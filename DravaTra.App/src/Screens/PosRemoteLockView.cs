/*
 * Shows a blocking sheet whenever the register's screen state is anything but None, rebuilt from
 * the model's current screen and error on every change. Attach adds change handlers when the shell
 * loads and removes them when it unloads. Each change posts a refresh to the shell's dispatcher,
 * which closes the open sheet and opens a fresh one. The texts differ for a retired register and a
 * locked one. The single button starts the model's unlock without awaiting it.
 */
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Data;

namespace DravaTra.App.Screens;

/// Take‑over sheet shown while this cash register is remotely locked or
/// retired: the register is blocked until it is unlocked. Styling lives in
/// tokens.
public sealed class PosRemoteLockView : UserControl, IPosSheet
{
    private PosRemoteLockView(PosRegisterModel model, PosRegisterScreen screen, string? error)
    {
        var retired = screen.State == PosRegisterState.Retired;
        var mark = screen.Mark;
        var stack = Ux.Column(8, Ux.Caption(retired
            ? PosAppStrings.PosRetiredHint
            : PosAppStrings.PosRemoteLockHint));
        var at = mark?.At;
        if (at is not null)
        {
            // A timestamp that does not parse is shown as its raw text rather than dropped.
            var when = DateTimeOffset.TryParse(at, out var parsed)
                ? parsed.ToLocalTime().ToString("dd.MM HH:mm") : at;
            // mark is not null here because at was read from it.
            var by = mark!.ByName ?? "—";
            stack.Children.Add(Ux.Caption(retired
                ? PosAppStrings.PosRetiredBy(when, by)
                : PosAppStrings.PosLockedBy(by, when)));
        }
        var reason = mark?.Reason;
        if (reason is not null)
        {
            var reasonText = Ux.Caption(PosAppStrings.PosRemoteLockReason(reason));
            AutomationProperties.SetAutomationId(reasonText, "pos-remote-lock-reason");
            stack.Children.Add(reasonText);
        }
        if (error is not null)
            stack.Children.Add(Ux.Caption(error));
        var unlock = Ux.Button(retired ? PosAppStrings.PosReturnButton
                                       : PosAppStrings.PosUnlockButton,
            Ux.Id("pos-remote-lock-unlock"), () => _ = model.UnlockAsync(),
            ButtonKind.Primary);
        Content = PosSheet.Frame(retired ? PosAppStrings.PosRetiredTitle
                                         : PosAppStrings.PosRemoteLockTitle,
                                 stack, () => { }, retired ? "pos-register-retired" : "pos-remote-lock",
                                 footerEnd: unlock, mintHost: null, width: null, compact: true);
    }

    /// Watches the model's screen+error for the life of the shell.
    public static void Attach(PosShell shell, PosRegisterModel model)
    {
        PosRemoteLockView? open = null;
        void Refresh() => shell.Dispatcher.BeginInvoke(() =>
        {
            // The tracked sheet is cleared before it is closed, so at most one is tracked, and
            // every refresh replaces the sheet rather than updating it.
            if (open is not null) { var v = open; open = null; shell.Close(v); }
            var scr = model.Screen.Value;
            if (scr.State == PosRegisterState.None) return;
            open = new PosRemoteLockView(model, scr, model.Error.Value);
            shell.Open(open, "pos-remote-lock", SheetPlacement.Center, 480);
        });
        void OnScreen(PosRegisterScreen s) => Refresh();
        void OnError(string? e) => Refresh();
        void Unsub()
        {
            model.Screen.Changed -= OnScreen;
            model.Error.Changed -= OnError;
        }
        shell.Loaded += (_, _) =>
        {
            // Removing the handlers first stops a repeated Loaded from subscribing them twice.
            Unsub();
            model.Screen.Changed += OnScreen;
            model.Error.Changed += OnError;
            // This also refreshes when a sheet is still tracked from before an unload, so a state
            // that went back to None closes it.
            if (model.Screen.Value.State != PosRegisterState.None || open is not null) Refresh();
        };
        shell.Unloaded += (_, _) => Unsub();
    }

    public bool CanDismiss => false;
}
