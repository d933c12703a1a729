/*
 * Connects a design-mode session to the shell for saving layouts, recovering saves that did not
 * finish, and choosing profiles. Attach installs the extra menu items and adds a banner layer,
 * then AfterStart offers to take newer source changes or a transfer from another register. Open
 * and SaveAsync run a save through mode.SaveAsync, and ShowAsync turns each write result into a
 * flash message or a follow-up sheet. Each follow-up action (retry, retarget, retire, resolve)
 * goes back through Then into ShowAsync, and a Saving record carries the context across these
 * rounds. TakePendingAsync resends an outbox draft when the mode is entered, and ProfileAsync
 * exits the mode before it runs a profile operation.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Automation;
using DravaTra;
using DravaTra.App.Design.Fit;
using DravaTra.App.Design.Shell;
using DravaTra.App.Screens;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Data;
using DravaTra.Design.Model;
using DravaTra.Design.Session;
using DravaTra.Design.Texts;
using DravaTra.Design.Write;
using Garvora.Core.Support;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace DravaTra.App.Design.Save;

// Shell bridge for design mode: save, recovery and profile choices for layout designs.
public static class PosDesignSaveHost
{
	/// <summary>
	/// Holds per-mode flags keyed weakly on the mode, so an entry lasts only as long as its
	/// PosDesignMode and needs no removal.
	/// </summary>
	private static readonly ConditionalWeakTable<PosDesignMode, State> States = new();

	/// <summary>
	/// Holds workspace ids whose transfer offer was declined. The set is static, so a declined
	/// offer stays suppressed for every mode until the process ends.
	/// </summary>
	private static readonly HashSet<string> TransferDeclined = new(StringComparer.Ordinal);

	/// <summary>
	/// Sets the most conflict diff lines listed. One extra entry is requested so the code can tell
	/// when to add an ellipsis.
	/// </summary>
	private const int DiffShown = 6;

	private static PosSession S(PosDesignMode m)
	{
		return m.Shell.Session;
	}

	private static ICoreLog Log(PosDesignMode m)
	{
		return m.Shell.Window.Log;
	}

	internal static void Attach(PosDesignMode mode, PosDesignOverlay overlay)
	{
		// Installs the menu hook only once, since it is a process-wide static and every mode
		// shares it.
		if (PosDesignMoreSheet.Extra == null)
			PosDesignMoreSheet.Extra = MoreItems;
		// Reuses the existing State for a mode that is attached again, so the "later" and
		// "transfer asked" flags carry over between attaches.
		var st = States.GetValue(mode, _ => new State());
		st.Plate = null;
		var layer = new StackPanel
		{
			VerticalAlignment = VerticalAlignment.Top,
			HorizontalAlignment = HorizontalAlignment.Center,
			MaxWidth = 720,
			Margin = new Thickness(8, 6, 8, 0)
		};
		overlay.AddLayer(layer);
		// Runs the banner and transfer checks at Background priority, after the overlay has
		// finished its current work.
		overlay.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
			new Action(() => AfterStart(mode, st, layer)));
	}

	private static void AfterStart(PosDesignMode mode, State st, StackPanel layer)
	{
		var sess = mode.Session;
		// The session may have closed before this deferred callback runs.
		if (sess == null || sess.Closed) return;
		var file = sess.Start.File;
		var ph = mode.ContextNow();
		var status = PosDesignSave.Status(file, ph);
		layer.Children.Clear();
		// Shows the source banner only while editing the workspace the status refers to, only when
		// the source is ahead, and only if the person has not dismissed it.
		if (status.ProfileId == sess.Start.Workspace && status.SourceAhead && !st.SourceLater)
		{
			var src = status.SourceId;
			if (src != null)
			{
				var name = WorkspaceName(file, src);
				var take = Ux.Button(PosAppStrings.DesignModeSourceTake, "pos-dm-source-take",
					() => AskTakeSource(mode, name), ButtonKind.Tonal);
				// Dismissing the plate records SourceLater, so later attaches of the same mode do
				// not show the banner again.
				var plate = PosDesignFitBar.Plate(PosAppStrings.DesignModeSourceNews(name),
					"pos-dm-source-news", take, () => { st.SourceLater = true; layer.Children.Clear(); },
					DravaTra.App.Design.ListMode.PosDesignViewState.For(mode)?.Layout.MinTargetDip ?? Ux.Touch);
				// The plate builds its own close button labelled "✕", and this search finds it so
				// it can be given a stable automation id.
				var later = FindByContent(plate, "✕");
				if (later != null) AutomationProperties.SetAutomationId(later, "pos-dm-source-later");
				layer.Children.Add(plate);
			}
		}

		// Offers a transfer at most once per mode and only before any edit, because accepting it
		// replaces the layout being edited.
		if (!st.TransferAsked && !sess.Dirty)
		{
			var cand = PosDesignSaveRules.TransferCandidate(file, ph, Registers(mode),
				DateTimeOffset.UtcNow, TransferDeclined);
			if (cand != null)
			{
				st.TransferAsked = true;
				// Falls back to the profile name when the candidate has no device name.
				var who = cand.DeviceName ?? cand.Name;
				mode.Shell.Open(PosDesignSaveSheet.Confirm(mode.Shell,
					PosAppStrings.DesignModeTransferTitle(who),
					PosDesignSaveRules.ProfileCaption(cand, PosAppStrings.DesignModeOtherStale),
					PosAppStrings.DesignModeTransferOk, "pos-dm-transfer", "pos-dm-transfer-ok",
					"pos-dm-transfer-no", PosAppStrings.DesignModeTransferNo,
					() => ProfileAsync(mode, "transferProfile", cand.WorkspaceId, true),
					() => TransferDeclined.Add(cand.WorkspaceId), false), "design-transfer",
					SheetPlacement.Center, 480);
			}
		}
	}

	private static Button? FindByContent(DependencyObject root, string content)
	{
		// Walks the logical tree depth-first and returns the first Button whose string content
		// matches exactly, or null if none does.
		foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
		{
			if (child is Button b && b.Content is string t && t == content) return b;
			var inner = FindByContent(child, content);
			if (inner != null) return inner;
		}

		return null;
	}

	private static string WorkspaceName(JsonObject? file, string id)
	{
		var raw = file == null ? null : PosDesignSave.WorkspacesRaw(file);
		var name = PosDesignJson.Str(raw?[id]?["name"]);
		// Falls back to the raw id when the workspace is missing or its name is empty.
		return name is { Length: > 0 } ? name : id;
	}

	private static IReadOnlyList<PosDesignRegister> Registers(PosDesignMode mode)
	{
		// Prefers the mode's location and otherwise uses the location currently being taken.
		var loc = mode.Loc ?? S(mode).Controller.Taking.Value.Location?.Id;
		if (loc == null) return Array.Empty<PosDesignRegister>();
		try
		{
			var doc = new FilePosRegisterCache(S(mode).AccountDataDir).Doc(loc);
			// A missing cache document is passed on as null instead of being parsed.
			return PosDesignSaveRules.Registers(doc == null ? null : PosRegisterControl.Parse(doc));
		}
		catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
		{
			// If the cache cannot be read or parsed, the result is an empty register list, so the
			// callers just see no other registers.
			return Array.Empty<PosDesignRegister>();
		}
	}

	internal static void Open(PosDesignMode mode)
	{
		var sess = mode.Session;
		// Saving is offered only when there are unsaved edits.
		if (sess == null || sess.Closed || !sess.Dirty) return;
		var choice = PosDesignSaveRules.Choice(sess.Start.File, sess.Start.Workspace,
			mode.ContextNow(), Registers(mode), DateTimeOffset.UtcNow);
		// The choice callback starts SaveAsync without awaiting it, so the sheet closes while the
		// save keeps running.
		mode.Shell.Open(PosDesignSaveSheet.Choose(mode.Shell, choice, t => _ = SaveAsync(mode, t)),
			"design-save", SheetPlacement.Center, 520);
	}

	private static PosDesignSaveFlow? Flow(PosDesignMode mode, string? account, string? key, string? loc)
	{
		// A flow exists only when the account is non-empty and both key and location are known.
		// Every caller treats null as "cannot save here".
		return account is { Length: > 0 } && key != null && loc != null
			? new PosDesignSaveFlow(S(mode).DesignOutbox, Writer(mode), account, key, loc)
			: null;
	}

	private static PosDesignWriter Writer(PosDesignMode mode)
	{
		var s = S(mode);
		// The bucket is read through a lambda, so the writer uses the brand's bucket at write
		// time, not at construction.
		return new PosDesignWriter(s.Storage, () => s.Auth.Sessions.Brand.DataBucket,
			s.SendCloudFrame, null, (loc, rev) => s.SettingsLive.NoteApplied(loc, rev),
			new PosDesignHistoryWriter(s.Storage, () => s.Auth.Sessions.Brand.DataBucket));
	}

	private static async Task SaveAsync(PosDesignMode mode, string target)
	{
		var sess = mode.Session;
		if (sess == null || sess.Closed) return;
		// Captures the start file, view and workspace before the save, so later conflict and limit
		// handling can compare against the state when editing began.
		var ctx = new Saving(Flow(mode, mode.Account, mode.FileKey, mode.Loc), mode.Loc, sess.Start.File,
			sess.Start.View, sess.Start.Workspace, null, false);
		// Returns quietly with no flash when no flow can be built.
		if (ctx.Flow == null) return;
		S(mode).ShowFlash(PosAppStrings.DesignModeCoSaving);
		var w = await mode.SaveAsync(target, true);
		// A null write means mode.SaveAsync produced nothing to report.
		if (w == null) return;
		await ShowAsync(mode, ctx, w, target, null);
	}

	private static async Task ShowAsync(PosDesignMode mode, Saving sv, PosDesignWrite w, string target,
		Action<bool>? after)
	{
		var view = PosDesignSaveRules.View(w);
		Log(mode).Info("pos.design", $"design.save outcome={view.Outcome} target={target} {w.LogLine}");
		// Applies the written design locally only for a completed save that returned text.
		if (w.Kind == PosDesignSaveKind.Saved && w.Text != null)
			await S(mode).ApplyWrittenDesignAsync(sv.Loc, w.Text);
		var shell = mode.Shell;
		var dev = S(mode).DeviceId;
		switch (view.Next)
		{
			case PosDesignSaveNext.Done:
				var outcome = view.Outcome ?? "";
				if (outcome == "saved" || outcome == "savedLocal")
				{
					S(mode).ShowFlash(view.Outcome == "saved"
						? PosAppStrings.DesignModeSavedCloud : PosAppStrings.DesignModeSavedLocal);
					// For a finished save, after receives true only for a local save. In
					// TakePendingAsync that reopens the mode with the draft that is still pending.
					after?.Invoke(view.Outcome == "savedLocal");
				}
				else if (view.Outcome == "discarded")
				{
					after?.Invoke(false);
				}
				else
				{
					// Any other finished outcome is reported as denied or as no file. This result
					// sheet offers retry, resume and discard.
					var msg = view.Outcome == "denied"
						? PosAppStrings.DesignModeSaveDenied : PosAppStrings.DesignModeSaveNoFile;
					shell.Open(PosDesignSaveSheet.Result(shell, msg, view.Id, retry: Retry(mode, sv, target, after),
						resume: after == null ? null : () => after(true),
						discard: Discard(mode, sv, after)), "design-save-result", SheetPlacement.Center, 480);
				}

				break;

			case PosDesignSaveNext.Retry:
				// A save that can be retried gets a retry action but no discard.
				shell.Open(PosDesignSaveSheet.Result(shell, PosAppStrings.DesignModeSaveError,
					view.Id, retry: Retry(mode, sv, target, after),
					resume: after == null ? null : () => after(true), discard: null),
					"design-save-result", SheetPlacement.Center, 480);
				break;

			case PosDesignSaveNext.Rejected:
				// Maps the refusal code to a readable reason and falls back to the generic error
				// text.
				var reason = new PosDesignModeNamesTexts(S(mode).Text).Refuse(
					view.Code ?? "") ?? PosAppStrings.DesignModeSaveError;
				shell.Open(PosDesignSaveSheet.Result(shell, PosAppStrings.DesignModeSaveError + ": " + reason,
					view.Id, retry: null, resume: after == null ? null : () => after(true),
					discard: Discard(mode, sv, after)),
					"design-save-result", SheetPlacement.Center, 480);
				break;

			case PosDesignSaveNext.Limit:
				// Re-reads the current design file because the profile limit depends on what is
				// stored now. It falls back to the start file if the read yields nothing.
				var (lf, _, _) = await S(mode).ReadDesignFileAsync(sv.Loc, S(mode).Life) ?? (null, null, false);
				var startFile = lf ?? sv.StartFile;
				var choice = startFile == null ? null : PosDesignSaveRules.Choice(startFile, sv.Workspace,
					mode.ContextNow(), Registers(mode), DateTimeOffset.UtcNow);
				var freed = PosDesignSaveRules.RetireCandidates(startFile, dev, Registers(mode),
					DateTimeOffset.UtcNow);
				shell.Open(PosDesignSaveSheet.Limit(shell,
					choice?.WorkspaceOption == true && target == "device", freed,
					() => Then(mode, sv, "workspace", f => f.RetargetAsync(dev, "workspace",
					mode.ContextNow(), mode.ActorNow(), S(mode).Life), after),
					orphan => Then(mode, sv, target, f => f.RetireAndSaveAsync(dev, orphan,
					mode.ContextNow(), mode.ActorNow(), S(mode).Life), after)), "design-save-limit",
					SheetPlacement.Center, 520);
				break;

			case PosDesignSaveNext.Conflict:
				// Compares the workspace as it was at start with the version now stored, so the
				// conflict sheet can list what the other side changed.
				var (cf, _, _) = await S(mode).ReadDesignFileAsync(sv.Loc, S(mode).Life) ?? (null, null, false);
				var other = cf == null ? null
					: PosDesignSave.WorkspacesRaw(cf)?[sv.Workspace] as JsonObject;
				var fp = sv.StartFile == null ? null
					: PosDesignSave.WorkspacesRaw(sv.StartFile)?[sv.Workspace] as JsonObject;
				var names = new PosDesignModeNamesTexts(S(mode).Text);
				Func<string, string> label = mode.Shell.TakingView is { } tk ? tk.DesignLabel : id => id;
				// Asks for DiffShown + 1 entries, so with seven or more changes the list is cut to
				// the first six and "…" is appended.
				var diff = PosDesignSaveRules.Diff(fp, other, cf?["appearance"] as JsonObject,
					sv.View, DiffShown + 1).Select(d => d.Kind switch
				{
					"hidden" => PosAppStrings.DesignModeToastHidden(label(d.Id)),
					"shown" => PosAppStrings.DesignModeToastShown(label(d.Id)),
					_ => PosAppStrings.DesignModeToastMoved(label(d.Id),
						names.ZoneName(d.Zone ?? "") ?? d.Zone, d.Position)
				}).ToList();
				if (diff.Count > DiffShown)
				{
					var shown = new List<string>(diff.Take(DiffShown)) { "…" };
					diff = shown;
				}

				// Uses the workspace's own updatedAt and otherwise the file's. A missing or
				// unparsable time shows as "—".
				var updated = PosDesignJson.Str(other?["updatedAt"])
					?? PosDesignJson.Str(cf?["updatedAt"]);
				var when = PosDesignJson.ParseTime(updated) is { } msv
					? DateTimeOffset.FromUnixTimeMilliseconds(msv).ToLocalTime()
						.ToString("g", System.Globalization.CultureInfo.CurrentCulture) : "—";
				var body = PosAppStrings.DesignModeConflictBody(
					WorkspaceName(cf ?? sv.StartFile, sv.Workspace), when);
				// Counts the operations in this device's pending draft, so the sheet can say how
				// much local work is involved.
				var n = sv.Flow.Pending(dev)?.Draft.Ops.Count ?? 0;
				shell.Open(PosDesignSaveSheet.Conflict(shell, body, diff, r =>
					Then(mode, sv, target, f => f.ResolveAsync(dev, r, w.CloudRev,
					mode.ContextNow(), mode.ActorNow(), S(mode).Life), after), n),
					"design-conflict", SheetPlacement.Center, 520);
				break;
		}
	}

	private static Action Retry(PosDesignMode mode, Saving sv, string target, Action<bool>? after)
	{
		// Each retry reads the device id, context and actor again at the moment it is tapped.
		return () => Then(mode, sv, target, f => f.RetryAsync(S(mode).DeviceId, mode.ContextNow(),
			mode.ActorNow(), S(mode).Life), after);
	}

	private static Action Discard(PosDesignMode mode, Saving sv, Action<bool>? after)
	{
		return () =>
		{
			var a = mode.Account;
			// The outbox entry is dropped only when an account is known. The log entry and the
			// after call happen either way.
			if (a is { Length: > 0 })
				S(mode).DesignOutbox.Discard(a, sv.Loc, S(mode).DeviceId);
			Log(mode).Info("pos.design", "design.save outcome=discardedByPerson");
			after?.Invoke(false);
		};
	}

	/// <summary>
	/// Runs one follow-up step and passes its result back through ShowAsync, so retries, retargets
	/// and resolutions can chain without limit.
	/// </summary>
	private static async Task Then(PosDesignMode mode, Saving sv, string target,
		Func<PosDesignSaveFlow, Task<PosDesignWrite?>> step, Action<bool>? after)
	{
		PosDesignWrite? w2;
		try
		{
			w2 = await step(sv.Flow);
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			Log(mode).Warn("pos.design", "сохранение настройки экрана", ex);
			w2 = new PosDesignWrite(PosDesignSaveKind.Failed, null, null, null, null, null, null, null);
		}

		await ShowAsync(mode, sv, w2!, target, after);
	}

	internal static bool TakePending(PosDesignMode mode, PosDesignPending pending, PosDesignVia via,
		bool approved)
	{
		// Starts the resend without awaiting it and always returns true.
		_ = TakePendingAsync(mode, pending, via, approved);
		return true;
	}

	private static async Task TakePendingAsync(PosDesignMode mode, PosDesignPending pending,
		PosDesignVia via, bool approved)
	{
		var loc = pending.Draft.LocationId!;
		var acc = await mode.AccountAsync();
		var key = await S(mode).DesignKeyAsync(loc, S(mode).Life);
		var flow = Flow(mode, acc, key, loc);
		if (flow == null)
		{
			// Without a flow nothing is resent, and the mode simply opens without the draft.
			await mode.OpenAfterPendingAsync(via, approved, pending.Draft);
			return;
		}

		// Marshals the reopen onto the UI dispatcher. When resume is true it takes whatever draft
		// is still pending in the outbox at that moment.
		void Reopen(bool resume)
		{
			_ = mode.Shell.Dispatcher.InvokeAsync(() =>
				mode.OpenAfterPendingAsync(via, approved,
					resume ? flow.Pending(S(mode).DeviceId)?.Draft : null)).Task.Unwrap();
		}

		var (file, _, _) = await S(mode).ReadDesignFileAsync(loc, S(mode).Life) ?? (null, null, false);
		// The options are fixed to this device's form factor with the function pad on, because no
		// editing session exists yet to supply a view.
		var sv = new Saving(flow, loc, file, new PosScreenDesignOptions
		{
			FormFactor = PosFormFactors.Id(S(mode).FormFactor),
			FunctionPad = true
		}, pending.Draft.Workspace, via, approved);
		PosDesignWrite w;
		try
		{
			w = await flow.RetryAsync(S(mode).DeviceId, mode.ContextNow(), mode.ActorNow(), S(mode).Life);
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			Log(mode).Warn("pos.design", "досылка настройки экрана на входе", ex);
			w = new PosDesignWrite(PosDesignSaveKind.Failed, null, null, null, null, null, null, null);
		}

		// If the resend is still retryable, no sheet is shown and the mode reopens with the
		// pending draft.
		if (w.Retry)
		{
			Log(mode).Info("pos.design", "design.pending " + w.LogLine);
			Reopen(true);
			return;
		}

		// Reopen is the after callback, so result sheets decide whether the mode comes back with
		// the draft or without it.
		await ShowAsync(mode, sv, w, pending.Draft.SavedTarget ?? "device", Reopen);
	}

	private static IEnumerable<Button> MoreItems(PosDesignMode mode, Action close)
	{
		var sess = mode.Session;
		// The method is an iterator, so registers and profiles are read only when the menu
		// enumerates it.
		if (sess == null || sess.Closed) yield break;
		var abandon = Ux.Button(PosAppStrings.DesignModeRevert, "pos-dm-revert", () =>
		{
			close();
			Revert(mode);
		}, enabled: sess.Dirty);
		yield return abandon;
		// Reset is allowed only when the session edits this device's own profile. Otherwise the
		// button is disabled, with a tooltip and help text pointing elsewhere.
		var built = PosDesignSave.DeviceProfileId(sess.Start.File, S(mode).DeviceId)
			== sess.Start.Workspace;
		var reset = Ux.Button(PosAppStrings.DesignModeReset, "pos-dm-reset", () =>
		{
			close();
			AskReset(mode);
		}, enabled: built);
		if (!built) reset.ToolTip = PosAppStrings.DesignModeResetOnSite;
		AutomationProperties.SetHelpText(reset, built ? "" : PosAppStrings.DesignModeResetOnSite);
		yield return reset;
		// The "other profiles" item is enabled only when at least one other profile exists.
		var others = PosDesignSaveRules.Profiles(sess.Start.File, S(mode).DeviceId, Registers(mode),
			DateTimeOffset.UtcNow);
		yield return Ux.Button(PosAppStrings.DesignModeOtherTitle, "pos-dm-take-other", () =>
		{
			close();
			OpenOthers(mode);
		}, enabled: others.Count > 0);
		yield return Ux.Button(PosAppStrings.DesignModeHistoryOnSite, "pos-dm-history", () =>
		{
			close();
			mode.OpenSite();
		});
	}

	private static void Revert(PosDesignMode mode)
	{
		var sess = mode.Session;
		// Ignores the request when there is nothing to undo. AfterRevert runs only after RevertAll
		// has restored the state.
		if (sess == null || sess.Closed || !sess.Dirty) return;
		sess.RevertAll();
		mode.AfterRevert();
		Log(mode).Info("pos.design", "design.op op=revert");
	}

	private static void AskReset(PosDesignMode mode)
	{
		var sess = mode.Session;
		if (sess == null || sess.Closed) return;
		// The reset target is the workspace named in basedOn. When none is recorded, generic
		// wording is used.
		var src = PosDesignJson.Str(((PosDesignSave.WorkspacesRaw(sess.Start.File)?[sess.Start.Workspace]
			as JsonObject)?["basedOn"]?["workspaceId"]));
		var who = src == null ? PosAppStrings.DesignModeTargetWorkspace
			: WorkspaceName(sess.Start.File, src);
		mode.Shell.Open(PosDesignSaveSheet.Confirm(mode.Shell, PosAppStrings.DesignModeResetTitle,
			PosAppStrings.DesignModeResetBody(who), PosAppStrings.DesignModeResetOk,
			"pos-dm-reset-sheet", "pos-dm-reset-ok", "pos-dm-reset-back",
			PosAppStrings.DesignModeBack,
			() => ProfileAsync(mode, "revertProfile", null, true, false), null, true), "design-reset",
			SheetPlacement.Center, 480);
	}

	private static void AskTakeSource(PosDesignMode mode, string name)
	{
		mode.Shell.Open(PosDesignSaveSheet.Confirm(mode.Shell,
			PosAppStrings.DesignModeSourceNews(name), PosAppStrings.DesignModeSourceTakeConfirm,
			PosAppStrings.DesignModeSourceTake, "pos-dm-source-sheet", "pos-dm-source-take-ok",
			"pos-dm-source-take-back", PosAppStrings.DesignModeBack,
			() => ProfileAsync(mode, "takeSource", null, true)), "design-source", SheetPlacement.Center, 480);
	}

	private static void OpenOthers(PosDesignMode mode)
	{
		var sess = mode.Session;
		if (sess == null || sess.Closed) return;
		var others = PosDesignSaveRules.Profiles(sess.Start.File, S(mode).DeviceId, Registers(mode),
			DateTimeOffset.UtcNow);
		mode.Shell.Open(PosDesignSaveSheet.Others(mode.Shell, others,
			id => ProfileAsync(mode, "copyProfile", id, true)), "design-other", SheetPlacement.Center, 520);
	}

	private static async Task ProfileAsync(PosDesignMode mode, string kind, string? arg,
		bool dropDraft, bool reopen = true)
	{
		var sess = mode.Session;
		if (sess == null || sess.Closed) return;
		var flow = Flow(mode, mode.Account, mode.FileKey, mode.Loc);
		var loc = mode.Loc;
		// Builds the flow and captures the location before exiting, then closes design mode before
		// the profile operation runs.
		mode.Exit(PosDesignExitKind.Close);
		// If no flow or location is available, the mode has already closed and nothing is written.
		if (flow == null || loc == null) return;
		PosDesignWrite w;
		try
		{
			w = await flow.ProfileAsync(kind, arg, mode.ContextNow(), mode.ActorNow(), dropDraft);
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			Log(mode).Warn("pos.design", "исход профиля настройки экрана", ex);
			w = new PosDesignWrite(PosDesignSaveKind.Failed, null, null, null, null, null, null, null);
		}

		Log(mode).Info("pos.design", "design.profile kind=" + kind + " " + w.LogLine);
		if (w.Kind == PosDesignSaveKind.Saved)
		{
			if (w.Text != null) await S(mode).ApplyWrittenDesignAsync(loc, w.Text);
			S(mode).ShowFlash(PosAppStrings.DesignModeSavedCloud);
			// Reopens through the menu path as approved, with no draft, once the profile write has
			// been saved.
			if (reopen) await mode.OpenAfterPendingAsync(PosDesignVia.Menu, true, null);
			return;
		}

		// Chooses the flash by write kind: a limit shows the no-file text, a denial shows the
		// denied text, and anything else shows the generic error.
		S(mode).ShowFlash(w.Kind == PosDesignSaveKind.Limit ? PosAppStrings.DesignModeSaveNoFile
			: w.Kind == PosDesignSaveKind.Denied ? PosAppStrings.DesignModeSaveDenied
				: PosAppStrings.DesignModeSaveError);
	}

	/// <summary>
	/// Carries what ShowAsync and its follow-ups need across repeated rounds.
	/// </summary>
	private sealed record Saving(PosDesignSaveFlow? Flow, string? Loc, JsonObject? StartFile,
		PosScreenDesignOptions View, string Workspace, PosDesignVia? Via, bool Approved);

	/// <summary>
	/// Per-mode flags that persist while the mode object is alive.
	/// </summary>
	private sealed class State
	{
		public bool SourceLater;
		public bool TransferAsked;
		public UIElement? Plate;
	}
}
