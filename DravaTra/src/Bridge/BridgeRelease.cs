namespace DravaTra.Bridge;

/// <summary>The bridge installer the CDN manifest publishes: version, download URL, SHA-256 (hex) and size in bytes.</summary>
public sealed record BridgeRelease(string Version, string InstallerUrl, string Sha256, long Size);
