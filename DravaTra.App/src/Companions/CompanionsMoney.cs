/*
 * Builds a single cashier screen for money operations run through the paired companion: PIN
 * sign-in for the current operator, intents awaiting approval, uncertain, active and recent, plus
 * lookup and refresh. The constructor creates a StationMoneyDesk from the session's station API
 * and companion and lays out the fixed controls. Attach subscribes to the desk's and, if present,
 * the companion's Changed events, renders the cached view, starts a refresh and starts the poll
 * timer; Detach stops the timer and removes those handlers. Handlers marshal to the anchor's
 * dispatcher before Render, which replaces the whole list area with the output of the static
 * BuildLists. Approve goes straight to the desk, while reject and reconcile first ask for
 * confirmation in a dialog.
 */
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using Garvora.UI.Controls;
using Garvora.UI.Input;
using Ux = DravaTra.App.Ui.Ux;

namespace DravaTra.App.Companions;

// Парите като ЕДИН екран за касовия оператор: вход с ПИН, очакващи одобрение,
// неясни, активни и последни операции, търсене и обновяване.
[SupportedOSPlatform("windows")]
public sealed class CompanionsMoney
{
    /// <summary>
    /// Interval of the refresh timer, so the lists are re-fetched every 3 seconds while the screen
    /// is attached.
    /// </summary>
    public static readonly TimeSpan Poll = TimeSpan.FromSeconds(3);

    private readonly FrameworkElement _anchor;
    private readonly PosSession _session;
    private readonly StationMoneyDesk _desk;
    private readonly StationMoneyTexts _t;

    /// <summary>
    /// Every Render replaces this host's Content; it is not focusable, so tabbing skips the wrapper
    /// and goes straight to the buttons inside.
    /// </summary>
    private readonly ContentControl _lists = new() { IsTabStop = false, Focusable = false };
    private readonly TextBlock _signedIn = Ux.Caption("");
    private readonly Button _signOut;
    private readonly FrameworkElement _signIn;
    private readonly TextBlock _signInLabel = Ux.Caption("");
    private readonly PasswordBox _pin;
    private readonly TextBox _lookup;
    /// <summary>
    /// Runs only between Attach and Detach; because it is a DispatcherTimer, its Tick handler runs
    /// on the UI thread.
    /// </summary>
    private readonly DispatcherTimer _tick = new() { Interval = Poll };

    public UIElement Root { get; }

    public CompanionsMoney(FrameworkElement anchor, PosSession session)
    {
        _anchor = anchor;
        _session = session;
        _desk = new StationMoneyDesk(session.StationApi, session.Companions.Companion);
        _t = StationMoneyTexts.ForLocale(session.Locale);

        // The PIN box accepts at most 8 characters, and its touch keyboard is scoped to code
        // entry.
        _pin = new PasswordBox { MaxLength = 8, MinWidth = 140 };
        AutomationProperties.SetAutomationId(_pin, "pos-station-money-pin");
        TouchKeyboard.SetScope(_pin, TextEntryKind.PosCode);

        // Click handlers discard the returned task, so the click returns at once and the screen
        // updates later through Render.
        _signOut = Ux.Button(
            _t.SignOut, "pos-station-money-signout",
            () => _ = SignOutAsync(), ButtonKind.Quiet);
        _signIn = Ux.Group("pos-station-money-signin", Ux.Column(6,
            _signInLabel,
            Ux.Row(_pin, Spaced(Ux.Button(
                _t.SignIn, "pos-station-money-signin-go",
                () => _ = SignInAsync(), ButtonKind.Primary)))), _t.SignIn);

        _lookup = Ux.Input(
            "pos-station-money-lookup-input", _t.LookupHint, "");
        Root = Ux.Group("pos-station-money", Ux.Column(8,
            Ux.Section(_t.Title),
            Ux.Caption(_t.Note),
            Ux.Split(_signedIn, _signOut),
            _signIn,
            _lists,
            Ux.Row(
                Ux.Wide(_lookup),
                Spaced(Ux.Button(_t.Lookup, "pos-station-money-lookup",
                    () => _ = _desk.LookupAsync(_lookup.Text), ButtonKind.Normal)),
                Spaced(Ux.Button(_t.Refresh, "pos-station-money-refresh",
                    () => _ = _desk.RefreshAsync(), ButtonKind.Normal)))), _t.Title);

        // A tick only starts a refresh; its result reaches the screen through the desk's Changed
        // event, not through this handler.
        _tick.Tick += (_, _) => _ = _desk.RefreshAsync();
    }

    /// <summary>
    /// Rendering the cached view before refreshing shows something at once instead of an empty area
    /// until the first fetch completes.
    /// </summary>
    public void Attach()
    {
        _desk.Changed += OnChanged;
        if (_session.Companions.Companion is { } c) c.Changed += OnCompanion;
        Render(_desk.View);
        _ = _desk.RefreshAsync();
        _tick.Start();
    }

    public void Detach()
    {
        // Stopping the timer first means no new refresh is started while the handlers are being
        // removed.
        _tick.Stop();
        _desk.Changed -= OnChanged;
        if (_session.Companions.Companion is { } c) c.Changed -= OnCompanion;
    }

    /// <summary>
    /// Only StationMode.On shows the screen; every other mode collapses it, so it takes no layout
    /// space.
    /// </summary>
    public void SetMode(StationMode mode) => Root.Visibility =
        mode == StationMode.On ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// The event may arrive off the UI thread, so Render is queued on the anchor's dispatcher,
    /// where the WPF controls can be touched.
    /// </summary>
    private void OnChanged(StationMoneyView v) =>
        _anchor.Dispatcher.BeginInvoke(() => Render(v));
    private void OnCompanion() =>
        _anchor.Dispatcher.BeginInvoke(() => Render(_desk.View));

    /// <summary>
    /// Picks the identity to show and sign in: the PIN operator if the session has one, else the
    /// session user. A blank Name falls back to Sub, so an operator with Sub "u1" and Name " "
    /// gives ("u1", "u1"). With neither identity the result is (null, ""); the trailing ! only
    /// silences nullable warnings.
    /// </summary>
    private (string Id, string Name) Me()
    {
        var op = _session.Operator.Value;
        var pin = op.Operator;
        if (pin is not null) return (pin.Sub, string.IsNullOrWhiteSpace(pin.Name) ? pin.Sub : pin.Name)!;
        var me = _session.Me.Value;
        return (me?.Sub, me is null ? "" : string.IsNullOrWhiteSpace(me.Name) ? me.Sub : me.Name)!;
    }

    /// <summary>
    /// Shows this identity's own name when the id matches it; any other id is shown raw, and null
    /// stays null.
    /// </summary>
    private string? Name(string? id)
    {
        if (id is null) return null;
        var (meId, meName) = Me();
        return id == meId ? meName : id;
    }

    private void Render(StationMoneyView v)
    {
        var me = Me();
        // Signed in shows SignedInAs with the actor's name; otherwise the line is blank when
        // paired and asks to sign in when not paired.
        _signedIn.Text = v.SignedIn
            ? _t.SignedInAs.Replace("{name}", Name(v.ActorId) ?? "")
            : (v.Paired ? "" : _t.SignInFirst);
        _signOut.Visibility = v.SignedIn ? Visibility.Visible : Visibility.Collapsed;
        // The PIN group appears only when paired, not yet signed in and a local identity exists
        // for SignInAsync to use.
        _signIn.Visibility = v.Paired && !v.SignedIn && me.Id is { }
            ? Visibility.Visible
            : Visibility.Collapsed;
        _signInLabel.Text = _t.SignInAs.Replace("{name}", me.Name);
        // Name and the action callbacks are passed in, so BuildLists itself never reads the
        // session or the desk.
        _lists.Content = BuildLists(v, _t, Name,
            id => _ = _desk.ApproveAsync(id),
            id => _ = RejectAsync(id),
            (i, o) => _ = ReconcileAsync(i, o));
    }

    // Статично: строи списъците само от изгледа и текстовете, затова `Render`
    // само ги поставя. Никакво състояние не е мутирано тук.
    public static UIElement BuildLists(
        StationMoneyView v,
        StationMoneyTexts t,
        Func<string, string?> name,
        Action<string> approve,
        Action<string> reject,
        Action<StationIntentView, string>? reconcile = null)
    {
        var col = new StackPanel();
        // Gives every element after the first a top margin of 8 and keeps its other margins, so
        // the first section sits flush.
        void Add(UIElement e)
        {
            if (e is FrameworkElement f && col.Children.Count > 0)
                f.Margin = new Thickness(f.Margin.Left, 8, f.Margin.Right, f.Margin.Bottom);
            col.Children.Add(e);
        }
        // The error banner and the unsupported note are added before the empty check, so they
        // still appear when there are no intents.
        if (v.Error is { } err) Add(Ux.Banner(t.Code(err), BannerTone.Error, "pos-station-money-error"));
        if (!v.ListSupported) Add(Ux.Group(
            "pos-station-money-list-unsupported", Ux.Caption(t.ListUnsupported)));
        // With no intents at all, only the empty caption is added, and no sections are built.
        if (v.Intents.Count == 0)
        {
            Add(Ux.Group("pos-station-money-empty", Ux.Caption(t.Empty)));
            return col;
        }

        // А. Очакващи одобрение от касиера.
        if (v.Awaiting.Count > 0)
        {
            var list = new StackPanel();

            // Защо бутоните може да са неактивни: няма вход или няма право.
            if (!v.SignedIn)
                list.Children.Add(Ux.Caption(t.SignInFirst));
            else if (!v.CanApprove)
                list.Children.Add(Ux.Caption(t.NoApproveRight));

            foreach (var i in v.Awaiting)
            {
                // The same condition covers all rows: signed in, allowed to approve and the desk
                // not busy; otherwise both buttons are disabled.
                var can = v.SignedIn && v.CanApprove && !v.Busy;

                list.Children.Add(Ux.Group(
                    "pos-station-money-intent-" + i.IntentId,
                    Ux.Column(4,
                        Ux.Text(t.Line(i, name), "Garvora.Text.Body", null, false, true),
                        Ux.Row(
                            Ux.Button(t.Approve, "pos-station-money-approve-" + i.IntentId, () => approve(i.IntentId), ButtonKind.Primary, can),
                            Spaced(Ux.Button(t.Reject, "pos-station-money-reject-" + i.IntentId, () => reject(i.IntentId), ButtonKind.Normal, can)))),
                    t.Line(i, name)));
            }
            Add(Ux.Group(
                "pos-station-money-awaiting",
                Ux.Column(6, Ux.Section(t.AwaitingTitle), list),
                t.AwaitingTitle));
        }

        // Б. „Не сме сигурни“ — изходът е неизвестен; където се чака касиерът,
        // той потвърждава какво е станало.
        if (v.Unknown.Count > 0)
        {
            var list = new StackPanel();

            // Защо бутоните може да са неактивни: няма вход или няма право.
            if (v.Unknown.Any(i => i.AwaitsCashierReconcile))
            {
                if (!v.SignedIn)
                    list.Children.Add(Ux.Caption(t.SignInFirst));
                else if (!v.CanApprove)
                    list.Children.Add(Ux.Caption(t.NoApproveRight));
            }

            foreach (var i in v.Unknown)
                list.Children.Add(UnknownRow(i, v, t, name, reconcile));
            Add(Ux.Group(
                "pos-station-money-unknown",
                Ux.Column(6, Ux.Section(t.UnknownTitle),
                    Ux.Banner(t.UnknownNote, BannerTone.Warning), list),
                t.UnknownTitle));
        }
        // Active intents are shown as text only, with no actions.
        if (v.Active.Count > 0)
        {
            var list = new StackPanel();
            foreach (var i in v.Active)
                list.Children.Add(Ux.Group(
                    "pos-station-money-intent-" + i.IntentId,
                    Ux.Caption(t.Line(i, name)), t.Line(i, name)));
            Add(Ux.Group("pos-station-money-active",
                Ux.Column(6, Ux.Section(t.ActiveTitle), list), t.ActiveTitle));
        }
        if (v.Recent.Count > 0)
        {
            var list = new StackPanel();
            // At most the first 10 recent intents are listed, in the order the view gives them.
            foreach (var i in v.Recent.Take(10))
                list.Children.Add(Ux.Group(
                    "pos-station-money-intent-" + i.IntentId,
                    Ux.Caption(t.Line(i, name)), t.Line(i, name)));
            Add(Ux.Group("pos-station-money-recent",
                Ux.Column(6, Ux.Section(t.RecentTitle), list), t.RecentTitle));
        }
        return col;
    }

    // Един „не сме сигурни“ ред: ако не чака касиера, е само справка от журнала;
    // иначе касиерът избира изхода с един от двата бутона.
    private static UIElement UnknownRow(
        StationIntentView i,
        StationMoneyView v,
        StationMoneyTexts t,
        Func<string, string?> name,
        Action<StationIntentView, string>? reconcile)
    {
        var line = t.Line(i, name);
        // Rows the cashier need not settle show the line and a journal note, with no buttons.
        if (!i.AwaitsCashierReconcile)
            return Ux.Group(
                "pos-station-money-intent-" + i.IntentId,
                Ux.Column(4,
                    Ux.Text(line, "Garvora.Text.Body", null, false, true),
                    Ux.Caption(t.ReconcileJournal)
                        .TestId("pos-station-money-reconcile-journal-" + i.IntentId)),
                line);

        // Also requires a reconcile callback; BuildLists defaults it to null, so callers that omit
        // it get disabled buttons.
        var can = v.SignedIn && v.CanApprove && !v.Busy && reconcile is not null;
        // A null reason leaves the note plain; note "N" with reason "R" becomes "N (R)".
        var reason = t.CashierReason(i.CashierReason);

        return Ux.Group(
            "pos-station-money-intent-" + i.IntentId,
            Ux.Column(4,
                Ux.Text(line, "Garvora.Text.Body", null, false, true),
                Ux.Caption(reason is null
                        ? t.ReconcileCashierNote
                        : t.ReconcileCashierNote + " (" + reason + ")")
                    .TestId("pos-station-money-reconcile-note-" + i.IntentId),
                Ux.Row(
                    Ux.Button(
                        t.Outcome(i, "issued"),
                        null,
                        () => reconcile?.Invoke(i, "issued"),
                        ButtonKind.Normal,
                        can).TestId("pos-station-money-reconcile-issued-" + i.IntentId),
                    Spaced(Ux.Button(
                            t.Outcome(i, "not_issued"),
                            null,
                            () => reconcile?.Invoke(i, "not_issued"),
                            ButtonKind.Normal,
                            can).TestId("pos-station-money-reconcile-not-issued-" + i.IntentId)))),
            line);
    }

    // Потвърждение на изхода с писмено основание; без основание потвърждаването
    // е неактивно.
    private async Task ReconcileAsync(StationIntentView i, string outcome)
    {
        // The outcome label is reused in the question text and as the confirm button's caption.
        var verb = _t.Outcome(i, outcome);
        var input = Ux.Input(
            "pos-station-money-reconcile-evidence",
            _t.ReconcileEvidence,
            "");
        // Holds the too-long caption while the evidence exceeds the limit, and nothing otherwise.
        var hint = new ContentControl { IsTabStop = false, Focusable = false };
        GarvoraDialog? dlg = null;
        dlg = new GarvoraDialog
        {
            Title = _t.ReconcileTitle,
            Content = Ux.Column(8,
                GarvoraDialogs.Message(_t.ReconcileAsk.Replace("{outcome}", verb)),
                Ux.Caption(_t.Line(i, Name)),
                Ux.Labeled(_t.ReconcileEvidence, input),
                hint),
            PrimaryText = verb,
            IsDestructive = true,
            IsPrimaryEnabled = false,
            PrimaryTestId = "pos-station-money-reconcile-confirm",
            SecondaryTestId = "pos-station-money-reconcile-cancel",
        }
        .TestId("pos-station-money-reconcile-sheet");

        input.TextChanged += (_, _) =>
        {
            // Trimmed text is measured, so whitespace alone counts as empty and leaves confirm
            // disabled.
            var text = (input.Text ?? "").Trim();

            // Границата е в UTF-8 байтове (600), не в знаци.
            var tooLong = System.Text.Encoding.UTF8.GetByteCount(text) > 600;
            dlg!.IsPrimaryEnabled = text.Length > 0 && !tooLong;
            hint.Content = tooLong ? Ux.Caption(_t.Code("money_evidence_too_long")) : null;
        };
        // Cancelling the dialog returns here without calling the desk.
        if (!await GarvoraDialogs.ShowAsync(_anchor, dlg)) return;
        await _desk.ReconcileAsync(i.IntentId, outcome, input.Text);
    }

    private async Task RejectAsync(string intentId)
    {
        // Rejection is confirmed as irreversible; declining leaves the intent untouched.
        if (!await GarvoraDialogs.ConfirmIrreversibleAsync(
                _anchor, _t.Reject, _t.RejectQuestion, _t.Reject,
                "pos-station-money-reject-ask"))
            return;
        await _desk.RejectAsync(intentId);
    }

    private async Task SignInAsync()
    {
        var me = Me();
        if (me.Id is null) return;
        if (_session.Companions.Companion is not { } c) return;
        // The PIN is read and the box cleared before the await, so the digits do not remain on
        // screen whatever the result.
        var pin = _pin.Password;
        _pin.Clear();
        var r = await c.SignInAsync(me.Id, pin);
        // Passing null on success clears any earlier error; the refresh then brings the new
        // sign-in state into the view.
        _desk.ShowError(r.Ok ? null : r.Code);
        await _desk.RefreshAsync();
    }

    private async Task SignOutAsync()
    {
        if (_session.Companions.Companion is not { } c) return;
        await c.SignOutAsync();
        // Redraws from the cached view instead of refreshing, so the sign-out buttons and PIN
        // group update at once.
        Render(_desk.View);
    }

    /// <summary>
    /// Replaces any existing margin with a left gap of 8 and returns the same element, so it can
    /// wrap a control inline.
    /// </summary>
    private static FrameworkElement Spaced(FrameworkElement e) { e.Margin = new Thickness(8, 0, 0, 0); return e; }
}
