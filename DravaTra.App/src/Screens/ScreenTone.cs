using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using Garvora.UI.Theme;
using static DravaTra.App.Ui.Ux;

namespace DravaTra.App.Screens;

/// <summary>Dynamic tones for POS screens. Colored text and soft panels bind to the live
/// theme through resource references, so they repaint when the theme is switched instead
/// of keeping a fixed light-mode ink on a dark panel.</summary>
internal static class ScreenTone
{
    // Status text and soft-fill resource keys.
    public const string DangerText = "Pos.DangerText";
    public const string DangerSoft = "Pos.DangerSoft";
    public const string WarningText = "Pos.WarningText";
    public const string WarningSoft = "Pos.WarningSoft";
    public const string SuccessText = "Pos.SuccessText";
    public const string SuccessSoft = "Pos.SuccessSoft";
    public const string InfoText = "Pos.InfoText";
    public const string InfoSoft = "Pos.InfoSoft";

    /// <summary>DynamicResource foreground (repaints on theme switch; a frozen SetValue
    /// would keep the old caption dark in a dark dialog and vice versa).</summary>
    public static T Fg<T>(this T e, string key) where T : FrameworkElement
    {
        // TextElement.Foreground is inherited, so this also tints nested text under e that does
        // not set its own foreground.
        e.SetResourceReference(TextElement.ForegroundProperty, key);
        return e;
    }

    /// <summary>A caption line whose foreground is bound to the given tone key, so it
    /// repaints on a theme switch.</summary>
    public static TextBlock Toned(
        string text,
        string key,
        string style = "Garvora.Text.Caption",
        bool bold = false
    ) => Text(text, style, bold: bold).Fg(key);

    /// <summary>
    /// A danger-toned caption, with the same defaults as Toned.
    /// </summary>
    public static TextBlock Error(string text, string style = "Garvora.Text.Caption", bool bold = false) =>
        Toned(text, DangerText, style, bold);

    /// <summary>A rounded status panel on a soft fill, optionally with a text tone.</summary>
    public static Border Soft(UIElement child, string softKey, Thickness padding, Thickness margin, string? textKey = null)
    {
        // Padding and margin are fixed values; only the fill, the corner radius and the optional
        // text tone follow the theme.
        Border b = new() { Child = child, Padding = padding, Margin = margin };
        b.SetResourceReference(Border.BackgroundProperty, softKey);
        b.SetResourceReference(Border.CornerRadiusProperty, "Pos.RadiusMd");
        // The tone is set on the Border and inherited by text inside the child, unless that text
        // sets its own foreground.
        if (textKey is not null) b.SetResourceReference(TextElement.ForegroundProperty, textKey);
        return b;
    }

    /// <summary>Inline status pill: text on a soft fill of the same tone family, bound to
    /// resources rather than literals.</summary>
    public static Border Pill(string text, string textKey, string fillKey, string? testId = null)
    {
        TextBlock tb = new() { Text = text };
        // Here the foreground goes on the TextBlock itself, so the pill's tone does not depend on
        // inheritance from the Border.
        tb.SetResourceReference(TextBlock.ForegroundProperty, textKey);
        tb.SetResourceReference(TextBlock.FontSizeProperty, "Pos.FontSize.Caption");
        tb.SetResourceReference(TextBlock.FontWeightProperty, "Pos.Weight.Bold");
        tb.SetResourceReference(TextBlock.FontFamilyProperty, "Pos.Font.Ui");
        Border b = new() { Child = tb, VerticalAlignment = VerticalAlignment.Center };
        b.SetResourceReference(Border.BackgroundProperty, fillKey);
        b.SetResourceReference(Border.CornerRadiusProperty, "Pos.Radius.Badge");
        b.SetResourceReference(Border.PaddingProperty, "Pos.Padding.Badge");
        if (testId is not null)
        {
            // The automation id and name go on the TextBlock, not the Border. The name is taken
            // from the text at creation.
            AutomationProperties.SetAutomationId(tb, testId);
            AutomationProperties.SetName(tb, text);
        }

        return b;
    }

    /// <summary>Tone a generated button: binds the border (normal, hover and pressed) and
    /// the background (normal and hover) to the given resource keys.</summary>
    public static Button Paint(this Button b, string borderKey, string backgroundKey)
    {
        b.SetResourceReference(Control.BorderBrushProperty, borderKey);
        // Hover and pressed borders use the same key, so the outline keeps its tone under the
        // pointer. The pressed background is left to the style.
        b.SetResourceReference(PosVisual.HoverBorderBrushProperty, borderKey);
        b.SetResourceReference(PosVisual.PressedBorderBrushProperty, borderKey);
        b.SetResourceReference(Control.BackgroundProperty, backgroundKey);
        b.SetResourceReference(PosVisual.HoverBackgroundProperty, backgroundKey);
        return b;
    }

    /// <summary>PIN/number key: the <c>Pos.Button.Key</c> style with its own touch margin,
    /// not focusable.</summary>
    public static Button Key(Button b)
    {
        // Margin and Focusable are local values, so they win over the same setters in the
        // referenced style. A non-focusable key does not take keyboard focus when it is tapped.
        b.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Button.Key");
        b.Margin = new Thickness(4);
        b.Focusable = false;
        return b;
    }
}
