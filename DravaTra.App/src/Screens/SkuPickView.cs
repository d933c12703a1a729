/*
 * Shows a modal that lists an item's variants in groups, each as a chip with an optional colour
 * swatch and a price. Tapping a chip, or scanning a barcode that matches a choice, calls apply. A
 * null result records the choice and closes the dialog; a message appears as an error banner and
 * the dialog stays open. While the dialog is open, the controller's scan intercept points at this
 * picker. The method returns the applied choice, or null after a cancel or a non-matching scan.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Scan;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

/// <summary>
/// The catalog colour/size picker. It changes one cart row to another variant of the same
/// item through the supplied apply callback, showing its refusal message when it fails.
/// </summary>
internal static class SkuPickView
{
    public static async Task<PosSkuChoice?> ShowAsync(
        FrameworkElement anchor,
        PosSkuPickData data,
        string? current,
        string currency,
        PosSkuPickTexts t,
        PosOrderController ctl,
        Func<PosSkuChoice, Task<string?>> apply)
    {
        // Stays null unless apply succeeds, and it is the method's result.
        PosSkuChoice? done = null;
        // Taps and scans arriving while apply is still awaited are dropped, so only one change
        // runs at a time.
        bool busy = false;
        // Declared before Do and Scan so both can close the dialog; it is assigned before the
        // dialog is shown, so a chip cannot fire while it is still null.
        GarvoraDialog? dialog = null;
        var error = new ContentControl { IsTabStop = false, Focusable = false };
        var body = Ux.Column(10);
        var intro = Ux.Caption(PosSkuPickTexts.Fill(t.IntroChange, "name", data.Name));
        intro.TextWrapping = TextWrapping.Wrap;
        AutomationProperties.SetAutomationId(intro, Ux.Id("pos-sku-picker-intro"));
        body.Children.Add(intro);
        body.Children.Add(error);
        if (data.Choices.Count == 0)
        {
            var empty = Ux.Muted(t.NoVariants);
            AutomationProperties.SetAutomationId(empty, Ux.Id("pos-sku-picker-empty"));
            body.Children.Add(empty);
        }

        foreach (var group in PosSkuPick.Groups(data.Choices))
        {
            var column = Ux.Column(6);
            if (group.Title is { } title) column.Children.Add(Ux.Section(title));
            var wrap = new WrapPanel();
            foreach (var c in group.Choices)
            {
                // Compares with the variant currently on the cart row; that chip is marked
                // selected and gets the Current caption.
                bool selected = current == c.VariantId;
                var content = new StackPanel();
                var head = new StackPanel { Orientation = Orientation.Horizontal };
                if (c.SwatchHex is { } hex)
                {
                    // The swatch appears only when the hex parses; otherwise the chip shows its
                    // text without a colour dot.
                    if (TryColor(hex) is { } brush)
                    {
                        head.Children.Add(new Border
                        {
                            Width = 14, Height = 14, CornerRadius = new CornerRadius(7),
                            Background = new SolidColorBrush(brush),
                            Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center,
                        });
                    }
                }
                head.Children.Add(Ux.Text(c.Short, "Garvora.Text.Section", bold: false));
                content.Children.Add(head);
                content.Children.Add(Ux.Text(Ux.Price(c.Price, currency), "Garvora.Text.Body", bold: false));
                if (selected) content.Children.Add(Ux.Muted(t.Current));
                // The chip's accessible label reads as the label followed by the price, for
                // example "Red M, <price>".
                string label = string.Join(", ", c.Label, Ux.Price(c.Price, currency));
                var card = Ux.Chip(content, label, selected, Ux.Id("pos-sku-choice-" + c.VariantId), () => _ = Do(c));
                card.Margin = new Thickness(0, 0, 8, 8);
                card.MinHeight = 56;
                wrap.Children.Add(card);
            }

            column.Children.Add(wrap);
            var groupBody = new UserControl { Content = column, IsTabStop = false, Focusable = false };
            AutomationProperties.SetAutomationId(groupBody, Ux.Id("pos-sku-picker-group"));
            body.Children.Add(groupBody);
        }

        async Task Do(PosSkuChoice c)
        {
            if (busy) return;
            busy = true;
            // Clears the previous refusal at the start of each attempt, so a later failure never
            // shows a stale message.
            error.Content = null;
            try
            {
                string? message = await apply(c);
                if (message is not null)
                {
                    error.Content = Ux.Banner(message, BannerTone.Error, Ux.Id("pos-sku-picker-error"));
                    return;
                }

                done = c;
                dialog?.RequestClose(true);
            }
            finally
            {
                // Runs even when apply throws, so the picker never stays locked.
                busy = false;
            }
        }

        dialog = new GarvoraDialog
        {
            Title = "🎨 " + t.TitleChange,
            Content = new ScrollViewer
            {
                Content = body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxHeight = 560,
            },
            PrimaryText = t.Cancel, ShowSecondary = false,
            PrimaryTestId = Ux.Id("pos-sku-picker-cancel"),
        };
        // A barcode scan while the picker is open picks the matching item; a code that
        // matches none of the choices closes the picker.
        ScanFeedback? Scan(string code)
        {
            // The choice is null when the code maps to no variant of the item, or to a variant
            // that is not among the offered choices.
            var v = PosSkuPick.ByCode(data.Item, code);
            var c = v is null ? null : data.Choices.FirstOrDefault(x => x.VariantId == v.Id);
            // The action is posted to the dispatcher while the feedback returns at once: the
            // choice's label in a neutral tone for a match, or null for no match.
            anchor.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (c is not null) _ = Do(c);
                else dialog?.RequestClose(false);
            }));
            return c is not null ? new ScanFeedback(c.Label, ScanTone.Neutral) : null;
        }

        // Set before the dialog opens and cleared in finally, so scans return to normal handling
        // however the dialog ends.
        ctl.ScanIntercept = Scan;
        try
        {
            await GarvoraDialogs.ShowAsync(anchor, dialog.TestId("pos-sku-picker-modal"));
        }
        finally
        {
            ctl.ScanIntercept = null;
        }

        return done;
    }

    static Color? TryColor(string hex)
    {
        // Accepts hex with or without the leading '#', so "ff0000" becomes "#ff0000"; an
        // unparsable value yields null instead of throwing.
        try { return (Color)ColorConverter.ConvertFromString(hex.StartsWith('#') ? hex : "#" + hex); }
        catch (FormatException) { return null; }
    }
}
