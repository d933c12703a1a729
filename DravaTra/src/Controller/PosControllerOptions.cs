using Garvora.Core.Models;
using Garvora.Core.Support;

namespace DravaTra.Controller;

/// <summary>The controller's settings: the UI locale and strings, and where errors it swallows are reported.</summary>
public sealed class PosControllerOptions
{
    public string Locale { get; set; } = "en";

    /// <summary>The string table of the UI (ticket words, flashes).</summary>
    public PosText? Text { get; set; }

    /// <summary>Receives errors the controller logs and goes on from (with what it was doing).</summary>
    public Action<Exception, string>? OnError { get; set; }

    /// <summary>
    /// The full record of a location by its id (currency, photo prefix, business type, country, provider); null when the
    /// register does not know it.
    /// </summary>
    public Func<string, LocationInfo?>? LocationOf { get; set; }
}
