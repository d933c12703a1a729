namespace DravaTra.Card;

/// <summary>The tip the guest added on the card reader, in minor units; <see cref="Unknown"/> when the charge came back without saying.</summary>
public sealed record ReaderTip(long Minor, bool Unknown)
{
    public static ReaderTip None { get; } = new(0, false);

    /// <summary>The tip of an approved charge: what the terminal reported, none when the reader was not asked, else unknown.</summary>
    public static ReaderTip Of(string tipMode, long? reported) =>
        reported is { } t ? new(Math.Max(0, t), false) : tipMode == ReaderTipRequest.Off ? None : new(0, true);
}
