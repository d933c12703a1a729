namespace Garvora.Platform.Paths;

/// <summary>Parameters of links from the register into the back-office web.</summary>
public static class PosCabinetLink
{
    /// <summary>
    /// The <c>location</c> parameter: <c>{owner}:{location}</c> when the owner account is known,
    /// so the web opens the location of the right account even when another one is signed in
    /// there; the bare location id otherwise.
    /// </summary>
    public static string LocParam(string? ownerId, string locationId) =>
        string.IsNullOrEmpty(ownerId) ? locationId : ownerId + ":" + locationId;
}
