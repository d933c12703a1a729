using System.Reflection;
using System.Runtime.InteropServices;

namespace Garvora.Auth.Net;

/// <summary>Headers that tell the cloud which client calls: app, version and platform.</summary>
public static class ClientIdentity
{
    public static IReadOnlyDictionary<string, string> Headers() => new Dictionary<string, string>
    {
        ["X-Client-App"] = Assembly.GetEntryAssembly()?.GetName().Name ?? "garvora",
        ["X-Client-Version"] = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "0",
        ["X-Client-Platform"] = RuntimeInformation.OSDescription,
    };
}
