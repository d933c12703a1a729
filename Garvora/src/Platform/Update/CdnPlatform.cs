namespace Garvora.Platform.Update;

/// <summary>The operating system a CDN release is built for.</summary>
public enum CdnPlatform
{
    Windows,
}
