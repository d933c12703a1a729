namespace Garvora.UI.Icons;

/// <summary>The symbol shown beside a dialog's title.</summary>
public enum GarvoraDialogIcon
{
    None,
    Info,
    Warning,
    Error,
    Success,
    Question,
}
