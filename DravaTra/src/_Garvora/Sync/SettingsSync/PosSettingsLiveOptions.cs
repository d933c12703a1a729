using DravaTra.Catalog;

namespace Garvora.Sync.SettingsSync;

/// <summary>What the live settings layer reads, applies and asks of the register.</summary>
public sealed class PosSettingsLiveOptions
{
    /// <summary>The location whose settings the register shows; null before one is open.</summary>
    public required Func<string?> LocationId { get; init; }

    /// <summary>Reads the location's view file, conditional on the ETag given: its text and ETag, or a null text when it did not change (or is missing).</summary>
    public required Func<string, string?, CancellationToken, Task<(string? Text, string? ETag)>> Read { get; init; }

    /// <summary>Builds the settings from a view file's text; null when the text does not read.</summary>
    public required Func<string, CancellationToken, Task<PosViewSettings?>> Compose { get; init; }

    /// <summary>Shows new settings of a location.</summary>
    public required Func<string, PosViewSettings, Task> Apply { get; init; }

    /// <summary>Completes after the screen has drawn once more.</summary>
    public required Func<Task> RenderPass { get; init; }

    /// <summary>True while a payment is open: settings then wait until it closes.</summary>
    public required Func<bool> PaymentOpen { get; init; }

    /// <summary>False while the window is minimised: settings then wait until it is back.</summary>
    public required Func<bool> Active { get; init; }

    /// <summary>The settings keys this register overrides with its own choice.</summary>
    public required Func<IReadOnlyList<string>> Overrides { get; init; }

    public Action<string> Log { get; init; } = _ => { };
}
