using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.Design.Look;
using DravaTra.Icons;
using DravaTra.App.Screens;

namespace DravaTra.App.Design.Windows.Money;

/// <summary>
/// A money element's label and icon as the cashier's design defines them.
/// </summary>
/// <remarks>
/// The design carries what the cashier types, the access key included; the
/// button is the kind that shows it. The icon comes from the design first, the
/// element's own when there is none, and the glyph is part of the label so the
/// page's rendering pass does not add one of its own.
/// </remarks>
internal static class PosMoneyFace
{
    public static void Apply(ContentControl button, PosCommandFace face, string full,
        PosIconName? fallbackIcon = null)
    {
        // Without a face, the button keeps whatever it already shows.
        if (face is null)
        {
            return;
        }

        var (_, name) = PosDesignHost.SplitGlyph(full);
        var metrics = face.Metrics;
        var icon = face.Icon is not null && PosIcons.TryParse(face.Icon, out var parsed)
            ? parsed
            : fallbackIcon;

        var label = new TextBlock { Text = face.Label, VerticalAlignment = VerticalAlignment.Center };

        if (!metrics.ShowLabel)
        {
            if (icon is { } icn)
            {
                // Glyph size follows the button height with a floor of 12. Height 60 gives 21.6,
                // rounded to 22. Height 30 gives 10.8, raised to 12.
                label.FontSize = Math.Max(12, Math.Round(metrics.Height * 0.36));
                var glyph = PosActionIcon.Glyph(icn, label);
                glyph.Margin = new Thickness(0);
                // The label alone is the button's name for the ear.
                label.Visibility = Visibility.Collapsed;
                // The glyph and the letters lie on top of each other, so they
                // share a cell instead of the glyph landing where the design
                // put nothing at all.
                button.Content = new Grid { Children = { label, glyph } };
            }
            else
            {
                // With neither the label nor an icon shown, the name stands alone. Without a name,
                // at most the label's first two characters show, so a one-letter label stays
                // whole.
                button.Content = new TextBlock
                {
                    Text = name ?? face.Label[..Math.Min(2, face.Label.Length)],
                    VerticalAlignment = VerticalAlignment.Center
                };
            }

            button.Padding = new Thickness(0);
            button.HorizontalContentAlignment = HorizontalAlignment.Center;
        }
        else if (icon is { } ic)
        {
            button.Content = PosActionIcon.Row(ic, label);
        }
        else
        {
            button.Content = (name is null ? "" : name + " ") + face.Label;
        }

        // The operator-editor's hand.
        if (!metrics.Today)
        {
            button.MinHeight = metrics.Height;
            button.MinWidth = metrics.MinWidth;
            if (metrics.Width is { } square)
            {
                // A set width makes the button square and overrides the minimum height set above.
                button.Width = square;
                button.Height = square;
            }

            // A value of zero or less keeps the padding already set, including the zero from the
            // icon-only case.
            if (metrics.PaddingX > 0)
            {
                button.Padding = new Thickness(metrics.PaddingX, 4, metrics.PaddingX, 4);
            }

            // A scale within 0.001 of 1 keeps the inherited size. Any other scale multiplies the
            // body size resource and rounds it, so 14 at 1.2 gives 17. This happens only when the
            // resource resolves to a double.
            if (Math.Abs(metrics.FontScale - 1) > 0.001)
            {
                var baseSize = button.TryFindResource("Pos.FontSize.Body");
                if (baseSize is double size)
                {
                    button.FontSize = Math.Round(size * metrics.FontScale);
                }
            }
        }

        AutomationProperties.SetName(button, face.AccessibleName);
        if (face.Tooltip is not null)
        {
            button.ToolTip = face.AccessibleName;
        }

        AutomationProperties.SetItemStatus(button,
            PosDesignHost.ItemStatus(face, face.Icon is not null && icon is not null, name));
    }

    public static string? Name(string full) => PosDesignHost.SplitGlyph(full).Word;
}
