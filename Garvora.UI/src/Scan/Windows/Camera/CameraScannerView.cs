/*
 * Shows a live camera feed and reads barcodes or QR codes from it, publishing new codes to a scan
 * hub. Loading calls StartAsync, which opens a colour camera exclusively and attaches OnFrame to a
 * BGRA frame reader; unloading, or StopAsync, detaches and disposes both. OnFrame runs off the UI
 * thread. It copies each frame into a byte array and queues Show to paint it. At throttled
 * intervals it also runs Decode on that array and queues Found with any text. Found drops quick
 * repeats before publishing, and the camera picked is kept in a static map keyed by DeviceId.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using ZXing;
using ZXing.Common;

namespace Garvora.Scan.Windows.Camera;

/// <summary>
/// A live camera preview that reads barcodes (or QR codes) from the frames and publishes each code
/// to the <see cref="Hub"/>. The camera starts when the view is shown and is released by
/// <see cref="StopAsync"/> or when the view leaves the window. With several cameras a picker shows;
/// the camera picked is remembered per till (<see cref="DeviceId"/>) while the app runs.
/// </summary>
public sealed class CameraScannerView : ContentControl
{
    /// <summary>
    /// DecodeEveryMs throttles decoding: at 30 frames a second (about 33 ms apart), roughly every
    /// fifth frame is decoded. RepeatMs is the window in which Found ignores the same text again.
    /// </summary>
    private const int DecodeEveryMs = 150, RepeatMs = 2000;
    /// <summary>
    /// Static, so a pick outlives this view instance for the whole process; it maps a DeviceId to a
    /// frame source group id.
    /// </summary>
    private static readonly Dictionary<string, string> PickedCamera = [];

    private readonly Image _preview = new() { Stretch = Stretch.Uniform };
    private readonly TextBlock _status = new() { TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
    private readonly ComboBox _cameras = new() { Margin = new Thickness(0, 0, 8, 6), MinWidth = 160 };
    private readonly ComboBox _modes = new() { Margin = new Thickness(0, 0, 0, 6), MinWidth = 120 };
    private MediaCapture? _capture;
    private MediaFrameReader? _reader;
    private WriteableBitmap? _frame;
    private long _lastDecode;
    private (string Text, long At)? _lastCode;
    /// <summary>
    /// A 0/1 flag claimed with Interlocked.Exchange, so only one decode runs at a time even if
    /// frame events overlap.
    /// </summary>
    private int _decoding;
    private CameraScanMode _mode = CameraScanMode.Barcode;

    public CameraScannerView()
    {
        _status.SetResourceReference(TextBlock.ForegroundProperty, "Pos.TextMuted");
        var stage = new Grid { ClipToBounds = true };
        stage.SetResourceReference(Panel.BackgroundProperty, "Pos.BgSurfaceAlt");
        stage.Children.Add(_preview);
        stage.Children.Add(_status);
        foreach (var mode in Enum.GetValues<CameraScanMode>()) _modes.Items.Add(mode);
        _modes.SelectedItem = _mode;
        _modes.SelectionChanged += (_, _) => { if (_modes.SelectedItem is CameraScanMode m) Mode = m; };
        _cameras.SelectionChanged += async (_, _) =>
        {
            // FillCameras runs inside StartAsync before _capture is assigned, so the selection it
            // sets there returns here without restarting.
            if (_cameras.SelectedItem is not ComboBoxItem { Tag: string id } || _capture is null) return;
            if (DeviceId is not null) PickedCamera[DeviceId] = id;
            await StopAsync();
            await StartAsync();
        };
        var bar = new WrapPanel();
        bar.Children.Add(_cameras);
        bar.Children.Add(_modes);
        var root = new DockPanel();
        DockPanel.SetDock(bar, Dock.Top);
        root.Children.Add(bar);
        root.Children.Add(stage);
        Content = root;
        AutomationProperties.SetAutomationId(this, "camera-scanner");
        Loaded += async (_, _) => await StartAsync();
        Unloaded += async (_, _) => await StopAsync();
    }

    /// <summary>Where the codes read go.</summary>
    public ScanHub? Hub { get; set; }

    /// <summary>The till this view scans on; the camera picked is remembered under it.</summary>
    public string? DeviceId { get; set; }

    /// <summary>Whether the barcode / QR picker shows.</summary>
    public bool ShowModePicker
    {
        get => _modes.Visibility == Visibility.Visible;
        set => _modes.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>What the frames are searched for.</summary>
    public CameraScanMode Mode
    {
        get => _mode;
        set
        {
            _mode = value;
            _modes.SelectedItem = value;
        }
    }

    /// <summary>Stops reading and releases the camera; the view can start again when shown.</summary>
    public async Task StopAsync()
    {
        // The fields are cleared before any await, so a second StopAsync arriving meanwhile finds
        // nothing left to release.
        var reader = _reader;
        var capture = _capture;
        _reader = null;
        _capture = null;
        if (reader is not null)
        {
            reader.FrameArrived -= OnFrame;
            try { await reader.StopAsync(); }
            catch (Exception e) when (e is COMException or InvalidOperationException) { }
            reader.Dispose();
        }
        capture?.Dispose();
    }

    private async Task StartAsync()
    {
        // Loaded can fire more than once, and a camera pick can arrive after unloading; both cases
        // return here.
        if (_capture is not null || !IsLoaded) return;
        try
        {
            // Only groups with a colour source count, which lets the lookup of a colour source
            // after initialising rely on finding one.
            var groups = (await MediaFrameSourceGroup.FindAllAsync())
                .Where(g => g.SourceInfos.Any(s => s.SourceKind == MediaFrameSourceKind.Color)).ToList();
            if (groups.Count == 0)
            {
                _status.Text = "📷 ✕";
                return;
            }
            // A remembered group is used only if it is still present; otherwise the first group is
            // used.
            var wanted = DeviceId is not null && PickedCamera.TryGetValue(DeviceId, out var id) ? id : null;
            var group = groups.FirstOrDefault(g => g.Id == wanted) ?? groups[0];
            FillCameras(groups, group.Id);
            var capture = new MediaCapture();
            // The CPU memory preference makes frames arrive as SoftwareBitmap, which OnFrame
            // reads.
            await capture.InitializeAsync(new MediaCaptureInitializationSettings
            {
                SourceGroup = group,
                SharingMode = MediaCaptureSharingMode.ExclusiveControl,
                MemoryPreference = MediaCaptureMemoryPreference.Cpu,
                StreamingCaptureMode = StreamingCaptureMode.Video,
            });
            var source = capture.FrameSources.Values.First(s => s.Info.SourceKind == MediaFrameSourceKind.Color);
            var reader = await capture.CreateFrameReaderAsync(source, MediaEncodingSubtypes.Bgra8);
            reader.FrameArrived += OnFrame;
            // The fields are set before the reader starts, so a failure in StartAsync reaches the
            // catch, whose StopAsync disposes them.
            _capture = capture;
            _reader = reader;
            _status.Text = "";
            await reader.StartAsync();
        }
        catch (Exception e) when (e is COMException or UnauthorizedAccessException or InvalidOperationException)
        {
            _status.Text = "📷 " + e.Message;
            await StopAsync();
        }
    }

    private void FillCameras(IReadOnlyList<MediaFrameSourceGroup> groups, string selected)
    {
        _cameras.Items.Clear();
        foreach (var g in groups) _cameras.Items.Add(new ComboBoxItem { Content = g.DisplayName, Tag = g.Id, IsSelected = g.Id == selected });
        _cameras.Visibility = groups.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
    }

    // Runs on a capture thread: copies the frame out, shows it, and decodes at most every 150 ms.
    private void OnFrame(MediaFrameReader sender, MediaFrameArrivedEventArgs args)
    {
        using var frame = sender.TryAcquireLatestFrame();
        using var original = frame?.VideoMediaFrame?.SoftwareBitmap;
        if (original is null) return;
        // Either branch yields a bitmap this method owns in BGRA8 at 4 bytes per pixel, which
        // matches the buffer size below, the Bgra32 preview and the BGRA32 luminance source.
        using var bitmap = original.BitmapPixelFormat == BitmapPixelFormat.Bgra8 && original.BitmapAlphaMode == BitmapAlphaMode.Premultiplied
            ? SoftwareBitmap.Copy(original)
            : SoftwareBitmap.Convert(original, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
        int width = bitmap.PixelWidth, height = bitmap.PixelHeight;
        // A 640×480 frame needs 1,228,800 bytes. A fresh array is made for each frame because it
        // is handed to both the dispatcher and the decoder.
        var pixels = new byte[width * height * 4];
        bitmap.CopyToBuffer(pixels.AsBuffer());
        Dispatcher.BeginInvoke(() => Show(pixels, width, height));
        var now = Environment.TickCount64;
        // With the last decode at 1000 ms, a frame at 1120 is skipped and one at 1150 is decoded,
        // unless a decode is still running.
        if (now - _lastDecode < DecodeEveryMs || Interlocked.Exchange(ref _decoding, 1) == 1) return;
        _lastDecode = now;
        try
        {
            if (Decode(pixels, width, height, _mode) is { } text) Dispatcher.BeginInvoke(() => Found(text));
        }
        finally
        {
            // The flag is released even when Decode throws.
            Volatile.Write(ref _decoding, 0);
        }
    }

    private void Show(byte[] pixels, int width, int height)
    {
        // The bitmap is rebuilt only when the frame size changes; otherwise pixels go into the
        // same one and the preview's Source stays put.
        if (_frame is null || _frame.PixelWidth != width || _frame.PixelHeight != height)
        {
            _frame = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
            _preview.Source = _frame;
        }
        _frame.WritePixels(new Int32Rect(0, 0, width, height), pixels, width * 4, 0);
    }

    private void Found(string text)
    {
        var now = Environment.TickCount64;
        // _lastCode changes only on a publish: with a code published at 1000, the same text at
        // 2500 is ignored and at 3000 is published again.
        if (_lastCode is { } last && last.Text == text && now - last.At < RepeatMs) return;
        _lastCode = (text, now);
        Hub?.Publish(new ScanEvent { Raw = text, Source = ScanSource.Camera, Via = "camera" });
    }

    private static string? Decode(byte[] pixels, int width, int height, CameraScanMode mode)
    {
        // A new reader is built per call, so decodes share no reader state. QR mode looks only for
        // QR codes; the other mode covers linear formats plus Data Matrix.
        var reader = new BarcodeReaderGeneric
        {
            AutoRotate = true,
            Options = new DecodingOptions
            {
                PossibleFormats = mode == CameraScanMode.QrCode
                    ? [BarcodeFormat.QR_CODE]
                    : [BarcodeFormat.EAN_13, BarcodeFormat.EAN_8, BarcodeFormat.UPC_A, BarcodeFormat.UPC_E, BarcodeFormat.CODE_128,
                        BarcodeFormat.CODE_39, BarcodeFormat.ITF, BarcodeFormat.DATA_MATRIX],
            },
        };
        var source = new RGBLuminanceSource(pixels, width, height, RGBLuminanceSource.BitmapFormat.BGRA32);
        // A result with empty text counts as no code.
        return reader.Decode(source)?.Text is { Length: > 0 } text ? text : null;
    }
}
