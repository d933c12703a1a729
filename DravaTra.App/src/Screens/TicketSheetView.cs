/*
 * Shows the ticket body on the shell's sheet layer by moving the existing body element into this
 * sheet's content host. Enter submits the ticket through the owning view, and closing the sheet
 * notifies that view.
 */
using System.Windows;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.App.Screens;

/// <summary>
/// Ticket shown on the shell's sheet layer; its body is moved in from its
/// previous parent.
/// </summary>
internal sealed class TicketSheetView : System.Windows.Controls.UserControl, IPosSheet {
    private readonly OrderTakingView _owner;
    private readonly System.Windows.Controls.ContentControl _body;

    public TicketSheetView(OrderTakingView owner) {
        _owner = owner;
        _body = new System.Windows.Controls.ContentControl { IsTabStop = false, Focusable = false };
        Content = PosSheet.Frame(PosAppStrings.PosTicket, _body, () => owner.CloseSheet(this),
            saveSession: true, trapFocus: true);
    }

    public void SetBody(UIElement body) {
        // Setting the body again when it is already hosted here changes nothing.
        if (ReferenceEquals(_body.Content, body)) { return; }
        // A WPF element can have only one logical parent, so the body is first detached from a
        // Border or ContentControl that holds it. Otherwise assigning it below would fail.
        if (System.Windows.LogicalTreeHelper.GetParent(body) is System.Windows.Controls.Border border) {
            if (ReferenceEquals(border.Child, body)) { border.Child = null; }
        } else if (System.Windows.LogicalTreeHelper.GetParent(body)
                   is System.Windows.Controls.ContentControl content
                   && ReferenceEquals(content.Content, body)) {
            content.Content = null;
        }
        _body.Content = body;
    }

    public bool OnEnter() {
        // Submission is left to the owner; Enter returns true.
        _owner.SubmitFromSheet();
        return true;
    }

    public void OnClosed() => _owner.TicketSheetClosed();
}
