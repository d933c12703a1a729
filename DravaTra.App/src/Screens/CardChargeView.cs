using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using Garvora.Auth.UI;
using DravaTra.Card;
using Garvora.Core.Support;
using Garvora.UI.Controls;
using Garvora.UI.Strings;

namespace DravaTra.App.Screens;

/// <summary>The card-charge state as the register's sheet, rendered from the <see
/// cref="CardChargeSheetState"/> view. Closing the sheet runs the view's dismiss action
/// unless the view is locked.</summary>
public sealed class CardChargeView : UserControl, IPosSheet
{
    /// <summary>
    /// These strings are matched exactly against a declined state's Reason by NeedsBridge and
    /// IsTechnicalReason. Changing the text here breaks both checks unless the flow changes to
    /// match.
    /// </summary>
    private const string NoBridgeReason = "bridge not paired";
    private const string NoMerchantPairReason = "card payments need a new pairing with the bridge (TLS, bridge 0.27+)";

    private readonly PosCardModel _model;
    private readonly PosShell _shell;
    private StackPanel _body = new();
    private readonly ContentControl _frame = new() { IsTabStop = false, Focusable = false };
    /// <summary>
    /// Null means closing the sheet runs no dismiss action.
    /// </summary>
    private CardChargeSheetView? _view;
    /// <summary>
    /// Set only by Render, and only for a primary button while no void is running.
    /// </summary>
    private Action? _primary;

    private CardChargeView(PosShell shell, PosCardModel model)
    {
        _shell = shell;
        _model = model;
        Content = _frame;
    }

    /// <summary>Follows every charge-state change. The sheet opens the first time the state
    /// is actionable, re-renders under the same sheet while it stays actionable, and closes
    /// itself when the state stops being actionable. The cashier's own Cancel routes through
    /// the sheet's close gate (<see cref="OnClosed"/>).</summary>
    public static void Attach(PosShell shell, PosCardModel model)
    {
        // This closure holds the one sheet an Attach call keeps open.
        CardChargeView? open = null;
        // State changes may arrive off the UI thread. Queued callbacks at the same priority run in
        // order, so renders follow the order of the states.
        void OnState(CardChargeState state) => shell.Dispatcher.BeginInvoke(() =>
        {
            var view = CardChargeSheetState.View(state, shell.Session.Text);
            if (view is null)
            {
                // Nothing actionable: whatever sheet is open belongs to a state that moved
                // on — close it without running its dismiss action.
                if (open is { } stale)
                {
                    // _view is cleared before Close so that OnClosed finds no view and skips the
                    // dismiss action. Swapping this order would run the stale state's dismiss.
                    open = null;
                    stale._view = null;
                    shell.Close(stale);
                }
                return;
            }
            if (open is null || open._closed)
            {
                // Created once per actionable stretch, and again if the cashier closed it. Later
                // actionable states re-render this same sheet.
                open = new CardChargeView(shell, model);
                shell.Open(open, "card-charge", SheetPlacement.Center, 480);
            }
            // Only a recovery awaiting the operator carries a voidable entry; any other state
            // resets it, so a later beat cannot keep a void button from the moment before.
            open._voidable = state is CardChargeState.Recovery { Stage: RecoveryStage.OperatorResolution } recovery
                ? recovery.Entry
                : null;
            // Rendering after _voidable is set keeps the void button in step with this state.
            open.Render(view);
        });
        model.Flow.State.Changed += OnState;
    }

    // ── IPosSheet ──────────────────────────────────────────────────────────────

    /// <summary>A locked view and a void in progress keep the sheet open; otherwise the
    /// sheet closes through <see cref="OnClosed"/> like any other sheet.</summary>
    public bool CanDismiss =>
        _view is not { Locked: true } && !_voiding;

    /// <summary>The sheet gives up the top while the bridge settings it opened are
    /// shown.</summary>
    public bool StaysOnTop => _bridgeSheet is null;

    // ── rendering ──────────────────────────────────────────────────────────────

    /// <summary>Enter runs the frame's primary action, if there is one; the void action is
    /// never primary.</summary>
    public bool OnEnter()
    {
        // Returning false leaves Enter to the caller when there is no primary action.
        if (_primary is null) return false;
        _primary();
        return true;
    }

    public void OnClosed()
    {
        _closed = true;
        // A locked view never runs its dismiss action on close.
        if (_view is { Locked: false, DismissAction: { } dismiss }) Run(dismiss);
    }

    private bool _closed;
    private bool _voiding;
    /// <summary>The unresolved saved entry this sheet is showing, if the state carries one
    /// marked for cashier void. Set by <see cref="Attach"/> from the state it was rendered with
    /// — cleared on any other state so a later beat cannot leave a void button nobody wired.</summary>
    private DravaTra.Card.PosChargeJournalEntry? _voidable;

    /// <summary>Voids the recovery entry once the cashier confirms, then flashes the
    /// outcome.</summary>
    private async Task VoidAsync()
    {
        // Ignores a tap while a void is running or after the state has dropped the entry.
        if (_voiding || _voidable is null) return;
        // The void cannot be undone, so it asks first.
        var texts = PosFiscalOpsTexts.For(_shell.Session.Locale);
        if (!await GarvoraDialogs.ConfirmIrreversibleAsync(this, texts.RecoveryVoid,
                texts.RecoveryVoidConfirm, texts.RecoveryVoid, "card-recovery-void-confirm")) return;
        // The re-render shows the busy label and disables every button before the await.
        _voiding = true;
        if (_view is { } pending) Render(pending);
        FiscalOpResult? result;
        // The finally clears _voiding even if the void throws, so the buttons come back on the
        // repaint.
        try { result = await _model.VoidRecoveryAsync(); }
        finally { _voiding = false; }
        // A null result shows no flash. Unknown gets its own text because the outcome of the void
        // is not known.
        var flash = result switch
        {
            FiscalOpResult.Ok => texts.RecoveryVoidDone,
            FiscalOpResult.Unknown => texts.RecoveryVoidUnknown,
            null => null,
            _ => texts.RecoveryVoidFailed,
        };
        // Error detail goes to the log only for a result that is neither Ok nor null and has
        // non-empty text.
        if (result is not null and not FiscalOpResult.Ok && result.ErrorText is { Length: > 0 } errorDetail)
            _shell.Session.Log.Info("card", "отмена списания: " + errorDetail);
        if (flash is not null) _shell.Session.ShowFlash(flash);
        // Uses the current _view, which may belong to a newer state than the one the void began
        // under.
        if (_view is { } repaint) Render(repaint);
    }

    /// <summary>Rebuilds the body from the model view each beat. A small reason line whose
    /// tail is technical goes into a collapsed support expander instead of the body.</summary>
    private void Render(CardChargeSheetView view)
    {
        // Everything is rebuilt from scratch each beat, so no button or primary action survives
        // from an earlier view.
        _view = view;
        _primary = null;
        // A fresh panel each render, since the previous one stays parented by the old frame.
        _body = new StackPanel();
        var reasonPrefix = CardChargeTexts.ReasonPrefix(_shell.Session.Text);
        var details = new List<string>();
        foreach (var line in view.Lines)
        {
            // Only small lines with the exact ordinal prefix qualify. Only the tail is kept:
            // prefix + "bridge not paired" becomes the detail "bridge not paired".
            if (line.Small && line.Text.StartsWith(reasonPrefix, StringComparison.Ordinal)
                && IsTechnicalReason(line.Text[reasonPrefix.Length..]))
                details.Add(line.Text[reasonPrefix.Length..]);
            else
            {
                var text = line.Small
                                  ? Ux.Caption(line.Text)
                                  : Ux.Text(line.Text, "Garvora.Text.Body", bold: true);
                text.Margin = new Thickness(0, 0, 0, 8);
                // Lines with a known test id are wrapped in a group named with the full line text.
                _body.Children.Add(LineId(line.TestId) is { } lineId
                                       ? Ux.Group(lineId, text, name: line.Text)
                                       : text);
            }
        }
        // When the charge cannot reach the terminal, the sheet names the prerequisite between
        // the reason lines and the buttons: a new TLS pairing, or a bridge at all.
        if (NeedsBridge(_model.Flow.State.Value))
        {
            // The TLS message appears only for the pairing reason. The other bridge reason gets
            // the no-bridge text.
            var needs = _model.Flow.State.Value is CardChargeState.Declined { Reason: NoMerchantPairReason }
                            ? PosAppStrings.AppBridgeInsecure
                            : PosAppStrings.WinBridgeCardNoBridge;
            var prerequisite = Ux.Text(needs, "Garvora.Text.Body", bold: true);
            prerequisite.Margin = new Thickness(0, 0, 0, 8);
            _body.Children.Add(prerequisite);
        }

        // All technical tails share one expander, one per line.
        if (details.Count > 0)
            _body.Children.Add(SupportDetails(string.Join('\n', details)));
        if (view.Progress)
        {
            var busy = MoneyUx.Busy(6, new Thickness(0, 8, 0, 8));
            // The automation id is fixed. ProgressTestId only decides whether it is set.
            if (view.ProgressTestId is not null)
                AutomationProperties.SetAutomationId(busy, Ux.Id("card-charge-progress"));
            // Names the spinner with the title so screen readers announce what is busy.
            AutomationProperties.SetName(busy, view.Title);
            _body.Children.Add(busy);
        }

        var buttons = new List<UIElement>();
        // A voidable recovery entry gets a danger button; it never fires on Enter and asks
        // before voiding.
        if (_voidable is not null)
        {
            var voidTexts = PosFiscalOpsTexts.For(_shell.Session.Locale);
            buttons.Add(Ux.Button(_voiding ? PosFiscalGuide.Label("working", _shell.Session.Locale) : voidTexts.RecoveryVoid, Ux.Id("card-recovery-void"),
                () => _ = VoidAsync(), ButtonKind.Danger, enabled: !_voiding));
        }
        // Connecting the bridge comes ahead of the view's own buttons when the bridge is what
        // the charge lacks.
        if (NeedsBridge(_model.Flow.State.Value))
            buttons.Add(Ux.Button(RecoveryStrings.ConnectBridge, Ux.Id("card-charge-connect-bridge"),
                OpenBridge, ButtonKind.Normal, enabled: !_voiding));
        // Ordering by a bool puts false first, and the sort is stable. Non-primary buttons keep
        // their order, and a primary one comes last: [Retry*, Other] → [Other, Retry*].
        foreach (var button in view.Buttons.OrderBy(b => b.Primary))
        {
            var action = button.Action;
            buttons.Add(Ux.Button(button.Label, ButtonId(button.TestId), () => Run(action),
                button.Primary ? ButtonKind.Primary : ButtonKind.Normal, enabled: !_voiding));
            // If several buttons are primary, Enter runs the last one.
            if (button.Primary && !_voiding) _primary = () => Run(action);
        }
        _frame.Content = PosSheet.Frame(view.Title, _body,
            onBack: () =>
            {
                // Back follows the same rule as OnClosed: a locked view dismisses nothing.
                if (!_voiding && view is { Locked: false, DismissAction: { } dismiss }) Run(dismiss);
            },
            actions: buttons.Count > 0 ? PosSheet.Actions(buttons.ToArray()) : null);
    }

    /// <summary>A declined, retryable charge whose reason is the missing bridge or the
    /// missing TLS pairing with it.</summary>
    private static bool NeedsBridge(CardChargeState state) =>
        state is CardChargeState.Declined { CanRetry: true, Reason: NoBridgeReason or NoMerchantPairReason };

    /// <summary>The bridge markers and any reason that reads as technical go into the
    /// support detail rather than the body.</summary>
    private static bool IsTechnicalReason(string reason) =>
        reason is NoBridgeReason or NoMerchantPairReason
            || UserErrorText.LooksTechnical(reason);

    /// <summary>A collapsed expander carrying the copyable technical detail.</summary>
    private UIElement SupportDetails(string raw)
    {
        var detail = Ux.Caption(raw);
        detail.TextWrapping = TextWrapping.Wrap;
        var copy = Ux.Button(RecoveryStrings.CopyDetails, Ux.Id("card-charge-details-copy"),
            () =>
            {
                // Clipboard.SetText throws ExternalException when the clipboard cannot be opened.
                // The copy is then simply skipped.
                try { Clipboard.SetText(raw); }
                catch (System.Runtime.InteropServices.ExternalException) { }
            }, ButtonKind.Quiet);
        copy.HorizontalAlignment = HorizontalAlignment.Left;
        copy.Margin = new Thickness(0, 6, 0, 0);
        var expander = new Expander
        {
            Header = RecoveryStrings.SupportDetails,
            IsExpanded = false,
            Margin = new Thickness(0, 0, 0, 8),
            Content = new StackPanel { Children = { detail, copy } },
        };
        AutomationProperties.SetAutomationId(expander, Ux.Id("card-charge-details"));
        return expander;
    }

    /// <summary>The bridge settings sheet opened from this sheet, if any.</summary>
    private System.Windows.UIElement? _bridgeSheet;
    private bool _retryAfterPair;

    /// <summary>Opens the bridge settings over this sheet. Once a pairing makes card charges
    /// possible, the settings sheet closes and a charge still waiting for the bridge is
    /// retried.</summary>
    private void OpenBridge()
    {
        // Only one bridge sheet is open at a time.
        if (_bridgeSheet is not null) return; // Already open.
        var bridge = _shell.Session.Bridge;
        // Declared first so the onBack lambda can capture the sheet it closes.
        System.Windows.UIElement? sheet = null;
        sheet = PosSheet.Frame(PosAppStrings.AppBridgeSection,
            new BridgeSettingsView(bridge),
            onBack: () => CloseBridge(sheet!),
            testId: "pos-cmd-bridge-sheet");
        _bridgeSheet = sheet;
        // Retry is armed only by opening the bridge from this sheet, and it fires at most once.
        _retryAfterPair = true;
        // Removed again in CloseBridge, so a closed sheet stops reacting to pairing.
        bridge.Pair.Changed += OnPairChanged;
        _shell.Open(sheet, "bridge", SheetPlacement.Right, 520);
    }

    private void CloseBridge(System.Windows.UIElement sheet)
    {
        // Unsubscribing before Close means a pairing change raised during the close finds no
        // handler.
        _shell.Session.Bridge.Pair.Changed -= OnPairChanged;
        _bridgeSheet = null;
        _shell.Close(sheet);
    }

    private void OnPairChanged(DravaTra.Card.LanTerminalPair? pair)
    {
        _shell.Dispatcher.BeginInvoke(() =>
        {
            if (pair is null || !pair.CanChargeCard || !_retryAfterPair) return; // Cleared is not pairing.
            // Disarmed before closing, so a second pairing event cannot retry again.
            _retryAfterPair = false;
            if (_bridgeSheet is { } bridgeSheet) CloseBridge(bridgeSheet);
            // The state may have moved on while the settings were open. Retry only if the charge
            // still lacks the bridge.
            if (NeedsBridge(_model.Flow.State.Value)) _ = _model.RetryAsync();
        });
    }

    /// <summary>
    /// Actions not listed here do nothing.
    /// </summary>
    private void Run(CardChargeAction action)
    {
        var model = _model;
        var flow = model.Flow;
        switch (action)
        {
            case CardChargeAction.Retry: _ = model.RetryAsync(); break;
            case CardChargeAction.OtherMethod: model.OtherMethod(); break;
            case CardChargeAction.OperatorResolvesTerminal: model.OperatorResolves(paid: true); break;
            case CardChargeAction.OperatorDeclared: model.OperatorResolves(paid: false); break;
            case CardChargeAction.OperatorResolvedTerminal: flow.RecoveryOperatorPaid(); break;
            case CardChargeAction.OperatorDidNotResolve: flow.RecoveryOperatorNotPaid(); break;
            case CardChargeAction.RecoveryAcknowledged: flow.RecoveryDismissApproved(); break;
            case CardChargeAction.Dismiss: flow.HideRecovery(); break;
            case CardChargeAction.SetAsideCorruptJournal: _ = flow.SetAsideCorruptJournalAsync(); break;
        }
    }

    /// <summary>
    /// Only known ids get an automation id. Any other id leaves the button without one.
    /// </summary>
    private static string? ButtonId(string id) => id switch
    {
        "card-charge-retry" => Ux.Id("card-charge-retry"),
        "card-charge-other" => Ux.Id("card-charge-other"),
        "card-operator-paid" => Ux.Id("card-operator-paid"),
        "card-operator-not-paid" => Ux.Id("card-operator-not-paid"),
        "card-recovery-ok" => Ux.Id("card-recovery-ok"),
        "card-recovery-dismiss" => Ux.Id("card-recovery-dismiss"),
        _ => null,
    };

    private static string? LineId(string id) => id switch
    {
        "card-recovery-tip" => Ux.Id("card-recovery-tip"),
        "card-recovery-tip-unknown" => Ux.Id("card-recovery-tip-unknown"),
        _ => null,
    };
}
