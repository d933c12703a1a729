namespace Garvora.Device;

/// <summary>
/// The accent colour and its six steps (0xRRGGBB): three lighter ones and three darker ones, as
/// the system accent palette names them.
/// </summary>
public sealed record AccentRamp(uint Accent, uint Light1, uint Light2, uint Light3, uint Dark1, uint Dark2, uint Dark3);
