/*
 * Builds a fresh ResourceDictionary for one theme, density and touch flag. It fills the dictionary
 * in this order: colour brushes, sizes and fonts, text role styles, button styles parsed from XAML
 * strings, Border surfaces, a text box style, and brand aliases. Colours are handled as 0xRRGGBB
 * integers and blended with PosScreenTheme.Mix, then either become frozen brushes or are written
 * as hex into XAML. Text roles, surfaces and the text box refer to other keys through
 * DynamicResource. The button styles bake their colours in, set PosVisual attached values and
 * share the static ButtonTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Garvora.UI.Preferences;

namespace Garvora.UI.Theme;

/// <summary>
/// Builds the resource dictionary of one theme: the <c>Pos.*</c> design tokens (brushes, sizes,
/// fonts, radii, paddings and the role styles) and the <c>Garvora.*</c> brand aliases the toolkit's
/// own controls read. Sizes follow the density and whether the screen is touch.
/// </summary>
internal static class ThemeResources
{
    /// <summary>
    /// Namespace declarations spliced into every parsed fragment. The g prefix maps to this
    /// assembly's Garvora.UI.Theme, which is what resolves the g:PosVisual properties in setters
    /// and bindings.
    /// </summary>
    private const string Ns = "xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' xmlns:g='clr-namespace:Garvora.UI.Theme;assembly=Garvora.UI'";

    public static ResourceDictionary Build(DravaTraTheme t, UiDensity density, bool touch)
    {
        // Brushes, effects and styles are created anew on each call; only ButtonTemplate is shared
        // between calls.
        var d = new ResourceDictionary();
        var dark = t.IsDark;
        // Only Large scales; any other density keeps 1.0. With Large, the 40 desktop target
        // becomes 40 × 1.15 = 46.
        var k = density == UiDensity.Large ? 1.15 : 1.0;
        // Drops the alpha byte of the theme's ARGB values: 0xFF1E293B gives 0x1E293B. Colours are
        // then treated as opaque unless Brush is given an alpha.
        uint Rgb(uint argb) => argb & 0xFFFFFF;
        uint surface = Rgb(t.BgSurface), text = Rgb(t.TextPrimary), accent = Rgb(t.Accent);

        // Splits rgb into bytes by shifting and truncating, so 0x0284C7 gives R 0x02, G 0x84, B
        // 0xC7. Freezing makes the brush read-only, and the same instance can then be used from
        // any thread.
        void Brush(string key, uint rgb, byte alpha = 0xFF)
        {
            var color = Color.FromArgb(alpha, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            d[key] = brush;
        }
        // Adds four keys per status hue. They are the hue itself; a Soft tint that mixes surface
        // with the hue at 0.22 on dark themes and 0.12 on light ones; a Text ink mixed toward
        // white on dark or black on light; and an On colour from OnAccent for content drawn on the
        // solid hue.
        void Tone(string name, uint hue)
        {
            var ink = dark ? PosScreenTheme.Mix(hue, 0xFFFFFF, 0.35) : PosScreenTheme.Mix(hue, 0x000000, 0.3);
            Brush("Pos." + name, hue);
            Brush("Pos." + name + "Soft", PosScreenTheme.Mix(surface, hue, dark ? 0.22 : 0.12));
            Brush("Pos." + name + "Text", ink);
            Brush("Pos.On" + name, PosScreenTheme.OnAccent(hue));
        }

        // Colours.
        Brush("Pos.Accent", accent);
        Brush("Pos.AccentText", Rgb(t.AccentText));
        // The same blend is repeated in Pos.Button.Tonal and the AccentSoft brand alias, so
        // changing one factor leaves the others different.
        Brush("Pos.AccentSoft", PosScreenTheme.Mix(accent, surface, 0.85));
        Brush("Pos.OnAccent", PosScreenTheme.OnAccent(accent));
        Brush("Pos.OnAccentSoft", Rgb(t.AccentText));
        Brush("Pos.FocusRing", accent);
        Brush("Pos.BgApp", Rgb(t.BgApp));
        Brush("Pos.BgPanel", Rgb(t.BgPanel));
        Brush("Pos.BgSurface", surface);
        // The alternate surface, chip and disabled fills blend surface with text by small factors
        // (0.05, 0.07, 0.08), so they derive from the theme in both light and dark themes.
        Brush("Pos.BgSurfaceAlt", PosScreenTheme.Mix(surface, text, 0.05));
        // Black at alpha 0x80 in every theme; this is the only brush given an explicit alpha.
        Brush("Pos.BgOverlay", 0x000000, 0x80);
        Brush("Pos.ChipBg", PosScreenTheme.Mix(surface, text, 0.07));
        Brush("Pos.TileBg", surface);
        Brush("Pos.TileText", text);
        Brush("Pos.Border", Rgb(t.Border));
        Brush("Pos.BorderStrong", Rgb(t.BorderStrong));
        Brush("Pos.Divider", Rgb(t.Border));
        Brush("Pos.TextPrimary", text);
        Brush("Pos.HeadingText", text);
        Brush("Pos.TextSecondary", Rgb(t.TextSecondary));
        Brush("Pos.TextMuted", Rgb(t.TextMuted));
        // One colour is stored under three keys (Pos.TextMuted, Pos.Muted, Pos.MutedText), so
        // templates using any of them match.
        Brush("Pos.Muted", Rgb(t.TextMuted));
        Brush("Pos.MutedText", Rgb(t.TextMuted));
        Brush("Pos.DisabledBg", PosScreenTheme.Mix(surface, text, 0.08));
        Brush("Pos.DisabledText", PosScreenTheme.Mix(text, surface, 0.55));
        Brush("Pos.DisabledBorder", PosScreenTheme.Mix(Rgb(t.Border), surface, 0.3));
        // The status hues are fixed literals, independent of the theme; only their derived tints
        // and inks follow it.
        Tone("Success", 0x16A34A);
        Tone("Warning", 0xD97706);
        Tone("Danger", 0xDC2626);
        Tone("Info", 0x0284C7);
        // Overwrites the Pos.SuccessText that Tone("Success") wrote just above. This order
        // matters: with the two calls swapped, the computed ink would replace the theme's colour.
        Brush("Pos.SuccessText", Rgb(t.SuccessText));

        // Sizes, fonts, radii, paddings.
        d["Pos.Size.Target"] = (touch ? 48.0 : 40.0) * k;
        d["Pos.Size.Critical"] = (touch ? 56.0 : 48.0) * k;
        d["Pos.Size.Chip"] = (touch ? 40.0 : 32.0) * k;
        // Keypad key sizes ignore touch and follow density only.
        d["Pos.Size.Key"] = 56.0 * k;
        d["Pos.Size.KeyCompact"] = 44.0 * k;
        d["Pos.Size.Step"] = (touch ? 48.0 : 40.0) * k;
        d["Pos.Size.Icon"] = 20.0 * k;
        d["Pos.PadHeight"] = 28.0 * k;
        d["Pos.IconStroke"] = 1.5;
        // Stored as doubles under Pos.FontSize.<role>. The text role and button styles below look
        // these keys up by name, so a renamed role must be renamed there too.
        foreach (var (key, size) in new[] { ("Caption", 12.0), ("Label", 13.0), ("Body", 15.0), ("Price", 15.0),
                     ("LineTotal", 15.0), ("KeyQuick", 14.0), ("Key", 18.0), ("Title", 20.0), ("Total", 24.0), ("HeroCompact", 28.0) })
            d["Pos.FontSize." + key] = size * k;
        // A comma-separated family list; WPF falls back to the later family for glyphs the first
        // one cannot supply.
        d["Pos.Font.Ui"] = new FontFamily("Segoe UI Variable Text, Segoe UI");
        d["Pos.Font.Numeric"] = new FontFamily("Segoe UI Variable Display, Segoe UI");
        d["Pos.Weight.Regular"] = FontWeights.Normal;
        // The Bold token is SemiBold, matching the weight the bold text roles set directly.
        d["Pos.Weight.Bold"] = FontWeights.SemiBold;
        // Radii grow from the theme's RadiusSm. With RadiusSm 4, Md is 8, Lg 12 and Xl 18. The
        // focus radii, 10 and 14, sit 2 above Md and Lg.
        d["Pos.RadiusSm"] = new CornerRadius(t.RadiusSm);
        d["Pos.RadiusMd"] = new CornerRadius(t.RadiusSm + 4);
        d["Pos.RadiusLg"] = new CornerRadius(t.RadiusSm + 8);
        d["Pos.RadiusXl"] = new CornerRadius(t.RadiusSm + 14);
        // 999 exceeds any control's half height, and Border scales oversized radii down, which
        // gives a pill shape.
        d["Pos.Radius.Badge"] = new CornerRadius(999);
        d["Pos.Focus.RadiusMd"] = new CornerRadius(t.RadiusSm + 6);
        d["Pos.Focus.RadiusLg"] = new CornerRadius(t.RadiusSm + 10);
        d["Pos.BorderThickness"] = new Thickness(1);
        d["Pos.Divider.Thickness"] = new Thickness(0, 0, 0, 1);
        // Only the button and tile paddings scale with density; the badge and banner paddings are
        // fixed.
        d["Pos.Padding.Button"] = new Thickness(16 * k, 8 * k, 16 * k, 8 * k);
        d["Pos.Padding.Tile"] = new Thickness(10 * k);
        d["Pos.Padding.Badge"] = new Thickness(8, 2, 8, 2);
        d["Pos.Padding.Banner"] = new Thickness(12, 10, 12, 10);
        // Darker on dark themes (opacity 0.5) than on light ones (0.18). It is frozen like the
        // brushes.
        var raised = new DropShadowEffect { BlurRadius = 12, ShadowDepth = 2, Opacity = dark ? 0.5 : 0.18, Color = Colors.Black };
        raised.Freeze();
        d["Pos.Effect.RaisedHover"] = raised;

        // Text roles.
        foreach (var (key, size, bold, brush) in new[]
                 {
                     ("Pos.Text.Body", "Body", false, "Pos.TextPrimary"), ("Pos.Text", "Body", false, "Pos.TextPrimary"),
                     ("Pos.Text.Caption", "Caption", false, "Pos.TextSecondary"), ("Pos.Text.Label", "Label", false, "Pos.TextSecondary"),
                     ("Pos.Text.Title", "Title", true, "Pos.HeadingText"), ("Pos.Text.Total", "Total", true, "Pos.TextPrimary"),
                     ("Pos.Text.Price", "Price", false, "Pos.TextPrimary"), ("Pos.Text.LineTotal", "LineTotal", true, "Pos.TextPrimary"),
                     ("Pos.Text.Input", "Body", false, "Pos.TextPrimary"),
                     ("Garvora.Text.Body", "Body", false, "Pos.TextPrimary"), ("Garvora.Text.Caption", "Caption", false, "Pos.TextSecondary"),
                     ("Garvora.Text.Muted", "Body", false, "Pos.TextMuted"), ("Garvora.Text.Title", "Title", true, "Pos.HeadingText"),
                     ("Garvora.Text.Headline", "HeroCompact", true, "Pos.HeadingText"), ("Garvora.Text.Section", "Label", true, "Pos.TextSecondary"),
                 })
        {
            // Targets FrameworkElement and sets TextElement's inherited attached properties, so
            // the style works on a TextBlock and also on a container whose text inherits them.
            // Size, family and colour are DynamicResource references that re-resolve when the
            // tokens are replaced. The weight is a fixed value. Total, Price and LineTotal use the
            // numeric font.
            var style = new Style(typeof(FrameworkElement));
            style.Setters.Add(new Setter(TextElement.FontSizeProperty, new DynamicResourceExtension("Pos.FontSize." + size)));
            style.Setters.Add(new Setter(TextElement.FontFamilyProperty, new DynamicResourceExtension(size is "Total" or "Price" or "LineTotal" ? "Pos.Font.Numeric" : "Pos.Font.Ui")));
            style.Setters.Add(new Setter(TextElement.ForegroundProperty, new DynamicResourceExtension(brush)));
            style.Setters.Add(new Setter(TextElement.FontWeightProperty, bold ? FontWeights.SemiBold : FontWeights.Normal));
            d[key] = style;
        }

        // Buttons: background, foreground, border, hover and pressed fills per role.
        uint panel = Rgb(t.BgPanel), border = Rgb(t.Border);
        // Hover mixes bg toward white on dark themes or black on light ones by the hover factor;
        // pressed uses twice that. For Pos.Button.Quiet, 0.06 gives 0.12 when pressed. radiusExtra
        // is added to RadiusSm for the corner, and the focus ring is 2 more. A null stroke gives a
        // border in the bg colour, so it blends with the fill.
        void Button(string key, uint bg, uint fg, uint? stroke, double hover = 0.08, double radiusExtra = 4)
        {
            var hoverTo = dark ? 0xFFFFFFu : 0x000000u;
            // Doubled braces are the interpolated string's escapes for the literal braces of XAML
            // markup extensions. Colours are baked in as hex, so they follow only a rebuild, not a
            // token swap.
            d[key] = Parse<Style>($@"<Style {Ns} TargetType='ButtonBase'>
  <Setter Property='Background' Value='{Hex(bg)}'/><Setter Property='Foreground' Value='{Hex(fg)}'/>
  <Setter Property='BorderBrush' Value='{Hex(stroke ?? bg)}'/><Setter Property='BorderThickness' Value='1'/>
  <Setter Property='Padding' Value='{{DynamicResource Pos.Padding.Button}}'/><Setter Property='MinHeight' Value='{{DynamicResource Pos.Size.Target}}'/>
  <Setter Property='FontSize' Value='{{DynamicResource Pos.FontSize.Body}}'/><Setter Property='FontFamily' Value='{{DynamicResource Pos.Font.Ui}}'/>
  <Setter Property='Cursor' Value='Hand'/><Setter Property='FocusVisualStyle' Value='{{x:Null}}'/>
  <Setter Property='g:PosVisual.CornerRadius' Value='{Num(t.RadiusSm + radiusExtra)}'/><Setter Property='g:PosVisual.FocusRadius' Value='{Num(t.RadiusSm + radiusExtra + 2)}'/>
  <Setter Property='g:PosVisual.HoverBackground' Value='{Hex(PosScreenTheme.Mix(bg, hoverTo, hover))}'/>
  <Setter Property='g:PosVisual.PressedBackground' Value='{Hex(PosScreenTheme.Mix(bg, hoverTo, hover * 2))}'/>
  <Setter Property='g:PosVisual.HoverForeground' Value='{Hex(fg)}'/><Setter Property='g:PosVisual.PressedForeground' Value='{Hex(fg)}'/>
  <Setter Property='g:PosVisual.HoverBorderBrush' Value='{Hex(stroke ?? bg)}'/><Setter Property='g:PosVisual.PressedBorderBrush' Value='{Hex(stroke ?? bg)}'/>
</Style>");
            ((Style)d[key]).Setters.Add(new Setter(Control.TemplateProperty, ButtonTemplate));
        }
        // A literal red used by the danger buttons and the Danger brand alias. It equals the
        // Tone("Danger") hue but is a separate value.
        uint danger = 0xDC2626;
        Button("Pos.Button.Primary", accent, PosScreenTheme.OnAccent(accent), null);
        Button("Pos.Button.Secondary", surface, text, border);
        Button("Pos.Button.Tonal", PosScreenTheme.Mix(accent, surface, 0.85), Rgb(t.AccentText), null);
        Button("Pos.Button.Quiet", surface, text, surface, 0.06);
        // On dark themes the red text is mixed toward white before it is drawn on the surface.
        Button("Pos.Button.Danger", surface, dark ? PosScreenTheme.Mix(danger, 0xFFFFFF, 0.35) : danger, PosScreenTheme.Mix(danger, surface, 0.5));
        Button("Pos.Button.DangerSolid", danger, 0xFFFFFF, null);
        // Key and tile buttons pass their own radiusExtra (2 and 6), so with RadiusSm 4 their
        // corners are 6 and 10.
        Button("Pos.Button.Key", PosScreenTheme.Mix(surface, text, 0.04), text, border, 0.08, 2);
        Button("Pos.Button.Tile", surface, text, border, 0.06, 6);
        Button("Pos.Chip", PosScreenTheme.Mix(surface, text, 0.07), text, null, 0.08, 12);
        Button("Pos.ListItem", surface, text, surface, 0.06, 2);
        // These Garvora.Style keys repeat the primary and solid-danger setups under the toolkit's
        // names.
        Button("Garvora.Style.PrimaryButton", accent, PosScreenTheme.OnAccent(accent), null);
        Button("Garvora.Style.DangerButton", danger, 0xFFFFFF, null);
        Button("Garvora.Style.IconButton", surface, Rgb(t.TextSecondary), surface, 0.06);

        // Surfaces.
        void Box(string key, string bg, string? stroke, string radius, string padding, bool shadow = false) =>
            d[key] = Parse<Style>($@"<Style {Ns} TargetType='Border'>
  <Setter Property='Background' Value='{{DynamicResource {bg}}}'/>
  {(stroke is null ? "" : $"<Setter Property='BorderBrush' Value='{{DynamicResource {stroke}}}'/><Setter Property='BorderThickness' Value='1'/>")}
  <Setter Property='CornerRadius' Value='{{DynamicResource {radius}}}'/><Setter Property='Padding' Value='{padding}'/>
  {(shadow ? "<Setter Property='Effect'><Setter.Value><DropShadowEffect BlurRadius='24' ShadowDepth='4' Opacity='0.25'/></Setter.Value></Setter>" : "")}
</Style>");
        // Box styles Border with DynamicResource colours and radius, so a surface follows token
        // changes without a rebuild. A null stroke leaves the border unset, and shadow adds a
        // fixed drop shadow. XAML reads a padding of "12" as 12 on every side.
        Box("Pos.Surface", "Pos.BgSurface", "Pos.Border", "Pos.RadiusMd", "12");
        // XAML reads the padding "12,10" as 12 left and right and 10 top and bottom.
        Box("Pos.Banner.Info", "Pos.InfoSoft", "Pos.Info", "Pos.RadiusMd", "12,10");
        Box("Pos.Banner.Success", "Pos.SuccessSoft", "Pos.Success", "Pos.RadiusMd", "12,10");
        Box("Pos.Banner.Warning", "Pos.WarningSoft", "Pos.Warning", "Pos.RadiusMd", "12,10");
        Box("Pos.Banner.Danger", "Pos.DangerSoft", "Pos.Danger", "Pos.RadiusMd", "12,10");
        Box("Pos.Badge", "Pos.AccentSoft", null, "Pos.Radius.Badge", "8,2");
        Box("Pos.Shadow.Sheet", "Pos.BgPanel", null, "Pos.RadiusLg", "0", true);
        // Draws only a one-unit bottom border in the divider colour.
        d["Pos.Divider.Line"] = Parse<Style>($@"<Style {Ns} TargetType='Border'>
  <Setter Property='BorderBrush' Value='{{DynamicResource Pos.Divider}}'/><Setter Property='BorderThickness' Value='0,0,0,1'/>
</Style>");
        d["Garvora.Divider"] = Parse<Style>($@"<Style {Ns} TargetType='Separator'>
  <Setter Property='Background' Value='{{DynamicResource Pos.Divider}}'/><Setter Property='Margin' Value='0,8'/>
</Style>");
        // The Hint block is bound to the box's PosVisual.Placeholder and shows only while Text
        // equals the empty string. PART_ContentHost is the name TextBox looks for to host its
        // editing area, so it has to keep that name. Keyboard focus turns the border to the focus
        // ring colour at thickness 2.
        d["Pos.TextBox"] = Parse<Style>($@"<Style {Ns} TargetType='TextBox'>
  <Setter Property='Background' Value='{{DynamicResource Pos.BgSurface}}'/><Setter Property='Foreground' Value='{{DynamicResource Pos.TextPrimary}}'/>
  <Setter Property='BorderBrush' Value='{{DynamicResource Pos.BorderStrong}}'/><Setter Property='BorderThickness' Value='1'/>
  <Setter Property='CaretBrush' Value='{{DynamicResource Pos.TextPrimary}}'/><Setter Property='Padding' Value='10,6'/>
  <Setter Property='MinHeight' Value='{{DynamicResource Pos.Size.Target}}'/><Setter Property='FontSize' Value='{{DynamicResource Pos.FontSize.Body}}'/>
  <Setter Property='VerticalContentAlignment' Value='Center'/>
  <Setter Property='Template'><Setter.Value><ControlTemplate TargetType='TextBox'>
    <Border x:Name='Bd' Background='{{TemplateBinding Background}}' BorderBrush='{{TemplateBinding BorderBrush}}' BorderThickness='{{TemplateBinding BorderThickness}}' CornerRadius='{{DynamicResource Pos.RadiusMd}}'>
      <Grid Margin='{{TemplateBinding Padding}}'>
        <TextBlock x:Name='Hint' Text='{{Binding (g:PosVisual.Placeholder), RelativeSource={{RelativeSource TemplatedParent}}}}' Foreground='{{DynamicResource Pos.TextMuted}}' VerticalAlignment='Center' Visibility='Collapsed' IsHitTestVisible='False'/>
        <ScrollViewer x:Name='PART_ContentHost' VerticalAlignment='{{TemplateBinding VerticalContentAlignment}}'/>
      </Grid>
    </Border>
    <ControlTemplate.Triggers>
      <Trigger Property='Text' Value=''><Setter TargetName='Hint' Property='Visibility' Value='Visible'/></Trigger>
      <Trigger Property='IsKeyboardFocused' Value='True'><Setter TargetName='Bd' Property='BorderBrush' Value='{{DynamicResource Pos.FocusRing}}'/><Setter TargetName='Bd' Property='BorderThickness' Value='2'/></Trigger>
      <Trigger Property='IsEnabled' Value='False'><Setter TargetName='Bd' Property='Background' Value='{{DynamicResource Pos.DisabledBg}}'/><Setter Property='Foreground' Value='{{DynamicResource Pos.DisabledText}}'/></Trigger>
    </ControlTemplate.Triggers>
  </ControlTemplate></Setter.Value></Setter>
</Style>");

        // Brand aliases of the toolkit.
        foreach (var (name, rgb) in new[]
                 {
                     ("Surface", surface), ("SurfaceAlt", PosScreenTheme.Mix(surface, text, 0.05)), ("Bg", Rgb(t.BgApp)),
                     ("Border", border), ("Brand", accent), ("AccentSoft", PosScreenTheme.Mix(accent, surface, 0.85)),
                     ("TextPrimary", text), ("TextMuted", Rgb(t.TextMuted)), ("Danger", danger),
                 })
        {
            // Each alias is written twice from one 0xRRGGBB value: as a Color under .Color and as
            // a frozen opaque brush under .Brush.
            d[$"Garvora.Brand.{name}.Color"] = Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
            Brush($"Garvora.Brand.{name}.Brush", rgb);
        }
        return d;
    }

    /// <summary>The shared button template: rounded fill, selection stripe, hover and pressed states, focus ring.</summary>
    public static readonly ControlTemplate ButtonTemplate = Parse<ControlTemplate>($@"<ControlTemplate {Ns} TargetType='ButtonBase'>
  <Grid>
    <Border x:Name='Bd' Background='{{TemplateBinding Background}}' BorderBrush='{{TemplateBinding BorderBrush}}' BorderThickness='{{TemplateBinding BorderThickness}}'
            CornerRadius='{{Binding (g:PosVisual.CornerRadius), RelativeSource={{RelativeSource TemplatedParent}}}}'
            Effect='{{Binding (g:PosVisual.Effect), RelativeSource={{RelativeSource TemplatedParent}}}}'>
      <Grid>
        <Border Width='4' HorizontalAlignment='Left' Margin='0,6' CornerRadius='2' Background='{{Binding (g:PosVisual.StripeBrush), RelativeSource={{RelativeSource TemplatedParent}}}}'/>
        <ContentPresenter x:Name='Cp' Margin='{{TemplateBinding Padding}}' HorizontalAlignment='{{TemplateBinding HorizontalContentAlignment}}' VerticalAlignment='{{TemplateBinding VerticalContentAlignment}}' RecognizesAccessKey='False'/>
      </Grid>
    </Border>
    <Border x:Name='Ring' Margin='-3' BorderThickness='2' BorderBrush='{{DynamicResource Pos.FocusRing}}' Visibility='Collapsed' IsHitTestVisible='False'
            CornerRadius='{{Binding (g:PosVisual.FocusRadius), RelativeSource={{RelativeSource TemplatedParent}}}}'/>
  </Grid>
  <ControlTemplate.Triggers>
    <DataTrigger Binding='{{Binding IsChecked, RelativeSource={{RelativeSource TemplatedParent}}}}' Value='True'>
      <Setter TargetName='Bd' Property='Background' Value='{{DynamicResource Pos.AccentSoft}}'/>
      <Setter TargetName='Bd' Property='BorderBrush' Value='{{DynamicResource Pos.Accent}}'/>
      <Setter TargetName='Bd' Property='TextElement.Foreground' Value='{{DynamicResource Pos.OnAccentSoft}}'/>
    </DataTrigger>
    <Trigger Property='IsMouseOver' Value='True'>
      <Setter TargetName='Bd' Property='Background' Value='{{Binding (g:PosVisual.HoverBackground), RelativeSource={{RelativeSource TemplatedParent}}}}'/>
      <Setter TargetName='Bd' Property='BorderBrush' Value='{{Binding (g:PosVisual.HoverBorderBrush), RelativeSource={{RelativeSource TemplatedParent}}}}'/>
      <Setter TargetName='Bd' Property='Effect' Value='{{Binding (g:PosVisual.HoverEffect), RelativeSource={{RelativeSource TemplatedParent}}}}'/>
    </Trigger>
    <Trigger Property='IsPressed' Value='True'>
      <Setter TargetName='Bd' Property='Background' Value='{{Binding (g:PosVisual.PressedBackground), RelativeSource={{RelativeSource TemplatedParent}}}}'/>
      <Setter TargetName='Bd' Property='BorderBrush' Value='{{Binding (g:PosVisual.PressedBorderBrush), RelativeSource={{RelativeSource TemplatedParent}}}}'/>
      <Setter TargetName='Bd' Property='RenderTransform' Value='{{Binding (g:PosVisual.PressTransform), RelativeSource={{RelativeSource TemplatedParent}}}}'/>
      <Setter TargetName='Bd' Property='RenderTransformOrigin' Value='0.5,0.5'/>
    </Trigger>
    <Trigger Property='IsKeyboardFocused' Value='True'><Setter TargetName='Ring' Property='Visibility' Value='Visible'/></Trigger>
    <Trigger Property='IsEnabled' Value='False'>
      <Setter TargetName='Bd' Property='Background' Value='{{DynamicResource Pos.DisabledBg}}'/>
      <Setter TargetName='Bd' Property='BorderBrush' Value='{{DynamicResource Pos.DisabledBorder}}'/>
      <Setter Property='Foreground' Value='{{DynamicResource Pos.DisabledText}}'/>
    </Trigger>
  </ControlTemplate.Triggers>
</ControlTemplate>");

    /// <summary>
    /// Emits #AARRGGBB with alpha fixed at FF and any high byte masked off, so 0x0284C7 becomes
    /// #FF0284C7.
    /// </summary>
    private static string Hex(uint rgb) => "#FF" + (rgb & 0xFFFFFF).ToString("X6");

    // XAML reads numbers in the invariant culture whatever the UI language is.
    private static string Num(double value) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Both Build and the ButtonTemplate initializer parse through here. The cast to T throws if
    /// the parsed root is of another type.
    /// </summary>
    private static T Parse<T>(string xaml) => (T)XamlReader.Parse(xaml);
}
