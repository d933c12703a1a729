using System.Net.Http;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Garvora.Core.Resources;
using DravaTra.App.Ui;
using DravaTra.App.Ui.Resources;
using DravaTra.Data;
using Garvora.Platform;

namespace DravaTra.App.Screens;

/// <summary>Menu item photos over HTTP: a disk cache plus a decoded in-memory loader.</summary>
/// <remarks>The tile shows a monogram placeholder first; the photo swaps in when it is available.</remarks>
internal static class TakingPictures
{
    const int MaxDecoded = 400, DecodeWidth = 360;
    static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
    /// <summary>
    /// Disk must stay above Photos: static fields initialize in text order, and Photos binds Disk's
    /// members when it is created.
    /// </summary>
    static readonly MenuPhotoCache Disk = CreateDisk();
    const int WarmMax = 160;
    /// <summary>
    /// When Application.Current is null, the posted action is dropped and never run.
    /// </summary>
    static readonly MenuPhotoLoader<BitmapSource> Photos = new(Disk.Cached, url => Disk.GetAsync(url), Decode,
        urls => Disk.Prefetch(urls),
        action => Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Background, action),
        maxDecoded: MaxDecoded, warmMax: WarmMax, warmLanes: 2, parallel: DecodeParallel(),
        planDecode: Decode, probe: Probe, bytesOf: BytesOf, decodeWidth: DecodeWidth);
    static MenuPhotoBudgetBinding? _budget;
    static int _bindRequested;

    /// <summary>Wires the live resource budget to the loader once the resource profile is ready.
    /// MenuChanged is the only caller; only the first call registers, later calls return at once.</summary>
    static void BindBudget()
    {
        // Exchange makes this one-shot even when MenuChanged is called from several threads at
        // once.
        if (Interlocked.Exchange(ref _bindRequested, 1) == 1) return;
        PosResources.WhenReady(profile =>
        {
            // The ??= keeps one binding if the ready callback ever runs more than once.
            _budget ??= MenuPhotoBudgetBinding.Bind(profile, Photos.ApplyLimits, ParallelOverride());
        });
    }

    /// <summary>The loader's RAM accounting, for the cache readout.</summary>
    public static MenuPhotoUsage Usage() => Photos.Usage();

    /// <summary>Decode lanes: the DRAVATRA_PHOTO_DECODE_PARALLEL override when it is legal (1 to 16), else the
    /// loader's default.</summary>
    internal static int DecodeParallel() =>
        ParallelOverride() ?? MenuPhotoLoader<BitmapSource>.DefaultParallel;

    /// <summary>Env-override decode lanes, or null meaning "no override".</summary>
    static int? ParallelOverride() =>
        int.TryParse(Environment.GetEnvironmentVariable("DRAVATRA_PHOTO_DECODE_PARALLEL"), out var p)
        && p is >= 1 and <= 16
            ? p
            : (int?)null;

    static MenuPhotoCache CreateDisk()
    {
        var cache = new MenuPhotoCache(
            () => Path.Combine(WindowsAppPaths.For("Pos").Root, "cache", "menu-photos"),
            MenuPhotoCache.Http(Http),
            maxBytesProvider: () => PosResources.Profile?.Current);
        // A changed disk file evicts its decoded frame so a stale bitmap is not served. Photos is
        // read only when the event fires.
        cache.Changed += url => Photos.Invalidate(url);
        return cache;
    }

    /// <summary>Forwards a fresh catalog snapshot to the one shared cache, binding the live budget on first
    /// call.</summary>
    public static void MenuChanged(IReadOnlyList<string> urls, Action<int>? onDisk = null)
    {
        BindBudget();
        Photos.MenuChanged(urls, onDisk);
    }

    /// <summary>Opens a fresh visible-demand window so an old screen cannot outlive its navigation owner.</summary>
    public static void BeginScreen() => Photos.BeginScreen();

    /// <summary>Resolved local path when the URL is already on disk, or null.</summary>
    public static string? CachedFile(string url) => Disk.Cached(url);

    /// <summary>Live-visible decoded-frame pins.</summary>
    public static int RamShown => Photos.RamShown;

    /// <summary>Live deferred catalog frames.</summary>
    public static int DeferredShown => Photos.DeferredShown;

    /// <summary>Tile frame with initial-monogram fallback; the photo swaps in async when it loads.</summary>
    public static FrameworkElement Frame(string? url, double? width, double height, string monogram, uint placeholderArgb,
        double corner = 0, TileFrameLook? look = null, bool screenBound = false)
    {
        // Clipping stops a UniformToFill photo larger than the frame from spilling past its edges.
        var border = new Border { Height = height, ClipToBounds = true,
            Background = Ux.Argb(placeholderArgb, PlaceholderTint) };
        // A look corner wins over the corner argument and is inset by 4, clamped at 0: 12 gives 8,
        // and 3 gives 0.
        if (look?.Corner is double rad)
            border.CornerRadius = new CornerRadius(Math.Max(0, rad - 4));
        else if (corner > 0)
            border.CornerRadius = new CornerRadius(corner);
        else
            // No explicit/look corner: inherit the simple app radius like the other cards, not a square tile.
            border.SetResourceReference(Border.CornerRadiusProperty, "Pos.RadiusMd");
        if (width is double w) border.Width = w;
        // The monogram is 36% of the smaller side, with a missing width treated as height: 100×80
        // gives 28.8.
        var mono = new TextBlock { Text = monogram, FontSize = Math.Min(height, width ?? height) * 0.36,
            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        // Bound, not inline: a sized class restyle must reach the monogram too.
        mono.SetResourceReference(TextBlock.FontWeightProperty, "Pos.Weight.Bold");
        mono.SetResourceReference(TextBlock.FontFamilyProperty, "Pos.Font.Ui");
        // The letter uses the full placeholder colour, while the background gets it at the 0.22
        // tint.
        mono.Foreground = Ux.Argb(placeholderArgb);

        // The look settings must come after the defaults above, because they overwrite the
        // background and foreground.
        if (look != null && look.Neutral) border.SetResourceReference(Border.BackgroundProperty, "Pos.BgSurfaceAlt");
        else if (look?.Background is uint mb) border.Background = Ux.Argb(mb);
        if (look != null) mono.Foreground = Ux.Argb(look.Foreground);
        // Picture reads this tag, so it must be set before the first Picture call below.
        if (look != null && look.Contain) border.Tag = ContainTag;
        border.Child = mono;

        // With no usable absolute URL, the tile stays a placeholder with no demand or probe
        // registration.
        if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out _)) return border;
        // A memory hit paints at once and reports immediate visibility without registering with
        // the probe.
        if (Photos.TryGet(url, out var picCached)) { border.Child = Picture(picCached, border, url);
            if (screenBound) PosStartupProbe.VisibleImmediate();
            return border; }
        // Only screen-owned tiles register with the startup probe; the registration is released when the
        // tile leaves before its photo shows.
        int probe = screenBound ? PosStartupProbe.VisibleRegister(() => border.IsLoaded) : -1;
        // One demand per tile: a recycled tile can release it or start again without touching other
        // tiles' demand on the shared loader.
        MenuPhotoLoader<BitmapSource>.Demand? demand = null;
        // Set only when unload cancelled an in-flight demand, so Loaded restarts only those tiles.
        bool again = false;
        void Restart()
        {
            if (Photos.TryGet(url, out var ram)) { border.Child = Picture(ram, border, url);
                // Setting probe to -1 marks the registration as finished, so unload does not
                // release it again.
                PosStartupProbe.VisibleShown(probe); probe = -1; return; }
            // Clearing demand on arrival stops a later unload from cancelling a request that
            // already finished.
            demand = Photos.Request(url, bmp => { demand = null; Show(border, bmp, url);
                PosStartupProbe.VisibleShown(probe); probe = -1; }, screenBound);
        }
        Restart();
        border.Unloaded += (_, _) =>
        {
            // Recycled while empty/in-flight: release a registration that never reached a shown photo.
            if (probe >= 0 && border.Child is not Image) { PosStartupProbe.VisibleLeft(probe); probe = -1; }
            if (demand == null) return;
            demand.Cancel();
            demand = null;
            again = true;
        };
        // A tile whose demand was cancelled on unload restarts when it loads again, memory first.
        border.Loaded += (_, _) => { if (!again) return; again = false; if (border.Child is not Image) Restart(); };
        return border;
    }

    /// <summary>Live photo <see cref="Image"/>s, counted on load/unload.</summary>
    public static int LiveImages { get; private set; }

    /// <summary>The photo image: fitted inside when the frame is tagged as contain, else filling the frame.</summary>
    static Image Picture(BitmapSource bmp, Border frame, string url) => new Image()
    {
        Source = bmp, Stretch = frame.Tag == ContainTag ? Stretch.Uniform : Stretch.UniformToFill,
    }.With(i =>
    {
        // Each successful Pin is matched by exactly one Unpin through the pinned flag. A failed
        // pin is retried on Loaded.
        bool pinned = Photos.Pin(url);
        i.Loaded += (_, _) => { LiveImages++; if (!pinned) pinned = Photos.Pin(url); };
        i.Unloaded += (_, _) => { LiveImages--; if (pinned) { pinned = false; Photos.Unpin(url); } };
        // A pinned frame that has not reached Loaded by background priority is unpinned.
        if (pinned) i.Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
            { if (pinned && !i.IsLoaded) { pinned = false; Photos.Unpin(url); } });
    });

    /// <summary>Shown straight away if the tile is already loaded, else attached when it first loads
    /// (a background fetch must not paint into an invisible tile).</summary>
    static void Show(Border border, BitmapSource bmp, string url)
    {
        if (border.IsLoaded)
        {
            border.Child = Picture(bmp, border, url);
            return;
        }
        void Reveal(object sender, RoutedEventArgs args)
        {
            // The handler detaches itself so later reloads do not build the image again.
            border.Loaded -= Reveal;
            border.Child = Picture(bmp, border, url);
        }

        border.Loaded += Reveal;
    }

    internal const double PlaceholderTint = 0.22;
    const string ContainTag = "pos-photo-contain";

    static BitmapSource? Decode(string path) =>
        // Default-width decode with no known source size.
        Decode(path, PhotoDecodePlanner.Plan(null, null, DecodeWidth, long.MaxValue));

    /// <summary>Bounded decode to <paramref name="plan"/>, frozen cross-thread snapshot.</summary>
    static BitmapSource? Decode(string path, PhotoDecodePlan plan)
    {
        try
        {
            // This sharing mode lets the cache rewrite or delete the file while it is being read.
            using var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            var src = new BitmapImage();
            src.BeginInit();
            // OnLoad reads all pixels inside EndInit, which is needed because the using statement
            // closes the stream on return.
            src.CacheOption = BitmapCacheOption.OnLoad;
            src.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            // The width is kept at 1 or more, because 0 would mean decode at full source width.
            src.DecodePixelWidth = Math.Max(1, plan.Width);
            // Height only when the source size is known.
            if (plan.Known && plan.Height > 0)
                src.DecodePixelHeight = plan.Height;
            src.StreamSource = file;
            src.EndInit();
            // Freezing lets the bitmap be used on threads other than the one that decoded it.
            src.Freeze();
            return src;
        }
        catch (Exception ex) when (ex is IOException or NotSupportedException or UnauthorizedAccessException
                                   or ArgumentException or InvalidOperationException or COMException
                                   or FileFormatException)
        {
            // Truncated/corrupt disk bytes or an unreadable image.
            return null;
        }
    }

    /// <summary>Size probe: the shared header parser, else the first frame of a delay-created decoder.</summary>
    static (int W, int H)? Probe(string path)
    {
        try
        {
            using var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            if (PhotoHeader.TryRead(file) is { } header) return header;
            // Rewinds because the header parse moved the stream position.
            file.Position = 0;
            // DelayCreation with no caching reads the size without decoding pixels.
            var decoder = BitmapDecoder.Create(file, BitmapCreateOptions.DelayCreation | BitmapCreateOptions.IgnoreColorProfile,
                BitmapCacheOption.None);
            var frame = decoder.Frames.Count > 0 ? decoder.Frames[0] : null;
            // A missing frame or a zero dimension counts as unknown size.
            return frame is null || frame.PixelWidth <= 0 || frame.PixelHeight <= 0
                ? null : (frame.PixelWidth, frame.PixelHeight);
        }
        catch (Exception ex) when (ex is IOException or NotSupportedException or UnauthorizedAccessException
                                   or ArgumentException or InvalidOperationException or COMException
                                   or FileFormatException) { return null; }
    }

    /// <summary>
    /// Row bytes round up to whole bytes, and long avoids overflow. At 360 px and 32 bpp a row is
    /// 1440 bytes, so 240 rows give 345,600 bytes.
    /// </summary>
    static long BytesOf(BitmapSource bmp) =>
        ((long)bmp.PixelWidth * Math.Max(1, bmp.Format.BitsPerPixel) + 7) / 8 * bmp.PixelHeight;
}
