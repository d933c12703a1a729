namespace Garvora.Platform.Resources;

/// <summary>How the window is drawn: the render tier, whether drawing is software-only, the pixel scale and the pixels of one frame.</summary>
public sealed record WindowsRenderFacts(int Tier, bool SoftwareOnly, double? Scale, long? VideoMemoryBytes, long? FramePixels)
{
    /// <summary>Drawing runs on the graphics card (tier 2 and not forced to software).</summary>
    public bool Hardware => Tier >= 2 && !SoftwareOnly;
}
