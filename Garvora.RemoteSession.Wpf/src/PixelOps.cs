/*
 * Composites one 4-byte-per-pixel image onto another with alpha in the fourth byte, and estimates
 * whether an image is fully transparent by sampling its alpha bytes.
 */
using System;

namespace Garvora.RemoteSession.Wpf;

internal static class PixelOps
{
    internal static void Blend(byte[] dst, int dw, int dh, byte[] src, int sw, int sh, int ox, int oy)
    {
        int x0 = Math.Max(0, ox), y0 = Math.Max(0, oy);
        // Clips the source rectangle to the destination; for example ox=-2, sw=5, dw=10 gives
        // destination columns 0 to 2, read from source columns 2 to 4.
        int x1 = Math.Min(dw, ox + sw), y1 = Math.Min(dh, oy + sh);
        for (int y = y0; y < y1; y++)
        {
            int d = (y * dw + x0) * 4;
            int s = ((y - oy) * sw + (x0 - ox)) * 4;
            for (int x = x0; x < x1; x++, d += 4, s += 4)
            {
                byte a = src[s + 3];
                if (a == 0)
                {
                    continue;
                }
                if (a == 255)
                {
                    dst[d] = src[s];
                    dst[d + 1] = src[s + 1];
                    dst[d + 2] = src[s + 2];
                    dst[d + 3] = 255;
                }
                else
                {
                    int inv = 255 - a;
                    // Source channels are added unscaled, so source pixels are treated as already
                    // multiplied by their alpha.
                    dst[d] = (byte)(src[s] + dst[d] * inv / 255);
                    dst[d + 1] = (byte)(src[s + 1] + dst[d + 1] * inv / 255);
                    dst[d + 2] = (byte)(src[s + 2] + dst[d + 2] * inv / 255);
                    dst[d + 3] = (byte)(a + dst[d + 3] * inv / 255);
                }
            }
        }
    }

    internal static bool Blank(byte[] px)
    {
        int count = px.Length / 4;
        if (count == 0)
        {
            return true;
        }
        // Large images are sampled sparsely: 10000 pixels give step 2, so every other alpha byte
        // is checked.
        int step = Math.Max(1, count / 4096);
        for (int i = 0; i < count; i += step)
        {
            if (px[i * 4 + 3] != 0)
            {
                return false;
            }
        }
        return px[^1] == 0;
    }
}
