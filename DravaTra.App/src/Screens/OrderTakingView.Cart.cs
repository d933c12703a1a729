/*
 * Builds the action rail shown under each cart line: guest and course cycle buttons, minus and
 * plus quantity buttons, a quantity label and, outside touch mode, a remove button. All of these
 * go into one grid whose first column fills the spare width.
 */
using System.Windows;
using System.Windows.Controls;
using Garvora.Orders.Taking;
using DravaTra.App.Design;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
	/// <summary>
	/// Действия позиции в корзине.
	/// </summary>
	private UIElement LineActions(TicketLine line, string lineId, double lineTotal)
	{
		// Decimal quantities show when the line has no item or the item allows them; only an
		// explicit false switches to a whole-number cast, so 2.5 would show as 2.
		bool more = line.Item?.AllowDecimalQty != false;
		Button guest = Ux.Text("posticket.line.guest", PosCartTexts.FormatLineGuest(line.GuestNo), Ux.Id("pos-guest-" + lineId), () => Ctl.CycleLineGuest(line.LineId), Res.Brush("Pos.Muted"));
		// The button's content is cast to a Border holding a TextBlock, and the casts throw if it
		// has any other shape.
		TextBlock guestText = (TextBlock)((Border)guest.Content).Child;
		guest.Margin = new(0, 0, Res.Dp("Dp.2"), 0); guestText.FontWeight = FontWeights.SemiBold;
		Button course = Ux.Text("posticket.line.course", PosCartTexts.FormatLineCourse(line.CourseNo), Ux.Id("pos-course-" + lineId),
			() => Ctl.CycleLineCourse(line.LineId), string.IsNullOrWhiteSpace(line.CourseName) ? Res.Brush("Pos.Muted") : Res.Brush("Pos.AccentText"));
		TextBlock courseText = (TextBlock)((Border)course.Content).Child;
		course.Margin = new(0, 0, Res.Dp("Dp.3"), 0); courseText.Width = Res.Dp("Pos.PadHeight"); courseText.FontWeight = FontWeights.SemiBold;
		// Minus and plus first make the touched line the selected one and re-render the ticket if
		// it was not already selected, and only then change its quantity.
		Button minus = Ux.Circle("posgun.minus", true, Ux.Id("pos-minus-" + lineId), () => { if (_selectedLineId != lineId) { _selectedLineId = lineId; RenderTicket(); } Ctl.ChangeLineQty(lineId, -1); }, "Pos.Muted");
		Button plus = Ux.Circle("posgun.plus", true, Ux.Id("pos-plus-" + lineId), () => { if (_selectedLineId != lineId) { _selectedLineId = lineId; RenderTicket(); } Ctl.ChangeLineQty(lineId, 1); });
		Button remove = Ux.Text("posticket.line.remove", null, Ux.Id("pos-remove-" + lineId), () => RemoveWithUndo(lineId), Res.Brush("Pos.Muted"));
		// Touch mode has five cells and no remove button; the other mode wraps each cell in a role
		// style and adds remove, giving six.
		FrameworkElement[] rail = _session.Theme.IsTicketTouch
			?
		[
			guest, course, minus, Ux.Text(more ? PosCartTexts.FormatLineQty(line.Quantity) : ((int)line.Quantity).ToString(ViewExtensions.Format), string.Format(PosCartTexts.QuantityLabel, PosCartTexts.LineLabel(line.Item?.Name ?? line.LineName)), Ux.Id("pos-qty-" + lineId), null, Res.Brush("Pos.Muted")), plus
		]
			:
		[
			role("Pos.RowGuestCell", guest), role("Pos.RowCourseCell", course), role("Pos.RowQtyCell", minus), role("Pos.RowQtyCell", Ux.Text(more ? PosCartTexts.FormatLineQty(line.Quantity) : ((int)line.Quantity).ToString(ViewExtensions.Format), string.Format(PosCartTexts.QuantityLabel, PosCartTexts.LineLabel(line.Item?.Name ?? line.LineName)), Ux.Id("pos-qty-" + lineId), null, Res.Brush("Pos.Muted"))), role("Pos.RowQtyCell", plus), remove
		];
		Grid actions = Ux.RailGrid("pos-ticket-actions-" + lineId, "Dp.1", "Dp.2", false, PosCspDesign.Fill, PosCspDesign.Fixed, PosCspDesign.Fixed, PosCspDesign.Fixed, PosCspDesign.Fixed, PosCspDesign.Fixed);
		for (int i = 0; i < rail.Length; i++)
		{
			// On touch, the quantity cell of crayfish, ask and measured lines widens to cover
			// column 5, which otherwise sits empty between quantity and plus.
			bool wide = _session.Theme.IsTicketTouch && i == 3 && line.Kind is TicketLineKind.Crayfish or TicketLineKind.Ask or TicketLineKind.Measured;
			// The column is i+1 below index 4 and i+2 from there on, and column 0 (Fill) stays
			// empty. Touch example: guest 1, course 2, minus 3, quantity 4, plus 6. A widened
			// quantity cell starts at column 4 and spans 4–5.
			Grid.SetColumn(rail[i], wide ? 4 : i < 4 ? i + 1 : i + 2); Grid.SetColumnSpan(rail[i], wide ? 2 : 1); actions.Children.Add(rail[i]);
		}
		return actions;
	}
}
