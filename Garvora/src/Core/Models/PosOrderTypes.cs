namespace Garvora.Core.Models;

/// <summary>A location's own order type ("Terrace", "Staff meal") on top of a built-in one (<see cref="Base"/>), which fiscal and reports still see.</summary>
public sealed record PosCustomOrderType(string Id, string Name, string Base);

/// <summary>
/// The values of the order type choice: the built-in types ("dine-in", "pickup", "delivery")
/// stand for themselves, a location's own type is "{base}:{id}", so both the base and the own
/// type travel in one value.
/// </summary>
public static class PosOrderTypes
{
    public const string DineIn = "dine-in";

    /// <summary>
    /// The choice value of <paramref name="orderType"/> (lower case, "_" read as "-"; dine-in when
    /// blank), or of <paramref name="custom"/> on top of it when one is chosen.
    /// </summary>
    public static string ChoiceValue(string? orderType, PosCustomOrderType? custom)
    {
        var b = Base(string.IsNullOrWhiteSpace(custom?.Base) ? orderType : custom.Base);
        return custom is null || string.IsNullOrWhiteSpace(custom.Id) ? b : b + ":" + custom.Id.Trim();
    }

    private static string Base(string? type) =>
        string.IsNullOrWhiteSpace(type) ? DineIn : type.Trim().ToLowerInvariant().Replace('_', '-');
}
