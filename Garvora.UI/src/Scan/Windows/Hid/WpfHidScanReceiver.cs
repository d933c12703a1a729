using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Garvora.Scan.Hid;

namespace Garvora.Scan.Windows.Hid;

/// <summary>
/// Reads keyboard-wedge scanners from a WPF element: the characters typed anywhere inside it are
/// timed, and a fast burst ended by Enter or Tab (or, in <see cref="HidCaptureMode.Auto"/>, by a
/// pause while no text field has focus) is published to the <see cref="ScanHub"/>. A burst typed
/// into a text field stays there and the hub learns the field (<see cref="ScanHub.ActiveInput"/>),
/// so the field's own Enter handling still runs.
/// </summary>
public sealed class WpfHidScanReceiver
{
    private readonly ScanHub _hub;
    private readonly DispatcherTimer _pause;

    public WpfHidScanReceiver(ScanHub hub, UIElement root)
    {
        _hub = hub;
        _pause = new DispatcherTimer(DispatcherPriority.Input, root.Dispatcher) { Interval = TimeSpan.FromMilliseconds(HidBurst.MaxGapMs * 2) };
        _pause.Tick += (_, _) => OnPause();
        root.AddHandler(UIElement.PreviewTextInputEvent, new TextCompositionEventHandler(OnText), true);
        root.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnKey), false);
    }

    /// <summary>Which bursts count as scans.</summary>
    public HidCaptureMode CaptureMode { get; set; } = HidCaptureMode.Auto;

    /// <summary>The burst being typed.</summary>
    public HidBurst Session { get; } = new();

    /// <summary>
    /// At an Enter that ends a scan burst, hands the scan to <paramref name="direct"/> instead of the
    /// hub; true when the burst was a scan (the Enter is then spent).
    /// </summary>
    public bool CompleteOnEnter(IHidDirectInput direct)
    {
        if (CaptureMode == HidCaptureMode.Off) return false;
        var scan = Session.Complete(Environment.TickCount64, ScanSource.Scanner, Keyboard.FocusedElement);
        _pause.Stop();
        if (scan is null) return false;
        direct.OnHidScan(scan);
        return true;
    }

    private void OnText(object sender, TextCompositionEventArgs e)
    {
        if (CaptureMode == HidCaptureMode.Off) return;
        foreach (var c in e.Text) Session.Add(c, Environment.TickCount64);
        if (Session.Count >= 2 && Keyboard.FocusedElement is TextBoxBase field) _hub.ActiveInput = field;
        _pause.Stop();
        if (CaptureMode == HidCaptureMode.Auto) _pause.Start();
    }

    private void OnKey(object sender, KeyEventArgs e)
    {
        if (CaptureMode == HidCaptureMode.Off || e.Key is not (Key.Enter or Key.Tab)) return;
        _pause.Stop();
        var target = Keyboard.FocusedElement;
        var scan = Session.Complete(Environment.TickCount64, ScanSource.Scanner, target);
        if (scan is null)
        {
            _hub.ActiveInput = null;
            return;
        }
        // A field keeps its own Enter (it acts on the scanned text); elsewhere the key is spent.
        var taken = _hub.Publish(scan);
        if (taken && target is not TextBoxBase) e.Handled = true;
        // Cleared once the field's own key handlers have run.
        ((DispatcherObject)sender).Dispatcher.BeginInvoke(() => _hub.ActiveInput = null, DispatcherPriority.Background);
    }

    private void OnPause()
    {
        _pause.Stop();
        if (Keyboard.FocusedElement is TextBoxBase) return;
        // The last key is at least the pause old by now, so the end is taken at the last key.
        var timing = Session.Timing();
        var scan = Session.Count >= HidBurst.MinLength && timing.MaxGapMs <= HidBurst.MaxGapMs
            ? new ScanEvent { Raw = Session.Text, Source = ScanSource.UnknownHid, Via = "hid", HidTiming = timing, Target = Keyboard.FocusedElement }
            : null;
        Session.Reset();
        if (scan is not null) _hub.Publish(scan);
    }
}
