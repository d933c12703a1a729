/*
 * Holds small nested helpers whose fields carry state for UI callbacks: a kitchen print check, a
 * wrapper over a panel's children, a guest picker that forwards to the controller, and a pad-cell
 * matcher that compares command ids.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.Catalog;
using DravaTra.Design.Model;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
	/// <summary>Проверка «нечего печатать» после запроса кухонной печати.</summary>
	private sealed partial class KitchenPrintCheck
	{
		internal async Task RunAsync()
		{
			PosKitchenPrint? print = view.Session.KitchenPrint;
			int? printed = print == null ? null : await print.PrintAskedAsync(orderId, view.Session.Life);
			// A missing kitchen printer gives null and a print of zero lines gives 0; both count
			// as nothing printed and show the same flash.
			if (printed is null or 0)
				view.Session.ShowFlash(t.NoChangesToPrint);
		}
	}

	/// <summary>Дочерние элементы панели: вставка снимает элемент с прежнего родителя.</summary>
	private sealed class ChildSlots
	{
		public UIElementCollection c = null!;

		internal int Count() => c.Count;

		internal UIElement At(int i) => c[i];

		internal void Insert(int i, UIElement e)
		{
			// Detaching comes first because WPF throws when an element that still has a parent is
			// added to another panel.
			DetachFromParent(e);
			c.Insert(i, e);
		}
	}

	/// <summary>Выбор гостя.</summary>
	private sealed class GuestPick
	{
		public int g;
		public OrderTakingView view = null!;

		internal void Select() => view.Ctl.SelectGuest(g);
	}

	/// <summary>Ячейка панели той же команды.</summary>
	private sealed class SameCommandCell
	{
		public PosCommandState c = null!;

		internal bool Matches(PosPadCell x) => x.Id == c.Id;
	}
}
