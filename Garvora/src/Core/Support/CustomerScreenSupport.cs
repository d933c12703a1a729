namespace Garvora.Core.Support;

/// <summary>Платформы экрана покупателя: по этому имени сайт хранит настройки экрана для своей платформы.</summary>
public static class CustomerScreenSupport
{
    /// <summary>Экран покупателя кассы Windows — та же платформа, что у дизайнера экранов кассы.</summary>
    public const string WindowsPos = "windows";
}
