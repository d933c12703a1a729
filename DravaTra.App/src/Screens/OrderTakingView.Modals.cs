/*
 * Holds state objects for the order screen's dialogs. Each keeps its controls and current choices
 * in fields, and its Render rebuilds the changing parts from those fields. Chip and segment
 * callbacks set a field and call Render again, so a choice and its highlight stay in step. The
 * dialogs cover pausing the ad screen, excluding a dish from it, per-guest precheck or payment, a
 * kitchen message, the advance method, a staff meal with daily norms, and a gift card lookup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Money.Advance;
using DravaTra.Money.Comp;
using DravaTra.Money.GiftCardLoad;
using DravaTra.Service.AdScreen;
using DravaTra.Service.FeatureCommands;
using DravaTra.Taking;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
	/// <summary>Пауза рекламного экрана: охват, срок и причина.</summary>
	private sealed class AdPausePicker
	{
		public AdMonitorView? monitor;
		public int monitors;
		public ContentControl scope = null!;
		public AdScreenTexts t = null!;
		public bool all;
		public ContentControl dur = null!;
		public AdDuration duration;
		public ContentControl why = null!;
		public string? reason;

		internal void Render()
		{
			// The scope segment appears only when a monitor is known and there is more than one;
			// otherwise scope keeps its old content and all keeps its value.
			if (monitor is not null && monitors > 1)
			{
				scope.Content = Ux.Segmented(Ux.Id("pos-ad-screen-pause-scope"), t.Scope,
				[
					(t.ScopeScreen, !all, () => { all = false; Render(); }),
					(t.ScopeAll, all, () => { all = true; Render(); }),
				]);
			}
			dur.Content = DurationPicker(t, duration, d => { duration = d; Render(); }, "pos-ad-screen-pause-duration");
			why.Content = Ux.Segmented(Ux.Id("pos-ad-screen-pause-reason"), t.Reason,
			[
				(t.ReasonInspection, reason == "inspection", () => { reason = reason == "inspection" ? null : "inspection"; Render(); }),
				(t.ReasonOther, reason == "other", () => { reason = reason == "other" ? null : "other"; Render(); }),
			]);
		}
	}

	/// <summary>Исключение блюда с рекламного экрана: поиск, экран, срок и причина.</summary>
	private sealed class AdExcludePicker
	{
		public StackPanel results = null!;
		public TextBox input = null!;
		public OrderTakingView view = null!;
		public AdScreenTexts t = null!;
		public string? itemId;
		public AdScreenState state = null!;
		public ContentControl @where = null!;
		public string? monitorId;
		public ContentControl dur = null!;
		public AdDuration duration;
		public ContentControl why = null!;
		public string? reason;

		internal void Search()
		{
			// Results are rebuilt from scratch on every keystroke and every pick, and a blank
			// query leaves the list empty.
			results.Children.Clear();
			string query = input.Text.Trim();
			if (query.Length == 0) return;
			// At most 12 hits are requested from the categories already loaded in the view.
			PosPcCommands.PriceHits hits = PosPcCommands.PriceLookup(view._ui.Categories, query, 12);
			if (hits.Items.Count == 0)
			{
				results.Children.Add(Ux.Group("pos-ad-screen-exclude-empty", Ux.Muted(t.SearchEmpty), null));
				return;
			}
			foreach (CdnMenuItem it in hits.Items)
				results.Children.Add(Ux.Chip(it.Name, it.Id == itemId, Ux.Id("pos-ad-screen-exclude-item-" + it.Id), () => { itemId = it.Id; Search(); }));
		}

		internal void Render()
		{
			// With a single monitor the scope segment is not drawn and monitorId keeps its value;
			// null means all screens.
			if (state.Monitors.Count > 1)
			{
				@where.Content = Ux.Segmented(Ux.Id("pos-ad-screen-exclude-scope"), t.Scope,
				[
					(t.ScopeAll, monitorId == null, () => { monitorId = null; Render(); }),
					.. state.Monitors.Select(m => (m.Name, monitorId == m.Id, new Action(() => { monitorId = m.Id; Render(); }))),
				]);
			}
			dur.Content = DurationPicker(t, duration, d => { duration = d; Render(); }, "pos-ad-screen-exclude-duration");
			why.Content = Ux.Segmented(Ux.Id("pos-ad-screen-exclude-reason"), t.Reason,
			[
				(t.ReasonSoldOut, reason == "sold_out", () => { reason = "sold_out"; Render(); }),
				(t.ReasonInspection, reason == "inspection", () => { reason = "inspection"; Render(); }),
				(t.ReasonOther, reason == "other", () => { reason = "other"; Render(); }),
			]);
		}

		internal void OnInputChanged(object sender, TextChangedEventArgs e) => Search();

		internal bool FocusInput() => input.Focus();
	}

	/// <summary>Выбор действия по гостю в оплате по гостям.</summary>
	private sealed class GuestPayChoice
	{
		/// <summary>
		/// Work to run after the dialog closes. GuestPayChoiceRow sets it before RequestClose.
		/// </summary>
		public Func<Task>? after;
		public OrderTakingView view = null!;
		public GarvoraDialog dlg = null!;
		public OrderSummary order = null!;

		/// <summary>
		/// Serves as the after action for an unsent order: it only flashes a warning and starts no
		/// print or payment.
		/// </summary>
		internal Task ShowUnsent()
		{
			view.Session.ShowFlash(PosAppStrings.ServiceGuestPayUnsent);
			return Task.CompletedTask;
		}
	}

	/// <summary>Строка гостя: предчек или оплата; неотправленный заказ только предупреждает.</summary>
	private sealed class GuestPayChoiceRow
	{
		public int no;
		public bool unsent;
		public GuestPayChoice choice = null!;

		/// <summary>
		/// A line without a guest number counts as guest 0.
		/// </summary>
		internal bool IsGuestLine(TicketLine l) => l.GuestNo.GetValueOrDefault() == no;

		internal void Choose(Func<Task> act)
		{
			// The action is stored rather than run here, and the dialog is closed; for an unsent
			// order the warning replaces whatever was tapped.
			choice.after = unsent ? choice.ShowUnsent : act;
			choice.dlg.RequestClose(false);
		}

		internal void PrintPrecheck() => Choose(() => choice.view._shell.Models.GuestPay.PrintPrecheckAsync(choice.order, no));

		internal void Pay() => Choose(() => choice.view.GuestPayAsync(choice.order, no));
	}

	/// <summary>Сообщение на кухню: счётчик символов и готовые тексты.</summary>
	private sealed class KitchenMessageEditor
	{
		public TextBox text = null!;
		public TextBlock counter = null!;
		public PosKitchenMsgTexts st = null!;
		public GarvoraDialog dlg = null!;

		internal void UpdateCounter()
		{
			// The length comes from the normalized text, not the raw box, so text that Normalize
			// reduces to nothing leaves the primary button disabled.
			int length = PosKitchenMsgs.Normalize(text.Text).Length;
			counter.Text = st.TextCounter.Replace("{n}", length.ToString(CultureInfo.CurrentCulture)).Replace("{max}", 280.ToString(CultureInfo.CurrentCulture));
			dlg.IsPrimaryEnabled = length > 0;
		}

		internal void OnTextChanged(object sender, TextChangedEventArgs e) => UpdateCounter();

		internal void OnLoaded(object sender, RoutedEventArgs e) => text.Focus();

		internal void UseTemplate(string t)
		{
			text.Text = t;
			// The caret moves to the end so typing continues after the inserted template.
			text.CaretIndex = t.Length;
		}
	}

	/// <summary>Способ внесения аванса.</summary>
	private class AdvanceMethodPicker
	{
		public ContentControl chips = null!;
		public PosAdvanceTexts t = null!;
		public string method = null!;
		public TextBlock cardNote = null!;

		internal void Render()
		{
			chips.Content = Ux.Segmented(Ux.Id("pos-advance-method"), t.Method,
			[
				(t.Cash, method == "cash", () => { method = "cash"; Render(); }),
				(t.Card, method == "card", () => { method = "card"; Render(); }),
			]);
			cardNote.Visibility = method == "card" ? Visibility.Visible : Visibility.Collapsed;
		}
	}

	/// <summary>Питание персонала: кто ест, нормы на день и проверка перед списанием.</summary>
	private sealed class StaffMealForm
	{
		public string? meSub;
		public IReadOnlyList<EmployeeEntry> staff = null!;
		public string? meName;
		public IReadOnlyList<StaffMealEntry> day = null!;
		public string kind = null!;
		public string? pickedSub;
		public StaffMealPolicy policy = null!;
		public double subtotal;
		public string? pickedName;
		public TextBox note = null!;
		public ContentControl kindHost = null!;
		public PosCompTexts t = null!;
		public ContentControl meHost = null!;
		public TextBox search = null!;
		public ContentControl staffListHost = null!;
		public UIElement? staffBlock;
		public ContentControl staffHost = null!;
		public string cur = null!;
		public bool manager;
		public ContentControl usageHost = null!;
		public ContentControl errorHost = null!;
		public bool showErrors;
		public GarvoraDialog? dlg;
		public OrderTakingView view = null!;

		internal bool IsMe(EmployeeEntry e) => e.Sub == meSub;

		/// <summary>
		/// The sub is looked up in the staff list first; the current user's own name is used only
		/// when that user is missing from the list, and any other unknown sub gives null.
		/// </summary>
		internal string? NameOf(string sub)
		{
			string? name = staff.FirstOrDefault(e => e.Sub == sub)?.Name;
			if (name == null)
			{
				if (sub != meSub) return null;
				name = meName;
			}
			return name;
		}

		internal StaffMealDraft Draft()
		{
			StaffMealUsage usage = PosStaffMeal.Usage(day, kind == "staff" ? pickedSub : null);
			// Over limit requires staff mode, a picked employee and at least one breach reported
			// for the policy, that day's usage and the order subtotal.
			bool overLimit = kind == "staff" && pickedSub != null && PosStaffMeal.Breaches(policy, usage, subtotal).Count > 0;
			// Guest mode leaves the employee out of the draft, but pickedSub stays set, so
			// switching back to staff restores the pick.
			return new StaffMealDraft(kind, kind == "staff" ? pickedSub : null, kind == "staff" ? pickedName : null, note.Text, overLimit);
		}

		internal void Render()
		{
			kindHost.Content = Ux.Segmented(Ux.Id("pos-staff-meal-kind"), t.KindAria,
			[
				(t.KindStaff, kind == "staff", () => { kind = "staff"; Render(); }),
				(t.KindGuest, kind == "guest", () => { kind = "guest"; Render(); }),
			]);
			if (kind == "staff")
			{
				WrapPanel me = new();
				// The "me" shortcut appears only when the current user's sub is non-blank.
				if (!string.IsNullOrWhiteSpace(meSub))
				{
					Button mine = Ux.Button("🙋 " + t.StaffMe, Ux.Id("pos-staff-meal-me"), () => { pickedSub = meSub; pickedName = meName; Render(); }, ButtonKind.Normal, true);
					mine.Margin = new Thickness(0, 0, 6, 6);
					me.Children.Add(mine);
				}
				meHost.Content = me;
				WrapPanel list = new();
				IReadOnlyList<EmployeeEntry> found = PosStaffMeal.Search(staff, search.Text);
				// At most 60 chips are drawn, while found.Count still decides between showing the
				// list and the none caption.
				foreach (EmployeeEntry e in found.Take(60))
				{
					string sub = e.Sub;
					// A blank name falls back to the sub, both as the chip label and as the picked
					// name.
					string name = string.IsNullOrWhiteSpace(e.Name) ? sub : e.Name;
					ToggleButton chip = Ux.Chip(name, sub == pickedSub, Ux.Id("pos-staff-meal-staff-" + sub), () => { pickedSub = sub; pickedName = name; Render(); });
					chip.Margin = new Thickness(0, 0, 6, 6);
					list.Children.Add(chip);
				}
				FrameworkElement listView;
				if (found.Count != 0)
				{
					listView = new ScrollViewer
					{
						Content = list,
						MaxHeight = 200,
						VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
						HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
					};
				}
				else
				{
					listView = Ux.Caption(t.StaffNone);
				}
				staffListHost.Content = Ux.Group("pos-staff-meal-staff-list", listView, null);
				// The labelled block is built once and reused because it holds meHost, search and
				// staffListHost; reuse keeps each of them under a single parent, as WPF requires,
				// while only their contents change.
				staffBlock ??= Ux.Labeled(t.StaffLabel, Ux.Column(6, meHost, search, staffListHost));
				staffHost.Content = staffBlock;
			}
			else
			{
				staffHost.Content = null;
			}
			StaffMealDraft draft = Draft();
			StackPanel usageLines = Ux.Column(4);
			if (kind == "staff" && pickedSub != null)
			{
				StaffMealUsage usage = PosStaffMeal.Usage(day, pickedSub);
				// Fills the name, n and sum placeholders in turn; for example, two meals totalling
				// 18 give n as 2 and sum as 18 priced in cur.
				usageLines.Children.Add(Ux.Caption(PosCompTexts.Fill(PosCompTexts.Fill(PosCompTexts.Fill(t.UsageToday, "name", pickedName ?? ""), "n", usage.Count.ToString(CultureInfo.CurrentCulture)), "sum", Ux.Price(usage.Amount, cur))));
			}
			if (policy.PerDayCount > 0)
				usageLines.Children.Add(Ux.Caption(PosCompTexts.Fill(t.NormCount, "limit", policy.PerDayCount.ToString(CultureInfo.CurrentCulture))));
			if (policy.PerDayAmount > 0)
				usageLines.Children.Add(Ux.Caption(PosCompTexts.Fill(t.NormAmount, "limit", Ux.Price(policy.PerDayAmount, cur))));
			// The count and amount norms are listed separately when positive, and the none line is
			// added only when the policy reports it is not set.
			if (!policy.IsSet)
				usageLines.Children.Add(Ux.Caption(t.NormTitle + ": " + t.NormNone));
			StackPanel usageBlock = Ux.Column(4, Ux.Group("pos-staff-meal-usage", usageLines, null));
			if (draft.OverLimit)
				usageBlock.Children.Add(Ux.Banner(manager ? t.OverLimit : t.OverLimitManager, BannerTone.Warning, Ux.Id("pos-staff-meal-over-limit")));
			usageHost.Content = usageBlock;
			StaffMealProblem problem = PosStaffMeal.Problem(draft);
			// Errors stay hidden until Validate fails once. After that every render shows the
			// current problem: pick-staff for NoStaff and note-required for any other problem.
			errorHost.Content = showErrors && problem != StaffMealProblem.None
				? Toned(Ux.Caption(problem == StaffMealProblem.NoStaff ? t.PickStaff : t.NoteRequired), "Pos.DangerText")
				: null;
			note.ToolTip = kind == "guest" ? t.NotePlaceholderGuest : t.NotePlaceholderStaff;
			if (dlg != null)
				dlg.IsPrimaryEnabled = !view._ui.Submitting;
		}

		internal void OnSearchChanged(object sender, TextChangedEventArgs e) => Render();

		internal void OnNoteChanged(object sender, TextChangedEventArgs e)
		{
			// Note edits re-render only once errors are shown, so the error line can clear as the
			// user types.
			if (showErrors) Render();
		}

		internal StaffMealPolicy Policy() => policy;

		internal void SetPolicy(StaffMealPolicy p)
		{
			policy = p;
			Render();
		}

		internal bool Validate()
		{
			// On failure, errors are switched on for good and drawn, and the caller gets false.
			if (PosStaffMeal.Problem(Draft()) == StaffMealProblem.None) return true;
			showErrors = true;
			Render();
			return false;
		}
	}

	/// <summary>Проверка подарочной карты по номеру.</summary>
	private sealed partial class GiftCardCheck
	{
		public TextBox number = null!;
		public bool checking;
		public ContentControl result = null!;
		public PosGiftCardLoadTexts tl = null!;
		public Button check = null!;
		public OrderTakingView view = null!;
		public LocationInfo location = null!;
		public PosFeatureCommandsTexts t = null!;
		public string cur = null!;

		/// <summary>
		/// The task is discarded so the button handler returns at once.
		/// </summary>
		internal void OnCheck() => _ = CheckAsync();

		internal void OnNumberChanged(object sender, TextChangedEventArgs e)
		{
			// The check button needs a non-blank number and no check in progress, and any edit
			// clears the previous result.
			check.IsEnabled = !checking && !string.IsNullOrWhiteSpace(number.Text);
			result.Content = null;
		}

		internal void OnNumberKey(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Return) return;
			// Enter is marked handled so it goes no further, then it runs the same check as the
			// button.
			e.Handled = true;
			_ = CheckAsync();
		}

		internal bool FocusNumber() => number.Focus();
	}
}
