using System.Windows.Controls;
using System.Windows.Input;

namespace Garvora.UI.Controls;

/// <summary>
/// A modal surface: it sees every key pressed while it is open before the controls inside it, so
/// the owner can add its own key rules (<see cref="ModalKey"/>).
/// </summary>
public class GarvoraDialogHost : ContentControl
{
    /// <summary>Raised for each key pressed inside the open modal, before the focused control sees it.</summary>
    public event EventHandler<KeyEventArgs>? ModalKey;

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        ModalKey?.Invoke(this, e);
        if (!e.Handled) base.OnPreviewKeyDown(e);
    }
}
