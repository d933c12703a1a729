namespace Garvora.RemoteSession.Frames
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Garvora.RemoteSession.Contract;
    using Garvora.RemoteSession.Host;
    using Garvora.RemoteSession.Platform;
    using SkiaSharp;

    /// <summary>Per-generation encoder state: the delta baseline, key-frame geometry and the
    /// current encoder generation, all under <c>_lock</c>. Only the dirty-rect planning and the
    /// baseline commit run inside the lock; the WebP tile encoding runs outside it.</summary>
    public sealed class FrameEncoder
    {
        private readonly object _lock = new();
        private long[] _prevHashes;
        private int _gen;

        /// <summary>Delivery size of the last encoded key frame. Reset by <see cref="Release"/>.</summary>
        public int FrameW { get; private set; }
        public int FrameH { get; private set; }

        /// <summary>Snapshot of the current encoder generation (<see cref="Release"/> bumps it).</summary>
        public int Generation { get { lock (_lock) return _gen; } }

        public EncodedFrame Encode(
            WindowCapture cap, FrameGeometry g, int epoch, bool key, int quality, IReadOnlyList<Box> masks, bool secure, int gen)
        {
            using var frame = new SKBitmap(new SKImageInfo(g.W, g.H, SKColorType.Bgra8888, SKAlphaType.Opaque));
            using (var canvas = new SKCanvas(frame))
            {
                canvas.Clear(SKColors.Black);
                if (secure)
                    canvas.Clear(MaskColor);
                else
                {
                    var info = new SKImageInfo(cap.Width, cap.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
                    // The pixmap points at the array without copying it. The array stays pinned
                    // until capImg is disposed at the end of the try, before the pin is freed.
                    var pin = GCHandle.Alloc(cap.Bgra, GCHandleType.Pinned);
                    try
                    {
                        using var capImg = SKImage.FromPixels(new SKPixmap(info, pin.AddrOfPinnedObject(), cap.Width * 4));
                        canvas.DrawImage(capImg, SKRect.Create(0, 0, cap.Width, cap.Height), SKRect.Create(0, 0, g.W, g.H),
                        new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None), null);
                    }
                    finally { pin.Free(); }
                    // Masks are drawn on the scaled canvas, so their boxes are in delivered-frame
                    // pixels, not window pixels. Boxes with no width or height are skipped.
                    using var paint = new SKPaint { Color = MaskColor, Style = SKPaintStyle.Fill, IsAntialias = false };
                    foreach (var m in masks)
                    {
                        if (m.W <= 0 || m.H <= 0) continue;
                        canvas.DrawRect(SKRect.Create(m.X, m.Y, m.W, m.H), paint);
                    }
                }
                canvas.Flush();
            }
            // Hashes are taken from the scaled, masked frame, so changes under a mask never mark a
            // cell dirty.
            var b = FramePlanner.CellHashes(MemoryMarshal.Cast<byte, int>(frame.GetPixelSpan()), g.W, g.H);

            List<FramePlanner.Rect> rects;
            int q;
            List<EncodedTile> tiles;
            lock (_lock)
            {
                // The baseline is read under the lock because Release can clear it at the same
                // time.
                rects = key ? FramePlanner.KeyBands(g.W, g.H) : FramePlanner.Rects(FramePlanner.Dirty(_prevHashes, b), g.W, g.H);
            }
            // Quality is held to 5–95 before it reaches the WebP encoder.
            q = Math.Clamp(quality, 5, 95);
            tiles = new(rects.Count);
            using var snap = frame.PeekPixels();
            foreach (var r in rects)
            {
                using var sub = snap.ExtractSubset(SKRectI.Create(r.X, r.Y, r.W, r.H))
                    ?? throw new InvalidOperationException("webp subset");
                using var data = sub.Encode(new SKWebpEncoderOptions(SKWebpEncoderCompression.Lossy, q));
                // A failed tile throws before the baseline commit, so the next delta still
                // compares against the previous committed frame.
                if (data is null) throw new InvalidOperationException("webp encode");
                tiles.Add(new EncodedTile(r.X, r.Y, r.W, r.H, "image/webp", data.ToArray()));
            }
            // The baseline update is dropped if Release bumped the generation during encoding.
            lock (_lock)
            {
                if (gen == _gen)
                {
                    _prevHashes = b;
                    // The delivery size changes only on key frames. Delta frames never move FrameW
                    // or FrameH.
                    if (key) { FrameW = g.W; FrameH = g.H; }
                }
            }

            // A square frame counts as portrait.
            var orient = g.W > g.H ? "landscape" : "portrait";
            // For example, a capture Dpr of 2 at scale 0.5 reports 1.
            var dpr = cap.Dpr * g.Scale;
            // Insets scale with the frame and truncate. A 15-pixel top inset at scale 0.5 becomes
            // 7.
            var ins = cap.Insets is { } i
                ? new Host.Insets((int)(i.Top * g.Scale), (int)(i.Right * g.Scale), (int)(i.Bottom * g.Scale), (int)(i.Left * g.Scale))
                : null;
            return new EncodedFrame(epoch, key, g.W, g.H, dpr, orient, ins, tiles);
        }

        /// <summary>Detach the shared baseline: bump the generation, drop the hash baseline and
        /// the key-frame geometry.</summary>
        public void Release()
        {
            lock (_lock)
            {
                _gen++;
                _prevHashes = null;
                FrameW = 0;
                FrameH = 0;
            }
        }

        /// <summary>Fill colour (R=G=B=68) for masked regions and the secure-desktop frame.</summary>
        public static readonly SKColor MaskColor = new(68, 68, 68);
    }
}
