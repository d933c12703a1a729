using System.Windows.Threading;
using Garvora.Core.SupportDiag;
using DravaTra.App.Screens;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.App.Session;

/// <summary>
/// Wires the <see cref="DiagController"/> into the shell: the consent sheet, the foreground flag, the result line,
/// and the "busy" source that defers a bridge import while a payment is in flight (POS-005 14.9/14.4).
/// </summary>
public sealed class SupportDiagHost : IDisposable
{
    readonly PosShell _shell;
    readonly DiagController _c;
    SupportDiagConsentView? _view;

    /// <param name="shell">The POS shell showing the sheet and the result line.</param>
    public SupportDiagHost(PosShell shell)
    {
        _shell = shell;
        _c = shell.Session.Diag.Controller;
        // Busy may be asked from another thread, so the checkout is read on the UI thread and
        // Invoke waits for it. No checkout counts as not paying.
        shell.Session.Diag.Busy = () => shell.Dispatcher.CheckAccess() ? shell.Checkout?.IsPaying == true
            : shell.Dispatcher.Invoke(() => shell.Checkout?.IsPaying == true);
        _c.Changed += OnChanged;
        _c.Result += OnResult;
        _c.SetForeground(true);
        // Picks up a prompt that was already pending before the handlers were attached.
        OnChanged();
    }

    /// <summary>
    /// Sync reads the controller's current prompt each time, so queuing several in a row settles on
    /// the latest state.
    /// </summary>
    void OnChanged() => _shell.Dispatcher.BeginInvoke(DispatcherPriority.Background, Sync);

    /// <summary>Reconcile the sheet with the controller's current prompt.</summary>
    void Sync()
    {
        var p = _c.Prompt;
        if (p is null)
        {
            if (_view is not null) _shell.Close(_view);
            _view = null;
            return;
        }
        // The same request still showing is updated in place. If it was closed some other way, it
        // is opened afresh below.
        if (_view is not null && _view.Prompt.Request.Id == p.Request.Id && _shell.IsOpen(_view)) { _view.Update(p); return; }
        if (_view is not null) _shell.Close(_view); // a replaced request
        _view = new SupportDiagConsentView(_c, p);
        _shell.Open(_view, "support-diag", SheetPlacement.Center, 480);
    }

    /// <summary>The write-back result to the tech, phrased in the operator's language; stays silent when there is nothing to say.</summary>
    void OnResult(DiagResult r) => _shell.Dispatcher.BeginInvoke(() =>
    {
        if (PosDiagTexts.Toast(r) is { } text) _shell.Session.ShowFlash(text);
    });

    /// <inheritdoc/>
    public void Dispose()
    {
        // Handlers are detached before the sheet closes so the controller stops reaching this
        // host.
        _c.Changed -= OnChanged;
        _c.Result -= OnResult;
        _c.SetForeground(false);
        if (_view is not null) _shell.Close(_view);
        _view = null;
    }
}
