using System.Security.Cryptography;
using System.Text;

namespace Garvora.Core.Models;

/// <summary>Public alias of a location in links: hides the owner and location ids behind a short stable hash.</summary>
public static class LocationAlias
{
    /// <summary>12 hex characters from owner and location; empty when either is missing.</summary>
    public static string Of(string? owner, string? locationId) =>
        string.IsNullOrEmpty(owner) || string.IsNullOrEmpty(locationId) ? ""
        : Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(owner + ":" + locationId)), 0, 6);
}
