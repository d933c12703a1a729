using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Garvora.Core.Net;
using Garvora.Core.Support;
using DravaTra.App.Remote;
using DravaTra.App.Screens;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.Remote.Identify;
using Garvora.RemoteSession;

namespace DravaTra.App.Views.Identify;

/// <summary>
/// The camera identification badge — the QT status strip’s WPF sibling. Gate + core
/// linking is <see cref="PosIdentifyBlock"/> / <see cref="PosIdentify"/> (unit-tested); this owns
/// the WPF half: the overlay <c>Grid</c> in the live view stack, the elevated card, the
/// <see cref="PosSession.CloudMessage"/> relay of <c>pos.identify</c>, a 1 s gate
/// tick that starts the idle countdown, a tap = dismiss. Automation ids (<see cref="BadgeId"/> /
/// <see cref="NumberId"/> / <see cref="NameId"/> / <see cref="HintId"/>) are SHARED with the QT
/// strip for the cross-platform e2e harness.
/// </summary>
public static class PosIdentifyHost
{
    public const string BadgeId = "pos-identify-badge";
    public const string NumberId = "pos-identify-number";
    public const string NameId = "pos-identify-name";
    public const string HintId = "pos-identify-hint";

    /// <summary>
    /// Adds the overlay layer above everything already in root and wires the core only while the
    /// shell is loaded. A second call for the same shell adds another layer, and LayerOf then
    /// reports the newer one.
    /// </summary>
    public static void Attach(PosShell shell, Grid root)
    {
        PosSession s = shell.Session;
        Grid layer = new() { Background = null }; // no black wash: the live picture stays legible under the card
        layer.Focusable = false;
        layer.IsHitTestVisible = true; // blocks the buttons behind only while the badge is up
        root.Children.Add(layer);
        // AddOrUpdate rather than Add: Add throws when the shell already has an entry, while this
        // replaces it.
        Layers.AddOrUpdate(shell, layer);
        PosIdentify core = new(new PosIdentifyOptions
        {
            DeviceId = s.DeviceId,
            Platform = "windows",
            AppVersion = Program.Version,
            // Reported by the screen agent itself from its OWN register: the same LocationId the
            // status feed is tagged with, falling back to the session's current location.
            // Null (menu / offline) reports nothing.
            LocationId = () => s.Controller.Taking.Value.Location?.Id ?? s.CurrentLocation?.Id,
            // The forwarding mode at the screen: a string the cloud never parses.
            Form = () => (s.DeviceReport.Current.Value?["form"] as JsonValue) is { } f && f.TryGetValue(out string? form) ? form : null,
            Name = () => s.Actions.Register?.DeviceName,
            Connected = () => s.Monitor.FeedState == Garvora.Core.Net.WsState.Connected,
            Send = s.SendCloudFrame,
            Log = m => s.Log.Info("pos.identify", m),
        });
        BadgeView badge = new(shell, core);
        layer.Children.Add(badge);
        // Background priority lets input and rendering run before the gate check, so a slow check
        // never delays the till.
        DispatcherTimer timer = new(DispatcherPriority.Background, shell.Dispatcher) { Interval = TimeSpan.FromSeconds(1) };
        timer.Tick += (_, _) => Tick();
        // Wire on Loaded AND unwire on Unloaded — same balanced pattern as StatusStrip:
        // one-shot += without -= stacked a duplicate subscription on any shell re-attach, whose
        // redundant @go flipped the cloud's json register to off.
        void Wire()
        {
            // Unwiring first keeps exactly one subscription of each handler even if Loaded fires
            // twice without Unloaded in between. Removing a handler that was never added does
            // nothing.
            Unwire();
            s.CloudMessage += OnMessage;
            s.Monitor.FeedStateChanged += OnFeed;
            core.Wake += OnWake;
            core.Changed += OnChanged;
            timer.Start();
            core.OnSocketOpened(); // a shell built after the socket is already open must still announce
        }
        void Unwire()
        {
            // The timer stops first, so no tick runs against a half-unwired host.
            timer.Stop();
            s.CloudMessage -= OnMessage;
            s.Monitor.FeedStateChanged -= OnFeed;
            core.Wake -= OnWake;
            core.Changed -= OnChanged;
        }
        void Tick()
        {
            (string? reason, string presence) = Block(shell);
            core.Tick(reason, presence);
        }
        void OnMessage(WsMessage m) => core.OnMessage(m.Type, m.Data);
        // Tick and Render touch WPF objects owned by the shell's thread, so both go through the
        // dispatcher. BeginInvoke queues the call without blocking whoever raised the event.
        void OnWake() => shell.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Tick));
        void OnChanged() => shell.Dispatcher.BeginInvoke(new Action(badge.Render));
        // Only the change to Connected re-announces. Every other feed state is ignored here.
        void OnFeed(WsState st) { if (st == WsState.Connected) core.OnSocketOpened(); }
        // WPF can raise Loaded and Unloaded more than once on the same shell. Each Loaded is
        // paired with the Unwire at the start of Wire.
        shell.Loaded += (_, _) => Wire();
        shell.Unloaded += (_, _) => Unwire();
    }

    /// <summary>
    /// The shell key is held weakly, so an entry goes away with its shell and Unloaded has no
    /// cleanup to do.
    /// </summary>
    static readonly ConditionalWeakTable<PosShell, Grid> Layers = new();

    /// <summary>The overlay layer, so the keyboard redirect treats a digit landing on it as the
    /// screen's own (digits → the sheet, not the item-sale product-code box). External <see cref="PosShell"/>
    /// views are weakly mapped; evicted badge layers must not keep a long-lived shell's WPF visuals alive.</summary>
    internal static Grid? LayerOf(PosShell shell) => Layers.TryGetValue(shell, out Grid? layer) ? layer : null;

    /// <summary>The pure gate, on platform + design + CURRENT ops truth (never a stale copy).</summary>
    static (string? Reason, string Presence) Block(PosShell shell)
    {
        bool design = shell.Design.Active;
        // Staff-side busy: the operator is locked, or the register screen is in any state other
        // than Open.
        bool opSide = shell.Models.Operator.IsLocked || shell.Models.Register.Screen.Value.State != DravaTra.Workspace.RegisterState.Open;
        bool remoting = PosRemoteSupport.Of(shell.Window)?.Remote.Kind == RemoteStateKind.ControlDenied; // DEC-036
        string? screen;
        // A RemoteScreen failure counts as no screen rather than stopping the tick.
        try { screen = shell.RemoteScreen(); }
        catch (InvalidOperationException) { screen = null; }
        return (PosIdentifyBlock.Reason(screen, design, opSide, remoting),
                PosIdentifyBlock.PresenceState(design, opSide));
    }

    /// <summary>The floating card. Click/tap dismisses (a bystander must be able to put it down);
    /// never focusable, never caret-bearing, top-aligned so it never moves the live object.</summary>
    private sealed class BadgeView : Button
    {
        private readonly PosShell _shell;
        private readonly PosIdentify _core;
        private readonly TextBlock _number, _name, _hint;
        public BadgeView(PosShell shell, PosIdentify core)
        {
            _shell = shell;
            _core = core;
            // BlockLineHeight makes the LineHeight set in Fit exact, instead of being stretched by
            // the font's own metrics.
            _number = new TextBlock { TextAlignment = TextAlignment.Center, FontWeight = FontWeights.Bold, LineStackingStrategy = LineStackingStrategy.BlockLineHeight };
            _number.SetResourceReference(TextBlock.ForegroundProperty, "Pos.Accent"); _number.SetResourceReference(TextBlock.FontFamilyProperty, "Pos.Font.Numeric");
            _name = new TextBlock { TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap, FontWeight = FontWeights.SemiBold };
            _name.SetResourceReference(TextBlock.ForegroundProperty, "Pos.TextPrimary");
            _hint = Ui.Ux.Caption(DravaTra.App.Strings.PosAppStrings.IdentifyIdentifyHint); // once per operator session, behind ID 74 (DEC-039)
            _hint.TextAlignment = TextAlignment.Center;
            AutomationProperties.SetAutomationId(_number, PosIdentifyHost.NumberId);
            // ID 73: always present — an empty name READ as a rendering bug; a stable slot holds the layout.
            AutomationProperties.SetAutomationId(_name, PosIdentifyHost.NameId);
            AutomationProperties.SetAutomationId(_hint, PosIdentifyHost.HintId);
            StackPanel stack = new();
            stack.Children.Add(_number);
            stack.Children.Add(_name);
            stack.Children.Add(_hint);
            Border card = new() { Child = stack, Padding = new Thickness(24, 8, 24, 14), BorderThickness = new Thickness(3), CornerRadius = new CornerRadius(16) };
            card.SetResourceReference(Border.BackgroundProperty, "Pos.BgSurface");
            card.SetResourceReference(Border.BorderBrushProperty, "Pos.Accent"); // the edge colour = "the screen recognises you"
            card.Effect = new DropShadowEffect { BlurRadius = 18, ShadowDepth = 2, Opacity = 0.35 };
            Content = card;
            // No chrome of its own: the macro-layout parser resolves a body from a plain non-null
            // Button.Content, so restyling a WPF Button never hijacks a real screen.
            Template = new ControlTemplate(typeof(Button)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) };
            Opacity = 0.94;
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
            Margin = new Thickness(16, 64, 16, 0); // past the header, clear of the layout
            // A click still raises Click, but keyboard focus stays where it was.
            Focusable = false;
            IsTabStop = false;
            // Hidden until Render finds a visible request, and Render is the only place that shows
            // it.
            Visibility = Visibility.Collapsed;
            AutomationProperties.SetAutomationId(this, BadgeId);
            AutomationProperties.SetLiveSetting(this, AutomationLiveSetting.Assertive); // announce the recognition, never steal the scanner's focus
            // ID 76: Click = InvokePattern = Invoke(). Mouse-only dismissed on touch screens and
            // gave a UIA driver no route to the badge's only control.
            Click += (_, _) => core.Dismiss();
            // Resizing refits even while collapsed. Render also refits before it shows the card.
            shell.SizeChanged += (_, _) => Fit();
        }

        public void Render()
        {
            PosIdentifyRequest? r = _core.Visible;
            // With no request the card collapses. The old texts stay but are not shown.
            if (r is null) { Visibility = Visibility.Collapsed; return; }
            // The digits read FROM the sheet (readback): change the sheet and the badge
            // changes with it — the harness asserts this badge against the printed sheet.
            _number.Text = r.N.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _name.Text = r.Name;
            // An empty name collapses its line, so the card shrinks to the number and hint.
            _name.Visibility = r.Name.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            AutomationProperties.SetName(this, PosAppStrings.IdentifyIdentifyA11y(r.N, r.Name)); // ID 76: the name, for the driver
            Fit();
            // The side is picked fresh on each render from where the ticket is now.
            HorizontalAlignment = TicketOnLeft() ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            Visibility = Visibility.Visible;
            // FromElement returns null until an automation client has created the peer. The event
            // is raised only once something is listening, and only after the card is visible.
            UIElementAutomationPeer.FromElement(this)?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged); // force the announcement (DEC-039)
        }

        /// <summary>True when the ticket owns the left half (or cannot be placed), so the card moves
        /// to the right — the designer's corner rule.</summary>
        private bool TicketOnLeft()
        {
            // A missing, hidden or not-yet-measured ticket counts as left, so the card goes right.
            if (FindById(_shell, "pos-cmd-ticket-row") is not FrameworkElement ticket
                || !ticket.IsVisible || _shell.ActualWidth <= 0) return true;
            try
            {
                // TransformToAncestor throws InvalidOperationException when the ticket is not
                // under the shell; that is treated as unplaceable.
                Point center = ticket.TransformToAncestor(_shell).Transform(new Point(ticket.ActualWidth / 2, 0));
                // Example: a shell 1280 wide and a ticket centre at x 300 gives 300 < 640, so the
                // card goes right.
                return center.X < _shell.ActualWidth / 2;
            }
            catch (InvalidOperationException) { return true; }
        }

        private static DependencyObject? FindById(DependencyObject root, string id)
        {
            // Depth-first search with an explicit stack. Children are pushed in reverse so they
            // pop in visual order, and the first pre-order match wins.
            Stack<DependencyObject> s = new();
            s.Push(root);
            while (s.Count > 0)
            {
                DependencyObject o = s.Pop();
                if (o is UIElement e && AutomationProperties.GetAutomationId(e) == id) return o;
                if (o is Visual || o is System.Windows.Media.Media3D.Visual3D)
                    for (int i = VisualTreeHelper.GetChildrenCount(o) - 1; i >= 0; i--) s.Push(VisualTreeHelper.GetChild(o, i));
            }
            return null;
        }

        /// <summary>
        /// The 5-figure number as LARGE as the panel allows (ID 68) so the lens can see it — the
        /// QT strip’s rule, one formula on both platforms: a line height of 38 % of the panel's
        /// shorter side (at least 140), with the font a little smaller so the digits are never
        /// clipped and the badge keeps agreeing with the sheet.
        /// </summary>
        private void Fit()
        {
            // Before the first layout ActualWidth and ActualHeight are 0, so the card is sized for
            // 1024 × 768.
            double pw = _shell.ActualWidth > 0 ? _shell.ActualWidth : 1024;
            double ph = _shell.ActualHeight > 0 ? _shell.ActualHeight : 768;
            double m = Math.Min(pw, ph);
            // Example: 1024 × 768 gives m 768, cap 291.84 and a font of about 277.9. Below a
            // shorter side of about 368 the cap stays at 140.
            double cap = Math.Max(140.0, m * 0.38);
            _number.FontSize = cap / 1.05;
            _number.LineHeight = cap; // block line height: one clean line
            // At least 20. For cap 291.84 this is about 46.7.
            _name.FontSize = Math.Max(20.0, cap * 0.16);
            // Limited to 45 % of the shell width, within 260 and 520: 1024 wide gives 460.8, and
            // 1920 wide gives 520.
            MaxWidth = Math.Max(260.0, Math.Min(pw * 0.45, 520.0));
        }
    }
}
