/*
 * Builds a detail sheet for one menu item: an optional photo, then name and price, an availability
 * notice, description, allergen chips, nutrition, a disclaimer, cooking time, specs and combo
 * contents, and finally an add button with an optional edit button. The constructor stacks all of
 * this into one StackPanel and hands it to PosSheet.Frame. Any section with nothing to show is
 * skipped. The constructor keeps only the disabled flag and the add callback, so OnEnter fires the
 * same action under the same disabled rule as the add button.
 */
using Garvora.Orders.Logic;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Host;
using System.Windows;
using System.Windows.Controls;

namespace DravaTra.App.Screens;

/// <summary>Dish detail: description, allergens and nutritional info.</summary>
public sealed class DishCardView : UserControl, IPosSheet
{
    /// <summary>
    /// True when TakingScreen.IsDisabled reports the item or the caller passes offSchedule; it
    /// decides both whether the add button is enabled and whether OnEnter calls add.
    /// </summary>
    private readonly bool _disabled;
    private readonly Action _add;

    public DishCardView(Garvora.Orders.Hall.CdnMenuItem item, string currency, string locale, string? photoUrl, Action close, Action add, Action? edit = null, bool offSchedule = false, string? allergenDisclaimer = null)
    {
        _add = add;
        // Computed before the body is built because the notice below and the add button both read
        // it.
        _disabled = TakingScreen.IsDisabled(item) || offSchedule;
        StackPanel body = new();
        if (photoUrl is not null)
        {
            double? photoMax = null;
            FrameworkElement photo = TakingPictures.Frame(photoUrl, photoMax, 260, TakingScreen.Monogram(item.Name), TakingScreen.PlaceholderArgb(item.Id), 12);
            photo.Margin = new(0, 0, 0, 12);
            body.Children.Add(photo);
        }
        // Title row: name + price; stoplist/unavailable notice; description; allergens.
        TextBlock price = Ux.Title(Ux.Price(item.Price, currency));
        price.Margin = new(12, 0, 0, 0);
        body.Children.Add(Ux.Split(Ux.Section(item.Name), price));
        if (_disabled)
        {
            // Stoplist text wins: if IsDisabled(item) is true it shows even when offSchedule is
            // also true; otherwise _disabled came from offSchedule alone, so the off-schedule text
            // shows.
            body.Children.Add(Ux.Text(TakingScreen.IsDisabled(item) ? PosAppStrings.PosStoplist : PosAppStrings.ServiceMenuPeriodOffSchedule, "Garvora.Text.Caption", Ux.Rgb(0xDC2626, 1), false, true));
        }
        if (!string.IsNullOrWhiteSpace(item.Description))
        {
            TextBlock desc = Ux.Text(item.Description, "Garvora.Text.Body", null, false, true);
            desc.Margin = new(0, 6, 0, 0);
            body.Children.Add(desc);
        }
        // Allergen codes are normalized first, and the whole warning box is left out when the
        // normalized list is empty.
        IReadOnlyList<string> allergens = Allergens.Normalize(item.Allergens);
        if (allergens.Count > 0)
        {
            IReadOnlyDictionary<string, string> names = AllergenNames.For(locale);
            WrapPanel chips = new() { Margin = new(0, 4, 0, 0) };
            foreach (string slug in allergens)
            {
                Border chip = new()
                {
                    CornerRadius = new(8),
                    Padding = new(8, 4, 8, 4),
                    Margin = new(0, 0, 6, 4),
                    Background = Ux.Rgb(0xFFFFFF, 0.5)
                };
                // Each chip shows the slug's emoji and then its label, looked up in the name table
                // for the given locale.
                chip.Child = Ux.Text(Allergens.EmojiOf(slug) + " " + Allergens.Label(slug, names), "Garvora.Text.Body", Ux.Rgb(0x7F1D1D, 1), false, false);
                chips.Children.Add(chip);
            }
            Border warnBox = new()
            {
                CornerRadius = new(10),
                Padding = new(10),
                Margin = new(0, 12, 0, 0),
                Background = Ux.Rgb(0xFEE2E2, 1)
            };
            warnBox.Child = Ux.Column(4,
                Ux.Text("⚠️ " + PosAppStrings.PosTakingDishAllergens, "Garvora.Text.Body", Ux.Rgb(0x7F1D1D, 1), true, true),
                chips);
            Border warnGroup = warnBox;
            // The group is labelled with the same allergens heading text shown inside the box.
            body.Children.Add(Ux.Group("pos-dish-allergens", warnGroup, PosAppStrings.PosTakingDishAllergens));
        }
        // Nutrition — shown only when at least one value is set.
        List<string> nutrition = [];
        // A value counts as set whenever it is non-null, so a value of 0 is still listed, unlike
        // cooking time below.
        if (item.Calories is { } kcal) nutrition.Add(PosAppStrings.PosTakingDishKcal(QtyFormat.FormatQty(kcal)));
        if (item.Proteins is { } p) nutrition.Add(PosAppStrings.PosTakingDishProteins(QtyFormat.FormatQty(p)));
        if (item.Fats is { } f) nutrition.Add(PosAppStrings.PosTakingDishFats(QtyFormat.FormatQty(f)));
        if (item.Carbs is { } c) nutrition.Add(PosAppStrings.PosTakingDishCarbs(QtyFormat.FormatQty(c)));
        if (nutrition.Count > 0)
        {
            body.Children.Add(Heading(PosAppStrings.PosTakingDishNutrition));
            // For example, with only calories and proteins set, the line is the kcal text, then "
            // · ", then the proteins text.
            string line = string.Join(" · ", nutrition);
            string nutritionGroup = line;
            body.Children.Add(Ux.Group("pos-dish-nutrition", Ux.Text(line), nutritionGroup));
        }
        // Sales disclaimer + cooking time
        if (!string.IsNullOrWhiteSpace(allergenDisclaimer))
        {
            TextBlock disclaimer = Ux.Muted(allergenDisclaimer.Trim());
            disclaimer.FontStyle = System.Windows.FontStyles.Italic;
            disclaimer.Margin = new(0, 8, 0, 0);
            // The trimmed disclaimer is both displayed and used as the group label.
            string disclaimerGroup = allergenDisclaimer.Trim();
            body.Children.Add(Ux.Group("pos-dish-allergen-disclaimer", disclaimer, disclaimerGroup));
        }
        // Hidden when null, zero or negative; only a positive time is shown.
        if (item.CookingTime is { } cooking && cooking > 0)
        {
            TextBlock cookTb = Ux.Text(PosAppStrings.PosTakingDishCookingTime(QtyFormat.FormatQty(cooking)));
            cookTb.Margin = new(0, 8, 0, 0);
            body.Children.Add(cookTb);
        }
        // Specs + combo composition
        List<Garvora.Orders.Hall.CdnSpec> specs = item.Specs.Where(s => !string.IsNullOrWhiteSpace(s.Name) && !string.IsNullOrWhiteSpace(s.Value)).ToList();
        if (specs.Count > 0)
        {
            body.Children.Add(Heading(PosAppStrings.PosTakingDishSpecs));
            foreach (Garvora.Orders.Hall.CdnSpec sp in specs)
            {
                // The unit is appended after a space only when it is non-blank, e.g. value 250
                // with unit g gives "250 g".
                string value = string.IsNullOrWhiteSpace(sp.Unit) ? sp.Value : sp.Value + " " + sp.Unit;
                DockPanel row = Ux.Split(Ux.Muted(sp.Name), Ux.Text(value, "Garvora.Text.Body", null, true, false));
                row.Margin = new(0, 2, 0, 2);
                body.Children.Add(row);
            }
        }
        List<Garvora.Orders.Hall.CdnComboInclude> includes = item.ComboIncludes.Where(ci => !string.IsNullOrWhiteSpace(ci.Name)).ToList();
        if (includes.Count > 0)
        {
            body.Children.Add(Heading(PosAppStrings.PosTakingDishIncludes));
            foreach (Garvora.Orders.Hall.CdnComboInclude ci in includes)
            {
                // The quantity prefix appears only above 1: quantity 2 for X gives "• 2 × X", and
                // quantity 1 gives "• X".
                body.Children.Add(Ux.Text("• " + (ci.Quantity > 1 ? QtyFormat.FormatQty(ci.Quantity) + " × " : "") + ci.Name));
            }
        }
        // The add callback is always wired, but the button is created disabled when _disabled is
        // true.
        Button addButton = Ux.Button(PosAppStrings.PosTakingDishAdd, Ux.Id("pos-dish-add"), add, ButtonKind.Primary, !_disabled);
        addButton.HorizontalAlignment = HorizontalAlignment.Stretch;
        addButton.MinHeight = 52;
        // With no edit callback the footer holds only the add button; otherwise add and edit sit
        // side by side through Ux.Split.
        if (edit is null)
        {
            Content = PosSheet.Frame(item.Name, body, close, "pos-dish-card", addButton);
            return;
        }
        Button editButton = Ux.Button("✏ " + PosAppStrings.ServiceItemEditTitle, Ux.Id("pos-dish-edit"), edit, ButtonKind.Normal);
        editButton.MinHeight = 52;
        Content = PosSheet.Frame(item.Name, body, close, "pos-dish-card", Ux.Split(addButton, editButton));
    }

    /// <summary>
    /// Enter runs the same add action as the button, unless the item is disabled, and returns true
    /// whether or not add ran.
    /// </summary>
    public bool OnEnter()
    {
        if (!_disabled)
        {
            _add();
        }
        return true;
    }

    /// <summary>Section heading.</summary>
    private static TextBlock Heading(string text)
    {
        TextBlock heading = Ux.Section(text);
        // Adds 12 above and 4 below, shared by the nutrition, specs and includes headings.
        heading.Margin = new(0, 12, 0, 4);
        return heading;
    }
}
