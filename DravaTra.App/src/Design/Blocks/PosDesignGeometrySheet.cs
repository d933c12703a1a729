/*
 * Builds the geometry design sheet for the order-taking screen. Render takes a geometry snapshot
 * and two device flags from the view, shows a warning banner when the view reports an
 * automatic-layout reason, then adds one section per key and a reset button. Keys sets the section
 * order: the known keys in Order come first, and any other rule keys follow in their own order.
 * The constructor records the step count, renders once and passes Render to
 * PosDesignBlockSheets.Live; Render clears the column first, so repeat calls rebuild it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Design.Commands;
using DravaTra.App.Screens;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;

namespace DravaTra.App.Design.Blocks;

/// <summary>
/// «Геометрия» — лист режима проектирования: сторона чека, масштаб, ширина чека и раскладка экрана
/// приёма заказа. Если раскладка выбрана автоматически, сверху показывается предупреждение с причиной.
/// </summary>
public sealed class PosDesignGeometrySheet : UserControl, IPosSheet
{
    /// <summary>Порядок ключей в листе; прочие ключи из <see cref="PosDesignGeometryRules.Keys"/> идут следом.</summary>
    internal static readonly string[] Order = ["ticketSide", "uiScale", "ticketWidth", "layoutMode"];

    private readonly StackPanel _col = new();
    private readonly Border _foot = new();
    private readonly PosDesignEditor _ed;
    /// <summary>
    /// Step count at construction; every footer is built from this same starting value.
    /// </summary>
    private readonly int _openedAt;

    public PosDesignGeometrySheet(PosDesignEditor ed)
    {
        _ed = ed;
        _openedAt = PosDesignBlockSheets.Steps(ed);
        Content = PosSheet.Frame(PosAppStrings.DesignModeGeometryTitle, _col, () => ed.Shell.Close(this),
            "pos-dm-geometry", footer: _foot, scrolls: true, shared: true);
        Render();
        PosDesignBlockSheets.Live(this, ed, Render);
    }

    /// <summary>Префикс идентификаторов кнопок выбора для ключа.</summary>
    private static string Tail(string key) => key switch
    {
        "ticketSide" => "pos-dm-geo-side-",
        "ticketWidth" => "pos-dm-geo-width-",
        "layoutMode" => "pos-dm-geo-layout-",
        _ => "pos-dm-geo-scale-"
    };

    /// <summary>Ключи из <see cref="PosDesignGeometryRules.Keys"/>: сперва в порядке <see cref="Order"/>, затем остальные.</summary>
    internal static IEnumerable<string> Keys()
    {
        // Example: if the rules give layoutMode, extra and ticketSide, Order keeps ticketSide and
        // layoutMode, and extra follows, giving ticketSide, layoutMode, extra.
        List<string> have = PosDesignGeometryRules.Keys.Select(k => k.Key).ToList();
        return Order.Where(have.Contains).Concat(have.Where(k => !Order.Contains(k)));
    }

    private void Render()
    {
        _col.Children.Clear();
        _foot.Child = PosDesignBlockSheets.Footer(_ed, _openedAt);

        OrderTakingView? view = _ed.Shell.TakingView;
        if (view is null)
        {
            return;
        }

        PosDesignBlockStrings st = PosDesignBlockSheets.Strings(_ed);
        // Item2 tells whether the scale is bound to this device and Item3 whether the ticket side
        // is; each adds a device caption under its own section.
        ValueTuple<PosTakingGeometry, bool, bool> snap = view.DesignGeometryState();
        PosTakingGeometry now = snap.Item1;
        bool scaleGlobal = snap.Item2;
        bool sideGlobal = snap.Item3;

        // A null reason means the layout was not chosen automatically, so no banner is shown.
        string? autoReason = view.DesignAutoReason();
        if (autoReason is not null)
        {
            UIElement banner = Ux.Banner(PosAppStrings.DesignModeGeoAuto(st.AutoWhy(autoReason)), BannerTone.Warning,
                "pos-dm-geo-auto");
            // The bottom margin is set only when the banner is a FrameworkElement; otherwise the
            // banner is added without the extra spacing.
            if (banner is FrameworkElement note)
            {
                note.Margin = new Thickness(0, 0, 0, 8);
            }
            _col.Children.Add(banner);
        }

        foreach (string key in Keys())
        {
            _col.Children.Add(Ux.Section(st.GeoKey(key)));
            IReadOnlyList<PosDesignChoice> choices = PosDesignGeometryRules.Choices(now, key);
            // Value labels come from GeoValue with both key and value, so the same raw value can
            // read differently under different keys; every choice reports with the screen toast.
            _col.Children.Add(PosDesignBlockSheets.Choices(_ed, choices, Tail(key), v => st.GeoValue(key, v), st.ToastScreen));
            // Подпись о настройке этого устройства — только у масштаба и стороны.
            if ((key == "uiScale" && scaleGlobal) || (key == "ticketSide" && sideGlobal))
            {
                _col.Children.Add(Ux.Caption(st.DeviceOwn));
            }
        }

        // The reset button sits below all key sections and uses the screen toast like the choices.
        _col.Children.Add(PosDesignBlockSheets.ResetButton(_ed, "pos-dm-geo-reset", PosDesignGeometryRules.Reset(), st.ToastScreen));
    }
}
