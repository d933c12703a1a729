using System;

namespace Garvora.RemoteSession.Wpf;

/// <summary>
/// Host callbacks, set when the options are created; one left unset takes the host's fallback.
/// </summary>
public sealed class WpfHostOptions
{
    public Func<string?>? Screen { get; init; }
    public Func<bool>? AtRoot { get; init; }
    public Func<bool>? Back { get; init; }
}
