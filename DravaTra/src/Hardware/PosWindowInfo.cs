namespace DravaTra.Hardware;

/// <summary>The register's window: its size, the index of the monitor it is on, and whether it fills that monitor borderless.</summary>
public sealed record PosWindowInfo(int Width, int Height, int Monitor, bool FullScreen);
