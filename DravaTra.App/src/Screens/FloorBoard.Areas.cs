namespace DravaTra.App.Screens;

internal sealed partial class FloorBoard
{
    /// <summary>A scheme x (cells) on the panned canvas: the canvas moves by the view's offset, so only the scale applies.</summary>
    private double Sx(double x) => x * _view.Scale;

    /// <summary>A scheme y (cells) on the panned canvas.</summary>
    private double Sy(double y) => y * _view.Scale;

    /// <summary>
    /// The name of each area in its top-left corner, sized to the area and dropped where it would be unreadable;
    /// outdoor areas in their stroke colour, indoor ones in the muted text colour.
    /// </summary>
    private void DrawAreaLabels()
    {
        foreach (var area in _areas)
        {
            if (string.IsNullOrWhiteSpace(area.Name)) continue;
            var w = area.W * _view.Scale;
            var h = area.H * _view.Scale;
            if (FitLabel(area.Name, w * 0.9, Math.Min(w, h) * 0.12, area.IsOutdoor ? _areaColors.OutdoorStroke : null) is not { } label)
                continue;
            Place(label, Sx(area.X) + 6, Sy(area.Y) + 4);
            _content.Children.Add(label);
        }
    }
}
