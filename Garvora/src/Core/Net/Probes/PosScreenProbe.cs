namespace Garvora.Core.Net.Probes;

/// <summary>
/// The screen passport: pixel size, scale (pixels per DIP) and the physical diagonal in inches when
/// the monitor reports it. Sizes in DIPs and the density follow from these.
/// </summary>
public sealed record PosScreenProbe(int PxW, int PxH, double Scale, double? DiagonalIn)
{
    /// <summary>Nothing known: no size, scale 1, no diagonal.</summary>
    public static PosScreenProbe Unknown { get; } = new(0, 0, 1, null);

    public double LongDip => Math.Max(PxW, PxH) / (Scale > 0 ? Scale : 1);

    public double ShortDip => Math.Min(PxW, PxH) / (Scale > 0 ? Scale : 1);

    /// <summary>DIPs per millimetre along the diagonal; null without a diagonal or a size.</summary>
    public double? DipPerMm =>
        DiagonalIn is > 0 && LongDip > 0 ? Math.Sqrt(LongDip * LongDip + ShortDip * ShortDip) / (DiagonalIn.Value * 25.4) : null;
}
