using System;

namespace Garvora.RemoteSession.Wpf;

/// <summary>
/// Host callbacks; each must be set when the options are created.
/// </summary>
public sealed class WpfHostOptions
{
    public required Func<string> Screen { get; init; }
    public required Func<bool> AtRoot { get; init; }
    public required Func<bool> Back { get; init; }
}
