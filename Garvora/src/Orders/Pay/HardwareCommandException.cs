namespace Garvora.Orders.Pay;

/// <summary>A hardware command sent through the cloud got no usable answer: the bridge's error text, or a timeout.</summary>
public sealed class HardwareCommandException(string message, Exception? inner = null) : Exception(message, inner);
