/*
 * Shows a card with the support code and the current remote-session state, and rebuilds its
 * controls whenever the state's layout changes. A once-a-second timer refreshes the countdown
 * labels. A shape string sums up everything that changes the layout. When it matches the last
 * render, only the registered live labels get new text; otherwise the column is cleared and built
 * again. Loading subscribes to state changes, starts request watching and starts the timer, while
 * unloading undoes this. Every render also opens, updates or closes the incoming-request sheet on
 * the shell.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Screens;
using DravaTra.App.Ui;
using Garvora.RemoteSession;
using Garvora.UI.Strings;
using Timer = System.Windows.Threading.DispatcherTimer;

namespace DravaTra.App.Remote;

// Remote-support block for a surface to embed. The request sheet opens on the PosShell itself.
public sealed class RemoteSupportBlockView : UserControl
{
    private readonly PosShell _shell;
    private readonly PosRemoteSupport _rs;
    /// <summary>
    /// Serves as the active flag: it is non-null only between Activate and Deactivate, which lets
    /// both return early when called twice.
    /// </summary>
    private IDisposable? _watch;
    private RemoteRequestView? _request;
    /// <summary>
    /// Layout key of the last full render; starting as null forces the first render to build the
    /// column.
    /// </summary>
    private string? _shape;

    private readonly StackPanel _col = new();
    private readonly Timer _tick = new() { Interval = TimeSpan.FromSeconds(1) };
    /// <summary>
    /// Labels whose text changes without a layout change, each paired with a function giving its
    /// current text; every full render rebuilds this list.
    /// </summary>
    private readonly List<(TextBlock Label, Func<string> Text)> _live = new();

    private RemoteSupportBlockView(PosShell shell, PosRemoteSupport rs)
    {
        _shell = shell;
        _rs = rs;
        var card = new Border
        {
            Child = _col,
            Padding = new Thickness(14, 12, 14, 12),
            Margin = new Thickness(0, 12, 0, 2)
        };
        card.SetResourceReference(Border.BackgroundProperty, "Pos.BgSurface");
        card.SetResourceReference(Border.BorderBrushProperty, "Pos.Border");
        card.SetResourceReference(Border.BorderThicknessProperty, "Pos.BorderThickness");
        card.SetResourceReference(Border.CornerRadiusProperty, "Pos.RadiusMd");
        AutomationProperties.SetAutomationId(this, "remote-support-block");
        AutomationProperties.SetName(this, RemoteSupportStrings.SupportTitle);
        Content = card;
        // Each tick calls Render, which only touches live label text while the shape is unchanged.
        _tick.Tick += (_, _) => Render();
        Loaded += (_, _) => Activate();
        // Deactivation waits for Background-priority dispatcher work and checks IsLoaded again. A
        // quick unload followed by a load, such as moving the control in the tree, therefore keeps
        // the subscriptions and any open sheet.
        Unloaded += (_, _) => Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
            (Action)(() => { if (!IsLoaded) Deactivate(); }));
    }

    // The block for a surface to embed; null when remote support cannot be attached to the shell.
    public static RemoteSupportBlockView? For(PosShell shell)
    {
        var rs = PosRemoteSupport.Attach(shell);
        return rs == null ? null : new RemoteSupportBlockView(shell, rs);
    }

    private RemoteSupport Remote => _rs.Remote;

    private void Activate()
    {
        if (_watch != null) return;
        Remote.Changed += OnChanged;
        _watch = Remote.WatchRequests();
        Remote.RefreshCode();
        _tick.Start();
        Render();
    }

    private void Deactivate()
    {
        if (_watch == null) return;
        _tick.Stop();
        Remote.Changed -= OnChanged;
        _watch.Dispose();
        _watch = null;
        CloseRequest();
    }

    private void OnChanged() => Render();

    /// <summary>
    /// The key holds only the state parts that choose controls or fixed texts. For hosting it
    /// records whether an expiry exists but not the time left, so ticking alone never rebuilds.
    /// ShowExtend depends on the clock, so crossing its threshold changes the key and adds or
    /// removes the extend button. States without their own case contribute just their type name.
    /// </summary>
    private string Shape()
    {
        var now = RemoteSupportTexts.Now();
        var body = Remote.State switch
        {
            RemoteUiState.Hosting { Operator: var o, Scope: var s, ExpiresAt: var e, Extending: var x } h =>
                $"hosting|{RemoteSupportTexts.OperatorLabel(h)}|{RemoteSupportTexts.Scope(s)}|{e > 0}|{RemoteSupportTexts.ShowExtend(h, now)}|{x}",
            RemoteUiState.Ended { Reason: var r } => $"ended|{RemoteSupportTexts.EndText(r)}",
            RemoteUiState.Failed { Code: var c } => $"failed|{RemoteSupportTexts.FailText(c)}",
            var other => other.GetType().Name,
        };
        return $"{body}|{Remote.SupportCode}";
    }

    private void Render()
    {
        var shape = Shape();
        // The fast path also requires existing children, so an empty column is always built.
        if (shape == _shape && _col.Children.Count > 0)
        {
            foreach (var (label, text) in _live)
            {
                var v = text();
                // Comparing first avoids reassigning identical text every second.
                if (label.Text != v) label.Text = v;
            }
            // The incoming request is not part of the shape, so it is synced on the fast path too.
            SyncRequest();
            return;
        }
        _shape = shape;
        _live.Clear();
        _col.Children.Clear();
        _col.Children.Add(Ux.Section(RemoteSupportStrings.SupportTitle));

        var codeLabel = Ux.Text(RemoteSupportStrings.SupportCodeLabel, "Garvora.Text.Body");
        codeLabel.VerticalAlignment = VerticalAlignment.Center;
        var code = new TextBlock
        {
            Text = Remote.SupportCode ?? "—",
            FontFamily = new System.Windows.Media.FontFamily("Consolas"),
            FontWeight = FontWeights.SemiBold,
            FontSize = 18,
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        code.SetResourceReference(TextBlock.ForegroundProperty, "Pos.TextPrimary");
        AutomationProperties.SetAutomationId(code, "remote-support-code");
        var codeRow = Ux.Row(codeLabel, code);
        codeRow.Margin = new Thickness(0, 6, 0, 6);
        _col.Children.Add(codeRow);

        var now = RemoteSupportTexts.Now();
        switch (Remote.State)
        {
            case RemoteUiState.Idle:
                _col.Children.Add(Ux.Muted(RemoteSupportStrings.SupportHint));
                _col.Children.Add(Action(RemoteSupportStrings.SupportAllow, "remote-support-allow", Remote.Allow, ButtonKind.Primary));
                break;
            case RemoteUiState.Starting:
                _col.Children.Add(Status(RemoteSupportStrings.SupportStarting));
                break;
            case RemoteUiState.Offering o:
                // The closure reads State again instead of using the captured o. A later extension
                // is then picked up, and the label goes blank if the state has moved on before the
                // rebuild.
                _col.Children.Add(Live(Status(RemoteSupportStrings.SupportWaiting(RemoteSupportTexts.Mmss(o.ExpiresAt - now))),
                    () => Remote.State is RemoteUiState.Offering off
                        ? RemoteSupportStrings.SupportWaiting(RemoteSupportTexts.Mmss(off.ExpiresAt - RemoteSupportTexts.Now()))
                        : ""));
                _col.Children.Add(Action(RemoteSupportStrings.SupportCancel, "remote-support-cancel", Remote.Cancel));
                break;
            case RemoteUiState.Hosting h:
                _col.Children.Add(Status(RemoteSupportStrings.SupportActive(RemoteSupportTexts.OperatorLabel(h))));
                _col.Children.Add(Ux.Muted(RemoteSupportTexts.Scope(h.Scope)));
                // A countdown label appears only when ExpiresAt is positive.
                if (h.ExpiresAt > 0)
                    _col.Children.Add(Live(Ux.Muted(RemoteSupportStrings.SupportLeft(RemoteSupportTexts.Mmss(h.ExpiresAt - now))),
                        () => Remote.State is RemoteUiState.Hosting ho
                            ? RemoteSupportStrings.SupportLeft(RemoteSupportTexts.Mmss(ho.ExpiresAt - RemoteSupportTexts.Now()))
                            : ""));
                var end = Action(RemoteSupportStrings.SupportCancel, "remote-support-cancel", Remote.Cancel, ButtonKind.Danger);
                if (RemoteSupportTexts.ShowExtend(h, now))
                {
                    var ext = Action(RemoteSupportStrings.SupportExtend, "remote-support-extend", Remote.Extend);
                    // Extending is part of the shape, so when the extension finishes the rebuild
                    // enables the button again.
                    ext.IsEnabled = !h.Extending;
                    ext.Margin = new Thickness(8, 8, 0, 0);
                    _col.Children.Add(Ux.Row(end, ext));
                }
                else _col.Children.Add(end);
                break;
            case RemoteUiState.Ended e:
                _col.Children.Add(Status(RemoteSupportTexts.EndText(e.Reason)));
                _col.Children.Add(Action(RemoteSupportStrings.SupportOk, null!, Remote.Dismiss));
                break;
            case RemoteUiState.Failed f:
                _col.Children.Add(Ux.Banner(RemoteSupportTexts.FailText(f.Code), BannerTone.Error, "remote-support-status"));
                _col.Children.Add(Action(RemoteSupportStrings.SupportOk, null!, Remote.Dismiss));
                break;
        }
        SyncRequest();
    }

    private TextBlock Live(TextBlock t, Func<string> text) { _live.Add((t, text)); return t; }

    private static TextBlock Status(string text)
    {
        var t = Ux.Text(text, "Garvora.Text.Body", null, false, true);
        AutomationProperties.SetAutomationId(t, "remote-support-status");
        t.Margin = new Thickness(0, 2, 0, 2);
        return t;
    }

    private static Button Action(string label, string testId, Action run, ButtonKind kind = ButtonKind.Normal)
    {
        var b = Ux.Button(label, testId, run, kind, true);
        b.HorizontalAlignment = HorizontalAlignment.Left;
        b.Margin = new Thickness(0, 8, 0, 0);
        return b;
    }

    // The incoming request opens as a sheet on the shell while the session state is quiet.
    private void SyncRequest()
    {
        // The request sheet shows only while the state is quiet; any other state closes it.
        var req = Remote.State.IsQuiet ? Remote.Incoming : null;
        if (req == null)
        {
            CloseRequest();
            return;
        }
        // With the same Id and Rev and the sheet still open, it is updated in place. A new
        // revision, or a sheet closed from elsewhere, gets a fresh view.
        if (_request != null && _request.Request.Id == req.Id && _request.Request.Rev == req.Rev && _shell.IsOpen(_request))
        {
            _request.Update();
            return;
        }
        CloseRequest();
        // The callbacks capture req, so Accept and Decline act on this request even if Incoming
        // changes later.
        _request = new RemoteRequestView(req, () => Remote.Accept(req), () => Remote.Decline(req));
        _shell.Open(_request, "remote-request", SheetPlacement.Center, 460);
    }

    private void CloseRequest()
    {
        if (_request == null) return;
        _shell.Close(_request);
        // Clearing the field lets the next sync open a new sheet and makes repeated calls do
        // nothing.
        _request = null;
    }
}
