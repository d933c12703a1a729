/*
 * Builds and refreshes the on-screen row for each order line of the ticket being taken.
 * CreateLineRow assembles a row from the line's name, optional detail captions, a price and a
 * strip of action keys. Which details appear comes from the cached list look, and the keys'
 * arrangement depends on the compact flag and the line's tight view. The returned
 * TicketLineRowView keeps the pick button, price text and stepper, so UpdateLineRow can patch
 * those in place instead of rebuilding the row. Tapping a row stores its id in _selectedLineId and
 * re-renders the ticket; companion lines get a simpler indented row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Garvora.Orders.Taking;
using DravaTra.App;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.App.Session;
using DravaTra.Host;
using DravaTra.Controller;
using DravaTra.Design.Look;
using DravaTra.Catalog;
using DravaTra.Taking;
using DravaTra.Money.Comp;
using Garvora.Orders.Logic;
using DravaTra.Paper;
using Garvora.UI;
using Garvora.UI.Theme;
namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>
    /// Empty when no look resolves; otherwise "|" plus the density, a colon and the comma-joined
    /// field ids, e.g. density "compact" with fields name and note gives "|compact:name,note".
    /// </summary>
    private string LinesLookKey =>
        TicketLinesLook is null
            ? ""
            : $"|{TicketLinesLook.Density}:{string.Join(",", TicketLinesLook.FieldIds)}";

    /// <summary>
    /// Needs _ui set; the null-forgiving operator means a null _ui throws here rather than yielding
    /// false.
    /// </summary>
    private bool LinesCompact => PosTicketLines.Compact(_ui!.View, TicketCompactNow);
    /// <summary>
    /// Rows go compact when the ticket itself is compact or when the resolved look asks for
    /// "compact" density, even if the ticket does not.
    /// </summary>
    private bool LineRowsCompact => LinesCompact || TicketLinesLook is { Density: "compact" };

    /// <summary>The ticket-lines list look for the windows frame, cached per projected
    /// <see cref="TakingUi"/>, so the lines never rebuild unless their data or look actually changed.</summary>
    private PosListLook? TicketLinesLook
    {
        get
        {
            // Cache hit only while the stored token matches the current _ui, so projecting a new
            // TakingUi forces one fresh resolve.
            if (_linesLook is var cached && cached.HasValue && cached.Value.UiToken == _ui)
                return cached.Value.Look;
            // Without a current design there is nothing to resolve, and the look is null.
            var look = DesignNow is { } h
                ? PosListViews.Of(h.Design, "ticketLines", "windows", LookInput, false,
                    DesignListViews["ticketLines"])
                : null;
            // A look flagged Today is discarded and behaves exactly like having no look.
            if (look?.Today == true)
                look = null;
            // Null results are cached too, so a missing look is not re-resolved on every access
            // until _ui changes.
            _linesLook = (_ui, look);
            return look;
        }
    }

    private static bool LineShows(PosListLook? look, string field) =>
        PosDesignHost.ShowsLineField(look, field);

    /// <summary>
    /// Returns the same button so calls can wrap a button inline; outside compact mode the button
    /// is left untouched.
    /// </summary>
    private Button CompactKey(Button b, bool compact)
    {
        if (!compact)
            return b;
        // Uses the Pos.Size.Step resource when it is a double, else ArrangeEdge, passed through
        // TargetDip; min and fixed sizes are set alike so the key stays square.
        var edge = PosTicketLines.TargetDip(TryFindResource("Pos.Size.Step") is double d ? d : ArrangeEdge);
        b.MinWidth = edge;
        b.MinHeight = edge;
        b.Width = edge;
        b.Height = edge;
        // A resource reference rather than a copied value, so the font follows later theme
        // resource changes.
        b.SetResourceReference(Control.FontSizeProperty, "Pos.FontSize.Body");
        return b;
    }

    private void ClampTwoLines(TextBlock t)
    {
        // Falls back to 14 when the label font size resource is missing or not a double.
        var fs = TryFindResource("Pos.FontSize.Label") is double d ? d : 14.0;
        t.TextWrapping = TextWrapping.Wrap;
        t.TextTrimming = TextTrimming.CharacterEllipsis;
        t.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
        // BlockLineHeight makes every line exactly LineHeight tall, so MaxHeight cuts cleanly
        // after two lines: for 14, ceil(18.2) = 19 and the cap is 38.
        t.LineHeight = Math.Ceiling(fs * 1.3);
        t.MaxHeight = t.LineHeight * 2;
    }

    private Button LineQtyNumber(TicketLine line)
    {
        // Also called by UpdateLineRow, which swaps this element into the middle slot of an
        // existing stepper.
        var text = Ux.Text(QtyFormat.FormatQty(line.Quantity), "Pos.Text.LineTotal", null, false, false)!;
        if (LineRowsCompact)
            text.SetResourceReference(TextBlock.FontSizeProperty, "Pos.FontSize.Body");
        text.MinWidth = 24;
        text.TextAlignment = TextAlignment.Center;
        text.VerticalAlignment = VerticalAlignment.Center;
        return LineQtyButton(line, text);
    }

    /// <summary>Selected (tapped) order line — persists until another row is tapped.</summary>
    private static void ApplyLineSelected(Button pick, bool selected)
    {
        // Four properties change together: background, hover background, stripe and foreground.
        if (selected)
        {
            pick.SetResourceReference(Control.BackgroundProperty, "Pos.AccentSoft");
            pick.SetResourceReference(PosVisual.HoverBackgroundProperty, "Pos.AccentSoft");
            pick.SetResourceReference(PosVisual.StripeBrushProperty, "Pos.Accent");
            pick.SetResourceReference(Control.ForegroundProperty, "Pos.OnAccentSoft");
        }
        else
        {
            // ClearValue drops the local values so the Pos.ListItem style's own brushes show
            // again; nothing unselected is set explicitly.
            pick.ClearValue(Control.BackgroundProperty);
            pick.ClearValue(PosVisual.HoverBackgroundProperty);
            pick.ClearValue(PosVisual.StripeBrushProperty);
            pick.ClearValue(Control.ForegroundProperty);
        }
    }

    /// <summary>Outlined 💬 touch target for the line note; toned once a note lives on the line.</summary>
    private Button LineNoteButton(TicketLine line)
    {
        // Strips trailing ellipsis, dots and spaces from the "add note" text so ": name" can
        // follow it.
        static string Keyless(string title) => title.TrimEnd('…', '.', ' ');
        var noted = line.Note?.Trim();
        // A whitespace-only note counts as no note for both the title and the tone.
        var hasNote = noted is { Length: > 0 };
        var nameTitle =
            (hasNote ? PosAppStrings.PosTakingLineNoteTitle : Keyless(PosAppStrings.PosTakingLineNoteAdd))
            + ": " + line.Name;
        // The automation id and the click action both use the line id, so the note editor opens
        // for the line and not a captured object.
        var note = Ux.Button("💬", Ux.Id("pos-line-note-" + line.LineId), () => OpenLineNote(line.LineId),
            ButtonKind.Quiet, outlined: true);
        note.ToolTip = nameTitle;
        AutomationProperties.SetName(note, nameTitle);
        note.Padding = new Thickness(0);
        note.SetResourceReference(FrameworkElement.MinWidthProperty, "Pos.Size.Target");
        note.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Target");
        note.SetResourceReference(Control.ForegroundProperty,
            hasNote ? "Pos.AccentText" : "Pos.TextSecondary");
        note.VerticalAlignment = VerticalAlignment.Center;
        note.Margin = new Thickness(0, 0, 4, 0);
        return note;
    }

    private OrderTakingView.TicketLineRowView CreateLineRow(TicketLine line, bool selected)
    {
        // Companion rows carry no pick, price or stepper references, so UpdateLineRow can only
        // record the new line for them.
        if (line.IsCompanion)
            return new TicketLineRowView(CompanionLineRow(line));

        // StackPanel (not DockPanel): catalog Look.Fields order detail lines visibly.
        var inner = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        var compact = LineRowsCompact;
        var tl = TicketLinesLook;
        // Any sent mark other than None adds the lock prefix and tooltip; only Locked later
        // removes the stepper and remove key.
        var lockMark = SentMark(line);
        var name = Ux.Text(lockMark == PosSentLineMark.None
            ? line.Name
            : "🔒 " + line.Name, compact ? "Pos.Text.Label" : "Pos.Text.Body", null, true, true)!;
        if (lockMark != PosSentLineMark.None)
            name.ToolTip = Tb.SentLock;
        var tight = TightView(line, selected);
        // Locked and Weight tight views put a quantity element in a leading rail column beside the
        // name.
        var tightRail = tight is PosLineTightView.Locked or PosLineTightView.Weight;
        Grid? nameGrid = null;
        // Compact uses a grid of [rail?] star-width name and auto-width price; with a rail the
        // name sits in column 1 and the price in column 2, otherwise in columns 0 and 1.
        if (compact)
        {
            ClampTwoLines(name);
            nameGrid = new Grid();
            if (tightRail)
                nameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            nameGrid.ColumnDefinitions.Add(
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            nameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            if (tightRail)
            {
                var bullet = tight == PosLineTightView.Locked
                    ? LockedQty(line)
                    : QtyChipWeb(line);
                // The name moves to column 1 only when the rail element is a FrameworkElement and
                // was actually added.
                if (bullet is FrameworkElement be)
                {
                    be.VerticalAlignment = VerticalAlignment.Center;
                    be.Margin = new Thickness(0, 0, 8, 0);
                    nameGrid.Children.Add(be);
                    Grid.SetColumn(name, 1);
                }
            }
            nameGrid.Children.Add(name);
            inner.Children.Add(nameGrid);
        }
        else
        {
            inner.Children.Add(name);
        }

        // Detail captions stack in fixed code order: modifiers, serial tags, staff parts, note,
        // allergy, comp mark, prep status.
        if (LineShows(tl, "modifiers"))
        {
            var opt = line.OptionsText();
            if (opt is { Length: > 0 })
                inner.Children.Add(Ux.Caption(opt));
        }

        foreach (var tag in SerialTagsWeb(line))
            inner.Children.Add(tag);
        var (sub, foot) = LineStaffRowParts(line);
        if (sub != null)
            inner.Children.Add(sub);
        if (foot != null)
            inner.Children.Add(foot);
        if (LineShows(tl, "note"))
        {
            var noteText = line.Note?.Trim();
            if (noteText is { Length: > 0 })
            {
                var noteItalic = Ux.Caption(noteText);
                noteItalic.FontStyle = FontStyles.Italic;
                noteItalic.SetResourceReference(TextBlock.ForegroundProperty, "Pos.AccentText");
                inner.Children.Add(noteItalic);
            }
        }

        // Needs both the look's allergy field and a match entry for this line id; lines without a
        // match get no marker.
        if (LineShows(tl, "allergy") && _allergyMatches.TryGetValue(line.LineId, out var allergyMatched))
        {
            var marker = TakingGuestAllergy.MarkText(
                allergyMatched, PosAppStrings.PosTakingGuestAllergyContains, _ui!.Locale);
            var allergyLine = Ux.Caption(marker);
            allergyLine.SetResourceReference(TextBlock.FontWeightProperty, "Pos.Weight.Bold");
            Toned(allergyLine, "Pos.DangerText");
            AutomationProperties.SetAutomationId(allergyLine, "pos-line-allergy-" + line.LineId);
            inner.Children.Add(allergyLine);
        }

        if (PosLineComp.Mark(line) is { } compMark)
            inner.Children.Add(Toned(Ux.Caption(compMark), "Pos.AccentText"));
        if (LineShows(tl, "prep"))
            if (LineStatusWeb(line) is { } lineStatus)
                inner.Children.Add(lineStatus);

        // In compact mode the price goes into the last grid column, top-aligned; otherwise it
        // stacks below the details.
        var lineTotalText = Ux.Text(Ux.Price(line.LineTotal, _ui!.Currency),
            "Pos.Text.LineTotal", null, false, false)!;
        if (nameGrid != null)
        {
            lineTotalText.SetResourceReference(TextBlock.FontSizeProperty, "Pos.FontSize.Label");
            lineTotalText.Margin = new Thickness(8, 0, 0, 0);
            lineTotalText.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetColumn(lineTotalText, tightRail ? 2 : 1);
            nameGrid.Children.Add(lineTotalText);
        }
        else
        {
            inner.Children.Add(lineTotalText);
        }

        // Each badge needs both the screen-level switch and the look field.
        var panel = TakingScreen.LineGuestOn(_ui!, O) && LineShows(tl, "guest");
        var showCourse = TakingScreen.LineCourseOn(_ui!, O) && LineShows(tl, "course");
        if (panel || showCourse)
        {
            var tags = new WrapPanel();
            if (panel)
            {
                tags.Children.Add(Badge(GuestBadgeLabel(line), line.GuestNo is > 0,
                    Ux.Id("pos-line-guest-" + line.LineId),
                    () => Ctl.CycleLineGuest(line.LineId)));
            }
            if (showCourse)
            {
                // A missing or non-positive course counts as 1, and the badge is highlighted only
                // beyond the first course, e.g. null gives 1 (plain) and 3 gives 3 (highlighted).
                var cn = line.Course is > 0 ? line.Course.Value : 1;
                tags.Children.Add(Badge(CourseBadgeLabel(line), cn > 1,
                    Ux.Id("pos-line-course-" + line.LineId),
                    () => Ctl.CycleLineCourse(line.LineId)));
            }

            inner.Children.Add(tags);
        }

        // Child 0 is the name grid; everything after it is re-parented into a second grid row
        // spanning the name and price columns.
        if (tightRail && nameGrid != null && inner.Children.Count > 1)
        {
            // Tight mode: prices start under the name, not next to the pill.
            var rest = inner.Children.Cast<UIElement>().Skip(1).ToList();
            foreach (var c in rest)
                inner.Children.Remove(c);
            var stack = new StackPanel();
            foreach (var c in rest)
                stack.Children.Add(c);
            nameGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            nameGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(stack, 1);
            Grid.SetColumn(stack, 1);
            Grid.SetColumnSpan(stack, 2);
            nameGrid.Children.Add(stack);
        }

        var lineId = line.LineId;
        // Captures the id, not the line; a tap sets the selection and re-renders the whole ticket.
        var pick = Ux.CardButton(inner, null, line.Name, () =>
        {
            _selectedLineId = lineId;
            RenderTicket();
        });
        pick.SetResourceReference(FrameworkElement.StyleProperty, "Pos.ListItem");
        pick.Padding = new Thickness(12, 4, 6, 4);
        ApplyLineSelected(pick, selected);
        // Compact leans on the clamped text height.
        if (compact)
            pick.MinHeight = 0;
        else if (tl is { Density: "comfortable" })
            pick.MinHeight = tl.RowHeight;
        else
            pick.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Target");

        // Only a Locked mark counts as sent; other marks keep the stepper and the remove key.
        bool sent = lockMark == PosSentLineMark.Locked;
        StackPanel? stepper = null;
        UIElement stepperCtl;
        // The stepper stays null for locked and weighed lines, so UpdateLineRow never patches a
        // quantity for them.
        if (sent)
        {
            stepperCtl = LockedQty(line);
        }
        else if (line.SoldByWeight)
        {
            // Weighed lines show the formatted weight as plain text, with no plus or minus keys.
            var kg = Ux.Text(QtyFormat.FormatLineQty(line.Quantity, true), "Pos.Text.LineTotal", null, false, false)!;
            kg.VerticalAlignment = VerticalAlignment.Center;
            kg.Margin = new Thickness(8, 0, 8, 0);
            stepperCtl = kg;
        }
        else
        {
            var dn = PosDiscardAskTexts.For(Session.Locale);
            // Holds decrement, quantity and increment in that order; UpdateLineRow relies on the
            // quantity being at index 1 of a three-child row.
            stepper = Ux.Row(
                CompactKey(StepButton("−", dn.Decrease, () => Ctl.ChangeLineQty(lineId, -1),
                    Ux.Id("pos-line-dec-" + line.LineId)), compact),
                LineQtyNumber(line),
                CompactKey(StepButton("+", dn.Increase, () => Ctl.ChangeLineQty(lineId, 1)), compact));
            stepperCtl = stepper;
        }

        var remove = Ux.IconButton("\uE711", PosDiscardAskTexts.For(this.Session.Locale)
            .RemoveLineName(line.Name), Ux.Id("pos-line-remove-" + line.LineId),
            () => RemoveWithUndo(lineId));
        remove.SetResourceReference(Control.ForegroundProperty, "Pos.DangerText");
        remove.SetResourceReference(PosVisual.HoverBackgroundProperty, "Pos.DangerSoft");
        remove.SetResourceReference(PosVisual.HoverForegroundProperty, "Pos.DangerText");
        remove.SetResourceReference(PosVisual.PressedBackgroundProperty, "Pos.DangerSoft");
        remove.SetResourceReference(PosVisual.PressedForegroundProperty, "Pos.DangerText");
        var removeSep = new Border { Width = 1, Margin = new Thickness(8, 8, 7, 8) };
        removeSep.SetResourceReference(Border.BackgroundProperty, "Pos.Divider");
        // Resizes the remove button in place; the same instance is reused by whichever layout
        // below shows it.
        CompactKey(remove, compact);
        // Remove and its divider appear only when the look shows "remove" and the line is not
        // sent.
        UIElement[] keysInner = LineShows(tl, "remove") && !sent
            ? new[] { stepperCtl, removeSep, remove }
            : new[] { stepperCtl };
        var lineMore = LineMoreButton(line);
        // The more key goes right after the stepper: [stepper, divider, remove] becomes [stepper,
        // more, divider, remove], and [stepper] becomes [stepper, more].
        if (lineMore != null)
            keysInner = keysInner.Length > 1
                ? [keysInner[0], CompactKey(lineMore, compact), .. keysInner[1..]]
                : [.. keysInner, CompactKey(lineMore, compact)];
        bool tiltExpanded = _lineMoreId == line.LineId;
        // Only the Full tight view fills the key row; the note key leads it when notes are on, the
        // look shows notes and this line's more tray is closed.
        var keys = tight == PosLineTightView.Full
            ? LineNotesOn && LineShows(tl, "note") && !tiltExpanded
                ? Ux.Row([CompactKey(LineNoteButton(line), compact), .. keysInner])
                : Ux.Row(keysInner)
            : Ux.Row();
        keys.VerticalAlignment = VerticalAlignment.Center;
        // Tight rail: name only; tight keys: actions beside the stepper; compact: keys one row below names.
        FrameworkElement body;
        // A tight rail shows the card alone, since the quantity already sits beside the name.
        if (tightRail)
            body = pick;
        else if (tight == PosLineTightView.Keys)
        {
            // In Keys mode the key row above is empty, so the stepper, more and remove elements
            // are free to be parented here.
            var tightActions = LineNotesOn && LineShows(tl, "note") && !tiltExpanded
                ? Ux.Row(CompactKey(LineNoteButton(line), compact))
                : Ux.Row();
            if (lineMore != null)
                tightActions.Children.Add(lineMore);
            if (LineShows(tl, "remove") && !sent)
                tightActions.Children.Add(remove);
            // With LastChildFill off, the actions dock right and the stepper keeps its default
            // left dock, leaving the gap between them.
            var tightGrid = new DockPanel { LastChildFill = false };
            DockPanel.SetDock(tightActions, Dock.Right);
            tightGrid.Children.Add(tightActions);
            tightGrid.Children.Add(stepperCtl);
            AutomationProperties.SetAutomationId(tightGrid, "pos-line-tight-actions");
            body = new StackPanel { Children = { pick, tightGrid } };
        }
        else if (compact)
        {
            keys.HorizontalAlignment = HorizontalAlignment.Right;
            body = new StackPanel { Children = { pick, keys } };
        }
        else
        {
            body = Ux.Split(pick, keys);
        }

        var tray = LineMoreTray(line);
        // The more tray, when LineMoreTray returns one, stacks under whichever body was chosen.
        if (tray != null)
            body = new StackPanel { Children = { body, tray } };

        // Vertical padding is 1 when compact, 5 for a comfortable look and 3 otherwise.
        var vertPad = compact ? 1 : tl is { Density: "comfortable" } ? 5 : 3;
        body.Margin = new Thickness(0, vertPad, 0, vertPad);
        var rowBorder = new Border { Child = body };
        rowBorder.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Divider.Line");
        // Any sent mark, not only Locked, tints the row background.
        if (lockMark != PosSentLineMark.None)
            rowBorder.SetResourceReference(Border.BackgroundProperty, "Pos.BgSurfaceAlt"); // a touch of lift
        // These references are what UpdateLineRow patches later.
        return new TicketLineRowView(rowBorder) { Pick = pick, Price = lineTotalText,
            Stepper = stepper, Line = line, Selected = selected };
    }

    private void UpdateLineRow(TicketLineRowView row, TicketLine line, bool selected)
    {
        // The row references model a fresh build only while their Line is unchanged.
        if (!Equals(row.Line, line))
        {
            // Only the price and quantity are refreshed; name, details, badges and keys keep what
            // the first build showed.
            if (row.Price is { } price)
                price.Text = Ux.Price(line.LineTotal, _ui!.Currency);
            // A row whose stepper lacks three children keeps its old quantity text.
            if (row.Stepper is { Children.Count: 3 } stepper)
            {
                stepper.Children.RemoveAt(1);
                stepper.Children.Insert(1, LineQtyNumber(line));
            }

            row.Line = line;
        }

        // One card button = one selection: clear the old row before the new one lights.
        if (row.Pick is { } pick && row.Selected != selected)
        {
            // Restyles only when the flag flips, so rows whose selection did not change are left
            // alone.
            ApplyLineSelected(pick, selected);
            row.Selected = selected;
        }
    }

    private UIElement CompanionLineRow(TicketLine line)
    {
        // The arrow prefix and caption size set companions apart from their parent line.
        var companionName = Ux.Caption("↳ " + line.Name);
        companionName.VerticalAlignment = VerticalAlignment.Center;
        // Formatted with the weight flag off, unlike weighed main lines.
        var qty = Ux.Caption(QtyFormat.FormatLineQty(line.Quantity, false));
        qty.VerticalAlignment = VerticalAlignment.Center;
        qty.Margin = new Thickness(8, 0, 8, 0);
        var total = Ux.Caption(Ux.Price(line.LineTotal, _ui!.Currency));
        total.VerticalAlignment = VerticalAlignment.Center;
        var amounts = Ux.Row(Ux.Group("pos-companion-qty", qty, null), total);
        amounts.VerticalAlignment = VerticalAlignment.Center;
        var split = Ux.Split(companionName, amounts);
        // A left margin of 16 indents the companion under its parent row.
        split.Margin = new Thickness(16, 0, 0, 6);
        return Ux.Group("pos-companion-line-" + line.LineId, split, line.Name);
    }

    private string CourseName(int c) =>
        TakingScreen.CourseName(_ui!.View.Coursing, c, n => PosAppStrings.PosTakingCourseLabel(n));

    private static ToggleButton Badge(string label, bool highlighted,
        string testId, Action onClick)
    {
        var b = Ux.Chip(label, highlighted, testId, onClick);
        // Top and right margins space the chips when the WrapPanel wraps them onto new lines.
        b.Margin = new Thickness(0, 4, 6, 0);
        return b;
    }
}
