/*
 * Holds two builders used by the list sheet's Render. OrderRow makes one three-column grid per
 * enabled field, with up and down buttons that pass the field's Up or Down op to
 * PosDesignBlockSheets.Step. Preview renders three fixed sample lines through the resolved field
 * order and density. FocusOrder in the main file depends on these rows being Grid children placed
 * directly after the field-order button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Design.Model;

namespace DravaTra.App.Design.Blocks;

/// <summary>
/// Строка поля с кнопками «выше»/«ниже» и предпросмотр «На странице» из того же <see cref="PosResolvedListView"/>.
/// </summary>
public sealed partial class PosDesignListViewSheet
{
    /// <summary>Строка поля: имя и кнопки перемещения; кнопка недоступна, если двигать в ту сторону некуда.</summary>
    private UIElement OrderRow(PosDesignListField f, string name, string toast)
    {
        var row = new Grid { Margin = new Thickness(0, 0, 0, 4) };
        // The name column stretches and the two button columns take only their own width.
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // Required fields carry the same lock prefix as their toggles in the fields section.
        var label = Ux.Text((f.Required ? "🔒 " : "") + name, "Garvora.Text.Body", null, false, true);
        label.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        label.Margin = new Thickness(8, 0, 8, 0);
        // A null Up or Down op disables its button, so a row has no active move in a direction
        // where the rules allow none.
        Button up = Ux.Button("▲", "pos-dm-listview-field-up-" + f.Id, () => PosDesignBlockSheets.Step(_ed, f.Up, toast), ButtonKind.Quiet, f.Up is not null);
        Button down = Ux.Button("▼", "pos-dm-listview-field-down-" + f.Id, () => PosDesignBlockSheets.Step(_ed, f.Down, toast), ButtonKind.Quiet, f.Down is not null);
        // The automation name joins the action and the field name, so the up and down buttons of
        // different rows can be told apart by assistive tools.
        AutomationProperties.SetName(up, PosAppStrings.DesignModeActUp + " · " + name);
        AutomationProperties.SetName(down, PosAppStrings.DesignModeActDown + " · " + name);
        foreach (Button b in new[] { up, down })
        {
            // Both buttons are registered with PosDesignBlockSheets.Target and spaced from their
            // left neighbour in the same way.
            var element = (FrameworkElement)b;
            PosDesignBlockSheets.Target(element, _ed);
            element.Margin = new Thickness(4, 0, 0, 0);
        }
        Grid.SetColumn(up, 1);
        Grid.SetColumn(down, 2);
        row.Children.Add(label);
        row.Children.Add(up);
        row.Children.Add(down);
        return row;
    }

    /// <summary>«На странице»: поля строки через «·», отступ по плотности; порядок полей — из <see cref="PosResolvedListView.Fields"/>.</summary>
    private static UIElement Preview(PosResolvedListView now, PosDesignBlockStrings st, Func<string, string> fieldOf)
    {
        var col = new StackPanel { Margin = new Thickness(0, 4, 0, 4) };
        // Vertical padding per line: compact gives 2, comfortable gives 10, and any other density,
        // including an unknown one, gives 6.
        double pad = now.Density switch { "compact" => 2, "comfortable" => 10, _ => 6 };
        (string Name, string Qty, string Price)[] lines =
        [
            ("A", "1", "10.00"),
            ("B", "2", "7.50"),
            ("C", "1", "3.20")
        ];
        foreach ((string name, string qty, string price) in lines)
        {
            // Each sample line follows the resolved field order. For example, fields name, qty and
            // price on line B give the field label plus " B", then "×2", then "7.50", joined by "
            // · ". Any other id shows its label from fieldOf.
            IEnumerable<string> parts = now.Fields.Select(f => f switch
            {
                "name" => st.FieldName + " " + name,
                "qty" => "×" + qty,
                "price" => price,
                "remove" => "✕",
                _ => fieldOf(f)
            });
            var border = new Border
            {
                Padding = new Thickness(6, pad, 6, pad),
                BorderThickness = new Thickness(0, 0, 0, 1)
            };
            // Set as a resource reference rather than a fixed brush, so the divider follows later
            // changes to the "Pos.Divider" resource.
            border.SetResourceReference(Border.BorderBrushProperty, "Pos.Divider");
            border.Child = Ux.Caption(string.Join(" · ", parts));
            col.Children.Add(border);
        }
        return Ux.Group("pos-dm-listview-preview", col, st.Preview);
    }
}
