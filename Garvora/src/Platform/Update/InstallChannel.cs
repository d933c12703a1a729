namespace Garvora.Platform.Update;

/// <summary>Как установлено приложение — от этого зависит, кто его обновляет.</summary>
public enum InstallChannel
{
    /// <summary>Без пакета (установщик или распакованная папка).</summary>
    Unpackaged,
    /// <summary>Пакет из Microsoft Store.</summary>
    Store,
    /// <summary>Пакет, поставленный мимо Store (sideload).</summary>
    Other,
}
