/*
 * Reads image dimensions from stream headers and plans decode sizes and memory limits for menu
 * photos. PhotoHeader.TryRead checks the first 32 bytes for WebP, PNG, GIF, BMP or JPEG and
 * returns width and height, or null. PhotoDecodePlanner.Plan turns those dimensions, or their
 * absence, plus a target width and pixel cap into decode width, height and byte estimate.
 * MenuPhotoLimits converts a resource budget into caps, and MenuPhotoBudgetBinding sends fresh
 * limits to a callback at Bind and on each profile change until disposed.
 */
using System;
using System.IO;
using System.Threading;

namespace DravaTra.App.Ui.Resources;

/// <summary>Pure menu-photo decode planning and format header reads.</summary>
public static class PhotoDecodePlanner
{
    public const int BytesPerPixel = 4;
    /// <summary>
    /// The cap is three squares of the decode width, computed in long; decodeWidth 400 gives
    /// 480,000 pixels.
    /// </summary>
    public static long MenuPixelCap(int decodeWidth) => (long)decodeWidth * decodeWidth * 3;

    public static PhotoDecodePlan Plan(int? sourceWidth, int? sourceHeight, int decodeWidth, long maxPixels)
    {
        decodeWidth = Math.Max(1, decodeWidth);
        maxPixels = Math.Max(1, maxPixels);
        // With unknown or non-positive dimensions, a square side bounded by decodeWidth and the
        // root of the cap is used, with height 0 and flag false; 400 and 480,000 give side 400 and
        // 640,000 bytes.
        if (sourceWidth is not > 0 || sourceHeight is not > 0)
        {
            var side = (int)Math.Min(decodeWidth, Math.Max(1, (long)Math.Sqrt(maxPixels)));
            return new(side, 0, (long)side * BytesPerPixel * side, false);
        }

        var sw = sourceWidth.Value;
        var sh = sourceHeight.Value;
        // Width is never upscaled and height keeps the aspect ratio, rounded to nearest: 1000x750
        // at width 400 gives 400x300.
        long w = Math.Min(decodeWidth, sw);
        long h = Math.Max(1, (sh * w + sw / 2) / sw);
        if (w * h > maxPixels)
        {
            // Both sides shrink by the root of the overshoot and are floored, then the loop trims
            // the longer side until the product fits or 1x1 remains; 400x2000 against 480,000
            // becomes 309x1549.
            var scale = Math.Sqrt(maxPixels / (double)(w * h));
            w = Math.Max(1, (long)Math.Floor(w * scale));
            h = Math.Max(1, (long)Math.Floor(h * scale));
            while (w * h > maxPixels)
            {
                if (h >= w && h > 1) h--;
                else if (w > 1) w--;
                else break;
            }
        }
        return new((int)w, (int)h, w * BytesPerPixel * h, true);
    }
}

public static class PhotoHeader
{
    /// <summary>
    /// A JPEG whose frame header lies beyond this many bytes yields null.
    /// </summary>
    private const int MaxScan = 256 * 1024;
    /// <summary>
    /// Reads from the current stream position without rewinding, so callers must reset the stream
    /// before decoding. Read failures and disposed or unreadable streams give null rather than
    /// throwing.
    /// </summary>
    public static (int Width, int Height)? TryRead(Stream s)
    {
        try
        {
            var head = new byte[32];
            int n = ReadFull(s, head, 0, head.Length);
            // Ten bytes covers the GIF check, the shortest one here.
            if (n < 10) return null;
            if (n >= 30 && Ascii(head, 0, "RIFF") && Ascii(head, 8, "WEBP"))
            {
                // The VP8 form stores 14-bit sizes after its start code, VP8L packs width-1 and
                // height-1 into bytes 21 to 24, and VP8X stores 24-bit width-1 and height-1.
                if (Ascii(head, 12, "VP8 ") && head[23] == 0x9D && head[24] == 0x01 && head[25] == 0x2A)
                    return Ok(LE16(head, 26) & 0x3FFF, LE16(head, 28) & 0x3FFF);
                if (Ascii(head, 12, "VP8L") && head[20] == 0x2F)
                {
                    int b0 = head[21], b1 = head[22], b2 = head[23], b3 = head[24];
                    return Ok(1 + (b0 | ((b1 & 0x3F) << 8)), 1 + ((b1 >> 6) | (b2 << 2) | ((b3 & 0x0F) << 10)));
                }
                if (Ascii(head, 12, "VP8X"))
                    return Ok(1 + (head[24] | (head[25] << 8) | (head[26] << 16)), 1 + (head[27] | (head[28] << 8) | (head[29] << 16)));
                return null;
            }
            if (n >= 24 && head[0] == 137 && Ascii(head, 1, "PNG") && Ascii(head, 12, "IHDR"))
                return Ok(BE32(head, 16), BE32(head, 20));
            if (Ascii(head, 0, "GIF8")) return Ok(LE16(head, 6), LE16(head, 8));
            // Height is made positive because the header can store it negative.
            if (n >= 26 && head[0] == 'B' && head[1] == 'M') return Ok(LE32(head, 18), Math.Abs(LE32(head, 22)));
            // The bytes already read are passed on, since the stream cannot give them again.
            if (head[0] == 0xFF && head[1] == 0xD8) return Jpeg(s, head, n);
            return null;
        }
        catch (IOException) { return null; }
        catch (NotSupportedException) { return null; }
        catch (ObjectDisposedException) { return null; }
    }
    private static (int Width, int Height)? Jpeg(Stream s, byte[] head, int have)
    {
        var buf = new byte[MaxScan];
        Array.Copy(head, buf, have);
        int len = have + ReadFull(s, buf, have, buf.Length - have);
        int i = 2;
        // Ensures bytes up to i+8 exist before a frame header is read.
        while (i + 9 <= len)
        {
            if (buf[i] != 0xFF) { i++; continue; }
            byte m = buf[i + 1];
            if (m == 0xFF) { i++; continue; }
            // These markers have no length field, so only the two marker bytes are skipped.
            if ((m >= 0xD0 && m <= 0xD7) || m == 0xD8 || m == 0x01) { i += 2; continue; }
            if (m == 0xD9 || m == 0xDA) return null;
            int seg = (buf[i + 2] << 8) | buf[i + 3];
            if (seg < 2) return null;
            // Frame headers store height before width, hence the swapped order.
            if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                return Ok((buf[i + 7] << 8) | buf[i + 8], (buf[i + 5] << 8) | buf[i + 6]);
            // The segment length counts its own two bytes but not the marker.
            i += 2 + seg;
        }
        return null;
    }
    private static (int, int)? Ok(int w, int h) => w > 0 && h > 0 ? (w, h) : null;
    private static int ReadFull(Stream s, byte[] b, int off, int count)
    {
        int t = 0;
        // Read may return fewer bytes than asked, so this loops until count is met or the stream
        // ends.
        while (t < count) { int r = s.Read(b, off + t, count - t); if (r <= 0) break; t += r; }
        return t;
    }
    private static bool Ascii(byte[] b, int at, string s)
    {
        if (at + s.Length > b.Length) return false;
        for (int i = 0; i < s.Length; i++) if (b[at + i] != s[i]) return false;
        return true;
    }
    private static int LE16(byte[] b, int i) => b[i] | (b[i + 1] << 8);
    private static int LE32(byte[] b, int i) => b[i] | (b[i + 1] << 8) | (b[i + 2] << 16) | (b[i + 3] << 24);
    private static int BE32(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
}

public readonly record struct MenuPhotoUsage(long BudgetBytes, long ResidentBytes, long PinnedBytes, long InflightBytes, long WarmBudgetBytes, long MaxPixels, int Entries, int Parallel, long Revision, long WarmDenied, long OverCap, long MaxPlannedPixels, int QueuedWarm, string Source)
{
    public long UnpinnedBytes => ResidentBytes - PinnedBytes;
}

/// <summary>Policy for menu photos.</summary>
public sealed record MenuPhotoLimits(long DecodedBytes, long WarmBytes, long MaxPixels, int Parallel, bool Critical, long Revision, string Source)
{
    public static MenuPhotoLimits Legacy(int decodeWidth) => new(long.MaxValue, long.MaxValue, PhotoDecodePlanner.MenuPixelCap(decodeWidth), 0, false, 0, "legacy");
    public bool IsLegacy => Source == "legacy";
    /// <summary>
    /// Warm bytes are capped at the decoded budget, and a parallel override skips the
    /// minimum-of-one clamp.
    /// </summary>
    public static MenuPhotoLimits From(Garvora.Core.Resources.ResourceBudget b, int? parallelOverride = null)
        => new(Math.Max(0, b.MenuDecodedBytes), Math.Max(0, Math.Min(b.WarmDecodedBytes, b.MenuDecodedBytes)), Math.Max(1, b.MaxDecodedPixelsPerRequest), parallelOverride ?? Math.Max(1, b.DecodeParallel), b.PressureMode == Garvora.Core.Resources.MemoryPressure.Critical, b.Revision, "profile");
}

public sealed class MenuPhotoBudgetBinding : IDisposable
{
    private readonly Garvora.Core.Resources.IResourceProfile _profile; private readonly Action<MenuPhotoLimits> _apply; private readonly int? _parallelOverride; private int _disposed;
    private MenuPhotoBudgetBinding(Garvora.Core.Resources.IResourceProfile profile, Action<MenuPhotoLimits> apply, int? parallelOverride) { _profile = profile; _apply = apply; _parallelOverride = parallelOverride; }
    /// <summary>
    /// Subscribes before the first apply, so a change raised in between still reaches the callback.
    /// </summary>
    public static MenuPhotoBudgetBinding Bind(Garvora.Core.Resources.IResourceProfile profile, Action<MenuPhotoLimits> apply, int? parallelOverride = null)
    { var binding = new MenuPhotoBudgetBinding(profile, apply, parallelOverride); profile.Changed += binding.OnChanged; apply(MenuPhotoLimits.From(profile.Current, parallelOverride)); return binding; }
    private void OnChanged(object? sender, Garvora.Core.Resources.ResourceProfileChangedEventArgs e) { if (Volatile.Read(ref _disposed) == 0) _apply(MenuPhotoLimits.From(e.Current, _parallelOverride)); }
    /// <summary>
    /// Only the first Dispose unsubscribes, and OnChanged ignores events that arrive afterwards.
    /// </summary>
    public void Dispose() { if (Interlocked.Exchange(ref _disposed, 1) == 1) return; _profile.Changed -= OnChanged; }
}
