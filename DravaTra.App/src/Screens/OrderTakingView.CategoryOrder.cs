/*
 * Lets staff reorder category chips on the order-taking screen and, in a separate dialog, pause
 * ad-screen monitors. A keyboard move or a drop on a sibling chip goes through MoveCategory, which
 * computes the new sibling order and either stores it as this device's own layer or queues it for
 * publishing. Queued changes are sent after a 600 ms quiet period by FlushCategoryOrderAsync,
 * which keeps the outcome in _catLast for the hint line and, when offline, retries once the
 * network comes back. Grips and chips are rebuilt on each queued render from fields such as
 * _catPicked and _catFocus, and drag state spans several handlers through _catDragFrom,
 * _catDragBefore and _catDragDropped. The pause dialog gathers scope, duration and reason and
 * returns an operation object, or null on cancel.
 */
using System;
using Garvora.Core.Support;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DravaTra.Service.Arrange;

namespace DravaTra.App.Screens
{
    public sealed partial class OrderTakingView : UserControl
    {
        /// <summary>
        /// Applies one reorder step to the category's sibling layer. PosCategoryOrder.Move returns
        /// the new id sequence or null; a null or identical sequence ends the call with nothing
        /// stored, logged or rendered. In publish mode the change joins the pending list and
        /// restarts the debounce; otherwise it replaces this device's own layer and nothing is
        /// sent.
        /// </summary>
        private void MoveCategory(string id, CategoryMoveKind kind, int index = 0)
        {
            // Without a current location there is nowhere to keep the order, so the move is
            // ignored.
            var loc = _ui.Location?.Id;
            if (loc is null) return;
            var parent = CategoryParent(id);
            var layer = CategorySiblings(parent);
            var next = PosCategoryOrder.Move(layer, id, kind, index);
            if (next is null || next.SequenceEqual(layer)) return;

            var change = CategoryOrderChange.Set(parent, next);
            if (CatPublishes)
            {
                CatLocal.Add(loc, change);
                _catRev++;
                // The timer is made on first use and reused; Stop then Start restarts the 600 ms
                // countdown, so a burst of moves leads to one flush 600 ms after the last of them.
                _catTimer ??= NewCategoryTimer();
                _catTimer.Stop();
                _catTimer.Start();
            }
            else
            {
                CatLocal.SetOwn(loc, change);
                _catRev++;
            }
            // The log records only whether the parent is the root, the move kind and counts, not
            // category ids.
            Session.Log.Info("pos.arrange", $"category move parent={(parent.Length == 0 ? "root" : "sub")} kind={kind} n={next.Count} publish={(CatPublishes ? 1 : 0)}");
            PlaceOwnHint(parent);
            QueueRender();
        }

        /// <summary>
        /// Flashes a notice when CatPlace for the current UI state has an entry keyed by the parent
        /// whose order just changed.
        /// </summary>
        private void PlaceOwnHint(string parent)
        {
            if (CatPlace(_ui).ContainsKey(parent))
                Session.ShowFlash(Strings.PosAppStrings.DesignModeCoPlaceOwn);
        }

        private System.Windows.Threading.DispatcherTimer NewCategoryTimer()
        {
            // The timer is bound to this control's Dispatcher, so the tick and the flush it starts
            // run on the UI thread, and Background priority lets input and rendering go first.
            var t = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background, Dispatcher)
                { Interval = TimeSpan.FromMilliseconds(600) };
            // The tick stops the timer first, making each restart fire exactly once.
            t.Tick += (_, _) => { t.Stop(); _ = FlushCategoryOrderAsync(); };
            return t;
        }

        /// <summary>
        /// Sends the pending category changes for the current location. Only one flush runs at a
        /// time: _catSaving makes an overlapping call return at once, and the check near the end
        /// starts another pass for changes queued meanwhile.
        /// </summary>
        private async System.Threading.Tasks.Task FlushCategoryOrderAsync()
        {
            if (_catSaving) return;
            var loc = _ui.Location?.Id;
            if (loc is null) return;
            // When the first list from CatDisk is empty there is nothing to send, and the method
            // exits before any network check.
            if (CatDisk(loc).Item1.Count == 0) return;
            // Offline, the changes stay queued: the status becomes Local, the reconnect hook is
            // wired, and nothing is sent.
            if (!Session.Network.IsOnline())
            {
                _catLast = CategoryOrderSaveKind.Local;
                WireCategoryRetry(false);
                Session.ShowFlash(Strings.PosAppStrings.DesignModeSavedLocal);
                QueueRender();
                return;
            }

            _catSaving = true;
            // Both values are read before the first await, so a successful save records the state
            // as it was when the flush began, not as later moves left it.
            var shown = CatPoint(_ui, loc);
            var readAt = _ui.View.CategoryOrder;
            QueueRender();
            CategoryOrderSave save;
            try
            {
                // The owner id is looked up on every flush and, with the location, builds the
                // settings path that CatSync writes to.
                var owner = await Session.Auth.Sessions.CurrentOwnerIdAsync(Session.Life);
                save = await CatSync.FlushAsync(DravaTra.Catalog.PosViewSettingsRepository.LocationPath(owner, loc), loc, Session.Life);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Any failure other than cancellation becomes an Error result with no revision; a
                // cancellation leaves the method once the finally block has run.
                save = new CategoryOrderSave(CategoryOrderSaveKind.Error, null, null);
            }
            finally
            {
                // Clearing the flag in finally means a thrown cancellation cannot leave every
                // later flush returning at the guard.
                _catSaving = false;
            }

            // _catRev is bumped after every finished attempt, whatever its result.
            _catRev++;
            _catLast = save.Kind;
            Session.Log.Info("pos.arrange", $"category save kind={save.Kind}");
            switch (save.Kind)
            {
                case CategoryOrderSaveKind.Saved:
                    // Saved and Unchanged both remember the location, the CatPoint list and the
                    // view's order as read at the start; Saved also raises a settings-changed
                    // message carrying the new revision and naming both the categoryOrder and
                    // tileOrder sections.
                    _catHeld = (loc, shown, readAt);
                    Session.SettingsLive.OnMessage("pos.settings.changed", new System.Text.Json.Nodes.JsonObject
                    {
                        ["file"] = "pos-settings",
                        ["locationId"] = loc,
                        ["rev"] = save.Rev,
                        ["sections"] = new System.Text.Json.Nodes.JsonArray("categoryOrder", "tileOrder"),
                        ["by"] = "other"
                    });
                    break;
                case CategoryOrderSaveKind.Unchanged:
                    _catHeld = (loc, shown, readAt);
                    break;
                case CategoryOrderSaveKind.NoFile:
                    Session.ShowFlash(Strings.PosAppStrings.DesignModeSaveNoFile);
                    break;
                // NoFile and NoRights only flash a message and wire no reconnect retry.
                case CategoryOrderSaveKind.NoRights:
                    Session.ShowFlash(Strings.PosAppStrings.DesignModeSaveDenied);
                    break;
                // Local and the default branch, which covers Error, wire the reconnect hook so the
                // queued changes are tried again when the network returns.
                case CategoryOrderSaveKind.Local:
                    WireCategoryRetry(false);
                    Session.ShowFlash(Strings.PosAppStrings.DesignModeSavedLocal);
                    break;
                default:
                    WireCategoryRetry(false);
                    Session.ShowFlash(Strings.PosAppStrings.DesignModeSaveError);
                    break;
            }

            // Changes made while the save ran go out right away unless a timed flush is already due.
            if (save.Done && CatDisk(loc).Item1.Count > 0 && _catTimer is not { IsEnabled: true })
                _ = FlushCategoryOrderAsync();
            QueueRender();
        }

        /// <summary>
        /// Subscribes to connectivity changes at most once per control, guarded by _catNetWired;
        /// each switch to online queues a flush on the dispatcher, which returns at once if nothing
        /// is pending or a save is running. With retryNow set and the network up, a flush is also
        /// queued straight away at Background priority.
        /// </summary>
        private void WireCategoryRetry(bool retryNow)
        {
            if (!_catNetWired)
            {
                _catNetWired = true;
                Session.Network.Online.Changed += online =>
                {
                    if (online)
                        _ = Dispatcher.BeginInvoke((Func<System.Threading.Tasks.Task>)(() => FlushCategoryOrderAsync()));
                };
            }
            if (retryNow && Session.Network.IsOnline())
                _ = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    (Func<System.Threading.Tasks.Task>)(() => FlushCategoryOrderAsync()));
        }

        /// <summary>
        /// Decides whether the reset button has anything to clear: in publish mode a non-empty
        /// CatPoint list or tile order, otherwise the device's own list from CatDisk.
        /// </summary>
        private bool CategoryOwnLayer()
        {
            var loc = _ui.Location?.Id;
            if (loc is null) return false;
            return CatPublishes
                ? CatPoint(_ui, loc).Count > 0 || TileOrderNow().Count > 0
                : CatDisk(loc).Own.Count > 0;
        }

        /// <summary>
        /// Asks for confirmation, then clears the category order; in publish mode the reset is sent
        /// at once instead of waiting for the debounce.
        /// </summary>
        private async System.Threading.Tasks.Task ResetCategoryOrderAsync()
        {
            var loc = _ui.Location?.Id;
            if (loc is null) return;
            var publish = CatPublishes;

            var label = new System.Windows.Controls.TextBlock
            {
                Text = publish ? Strings.PosAppStrings.DesignModeCoResetAskPublish : Strings.PosAppStrings.DesignModeCoResetAskDevice,
                TextWrapping = System.Windows.TextWrapping.Wrap, MaxWidth = 460
            };
            // The location is checked again after the dialog closes, since it may have changed
            // while the dialog was open; the reset is then dropped.
            if (!await Garvora.UI.Controls.GarvoraDialogs.ShowAsync(this, new Garvora.UI.Controls.GarvoraDialog
            {
                Title = Strings.PosAppStrings.DesignModeCoResetMenu,
                Content = label,
                PrimaryText = Strings.PosAppStrings.DesignModeCoResetYes,
                SecondaryText = Strings.PosAppStrings.DesignModeCancel,
                PrimaryTestId = DravaTra.App.Ui.Ux.Id("pos-catorder-reset-confirm"),
                SecondaryTestId = DravaTra.App.Ui.Ux.Id("pos-catorder-reset-cancel")
            }.TestId("pos-catorder-reset-dialog")) || _ui.Location?.Id != loc) return;

            _catPicked = null;
            if (publish)
            {
                // The reset rewrites the tile order too.
                _tileOrderTimer?.Stop();
                // Pending tile changes and the local tile list for this location are emptied and
                // the tile timer is stopped, so no earlier tile order is sent after the reset.
                TilePending.Clear(loc);
                _tileLocal = (loc, []);
                CatLocal.Add(loc, CategoryOrderChange.ResetAll(true));
                _catRev++;
                // The category timer is stopped because the flush below runs now; if a save is
                // already in progress that call returns at once and the reset stays queued.
                _catTimer?.Stop();
                Session.Log.Info("pos.arrange", "category reset publish=1");
                QueueRender();
                await FlushCategoryOrderAsync();
            }
            else
            {
                // Device mode only replaces the own layer; nothing goes over the network.
                CatLocal.SetOwn(loc, CategoryOrderChange.ResetAll(true));
                _catRev++;
                Session.Log.Info("pos.arrange", "category reset publish=0");
                QueueRender();
            }
        }

        /// <summary>
        /// Builds the single hint line shown while arranging: the picked category's name or a mode
        /// hint, then the save status. A status appears while saving, and otherwise only in publish
        /// mode with changes still queued; Saved and Unchanged add none. Example: publish mode, one
        /// change queued, last result NoRights gives the entry text followed by " · " and the
        /// denied message.
        /// </summary>
        private UIElement CategoryArrangeLine()
        {
            var publish = CatPublishes;
            var loc = _ui.Location?.Id;
            var entry = _catPicked is { } c ? Strings.PosAppStrings.DesignModeCoPicked(CategoryName(c))
                : publish ? Strings.PosAppStrings.DesignModeCoHintPublish : Strings.PosAppStrings.DesignModeCoHintDevice;
            var saved = _catSaving ? Strings.PosAppStrings.DesignModeCoSaving
                : loc is null || !publish || CatDisk(loc).Item1.Count == 0
                    ? null
                : _catLast switch
                {
                    CategoryOrderSaveKind.NoFile => Strings.PosAppStrings.DesignModeSaveNoFile,
                    CategoryOrderSaveKind.NoRights => Strings.PosAppStrings.DesignModeSaveDenied,
                    CategoryOrderSaveKind.Error => Strings.PosAppStrings.DesignModeSaveError,
                    CategoryOrderSaveKind.Local => Strings.PosAppStrings.DesignModeSavedLocal,
                    _ => null
                };
            var note = DravaTra.App.Ui.Ux.Caption("✥ " + Strings.PosAppStrings.DesignModeCoEntry + ": " + entry + (saved is null ? "" : " · " + saved));
            note.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "Pos.InfoText");
            // NoWrap with a character ellipsis keeps the hint to one row; the tooltip holds the
            // full text when it is cut.
            note.TextWrapping = System.Windows.TextWrapping.NoWrap;
            note.TextTrimming = System.Windows.TextTrimming.CharacterEllipsis;
            note.ToolTip = note.Text;
            note.Margin = new System.Windows.Thickness(0, 2, 0, 0);
            return DravaTra.App.Ui.Ux.Group("pos-arrange-category-hint", note, entry);
        }

        private System.Windows.Controls.Button CategoryResetButton()
        {
            var loc = _ui.Location?.Id;
            // The label becomes DesignModeCsAsPoint when this device does not publish and CatPoint
            // or CatPlace has entries. The button is enabled only when no save runs and
            // CategoryOwnLayer finds something to clear.
            var relabel = !CatPublishes && loc is not null
                          && (CatPoint(_ui, loc).Count > 0 || CatPlace(_ui).Count > 0);
            var reset = DravaTra.App.Ui.Ux.Button(
                "↺ " + (relabel ? Strings.PosAppStrings.DesignModeCsAsPoint : Strings.PosAppStrings.DesignModeCoResetMenu),
                DravaTra.App.Ui.Ux.Id("pos-catorder-reset"),
                () => _ = ResetCategoryOrderAsync(),
                DravaTra.App.Ui.ButtonKind.Normal,
                enabled: !_catSaving && CategoryOwnLayer());
            reset.Margin = new System.Windows.Thickness(8, 0, 8, 0);
            return reset;
        }

        // The per-category handle; appears only while the order is edited.
        private System.Windows.Controls.Button? CategoryGrip(string id, string name)
        {
            // No grip outside arrange mode, and none for a category without siblings, since a
            // single category has nothing to swap with.
            if (!_arrangeOn || CategorySiblings(CategoryParent(id)).Count < 2) return null;
            var picked = _catPicked == id;
            var grip = new System.Windows.Controls.Button
            {
                Content = "✥",
                Padding = new System.Windows.Thickness(0),
                Margin = new System.Windows.Thickness(0, 0, 2, 6),
                Focusable = true,
                Tag = GripTag + id
            };
            grip.SetResourceReference(System.Windows.Controls.Control.StyleProperty, "Pos.Button.Quiet");
            grip.SetResourceReference(System.Windows.Controls.Control.MinWidthProperty, "Pos.Size.Target");
            grip.SetResourceReference(System.Windows.Controls.Control.MinHeightProperty, "Pos.Size.Chip");
            grip.SetResourceReference(System.Windows.Controls.Control.FontSizeProperty, "Pos.FontSize.Body");
            grip.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, picked ? "Pos.AccentText" : "Pos.TextSecondary");
            // The picked grip gets a 3-unit accent border and the automation item status "picked",
            // which automation clients can read.
            if (picked)
            {
                grip.SetResourceReference(System.Windows.Controls.Control.BorderBrushProperty, "Pos.Accent");
                grip.BorderThickness = new System.Windows.Thickness(3);
                System.Windows.Automation.AutomationProperties.SetItemStatus(grip, "picked");
            }
            System.Windows.Automation.AutomationProperties.SetAutomationId(grip, DravaTra.App.Ui.Ux.Id("pos-category-grip-" + id));
            System.Windows.Automation.AutomationProperties.SetName(grip, Strings.PosAppStrings.DesignModeActPlace + ": " + name);
            // A drag raises this Click too (the release lands on the grip); the
            // flag keeps the drop's pick across it.
            grip.Click += (_, _) =>
            {
                if (_catDragDropped) { _catDragDropped = false; return; }
                GripTap(id);
            };
            grip.PreviewKeyDown += (_, e) =>
            {
                // Only unmodified keys that KeyMove maps to a move kind are taken; other keys keep
                // their normal handling. The grip is picked and marked for focus because the
                // render queued after the move rebuilds every grip.
                if (Keyboard.Modifiers != ModifierKeys.None || KeyMove(e.Key) is not { } kind) return;
                e.Handled = true;
                _catPicked = id;
                _catFocus = id;
                MoveCategory(id, kind);
                QueueRender();
            };
            // When a render has replaced this grip, focus returns to the new one once it loads;
            // Input priority runs after pending layout and render work, clearing _catFocus lets
            // only one grip take it, and IsVisible skips a grip that is built but not shown.
            if (_catFocus == id)
                grip.Loaded += (_, _) => Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (Action)(() =>
                {
                    if (_catFocus != id || !grip.IsVisible) return;
                    _catFocus = null;
                    grip.Focus();
                    Keyboard.Focus(grip);
                }));
            WireCategoryDrag(grip, id);
            WireCategoryDrop(grip, id);
            return grip;
        }

        /// <summary>
        /// Starts a WPF drag from a grip. The press records which grip and where; a move with the
        /// button still down past the slop starts DoDragDrop, which does not return until the drag
        /// ends.
        /// </summary>
        private void WireCategoryDrag(System.Windows.Controls.Button b, string id)
        {
            Garvora.UI.Theme.TouchScrolling.SetOwnsTouch(b, true);
            DravaTra.App.Ui.PosTouch.SetHoldOff(b, true);

            b.PreviewMouseLeftButtonDown += (_, e) =>
                _catDragFrom = (id, e.GetPosition(b));
            b.PreviewMouseLeftButtonUp += (_, _) => _catDragFrom = null;
            b.PreviewMouseMove += (_, e) =>
            {
                // The id check ignores a press that was recorded on a different grip.
                if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed || _catDragFrom is not (var id0, var grab) || id0 != id) return;
                var offset = e.GetPosition(b) - grab;
                // Each axis uses the larger of ArrangeDragSlop and the system drag distance.
                // Example: with both limits at 4, an offset of (3, 5) starts a drag because 5
                // reaches 4, while (3, 3) does not.
                var slopX = Math.Max(ArrangeDragSlop, SystemParameters.MinimumHorizontalDragDistance);
                var slopY = Math.Max(ArrangeDragSlop, SystemParameters.MinimumVerticalDragDistance);
                if (Math.Abs(offset.X) < slopX && Math.Abs(offset.Y) < slopY) return;
                // Consumed once for the drag in hand, whether it then drops or
                // ends outside a target; the next press starts again.
                _catDragFrom = null;
                // The pick from before the drag is kept so it can be restored if nothing is
                // dropped; the dragged category is the pick meanwhile.
                _catDragBefore = _catPicked;
                _catDragDropped = false;
                _catPicked = id;
                var trace = "category drag input=" + (e.StylusDevice is null ? "mouse" : "touch");
                DragDropEffects effect;
                try
                {
                    // The target's Drop handler runs inside this call and sets _catDragDropped
                    // before it returns.
                    effect = DragDrop.DoDragDrop(b, new DataObject(CategoryDragFormat, id), DragDropEffects.Move);
                }
                finally
                {
                    // Esc or a drop outside every chip: the pick goes back to what it was.
                    if (!_catDragDropped && _catPicked == id) _catPicked = _catDragBefore;
                    _catDragBefore = null;
                    if (b.IsMouseCaptured) b.ReleaseMouseCapture();
                    // Background priority lets pending input, including a Click raised by the
                    // release, see the flag before it is cleared, so a later plain tap is not
                    // swallowed.
                    _ = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Func<bool>)(() => _catDragDropped = false));
                }
                // The log runs after finally, but the flag reset is deferred, so dropped still
                // reports this drag's result.
                Session.Log.Info("pos.arrange", $"{trace} dropped={(_catDragDropped ? 1 : 0)} effect={effect}");
                QueueRender();
            };
        }

        // Drop on a chip of the same parent: the dragged category takes its place.
        private void WireCategoryDrop(System.Windows.Controls.Control target, string id)
        {
            // Drop targets are set up only in arrange mode.
            if (!_arrangeOn) return;
            target.AllowDrop = true;
            target.DragOver += (_, e) =>
            {
                // Move is offered only for a category id other than the target's that shares its
                // parent; anything else shows the no-drop effect.
                e.Effects = e.Data.GetData(CategoryDragFormat) is string d && d != id && CategoryParent(d) == CategoryParent(id)
                    ? DragDropEffects.Move : DragDropEffects.None;
                e.Handled = true;
            };
            target.Drop += (_, e) =>
            {
                // Data that is not a category id is left unhandled for other handlers.
                if (e.Data.GetData(CategoryDragFormat) is not string d) return;
                e.Handled = true;
                _catDragDropped = true;
                // A drop onto the grip it came from counts as a tap: the pre-drag pick is
                // restored, then GripTap runs.
                if (d == id) { _catPicked = _catDragBefore; GripTap(id); return; }
                // PlaceAt gives the index within the target's layer; with no arrange area or no
                // index the drop is still taken but nothing moves, and the dragged category stays
                // picked.
                if (_area is not { } area
                    || PosCategoryArrangeRules.PlaceAt(area, d, id) is not { } place)
                    return;
                e.Effects = DragDropEffects.Move;
                _catPicked = null;
                // The pick is cleared and CategoryMoveKind.Here places the dragged category at the
                // index from PlaceAt.
                MoveCategory(d, CategoryMoveKind.Here, place);
            };
        }

        /// <summary>
        /// In arrange mode, puts the grip in front of the chip, makes the chip a drop target and
        /// gives the picked chip an accent border; the chip itself is added in every mode.
        /// </summary>
        private void AddCategoryChip(System.Windows.Controls.Panel row, string id, string name,
            System.Windows.Controls.Primitives.ToggleButton chip)
        {
            if (_arrangeOn)
            {
                if (CategoryGrip(id, name) is { } grip) row.Children.Add(grip);
                WireCategoryDrop(chip, id);
                if (_catPicked == id)
                {
                    chip.SetResourceReference(System.Windows.Controls.Control.BorderBrushProperty, "Pos.Accent");
                    chip.BorderThickness = new System.Windows.Thickness(3);
                }
            }
            row.Children.Add(chip);
        }

        /// <summary>A point on the local clock: the time, or the date and time when not today.</summary>
        private static string Clock(DateTimeOffset at)
        {
            // DateTime.Today is the local date, so the value is converted first; "t" then gives
            // the short time and "g" the short date with short time, both in the current culture.
            var local = at.ToLocalTime();
            return local.Date == DateTime.Today
                ? local.ToString("t", System.Globalization.CultureInfo.CurrentCulture)
                : local.ToString("g", System.Globalization.CultureInfo.CurrentCulture);
        }

        // One monitor: the heading names it. Several: a scope picker comes first
        // - this one or the whole location - and the name sits on the button.
        private async System.Threading.Tasks.Task<System.Text.Json.Nodes.JsonObject?> AskAdPauseAsync(
            DravaTra.Service.AdScreen.AdScreenTexts t, DravaTra.Service.AdScreen.AdMonitorView? monitor, int monitors)
        {
            // With no monitor the whole location is paused and all stays true, because the scope
            // picker is only added when a monitor is given and there is more than one; monitor.Id
            // below is therefore reached only with a monitor.
            bool all = monitor is null;
            DravaTra.Service.AdScreen.AdDuration duration = DravaTra.Service.AdScreen.AdDuration.Manual;
            string? reason = null;
            // The three hosts are not tab stops themselves, so keyboard focus goes straight to the
            // controls Fill places in them.
            System.Windows.Controls.ContentControl scope = new() { IsTabStop = false, Focusable = false };
            System.Windows.Controls.ContentControl dur = new() { IsTabStop = false, Focusable = false };
            System.Windows.Controls.ContentControl why = new() { IsTabStop = false, Focusable = false };

            // Fill runs before the panel is built so every host already has content.
            Fill();

            var hint = DravaTra.App.Ui.Ux.Caption(t.PauseHint);
            hint.TextWrapping = System.Windows.TextWrapping.Wrap;
            var panel = DravaTra.App.Ui.Ux.Column(8, hint);
            if (monitor is not null && monitors > 1) panel.Children.Add(DravaTra.App.Ui.Ux.Labeled(t.Scope, scope));
            panel.Children.Add(DravaTra.App.Ui.Ux.Labeled(t.Duration, dur));
            panel.Children.Add(DravaTra.App.Ui.Ux.Labeled(t.Reason, why));
            if (!await Garvora.UI.Controls.GarvoraDialogs.ShowAsync(this, new Garvora.UI.Controls.GarvoraDialog
            {
                Title = (monitor?.Name ?? t.LocationLabel) + " · " + t.Pause,
                Content = panel,
                PrimaryText = t.PauseConfirm,
                SecondaryText = t.Cancel,
                PrimaryTestId = DravaTra.App.Ui.Ux.Id("pos-ad-screen-pause-confirm"),
                SecondaryTestId = DravaTra.App.Ui.Ux.Id("pos-ad-screen-pause-cancel")
            }.TestId("pos-ad-screen-pause-dialog"))) return null;
            // The end time counts from the moment of confirming, not from when the dialog opened.
            var until = DravaTra.Service.AdScreen.AdScreenLogic.UntilFor(duration, DateTimeOffset.Now);
            return all
                ? DravaTra.Service.AdScreen.AdScreenLogic.PauseLocationOp(until, reason)
                : DravaTra.Service.AdScreen.AdScreenLogic.PauseOp(monitor.Id, until, reason);

            // Rebuilds all three pickers from the captured locals; each choice writes its local
            // and calls Fill again, so the selected segment follows the state. The reason box is
            // rebuilt as well, seeded with the text typed so far, so switching scope or duration
            // keeps it.
            void Fill()
            {
                scope.Content = DravaTra.App.Ui.Ux.Segmented(DravaTra.App.Ui.Ux.Id("pos-ad-screen-pause-scope"), t.Scope,
                    [(t.ScopeAll, all, () => { all = true; Fill(); }),
                     (monitor?.Name ?? t.LocationLabel, !all, () => { all = false; Fill(); })]);
                dur.Content = DurationPicker(t, duration, d => { duration = d; Fill(); }, "pos-ad-screen-pause-duration");
                var reasonBox = DravaTra.App.Ui.Ux.Input(DravaTra.App.Ui.Ux.Id("pos-ad-screen-pause-reason"), t.ReasonLabel, reason);
                reasonBox.TextChanged += (_, _) => reason = reasonBox.Text;
                why.Content = DravaTra.App.Ui.Ux.Group(DravaTra.App.Ui.Ux.Id("pos-ad-screen-pause-op"),
                    DravaTra.App.Ui.Ux.Labeled(t.ReasonLabel, reasonBox), t.ReasonLabel);
            }
        }

        /// <summary>
        /// A three-way choice of pause length; the option equal to value shows as selected, and
        /// tapping one passes its duration to pick.
        /// </summary>
        private static System.Windows.Controls.UserControl DurationPicker(
            DravaTra.Service.AdScreen.AdScreenTexts t, DravaTra.Service.AdScreen.AdDuration value,
            Action<DravaTra.Service.AdScreen.AdDuration> pick, string testId) =>
            DravaTra.App.Ui.Ux.Segmented(DravaTra.App.Ui.Ux.Id(testId), t.Duration, [
                (t.DurManual, value == DravaTra.Service.AdScreen.AdDuration.Manual, () => pick(DravaTra.Service.AdScreen.AdDuration.Manual)),
                (t.DurHour, value == DravaTra.Service.AdScreen.AdDuration.Hour, () => pick(DravaTra.Service.AdScreen.AdDuration.Hour)),
                (t.DurDay, value == DravaTra.Service.AdScreen.AdDuration.Day, () => pick(DravaTra.Service.AdScreen.AdDuration.Day))]);
    }
}
