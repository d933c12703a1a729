namespace Garvora.Core.Support;

/// <summary>Станция кассы не может работать автономно; сообщение — готовый текст для кассира.</summary>
public sealed class PosStationException(string message) : Exception(message);
