/*
 * Batch scan sheet that funnels codes from three sources into HandleAsync: scans from the shell's
 * scan hub (taken through a claim), the camera view bound to that same hub, and the manual text
 * box. HandleAsync awaits the onScan callback, plays a tone for the returned feedback and puts a
 * line at the top of the log. On load the sheet takes one claim and listens for window activation
 * to recheck camera permission. OnClosed releases the claim and stops the camera. The camera area
 * is rebuilt only when the permission answer changes.
 */
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using Garvora.Core.Support;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Scan;
using Garvora.Scan;
using Garvora.Scan.Windows.Camera;

namespace DravaTra.App.Screens;

/// <summary>
/// Батч-сканер: сканируй штрихкоды подряд — каждый добавляется в чек, лог растёт сверху.
/// Пока лист открыт, он держит claim шины сканов. Ввод: камера, сканеры шины и ручной код.
/// </summary>
public sealed class ScanView : UserControl, IPosSheet
{
    /// <summary>
    /// Windows settings URI for camera privacy, opened through the shell by OpenCameraSettings.
    /// </summary>
    private const string WebcamSettings = "ms-settings:privacy-webcam";

    private readonly PosShell _shell;
    private readonly System.Func<string, Task<ScanFeedback>> _onScan;
    /// <summary>
    /// The tone player gets PlayWav as its output and hands it WAV bytes for each tone.
    /// </summary>
    private readonly ScanTonePlayer _tones = new(PlayWav);
    private readonly ContentControl _cameraHost = new() { IsTabStop = false, Focusable = false };
    private readonly StackPanel _log = new();
    private readonly TextBlock _empty;
    private readonly TextBox _manual;
    private CameraScannerView? _camera;
    /// <summary>
    /// Held while the sheet is open; disposing it releases the hub's scans.
    /// </summary>
    private IDisposable? _claim;
    /// <summary>
    /// Null means permission was never checked, so the first RenderCamera always builds the camera
    /// area.
    /// </summary>
    private bool? _cameraDenied;

    public ScanView(PosShell shell, System.Func<string, Task<ScanFeedback>> onScan)
    {
        _shell = shell;
        _onScan = onScan;
        _manual = Ux.Input(null, PosAppStrings.WinScanManual);
        var add = Ux.Button(PosAppStrings.WinScanAdd, null, SubmitManual);
        add.Margin = new System.Windows.Thickness(8, 0, 0, 0);
        var manualRow = new System.Windows.Controls.DockPanel { Margin = new System.Windows.Thickness(0, 8, 0, 0) };
        System.Windows.Controls.DockPanel.SetDock(add, System.Windows.Controls.Dock.Right);
        manualRow.Children.Add(add);
        manualRow.Children.Add(_manual);
        var hint = Ux.Caption(PosAppStrings.WinScanHidHint);
        hint.Margin = new System.Windows.Thickness(0, 8, 0, 0);
        _empty = Ux.Muted(PosAppStrings.PosScanNothingYet);
        _empty.Margin = new System.Windows.Thickness(0, 12, 0, 12);
        _log.Children.Add(_empty);
        var body = Ux.Column(0,
            _cameraHost,
            hint,
            Ux.Labeled(PosAppStrings.WinScanManual, manualRow),
            Ux.Divider(),
            new System.Windows.Controls.ScrollViewer
            {
                Content = _log,
                MaxHeight = 200,
                VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
            });

        var done = Ux.Button(PosAppStrings.PosScanDone, Ux.Id("scan-done"), Close, ButtonKind.Primary);
        Content = PosSheet.Frame(
            "⌁ " + PosAppStrings.PosScanTitle,
            body,
            Close,
            footer: PosSheet.Actions(done),
            closeId: Ux.Id("scan-close"),
            grip: true,
            anchored: true);

        // The ??= keeps a single claim if Loaded fires again. BeginInvoke runs the handler on the
        // dispatcher that owns the log and text box.
        Loaded += (_, _) =>
        {
            // пока лист открыт — сканы шины идут сюда
            _claim ??= shell.Scans.Claim(e => _ = Dispatcher.BeginInvoke(() => HandleAsync(PosScanInput.CodeOf(e))));
            shell.Window.Activated += OnActivated;
            RenderCamera();
        };
        // Pairs with the Activated subscription in Loaded; the claim itself is released only in
        // OnClosed.
        Unloaded += (_, _) => shell.Window.Activated -= OnActivated;
    }

    /// <summary>Enter: есть ручной код — добавить его, иначе закрыть лист.</summary>
    public bool OnEnter()
    {
        // Whitespace-only text closes the sheet, matching the trim check in SubmitManual.
        if (_manual.Text.Trim().Length > 0) SubmitManual();
        else Close();
        return true;
    }

    public void OnClosed()
    {
        _claim?.Dispose();
        // Clearing the field lets a later Loaded take a new claim through ??=.
        _claim = null;
        _camera?.StopAsync();
    }

    private void Close() => _shell.Close(this);

    private void OnActivated(object? sender, System.EventArgs e) => RenderCamera();

    /// <summary>
    /// Камера перерисовывается только при <em>смене</em> ответа «доступ к камере запрещён»:
    /// иначе каждый приход фокуса окна пересоздавал бы её.
    /// </summary>
    private void RenderCamera()
    {
        var denied = CameraDenied();
        // Example: the first call builds because the field is null. Later activations that return
        // false again exit here. After permission is granted in Settings and the window is
        // activated, true changes to false and the camera is created.
        if (_cameraDenied is { } was && was == denied) return;
        _cameraDenied = denied;
        // The old camera is stopped before it is replaced or the permission message is shown.
        _camera?.StopAsync();
        _camera = null;
        if (denied)
        {
            var msg = Ux.Text(PosAppStrings.PosScanCameraPermNeeded, "Garvora.Text.Body");
            msg.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            msg.TextAlignment = System.Windows.TextAlignment.Center;
            var open = Ux.Button(PosAppStrings.PosScanGrantPermission, Ux.Id("scan-grant-camera"), OpenCameraSettings, ButtonKind.Primary);
            open.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            open.Margin = new System.Windows.Thickness(0, 12, 0, 0);
            var block = Ux.Column(0, msg, open);
            block.Margin = new System.Windows.Thickness(0, 32, 0, 32);
            _cameraHost.Content = block;
            return;
        }

        // The camera gets the same hub the sheet claims, a fixed barcode mode and no mode picker.
        _camera = new CameraScannerView
        {
            Hub = _shell.Scans,
            DeviceId = _shell.Session.DeviceId,
            ShowModePicker = false,
            Mode = CameraScanMode.Barcode,
            Height = 280,
        };
        var camHint = Ux.Caption(PosAppStrings.PosScanHint);
        camHint.Margin = new System.Windows.Thickness(0, 8, 0, 0);
        _cameraHost.Content = Ux.Column(0, _camera, camHint);
    }

    /// <summary>
    /// Статус доступа к камере спрашивается без диалога: запрещён системой или пользователем.
    /// </summary>
    private static bool CameraDenied()
    {
        try
        {
            // Only the two denied statuses count as denied; any other status builds the camera.
            var status = Windows.Security.Authorization.AppCapabilityAccess.AppCapability.Create("webcam").CheckAccess();
            return status == Windows.Security.Authorization.AppCapabilityAccess.AppCapabilityAccessStatus.DeniedBySystem || status == Windows.Security.Authorization.AppCapabilityAccess.AppCapabilityAccessStatus.DeniedByUser;
        }
        catch (System.Exception)
        {
            // проверка недоступна — не считаем доступ запрещённым
            return false;
        }
    }

    private void OpenCameraSettings()
    {
        try
        {
            // UseShellExecute hands the URI to the shell; disposing releases the Process handle
            // without waiting.
            using var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(WebcamSettings)
            {
                UseShellExecute = true,
            });
        }
        catch (System.Exception ex)
        {
            // A failure is only logged, and the sheet stays as it is.
            _shell.Session.Log.Warn("scan", "параметры камеры", ex);
        }
    }

    private void SubmitManual()
    {
        var raw = _manual.Text;
        // Trimming is only for the emptiness test; the raw text goes to CodeOfManual.
        if (raw.Trim().Length == 0) return;
        // The box is cleared and refocused before the result arrives, so the next code can be
        // typed at once.
        _manual.Clear();
        _ = HandleAsync(PosScanInput.CodeOfManual(raw));
        _manual.Focus();
    }

    private async Task HandleAsync(string code)
    {
        // Normalizing can yield an empty code, which produces no tone and no log line.
        if (code.Length == 0) return; // пустой код не обрабатываем
        ScanFeedback feedback;
        try
        {
            feedback = await _onScan(code);
        }
        catch (System.Exception ex) when (ex is not System.OperationCanceledException)
        {
            _shell.Session.Log.Error("scan", "скан в чек", ex);
            feedback = new ScanFeedback(PosAppStrings.PosSaveError, ScanTone.Fault, Added: false);
        }
        _tones.Play(feedback.Tone);
        // The placeholder is dropped once the first result arrives.
        _log.Children.Remove(_empty);
        // Fault lines get an explicit text color.
        var block = feedback.Tone == ScanTone.Fault
            ? Ux.Text(feedback.Text, "Garvora.Text.Body", Ux.Rgb(0xB91C1C, 1))
            : Ux.Text(feedback.Text, "Garvora.Text.Body");
        block.Margin = new System.Windows.Thickness(0, 6, 0, 6);
        // Inserting at index 0 keeps the newest result on top.
        _log.Children.Insert(0, block);
    }

    private static void PlayWav(byte[] wav)
    {
        // The WAV bytes are wrapped in a memory stream for SoundPlayer.
        using var player = new SoundPlayer(new MemoryStream(wav));
        player.Play();
    }
}
