/*
 * Pins the input rules used by the UI: birth-date parsing and full-year age against a fixed today,
 * IMEI and serial normalising with checks, and a floor-plan viewport that fits, zooms about a
 * point and clamps panning.
 */
using Garvora.UI.Input;
using Garvora.UI.Theme;

namespace DravaTra.Tests.UI;

public sealed class InputRulesTests
{
    /// <summary>
    /// A fixed today keeps the future-date cases stable.
    /// </summary>
    private static readonly DateOnly Today = new(2025, 6, 15);

    [Theory]
    [InlineData("31.12.1990", "1990-12-31")]
    [InlineData("05/03/07", "2007-03-05")]
    [InlineData("150630", "1930-06-15")]
    [InlineData("1990-12-31", "1990-12-31")]
    [InlineData("16.06.2025", null)]
    [InlineData("31.02.1990", null)]
    [InlineData("soon", null)]
    public void Birth_dates_parse_day_first_and_never_in_the_future(string text, string? expected) =>
        Assert.Equal(expected is null ? null : DateOnly.Parse(expected), AgeCheckRules.ParseBirthDate(text, Today));

    [Fact]
    public void Full_years_turn_on_the_birthday()
    {
        // One day before the 18th birthday the age is still 17.
        Assert.Equal(17, AgeCheckRules.FullYears(new DateOnly(2007, 6, 16), Today));
        Assert.Equal(18, AgeCheckRules.FullYears(new DateOnly(2007, 6, 15), Today));
    }

    [Fact]
    public void Imei_is_normalised_and_luhn_checked()
    {
        // Dashes are stripped before the IMEI's Luhn check. Changing the last digit gives
        // imeiChecksum, and too few digits give imeiFormat.
        Assert.Equal(new SerialCheck(true, "490154203237518", null), PosSerial.Check("49-015420-323751-8", "imei"));
        Assert.Equal("imeiChecksum", PosSerial.Check("490154203237519", "IMEI").Reason);
        Assert.Equal("imeiFormat", PosSerial.Check("4901542032", "imei").Reason);
        // A serial is trimmed and upper-cased, and a blank one reports "empty".
        Assert.Equal(new SerialCheck(true, "SN-7", null), PosSerial.Check(" sn-7 ", "serial"));
        Assert.Equal("empty", PosSerial.Check("  ", "serial").Reason);
    }

    [Fact]
    public void Zoom_keeps_the_cell_under_the_pointer_and_stays_in_bounds()
    {
        var vp = FloorViewport.Of(new FloorRect(0, 0, 20, 10), 1, 424, 1000);
        var fit = vp.Fit();
        Assert.Equal(20, fit.Scale, 3);
        var before = vp.ToCells(fit, 100, 50);
        // Zooming about point (100, 50) leaves the same cell under that point.
        var zoomed = vp.ZoomAt(fit, 100, 50, 2);
        Assert.Equal(before, vp.ToCells(zoomed, 100, 50));
        Assert.Equal(vp.MaxScale, vp.ZoomAt(fit, 0, 0, 1000).Scale);
        Assert.Equal(fit, vp.PanBy(fit, 5000, 0));   // a scheme that fits cannot be dragged away
    }
}
