namespace Garvora.Core.SupportDiag;

/// <summary>Договорённости формата пакета диагностики с сервером поддержки.</summary>
public static class DiagContract
{
    /// <summary>Вид пакета, собранного нативной кассой.</summary>
    public const string NativePosKind = "pos-native";

    /// <summary>Версия схемы пакета.</summary>
    public const int SchemaVersion = 1;
}
