/*
 * Builds the soft cash keypad and the shared money-display helpers for the payment screens.
 * CashPad edits an amount string. Rows gives the key layout for a currency's decimal count. Panel
 * renders one MoneyUx.Key per key and reports that key's id to the caller, which passes the id and
 * its current text to Press to get the next text. MoneyUx sets resource references to named theme
 * keys on text blocks, borders, buttons and a progress bar, so colours and sizes follow the active
 * resources. Builders that check LowWindow read it once at creation, so a later resize does not
 * change elements already built.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Catalog;
using DravaTra.Paper;
using DravaTra.App.Ui;
using DravaTra.App.Strings;
using DravaTra.Icons;
using Brushes = System.Windows.Media.Brushes;
using D = System.Windows.DependencyProperty;

namespace DravaTra.App.Screens;

/// <summary>Cash input with a soft decimal keypad.</summary>
internal static class CashPad
{
    /// <summary>
    /// Checked only while the text has no separator, so it limits the integer part. For example,
    /// "123456789" plus "5" stays "123456789".
    /// </summary>
    public const int MaxIntDigits = 9;

    /// <summary>
    /// The last row depends on decimals. With decimals above zero it holds four keys ("dot", "0",
    /// "00", "back"), otherwise three. Panel gives each row as many columns as it has keys, so the
    /// cells in the last row differ in width between the two layouts.
    /// </summary>
    public static IReadOnlyList<string[]> Rows(int decimals) => [
        ["7", "8", "9"],
        ["4", "5", "6"],
        ["1", "2", "3"],
        decimals > 0 ? ["dot", "0", "00", "back"] : ["00", "0", "back"]];

    /// <summary>
    /// Maps key ids to visible labels. Digits and "00" show as themselves.
    /// </summary>
    public static string Label(string key) => key switch { "dot" => ".", "back" => "⌫", _ => key };

    public static string Press(string text, string key, int decimals)
    {
        // A null text is treated as empty, so the switch below never sees null.
        text ??= "";
        switch (key)
        {
            // Removes the last character, including a separator. Empty text stays empty.
            case "back": return text.Length == 0 ? text : text[..^1];
            case "dot":
                // The dot is ignored when the currency has no decimals or when a '.' or ',' is
                // already present. Empty text becomes "0.", so an amount never starts with a
                // separator.
                if (decimals <= 0 || text.IndexOfAny(['.', ',']) >= 0) return text;
                return text.Length == 0 ? "0." : text + ".";
            case "00":
                // On empty text or "0" the key does nothing, so no leading zeros build up.
                // Otherwise the two zeros pass through Digit one at a time, and either can be
                // rejected. With decimals 2, "5.1" becomes "5.10". With the integer cap,
                // "12345678" becomes "123456780".
                if (text.Length == 0 || text == "0") return text;
                return Digit(Digit(text, '0', decimals), '0', decimals);
            default:
                // Any other key must be a single ASCII digit. Unknown ids leave the text
                // unchanged.
                if (key.Length != 1 || !char.IsAsciiDigit(key[0])) return text;
                return Digit(text, key[0], decimals);
        }
    }

    /// <summary>One typed digit. A leading zero is replaced, not prefixed; frozen fraction digits and the
    /// fixed int cap reject it rather than truncating what was typed.</summary>
    private static string Digit(string text, char d, int decimals)
    {
        var dot = text.IndexOfAny(['.', ',']);
        // Rejects a digit once the fraction is full. With decimals 2, "4.50" has the separator at
        // index 1 and 4-1-1 = 2 fraction digits, so the digit is dropped. With decimals 0, any
        // separator already present blocks all further digits.
        if (dot >= 0 && text.Length - dot - 1 >= decimals) return text;
        // Only a bare "0" is replaced. "0." has a separator, so "0." plus '7' becomes "0.7".
        if (dot < 0 && text == "0") return d.ToString();
        // Without a separator the whole text is the integer part, so its length is compared with
        // the cap.
        if (dot < 0 && text.Length >= MaxIntDigits) return text;
        return text + d;
    }

    /// <summary>The keypad grid itself.</summary>
    public static FrameworkElement Panel(int decimals, Action<string> onKey)
    {
        // Width is capped at 420 and the panel is left-aligned, so the keys do not stretch across
        // wide windows.
        var stack = new StackPanel { MaxWidth = 420, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(0, 8, 0, 0) };
        foreach (var row in Rows(decimals))
        {
            var grid = new UniformGrid { Rows = 1, Columns = row.Length };
            foreach (var k in row)
                grid.Children.Add(MoneyUx.Key(Label(k), Ux.Id("payment-cash-pad-key-" + k), () => onKey(k)));
            stack.Children.Add(grid);
        }
        return Ux.Group("payment-cash-pad", stack);
    }
}

/// <summary>Money presentation.</summary>
internal static partial class MoneyUx
{
    /// <summary>
    /// Maps a tone to a foreground brush resource key. Any tone not listed falls back to the info
    /// colour.
    /// </summary>
    public static string ToneText(BannerTone tone) => tone switch
    {
        BannerTone.Error => "Pos.DangerText",
        BannerTone.Warning => "Pos.WarningText",
        BannerTone.Success => "Pos.SuccessText",
        _ => "Pos.InfoText",
    };

    /// <summary>
    /// Uses the same fallback as ToneText, so a banner and its text agree for every tone.
    /// </summary>
    private static string BannerStyle(BannerTone tone) => tone switch
    {
        BannerTone.Error => "Pos.Banner.Danger",
        BannerTone.Warning => "Pos.Banner.Warning",
        BannerTone.Success => "Pos.Banner.Success",
        _ => "Pos.Banner.Info",
    };

    /// <summary>Tone is applied as the text foreground.</summary>
    public static T Toned<T>(T text, BannerTone tone) where T : System.Windows.Controls.TextBlock
    {
        // A resource reference rather than a fixed brush, so the colour updates if the resource is
        // replaced while the element is alive.
        text.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, ToneText(tone));
        return text;
    }

    public static System.Windows.Controls.TextBlock ToneLine(string text, BannerTone tone, string style = "Pos.Text.Body", bool bold = false)
        => Toned(Ux.Text(text, style: style, bold: bold, wrap: true), tone);

    /// <summary>Tabular numerals with a fixed alignment, so amounts keep one column width as they change.</summary>
    public static T Numeric<T>(T text) where T : System.Windows.Controls.TextBlock
    {
        text.SetResourceReference(System.Windows.Controls.TextBlock.FontFamilyProperty, "Pos.Font.Numeric");
        // Tabular alignment gives every digit the same advance width.
        Typography.SetNumeralAlignment(text, FontNumeralAlignment.Tabular);
        return text;
    }

    /// <summary>An amount at the given text step, optionally toned.</summary>
    public static System.Windows.Controls.TextBlock Amount(string text, string step = "Total", BannerTone? tone = null)
    {
        // The step forms the style key, so "Total" gives "Pos.Text.Total" and "Hero" gives
        // "Pos.Text.Hero". A null tone keeps the style's own foreground.
        var t = Ux.Text(text, $"Pos.Text.{step}");
        if (tone is { } c) Toned(t, c);
        return t;
    }

    /// <summary>The hero total, switched to the compact size when the window is low.</summary>
    public static System.Windows.Controls.TextBlock Hero(string text)
    {
        var t = Amount(text, "Hero");
        // The compact size is chosen once here. It stays if the window later grows.
        if (LowWindow) t.SetResourceReference(System.Windows.Controls.TextBlock.FontSizeProperty, "Pos.FontSize.HeroCompact");
        return t;
    }

    /// <summary><c>true</c> when the main window is laid out and no taller than 800; <c>false</c> before
    /// layout.</summary>
    public static bool LowWindow
        => System.Windows.Application.Current?.MainWindow is { ActualHeight: > 0 } window && window.ActualHeight <= 800;

    /// <summary>Label/value row.</summary>
    public static DockPanel AmountRow(string label, string value, string labelStyle = "Pos.Text.Body", string? valueStep = null, bool bold = false, string? valueTestId = null)
    {
        // Without a valueStep, the value uses the label's style plus the numeric font. With one,
        // it takes the Amount style for that step and Numeric is not applied.
        var formatted = valueStep is null ? Numeric(Ux.Text(value, labelStyle, bold: bold)) : Amount(value, valueStep);
        // Without a test id, the formatted block itself is the value cell.
        UIElement valueCell = valueTestId is null ? formatted : Ux.Group(valueTestId, formatted, value);
        var row = Ux.Split(Ux.Text(label, labelStyle, bold: bold, wrap: true), valueCell);
        // Centring is set on the formatted block even when it sits inside a wrapper.
        formatted.VerticalAlignment = VerticalAlignment.Center;
        row.Margin = new Thickness(0, 2, 0, 2);
        return row;
    }

    /// <summary>A single bordered block in the banner style of the tone.</summary>
    public static System.Windows.Controls.Border ToneBox(UIElement child, BannerTone tone)
    {
        var box = new System.Windows.Controls.Border { Child = child };
        // The whole look comes from the tone's banner style resource.
        box.SetResourceReference(FrameworkElement.StyleProperty, BannerStyle(tone));
        return box;
    }

    /// <summary>A neutral surface.</summary>
    public static System.Windows.Controls.Border Surface(UIElement child)
    {
        var box = new System.Windows.Controls.Border { Child = child };
        box.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Surface");
        return box;
    }

    /// <summary>A neutral surface with the danger border.</summary>
    public static System.Windows.Controls.Border AskBox(UIElement child)
    {
        var box = Surface(child);
        // A local resource reference outranks the style's setter, so only the border brush changes
        // and the rest of Surface stays.
        box.SetResourceReference(System.Windows.Controls.Border.BorderBrushProperty, "Pos.Danger");
        return box;
    }

    public static System.Windows.Controls.Border NeutralPill(string text, string? testId = null)
    {
        // The transparent brushes are placeholders that the resource references replace. The cast
        // on the next line relies on the pill's child being a TextBlock.
        var pill = Ux.Pill(text, Brushes.Transparent, Brushes.Transparent, testId);
        pill.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, "Pos.BgSurfaceAlt");
        ((System.Windows.Controls.TextBlock)pill.Child).SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "Pos.TextSecondary");
        return pill;
    }

    /// <summary>A keypad key: a real button, not a toggle, with the compact height when the window is low.</summary>
    public static System.Windows.Controls.Button Key(string label, string testId, Action onClick, bool enabled = true)
    {
        // Focusable is false, so pressing a key does not take keyboard focus from whichever
        // element holds it.
        var b = new System.Windows.Controls.Button { Content = label, IsEnabled = enabled, Margin = new Thickness(4), Focusable = false };
        b.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Button.Key");
        if (LowWindow) b.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.KeyCompact");
        if (testId is not null) AutomationProperties.SetAutomationId(b, testId);
        // The automation name is the visible label, for example "⌫" for the back key.
        AutomationProperties.SetName(b, label);
        // The click handler ignores sender and event args and runs the callback.
        b.Click += (_, _) => onClick();
        return b;
    }

    /// <summary>A quick-pick amount key.</summary>
    public static ToggleButton QuickKey(string label, bool selected, string testId, Action onClick)
    {
        // The callback goes to ChipButton's constructor and no Click handler is attached here.
        // IsChecked starts from the caller's selection.
        var b = new ChipButton(onClick) { Content = label, IsChecked = selected, Margin = new Thickness(0, 0, 8, 8) };
        b.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Button.Key");
        b.SetResourceReference(System.Windows.Controls.Control.FontSizeProperty, "Pos.FontSize.KeyQuick");
        b.SetResourceReference(System.Windows.Controls.Control.PaddingProperty, "Pos.Padding.Button");
        // This is the same compact-height rule as Key, read once at creation.
        if (LowWindow) b.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.KeyCompact");
        if (testId is not null) AutomationProperties.SetAutomationId(b, testId);
        AutomationProperties.SetName(b, label);
        return b;
    }

    /// <summary>The tendered-cash input: numeric font at the line-total size with tabular numerals. The
    /// caller sets <c>MinWidth</c>/<c>Width</c> itself.</summary>
    public static TextBox AmountField(TextBox box)
    {
        // Changes the given box in place and returns it, so calls can be chained.
        box.SetResourceReference(System.Windows.Controls.Control.FontFamilyProperty, "Pos.Font.Numeric");
        box.SetResourceReference(System.Windows.Controls.Control.FontSizeProperty, "Pos.FontSize.LineTotal");
        Typography.SetNumeralAlignment(box, FontNumeralAlignment.Tabular);
        return box;
    }

    /// <summary>A touch target: the shared minimum height.</summary>
    public static T Target<T>(T e) where T : FrameworkElement { e.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Target"); return e; }

    /// <summary>A square touch target.</summary>
    public static T SquareTarget<T>(T e) where T : FrameworkElement { e.SetResourceReference(FrameworkElement.MinWidthProperty, "Pos.Size.Target"); return Target(e); }

    /// <summary>An indeterminate busy bar.</summary>
    public static System.Windows.Controls.ProgressBar Busy(double height = 4, Thickness? margin = null)
    {
        // When no margin is given, it defaults to 8 above and none elsewhere.
        var p = new System.Windows.Controls.ProgressBar
        {
            IsIndeterminate = true,
            Height = height,
            Margin = margin ?? new Thickness(0, 8, 0, 0),
        };
        p.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, "Pos.Accent");
        p.SetResourceReference(System.Windows.Controls.Control.BackgroundProperty, "Pos.BgSurfaceAlt");
        // The border is cleared so only the track and the moving bar show.
        p.BorderThickness = new Thickness(0);
        return p;
    }
}
