using System.Runtime.CompilerServices;

namespace DravaTra.Paper;

/// <summary>
/// What a print snapshot is rendered against: the reference instant, the
/// location block, the currency, the rendering snapshot it is based on, an
/// optional menu lookup of name and unit by item, and the revision printed.
/// </summary>
public sealed record OrderPrintContext(
    string At,
    string LocationId,
    string LocationName,
    string TimeZone,
    string Currency,
    string BasedOn,
    IReadOnlyDictionary<string, (string Name, string? Unit)>? Menu = null,
    long? PrintedRevision = null);
