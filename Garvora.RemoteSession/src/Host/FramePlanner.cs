/*
 * Plans what to send for a screen frame. CellHashes reduces pixels to one hash per 64-pixel block,
 * Dirty compares that array with the previous frame's, and Rects merges the changed blocks into
 * pixel rectangles. KeyBands instead splits the whole screen into full-width bands. Encoded tiles
 * go through Pack into size-capped batches, and FrameScale gives the downscale factor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvora.RemoteSession.Host;

/// <summary>帧编码规划：64px 块哈希 diff、逐行合并脏矩形、128KiB 批次装箱。</summary>
public static class FramePlanner
{
    public const int Cell = 64;
    public const int MaxRectH = 256;
    public const int KeyBandH = 256;
    public const int FrameLongSide = 1280;

    /// <summary>逐像素 ARGB 整数按 64px 块累积多项式哈希。</summary>
    public static long[] CellHashes(ReadOnlySpan<int> px, int w, int h)
    {
        // Ceiling division gives partial edge blocks their own slot; w = 130 yields 3 columns, the
        // last 2 pixels wide.
        int cols = (w + Cell - 1) / Cell, rows = (h + Cell - 1) / Cell;
        var hh = new long[cols * rows];
        for (int y = 0; y < h; y++)
        {
            int br = y / Cell, off = y * w;
            int segCol = 0;
            for (int x0 = 0; x0 < w; )
            {
                int x1 = Math.Min(w, x0 + Cell);
                var v = hh[br * cols + segCol];
                // A block's hash carries over from row to row, so it covers the block's pixels in
                // row-major order; the multiply wraps on overflow.
                for (int x = off + x0; x < off + x1; x++) v = v * 1_000_003L + px[x];
                hh[br * cols + segCol] = v;
                x0 = x1; segCol++;
            }
        }
        return hh;
    }

    public static bool[] Dirty(long[]? prev, long[] cur)
    {
        var d = new bool[cur.Length];
        // A missing or differently sized previous array, as after a resize, marks every block
        // dirty.
        for (int i = 0; i < cur.Length; i++) d[i] = prev == null || prev.Length != cur.Length || prev[i] != cur[i];
        return d;
    }

    /// <summary>逐行把相连脏块连成 run；上下相邻行列范围相同则纵向合并，每个矩形至多 4 块行。
    /// 矩形数超过 64 时退化成整行宽的带。</summary>
    public static List<Rect> Rects(bool[] dirty, int w, int h)
    {
        int cols = (w + Cell - 1) / Cell, rows = (h + Cell - 1) / Cell;
        const int MaxRows = 4;
        var open = new Dictionary<long, int[]>();        // key=c0<<32|c1 → [c0,c1,r0,r1]
        var openOrder = new List<long>();
        var done = new List<int[]>();
        for (int r = 0; r < rows; r++)
        {
            var runs = new List<long>();
            for (int c = 0; c < cols;)
            {
                if (!dirty[r * cols + c]) { c++; continue; }
                int s = c; while (c < cols && dirty[r * cols + c]) c++;
                // The high 32 bits hold the first column and the low 32 bits the last, so equal
                // spans share a key across rows.
                runs.Add((long)s << 32 | (uint)(c - 1));
            }
            var nextOpen = new Dictionary<long, int[]>();
            var nextOrder = new List<long>();
            foreach (var k in runs)
            {
                // A previous-row box with the same span grows down until it is 4 block rows tall;
                // a full box is closed and a new one starts here.
                if (open.Remove(k, out var box) && box[3] == r - 1 && box[3] - box[2] + 1 < MaxRows)
                { box[3] = r; nextOpen[k] = box; }
                else
                {
                    if (box != null) done.Add(box);
                    nextOpen[k] = new[] { (int)(k >> 32), (int)(k & 0xFFFFFFFFL), r, r };
                }
                nextOrder.Add(k);
            }
            // Matched boxes were already removed from open, so only spans missing from this row
            // are closed here.
            foreach (var k in openOrder) if (open.TryGetValue(k, out var box)) done.Add(box);   // 上一行遗留但本行空 → 收口
            open = nextOpen; openOrder = nextOrder;
        }
        foreach (var k in openOrder) done.Add(open[k]);
        // 64 or fewer boxes come back sorted by top row, then left column; more fall through to
        // bands.
        if (done.Count <= Cell) return done.OrderBy(x => x[2]).ThenBy(x => x[0])
            .Select(x => ToRect(x[0], x[1], x[2], x[3], w, h)).ToList();
        // 兜底：极噪帧退化成整行宽的带，每带至多 4 块行
        var bands = new List<Rect>();
        for (int r = 0; r < rows;)
        {
            if (!Dirty(r)) { r++; continue; }
            int r0 = r; while (r < rows && r - r0 < MaxRows && Dirty(r)) r++;
            bands.Add(ToRect(0, cols - 1, r0, r - 1, w, h));
        }
        return bands;

        bool Dirty(int rr)
        {
            for (int c = 0; c < cols; c++) if (dirty[rr * cols + c]) return true;
            return false;
        }
    }

    static Rect ToRect(int c0, int c1, int r0, int r1, int w, int h)
    {
        var x0 = c0 * Cell; var y0 = r0 * Cell;
        // Clips to the frame; with w = 130, column 2 gives x = 128 and width 2.
        return new Rect(x0, y0, Math.Min(w, (c1 + 1) * Cell) - x0, Math.Min(h, (r1 + 1) * Cell) - y0);
    }

    /// <summary>整屏切成 <see cref="KeyBandH"/> 高的横带。</summary>
    public static List<Rect> KeyBands(int w, int h)
    {
        const int Band = KeyBandH;
        var list = new List<Rect>();
        // h = 600 gives bands at y 0, 256 and 512 with heights 256, 256 and 88.
        for (int y = 0; y < h; y += Band) list.Add(new Rect(0, y, w, Math.Min(Band, h - y)));
        return list;
    }

    /// <summary>瓦片按顺序贪心装箱：每批 ≤128KiB 且 ≤64 块；有空瓦片或单块超限时返回 null。</summary>
    public static List<List<EncodedTile>>? Pack(IReadOnlyList<EncodedTile> tiles)
    {
        const int BoxMax = 128 * 1024;
        var batches = new List<List<EncodedTile>>();
        var cur = new List<EncodedTile>();
        int size = 0;
        foreach (var t in tiles)
        {
            // One bad tile discards the whole plan.
            if (t.Bytes.Length == 0 || t.Bytes.Length > BoxMax) return null;
            // A 100 KiB tile followed by a 50 KiB tile lands in two batches, as does a 65th tile.
            if (cur.Count > 0 && (size + t.Bytes.Length > BoxMax || cur.Count >= Cell))
            { batches.Add(cur); cur = new(); size = 0; }
            cur.Add(t); size += t.Bytes.Length;
        }
        if (cur.Count > 0) batches.Add(cur);
        return batches;
    }

    public static double FrameScale(int winW, int winH, int longSide = FrameLongSide)
    {
        var full = Math.Max(winW, winH);
        // Only shrinks: 2560x1440 gives 0.5, while a long side up to 1280, or a non-positive size,
        // stays at 1.0.
        return full <= longSide || full <= 0 ? 1.0 : (double)longSide / full;
    }

    public readonly record struct Rect(int X, int Y, int W, int H);
}
