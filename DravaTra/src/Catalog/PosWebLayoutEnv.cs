using Garvora.Core.Net.Probes;

namespace DravaTra.Catalog;

/// <summary>What the layout knows of the device: the screen class, its density, touch input and the window's size in DIPs.</summary>
public sealed record PosWebLayoutEnv(string SizeClass, double? DipPerMm, bool Touch, double Width, double Height)
{
    /// <summary>The smallest tile a finger (touch) or a pointer can hit, in DIPs.</summary>
    public double MinTile => Touch ? (SizeClass is "phone" or "small-tablet" ? 104 : 128) : 112;

    /// <summary>The environment of a window of <paramref name="width"/> × <paramref name="height"/>.</summary>
    public static PosWebLayoutEnv Of(PosScreenSize size, PosScreenProbe probe, bool touch, double width, double height) =>
        new(size.Id, probe.DipPerMm, touch, width, height);
}
