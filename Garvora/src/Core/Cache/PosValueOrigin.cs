namespace Garvora.Core.Cache;

/// <summary>Where a default value came from: this device's own choice, the site having no pick room, or nowhere.</summary>
public enum PosValueOrigin
{
    None,
    Device,
    NoPickRoom,
}
