/*
 * Builds pieces of the order-taking screen's ticket: a holder that stacks the ticket body's
 * sections, a record of one bill line's row widgets, and two custom panels for the command dock.
 * DockPayLabel puts its name and sum side by side, or stacks them when the offered width is too
 * small for both in one line. DockFlowRow measures SAVE, the pay button and the command row,
 * passes their widths to PosWebLayouts.DockFlow, and stores the resulting rectangles. Its arrange
 * pass only places children at those rectangles, so it relies on a measure having run first.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Garvora.Orders.Taking;
using DravaTra.Catalog;
using DravaTra.App.Ui;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>The parts the ticket body is built from, stacked in this order under <see cref="Root"/>.</summary>
    private sealed class TicketBodyParts
    {
        /// <summary>
        /// The only element that needs to go into the visual tree; every other part is reachable
        /// through it.
        /// </summary>
        public readonly StackPanel Root = new();
        public readonly StackPanel Head = new();
        public readonly StackPanel Empty = new();
        public readonly StackPanel Lines = new();
        public readonly StackPanel Mid = new();
        public readonly StackPanel Notes = new();
        /// <summary>
        /// Kept out of keyboard focus so that tabbing skips the host and goes to whatever content
        /// is placed inside it.
        /// </summary>
        public readonly ContentControl Tail = new() { IsTabStop = false, Focusable = false };

        /// <summary>
        /// The order of these adds sets the top-to-bottom order of the sections on screen.
        /// </summary>
        public TicketBodyParts()
        {
            Root.Children.Add(Head);
            Root.Children.Add(Empty);
            Root.Children.Add(Lines);
            Root.Children.Add(Mid);
            Root.Children.Add(Notes);
            Root.Children.Add(Tail);
        }
    }

    /// <summary>One bill line's widgets: the whole row, the pick button, and the line's price and
    /// stepper panel.</summary>
    private sealed class TicketLineRowView(UIElement root)
    {
        public UIElement Root => root;
        /// <summary>
        /// Declared non-null but defaults to null, so every creation of a row must set it in the
        /// initializer.
        /// </summary>
        public Button Pick { get; init; } = null!;
        public TextBlock? Price { get; init; }
        public StackPanel? Stepper { get; init; }
        /// <summary>
        /// Settable after creation, so an existing row can be pointed at an updated line.
        /// </summary>
        public TicketLine Line { get; set; } = null!;
        public bool Selected { get; set; }
    }

    /// <summary>The command-dock button's payment label: name and sum side by side, stacked in two lines
    /// when the available width is narrower than that.</summary>
    private sealed class DockPayLabel : Panel
    {
        /// <summary>
        /// The horizontal space between name and sum in the single-line layout, in
        /// device-independent pixels.
        /// </summary>
        private const double Gap = 8d;

        public DockPayLabel(string label, string sum)
        {
            Children.Add(new TextBlock { Text = label });
            Children.Add(new TextBlock { Text = sum });
        }

        /// <summary>
        /// Width of both texts side by side, including the gap; refreshed on each measure.
        /// </summary>
        public double WideWidth { get; private set; }

        /// <summary>
        /// Width of the wider text, which is the panel's width when the two texts are stacked.
        /// </summary>
        public double NarrowWidth { get; private set; }

        protected override Size MeasureOverride(Size available)
        {
            // Both texts are measured without limits so their natural widths can be compared with
            // the offered width.
            var any = new Size(double.PositiveInfinity, double.PositiveInfinity);
            var a = InternalChildren[0];
            var b = InternalChildren[1];
            a.Measure(any);
            b.Measure(any);
            WideWidth = a.DesiredSize.Width + Gap + b.DesiredSize.Width;
            NarrowWidth = Math.Max(a.DesiredSize.Width, b.DesiredSize.Width);
            // The half-pixel allowance stops rounding from forcing two lines. For example, name 60
            // and sum 40 give WideWidth 108, so an offered width of 100 stacks the texts and 107.6
            // keeps them on one line.
            _two = available.Width < WideWidth - 0.5;
            return _two
                ? new Size(NarrowWidth, a.DesiredSize.Height + b.DesiredSize.Height)
                : new Size(WideWidth, Math.Max(a.DesiredSize.Height, b.DesiredSize.Height));
        }

        protected override Size ArrangeOverride(Size final)
        {
            var a = InternalChildren[0];
            var b = InternalChildren[1];
            var da = a.DesiredSize;
            var db = b.DesiredSize;

            if (!_two)
            {
                // Centers the pair horizontally; Math.Max pins it to the left edge when the final
                // width is smaller than needed.
                var left = Math.Max(0, (final.Width - WideWidth) / 2);
                var h = Math.Max(da.Height, db.Height);
                var top = Math.Max(0, (final.Height - h) / 2);
                a.Arrange(new Rect(left, top + (h - da.Height) / 2, da.Width, da.Height));
                b.Arrange(new Rect(left + da.Width + Gap, top + (h - db.Height) / 2, db.Width, db.Height));
            }
            else
            {
                // Centers the stacked pair vertically, placing the sum directly under the name.
                var top = Math.Max(0, (final.Height - da.Height - db.Height) / 2);
                a.Arrange(new Rect(Math.Max(0, (final.Width - da.Width) / 2), top, da.Width, da.Height));
                b.Arrange(new Rect(Math.Max(0, (final.Width - db.Width) / 2), top + da.Height, db.Width, db.Height));
            }

            return final;
        }

        /// <summary>
        /// Set during measure and read during arrange, so both passes use the same one-line or
        /// two-line choice.
        /// </summary>
        private bool _two;
    }

    /// <summary>The command dock row: the command buttons, then SAVE (after the commands' last line or
    /// below them) and the pay button beside SAVE or on its own full-width row, as the dock flow layout
    /// decides.</summary>
    private sealed class DockFlowRow : Panel
    {
        private readonly FrameworkElement? _cmds;
        private readonly FrameworkElement _save;
        private readonly FrameworkElement _pay;
        private readonly DockPayLabel? _label;
        private Rect _cmdsRect;
        private Rect _saveRect;
        private Rect _payRect;
        /// <summary>
        /// The last layout decision in text form, published as the automation item status.
        /// </summary>
        private string _status = "";

        public DockFlowRow(FrameworkElement? cmds, FrameworkElement save, FrameworkElement pay, DockPayLabel? label)
        {
            _cmds = cmds;
            _save = save;
            _pay = pay;
            _label = label;

            if (cmds != null)
            {
                cmds.VerticalAlignment = VerticalAlignment.Top;
                Children.Add(cmds);
            }

            Children.Add(save);
            Children.Add(pay);
        }

        /// <summary>The command buttons' row, held directly or as a user control's content.</summary>
        private PosFitRow? Fit => _cmds is UserControl c ? c.Content as PosFitRow : _cmds as PosFitRow;

        protected override Size MeasureOverride(Size available)
        {
            var any = new Size(double.PositiveInfinity, double.PositiveInfinity);
            var full = available.Width;

            // the unconstrained widths of SAVE and the pay button
            _save.Measure(any);
            _pay.Measure(any);

            // SAVE is never given less than PosAdaptiveFit.PayMinDip.
            var save = Math.Max(PosAdaptiveFit.PayMinDip, _save.DesiredSize.Width);
            var pay = _pay.DesiredSize.Width;
            // The pay button's width if its label were stacked, taken from the label's latest
            // measure. For example, pay 200 with a label that is 150 wide on one line and 90 when
            // stacked gives 140.
            var labelGain = _label == null ? pay : pay - _label.WideWidth + _label.NarrowWidth;

            if (double.IsInfinity(full))
            {
                // With no width limit, the row asks for everything on one line: the commands'
                // natural width, then SAVE, the 8 DIP gap and pay.
                full = (_cmds == null ? 0 : MeasureCmds(any)) + save + 8d + pay;
            }

            var cmds = 0d;
            var cardH = 0d;
            var lastTop = 0d;
            var lastH = 0d;
            var wideNeed = 0d;

            if (_cmds != null)
            {
                // The commands are measured at the full width so that the fit row can wrap its
                // buttons, which gives the position and end of its last line.
                _cmds.Measure(new Size(full, double.PositiveInfinity));
                cmds = _cmds.DesiredSize.Width;
                cardH = _cmds.DesiredSize.Height;

                if (Fit is { } fit)
                {
                    lastTop = fit.LastLineTop;
                    lastH = fit.LastLineHeight;
                    wideNeed = fit.LastLineEnd;
                }
                else
                {
                    // without a fit row the whole command cell counts as its last line
                    lastH = cardH;
                    wideNeed = _cmds.DesiredSize.Width;
                }
            }

            // The layout decides where SAVE goes, whether pay sits beside it, and how wide each of
            // them is.
            var layout = PosWebLayouts.DockFlow(full, wideNeed, save, labelGain, 8d);

            // re-measure at the layout's (possibly narrower) widths
            _save.Measure(new Size(layout.SaveWidth, double.PositiveInfinity));
            _pay.Measure(new Size(layout.PayWidth, double.PositiveInfinity));

            var saveH = _save.DesiredSize.Height;
            var payH = _pay.DesiredSize.Height;

            // When SAVE follows the commands, it starts on their last line; otherwise it goes
            // below the whole command block.
            var saveTop = layout.SaveAfterCommands ? lastTop : cardH;
            var beside = Math.Max(saveH, layout.PayBesideSave ? payH : 0);

            if (layout.SaveAfterCommands)
            {
                // When SAVE shares the commands' last line, the height of that line also counts,
                // so all three items line up.
                beside = Math.Max(beside, lastH);
            }

            _cmdsRect = new Rect(0, 0, full, cardH);
            _saveRect = new Rect(layout.SaveX, saveTop, layout.SaveWidth, beside);

            // The bottom of whichever is lower, the command block or the SAVE line, is where a pay
            // row of its own begins.
            var y = Math.Max(cardH, saveTop + beside);

            if (layout.PayBesideSave)
            {
                // Pay starts one 8 DIP gap to the right of SAVE, at the same top and height.
                _payRect = new Rect(layout.SaveX + layout.SaveWidth + 8d, saveTop, layout.PayWidth, beside);
            }
            else
            {
                // On its own row, pay takes the full width and adds its height to the row's total
                // height.
                _payRect = new Rect(0, y, full, payH);
                y += payH;
            }

            _status = "saveAfterCommands=" + (layout.SaveAfterCommands ? "yes" : "no")
                      + " payBesideSave=" + (layout.PayBesideSave ? "yes" : "no");

            return new Size(full, y);
        }

        /// <summary>
        /// Used only when sizing without a width limit; the command block is measured again at a
        /// real width afterwards.
        /// </summary>
        private double MeasureCmds(Size inf)
        {
            _cmds!.Measure(inf);
            return _cmds.DesiredSize.Width;
        }

        protected override Size ArrangeOverride(Size final)
        {
            // The rectangles come from the last measure, not from the final size passed in here.
            _cmds?.Arrange(_cmdsRect);
            _save.Arrange(_saveRect);
            _pay.Arrange(_payRect);

            // the layout decision mirrored as the row's item status; written only when it changed, so the
            // arrange does not redirty itself
            if (AutomationProperties.GetItemStatus(this) != _status)
            {
                AutomationProperties.SetItemStatus(this, _status);
            }

            return final;
        }
    }
}
