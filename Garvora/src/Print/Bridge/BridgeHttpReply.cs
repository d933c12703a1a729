namespace Garvora.Print.Bridge;

/// <summary>
/// How a bridge request ended: <see cref="Answered"/> (any HTTP status with its body),
/// <see cref="Broken"/> (sent, but the answer was lost, so it may have been acted on) or
/// <see cref="NotDelivered"/> (the bridge was never reached; safe to send elsewhere).
/// </summary>
public abstract record BridgeHttpReply
{
    private BridgeHttpReply() { }

    public sealed record Answered(int Status, string Body) : BridgeHttpReply;

    public sealed record Broken(string Reason) : BridgeHttpReply;

    public sealed record NotDelivered(string Reason, Exception? Error) : BridgeHttpReply;
}
