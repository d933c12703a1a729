namespace Garvora.Core.Config;

/// <summary>Device kinds a brand can switch off for its registers (ids in the location view's <c>DevicesOff</c>).</summary>
public static class BrandPosDevices
{
    public const string Printer = "printer";
}
