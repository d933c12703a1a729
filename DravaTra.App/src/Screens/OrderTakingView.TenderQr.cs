/*
 * Keeps state for the QR payment dialog and copies the payment link to the clipboard. Choosing
 * take-rest records that choice and closes the dialog, errors are written into the dialog's error
 * control, and a clipboard failure is only logged.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Garvora.Core.Support;
using DravaTra.Controller;
using DravaTra.Money;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
	/// <summary>Состояние диалога оплаты по QR.</summary>
	private sealed class QrPayDialogState
	{
		public OrderTakingView view = null!;
		public bool takeRestPicked;
		public GarvoraDialog dlg = null!;
		public UserControl error = null!;
		public bool open;
		public QrPayTexts t = null!;

		internal void OnTakeRest(object sender, RoutedEventArgs e)
		{
			takeRestPicked = true;
			dlg.RequestClose(false);
		}

		internal void ShowError(string text)
		{
			((TextBlock)error.Content).Text = text;
			error.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Returns the value of the assignment, which is always false, and ignores the task passed
		/// in.
		/// </summary>
		internal bool MarkClosed(Task<bool> shown) => open = false;
	}

	/// <summary>Копирование ссылки на оплату в буфер обмена.</summary>
	private sealed class QrLinkCopy
	{
		public QrPayLink link = null!;
		public QrPayDialogState dialog = null!;

		internal void Copy()
		{
			try
			{
				Clipboard.SetText(link.Url);
				dialog.view.Session.ShowFlash(dialog.t.LinkCopied);
			}
			catch (Exception ex)
			{
				dialog.view.Session.Log.Warn("qr-pay", "ссылка в буфер", ex);
			}
		}
	}
}
