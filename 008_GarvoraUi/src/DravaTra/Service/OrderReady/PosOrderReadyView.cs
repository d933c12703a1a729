using System.Windows;
using System.Windows.Controls;

namespace DravaTra.Service.OrderReady;

/// <summary>The order-ready dialog's body: the board state, the number to call with its error, and the sections the screen built.</summary>
public static class PosOrderReadyView
{
    /// <summary>
    /// Lays the dialog out top to bottom with <paramref name="gap"/> between rows. <paramref name="parts"/> are the
    /// number box, then the headings of the orders to call and of the board; <paramref name="toned"/> colours a text by a
    /// brush key, which <paramref name="tones"/> gives per tone (<c>danger</c>, <c>warning</c>, <c>muted</c>).
    /// </summary>
    public static UIElement Build(OrderReadyViewState s, double gap, PosOrderReadyTexts t,
        Func<TextBlock, string, TextBlock> toned, IReadOnlyDictionary<string, string> tones, IReadOnlyList<UIElement> parts)
    {
        var col = new StackPanel();
        void Add(UIElement? e)
        {
            if (e is null) return;
            if (e is FrameworkElement f && f.Parent is Panel old) old.Children.Remove(f);
            if (e is FrameworkElement fe) fe.Margin = new Thickness(0, col.Children.Count == 0 ? 0 : gap, 0, 0);
            col.Children.Add(e);
        }
        TextBlock Line(string text, string tone) =>
            tones.TryGetValue(tone, out var key) ? toned(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap }, key)
                : new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap };

        if (s.BoardLoading) Add(Line(t.Loading, "muted"));
        else if (s.Board is { Enabled: false }) Add(Line(t.BoardOff, "warning"));
        if (parts.Count > 0) Add(parts[0]);
        if (s.Error is { Length: > 0 } error) Add(Line(error, "danger"));
        else if (s.Number.Trim().Length > 0 && PosOrderReady.NormalizeNumber(s.Send(s.Number)) is null) Add(Line(t.BadNumber, "warning"));
        if (parts.Count > 1) Add(parts[1]);
        if (parts.Count > 2) Add(parts[2]);
        if (s.Board is { Enabled: true }) Add(Line(t.BoardHint, "muted"));
        return col;
    }
}
