using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Money;
using DravaTra.Taking;
using Garvora.Orders.Bill;

namespace Garvora.UI.Controls;

/// <summary>
/// The bill discount sheet's live state: the type (<c>pct</c> or <c>amount</c>), the value and reason fields, and the
/// rows that follow them (type chips, percent presets, the preview of what comes off, the over-limit warning, reason
/// chips). <see cref="Refresh"/> repaints the rows from the fields; <see cref="Remove"/> closes the sheet to take the
/// current discount off.
/// </summary>
public sealed class DiscountSheet
{
    public PosSaleTexts St { get; set; } = PosSaleTexts.ForLocale(null);
    public string Cur { get; set; } = "";
    public string Sym { get; set; } = "";
    /// <summary>What the discount applies to, as when the sheet opened.</summary>
    public double BaseSum { get; set; }
    public RolePermissions? Perm { get; set; }
    public string Type { get; set; } = PosCheckDiscountRule.Percent;
    /// <summary>The cashier chose to take the current discount off.</summary>
    public bool Removed { get; set; }
    public ContentControl TypeRow { get; set; } = new();
    public ContentControl PresetRow { get; set; } = new();
    public TextBox Value { get; set; } = new();
    public TextBlock Preview { get; set; } = new();
    public ContentControl OverLimit { get; set; } = new();
    public ContentControl ReasonRow { get; set; } = new();
    public TextBox ReasonInput { get; set; } = new();
    public GarvoraDialog? Dlg { get; set; }

    /// <summary>The rule the fields describe; null while the value gives none.</summary>
    public PosCheckDiscountRule? Rule() => PosCheckDiscount.Draft(Type, Value.Text, ReasonInput.Text, St.ReasonLabels);

    public void OnValueChanged(object sender, TextChangedEventArgs e) => Refresh();

    public void OnReasonChanged(object sender, TextChangedEventArgs e) => Refresh();

    /// <summary>Marks the sheet as removing the discount and closes it with the primary result.</summary>
    public void Remove()
    {
        Removed = true;
        Dlg?.RequestClose(true);
    }

    /// <summary>Repaints the rows from the fields; the sheet may be confirmed only with a rule.</summary>
    public void Refresh()
    {
        var types = new WrapPanel();
        types.Children.Add(Chip(St.DiscountPercent + " %", Type == PosCheckDiscountRule.Percent, "pos-discount-type-pct", () => Retype(PosCheckDiscountRule.Percent)));
        types.Children.Add(Chip(St.DiscountAmount + " " + Sym, Type == PosCheckDiscountRule.Amount, "pos-discount-type-amount", () => Retype(PosCheckDiscountRule.Amount)));
        TypeRow.Content = types;

        if (Type == PosCheckDiscountRule.Percent)
        {
            var presets = new WrapPanel();
            foreach (var p in PosCheckDiscount.Presets)
            {
                var label = p.ToString(CultureInfo.InvariantCulture);
                presets.Children.Add(Chip(label + "%", Value.Text.Trim() == label, "pos-discount-preset-" + label, () => Value.Text = label));
            }
            PresetRow.Content = presets;
        }
        else PresetRow.Content = null;

        var rule = Rule();
        Preview.Text = rule is null ? "" : "−" + BillMoney.Format(PosCheckDiscount.AmountOf(rule, BaseSum, Cur), Cur);
        OverLimit.Content = rule is not null && PosCheckDiscount.NeedsApproval(Perm, rule, BaseSum) ? Warning() : null;

        var reasons = new WrapPanel();
        foreach (var code in PosCheckDiscount.ReasonCodes.Keys)
        {
            var label = St.ReasonLabel(code);
            reasons.Children.Add(Chip(label, ReasonInput.Text.Trim() == label, "pos-discount-reason-" + PosCheckDiscount.ReasonCodes[code],
                () => ReasonInput.Text = ReasonInput.Text.Trim() == label ? "" : label));
        }
        ReasonRow.Content = reasons;

        if (Dlg is not null) Dlg.IsPrimaryEnabled = rule is not null;
    }

    private void Retype(string type)
    {
        if (Type == type) return;
        Type = type;
        Value.Text = "";
        Refresh();
    }

    private UIElement Warning()
    {
        var text = St.DiscountOverLimit.Replace("{max}", PosMenuPeriod.PercentLabel(Perm?.MaxDiscountPercent ?? 0), StringComparison.Ordinal);
        var border = new Border { Child = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap } };
        border.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Banner.Warning");
        AutomationProperties.SetAutomationId(border, "pos-discount-over-limit");
        AutomationProperties.SetName(border, text);
        return border;
    }

    private static ToggleButton Chip(string label, bool selected, string testId, Action onClick)
    {
        var chip = new ToggleButton { Content = label, IsChecked = selected, Margin = new Thickness(0, 0, 6, 6) };
        chip.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Chip");
        AutomationProperties.SetAutomationId(chip, testId);
        AutomationProperties.SetName(chip, label);
        chip.Click += (_, _) => onClick();
        return chip;
    }
}
