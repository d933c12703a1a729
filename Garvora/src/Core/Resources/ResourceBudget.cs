namespace Garvora.Core.Resources;

/// <summary>
/// What this machine can spend on images now, worked out from its memory, disk and screen:
/// decoded-image bytes in total and for menu photos (of which <see cref="WarmDecodedBytes"/> for
/// photos not on screen), the pixel cap of one decode, parallel decodes, the disk target of the
/// photo cache, and the memory pressure. <see cref="Revision"/> grows with every new budget.
/// </summary>
public sealed record ResourceBudget(
    long DecodedTotalBytes,
    long MenuDecodedBytes,
    long WarmDecodedBytes,
    long MaxDecodedPixelsPerRequest,
    int DecodeParallel,
    long DiskPhotoTargetBytes,
    MemoryPressure PressureMode,
    long Revision);
