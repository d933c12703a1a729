using Garvora.Platform.Update;

namespace Garvora.Core.Support;

/// <summary>Определяет форму установки по имени семейства пакета.</summary>
public static class InstallChannels
{
    /// <summary>
    /// Нет имени семейства — установка без пакета. Пакеты Store носят имя, зарезервированное в Store: оно
    /// начинается с цифр издателя («12345Garvora.DravaTra_…»). Любой другой пакет поставлен мимо Store.
    /// </summary>
    public static InstallChannel Classify(string? packageFamilyName)
    {
        if (string.IsNullOrWhiteSpace(packageFamilyName)) return InstallChannel.Unpackaged;
        var name = packageFamilyName.Split('_', 2)[0];
        return name.Length > 0 && char.IsAsciiDigit(name[0]) && name.Contains('.') ? InstallChannel.Store : InstallChannel.Other;
    }
}
