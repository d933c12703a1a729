using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Core.SupportDiag;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.App.Screens;

/// <summary>The POS consent sheet (POS-005 14.4): summarizes the requested parts, here the bridge session (14.7).</summary>
public sealed class SupportDiagConsentView : UserControl, IPosSheet
{
    readonly DiagController _c;
    readonly Button _send, _decline;
    readonly TextBlock _left = Ux.Caption(""); // how long the req has left

    /// <param name="controller">The screen's DiagController; the sheet reflects prompt and sending state.</param>
    public SupportDiagConsentView(DiagController controller, DiagPrompt prompt)
    {
        _c = controller;
        Prompt = prompt;
        var req = prompt.Request;

        var body = new StackPanel();
        var intro = Ux.Text(PosAppStrings.DiagBody(req.OperatorName, req.WantsBridge ? PosAppStrings.DiagAndBridge : ""), "Garvora.Text.Body");
        intro.Margin = new(0, 0, 0, 8);
        body.Children.Add(intro);
        // A null or empty note adds no line.
        if (req.Note is { Length: > 0 } note)
        {
            var noteLine = Ux.Muted(PosAppStrings.DiagNote(note));
            noteLine.Margin = new(0, 0, 0, 8);
            body.Children.Add(noteLine);
        }
        body.Children.Add(_left);

        _decline = Ux.Button(PosAppStrings.DiagDecline, "support_diag_decline", () => _c.DeclineAsync());
        _send = Ux.Button(PosAppStrings.DiagSend, "support_diag_accept", () => _c.SendAsync(), ButtonKind.Primary);
        _send.Margin = new(8, 0, 0, 0);

        var bar = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
        bar.Children.Add(_decline);
        bar.Children.Add(_send);

        // Closing the frame counts as declining, so every way out of the sheet gives an explicit
        // answer.
        Content = PosSheet.Frame(PosAppStrings.DiagTitle, body, () => _c.DeclineAsync(), "support_diag_dialog", footer: bar);
        // A sheet is a modal dialog: it carries its own name, which opening the
        // sheet is supposed to read out so it is spoken right away (POS-005 14.13).
        AutomationProperties.SetName(this, PosAppStrings.DiagTitle);
        // Runs after both buttons exist, because it sets their state and the countdown from the
        // first prompt.
        Update(prompt);
    }

    /// <summary>Current prompt state (sending, waiting, expiring request).</summary>
    public DiagPrompt Prompt { get; private set; }

    /// <summary>Shows a new prompt state, e.g. moves to sending or waiting out the result.</summary>
    public void Update(DiagPrompt p)
    {
        Prompt = p;
        _send.Content = p.Sending ? PosAppStrings.DiagSending : PosAppStrings.DiagSend;
        // Both answers lock together while sending, so the cashier cannot decline a send that is
        // already under way, or answer twice.
        _send.IsEnabled = _decline.IsEnabled = !p.Sending;
        if (p.Request.ExpiresAt is { } t)
        {
            // The cast truncates and the clamp keeps an overdue request at 0:00 rather than
            // negative; 125 seconds left shows as "2:05".
            var sec = Math.Max(0, (int)(t - _c.Now).TotalSeconds);
            _left.Text = PosAppStrings.DiagExpiresIn($"{sec / 60}:{sec % 60:00}");
        }
        else _left.Text = "";
    }

    /// <summary>Enter sends, like the send button (POS-005 14.4).</summary>
    public bool OnEnter() { _ = _c.SendAsync(); return true; }

    /// <summary>Esc declines, an explicit answer (POS-005 14.3).</summary>
    public bool OnBack() { _ = _c.DeclineAsync(); return true; }

    /// <summary>The consent answer must not be lost by slipping away (POS-005 14.4).</summary>
    public bool CanDismiss => false;
}
