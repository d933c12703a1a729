using System.Windows.Controls;
using DravaTra.App.Ui;
using DravaTra.Money.GiftCardLoad;

namespace DravaTra.App.Screens;

internal static partial class MoneyUx
{
    /// <summary>A refused gift card read in the danger box of <paramref name="host"/>; the general refusal when the reason gave no text.</summary>
    public static void RefusedBanner(ContentControl host, string message, PosGiftCardLoadTexts t)
    {
        var text = string.IsNullOrWhiteSpace(message) ? t.BlockedOther : message;
        host.Content = Ux.Group("pos-giftcard-balance-refused",
            ToneBox(Ux.Text(text, "Garvora.Text.Body", wrap: true, bold: true), BannerTone.Error), text);
    }

    /// <summary>A sold card in the success box of <paramref name="host"/>: its balance line, then its detail lines.</summary>
    public static void SoldBanner(ContentControl host, string line, IReadOnlyList<string> details)
    {
        var body = new StackPanel();
        body.Children.Add(Ux.Text(line, "Garvora.Text.Body", wrap: true, bold: true));
        foreach (var detail in details) body.Children.Add(Ux.Caption(detail));
        host.Content = Ux.Group("pos-giftcard-balance-sold", ToneBox(body, BannerTone.Success),
            string.Join(" · ", [line, .. details]));
    }

    /// <summary>The given detail lines that are not blank, in order.</summary>
    public static IReadOnlyList<string> DetailLines(params string?[] parts) =>
        [.. parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p!)];
}
