/*
 * Builds a read-only sheet for one menu item by stacking optional sections into one panel. Each
 * section is added only when its data is present, and the panel is then framed with a close action
 * and an Add button. The disabled state is worked out once in the constructor and shared with
 * OnEnter, so the Add button and the Enter key agree on whether the add callback may run. When an
 * edit callback is given, an edit button sits beside Add; otherwise Add alone fills the footer.
 */
using System.Windows;
using System.Windows.Controls;
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using DravaTra.App.Ui;
using DravaTra.App.Strings;
using DravaTra.Catalog;
using DravaTra.Host;

namespace DravaTra.App.Screens;

// The dish card: picture, name, description and the detail (allergens,
// nutrition, cooking time, specs, combo contents). Allergens are shown in the
// danger tone with their emoji. Add is the one primary verb; Enter is that
// same Add (disabled dishes can't be added).
public sealed class DishCardView : UserControl, IPosSheet
{
    readonly System.Action _add;
    readonly bool _disabled;

    public DishCardView(CdnMenuItem item, string currency, string locale, string? photoUrl,
        System.Action close, System.Action add, System.Action? edit = null, bool offSchedule = false,
        string? allergenDisclaimer = null)
    {
        _add = add;
        // A stoplisted dish or one outside its service period cannot be added; when both apply,
        // the stoplist message is the one shown.
        _disabled = TakingScreen.IsDisabled(item) || offSchedule;
        var body = new StackPanel();
        if (photoUrl is not null)
        {
            var pic = TakingPictures.Frame(photoUrl, null, 260, TakingScreen.Monogram(item.Name),
                TakingScreen.PlaceholderArgb(item.Id));
            pic.Margin = new Thickness(0, 0, 0, 12);
            body.Children.Add(pic);
        }
        var price = Ux.Title(Ux.Price(item.Price, currency));
        price.Margin = new Thickness(12, 0, 0, 0);
        body.Children.Add(Ux.Split(Ux.Section(item.Name), price));
        if (_disabled)
            body.Children.Add(ScreenTone.Error(TakingScreen.IsDisabled(item)
                ? PosAppStrings.PosStoplist
                : PosAppStrings.ServiceMenuPeriodOffSchedule, "Garvora.Text.Caption"));
        if (!string.IsNullOrWhiteSpace(item.Description))
        {
            var desc = Ux.Text(item.Description!, "Garvora.Text.Muted");
            desc.Margin = new Thickness(0, 6, 0, 0);
            body.Children.Add(desc);
        }
        // Only the normalized ids are shown, and when none remain the whole warning block is
        // skipped.
        var ids = Allergens.Normalize(item.Allergens);
        if (ids.Count > 0)
        {
            var names = AllergenNames.For(locale);
            var chips = new WrapPanel { Margin = new Thickness(0, 4, 0, 0) };
            foreach (var id in ids)
            {
                // Each chip holds the allergen's emoji, a space and its label in the given locale,
                // in the danger text tone.
                var text = ScreenTone.Toned(Allergens.EmojiOf(id) + " " + Allergens.Label(id, names),
                    "Pos.DangerText", "Garvora.Text.Body", false);
                text.TextWrapping = TextWrapping.WrapWithOverflow;
                chips.Children.Add(ScreenTone.Soft(text, "Pos.BgSurface",
                    new Thickness(8, 4, 8, 4), new Thickness(0, 0, 6, 4)));
            }
            var warning = ScreenTone.Soft(Ux.Column(4,
                ScreenTone.Toned("⚠️ " + PosAppStrings.PosTakingDishAllergens, "Pos.DangerText", "Garvora.Text.Body", true),
                chips), "Pos.DangerSoft", new Thickness(10), new Thickness(0, 12, 0, 0));
            body.Children.Add(Ux.Group("pos-dish-allergens", warning, PosAppStrings.PosTakingDishAllergens));
        }
        // Each value is added only when present, so a dish with calories and proteins but no fats
        // or carbs gets two entries, joined with " · " under one heading.
        var nutrition = new List<string>();
        if (item.Calories is double kcal) nutrition.Add(PosAppStrings.PosTakingDishKcal(QtyFormat.FormatQty(kcal)));
        if (item.Proteins is double proteins) nutrition.Add(PosAppStrings.PosTakingDishProteins(QtyFormat.FormatQty(proteins)));
        if (item.Fats is double fats) nutrition.Add(PosAppStrings.PosTakingDishFats(QtyFormat.FormatQty(fats)));
        if (item.Carbs is double carbs) nutrition.Add(PosAppStrings.PosTakingDishCarbs(QtyFormat.FormatQty(carbs)));
        if (nutrition.Count > 0)
        {
            body.Children.Add(Heading(PosAppStrings.PosTakingDishNutrition));
            var nutritionText = string.Join(" · ", nutrition);
            body.Children.Add(Ux.Group("pos-dish-nutrition", Ux.Text(nutritionText, "Garvora.Text.Muted"), nutritionText));
        }
        // The trimmed disclaimer is used both as the visible text and as the group's accessible
        // name.
        if (!string.IsNullOrWhiteSpace(allergenDisclaimer))
        {
            var disclaimer = Ux.Muted(allergenDisclaimer.Trim());
            disclaimer.FontStyle = System.Windows.FontStyles.Italic;
            disclaimer.Margin = new Thickness(0, 8, 0, 0);
            body.Children.Add(Ux.Group("pos-dish-allergen-disclaimer", disclaimer, allergenDisclaimer.Trim()));
        }
        // A zero or negative cooking time is treated as unknown and hidden.
        if (item.CookingTime is double cookSeconds && cookSeconds > 0)
        {
            var cooking = Ux.Text(PosAppStrings.PosTakingDishCookingTime(QtyFormat.FormatQty(cookSeconds)),
                "Garvora.Text.Muted");
            cooking.Margin = new Thickness(0, 8, 0, 0);
            body.Children.Add(cooking);
        }
        // A spec needs both a name and a value to show; a unit, when present, follows the value
        // after a space, so value 300 with unit g shows as "300 g".
        var specs = item.Specs.Where(s => !string.IsNullOrWhiteSpace(s.Name) && !string.IsNullOrWhiteSpace(s.Value)).ToList();
        if (specs.Count > 0)
        {
            body.Children.Add(Heading(PosAppStrings.PosTakingDishSpecs));
            foreach (var spec in specs)
            {
                var value = string.IsNullOrWhiteSpace(spec.Unit) ? spec.Value : spec.Value + " " + spec.Unit;
                var row = Ux.Split(Ux.Muted(spec.Name), Ux.Text(value, "Garvora.Text.Body", null, bold: true));
                row.Margin = new Thickness(0, 2, 0, 2);
                body.Children.Add(row);
            }
        }
        // Entries with a blank name are dropped. A quantity above one is prefixed as the formatted
        // quantity and " × ", while a quantity of one or less shows only the name.
        var combo = item.ComboIncludes.Where(ci => !string.IsNullOrWhiteSpace(ci.Name)).ToList();
        if (combo.Count > 0)
        {
            body.Children.Add(Heading(PosAppStrings.PosTakingDishIncludes));
            foreach (var ci in combo)
                body.Children.Add(Ux.Text("• " + (ci.Quantity > 1 ? QtyFormat.FormatQty(ci.Quantity) + " × " : "") + ci.Name,
                    "Garvora.Text.Muted"));
        }
        // The button's enabled flag follows the disabled state, matching the check in OnEnter.
        var addButton = Ux.Button(PosAppStrings.PosTakingDishAdd, Ux.Id("pos-dish-add"), add, ButtonKind.Primary, !_disabled);
        addButton.HorizontalAlignment = HorizontalAlignment.Stretch;
        addButton.MinHeight = 52;
        if (edit is null)
        {
            // Without an edit callback the Add button alone is the footer, and the constructor
            // stops here.
            Content = PosSheet.Frame(item.Name, body, close, "pos-dish-card", addButton, enter: true, suppressTopIcon: true);
            return;
        }
        var editButton = Ux.Button("✏ " + PosAppStrings.ServiceItemEditTitle, Ux.Id("pos-dish-edit"), edit, ButtonKind.Normal);
        editButton.MinHeight = 52;
        // Add is the primary verb; edit stays one touch away.
        Content = PosSheet.Frame(item.Name, body, close, "pos-dish-card", Ux.Split(addButton, editButton), enter: true, suppressTopIcon: true);
    }

    /// <summary>
    /// Section heading with extra space above, shared by the nutrition, specs and combo sections.
    /// </summary>
    static TextBlock Heading(string text)
    {
        var block = Ux.Section(text);
        block.Margin = new Thickness(0, 12, 0, 4);
        return block;
    }

    /// <summary>
    /// Always returns true, including when the dish is disabled and nothing is added.
    /// </summary>
    public bool OnEnter()
    {
        if (!_disabled) _add();
        return true;
    }
}
