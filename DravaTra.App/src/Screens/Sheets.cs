using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Garvora.Orders.Taking;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Host;

namespace DravaTra.App.Screens;

/// <summary>
/// The secondary-commands overflow sheet: a plain stack of the command buttons, plus a close action. No command logic of
/// its own — each tap closes the sheet, then runs.
/// </summary>
public sealed class PosCommandsSheet : UserControl, IPosSheet
{
    public PosCommandsSheet(
        PosShell shell,
        Func<IReadOnlyList<PosCommandState>> commands,
        Func<string, string> label,
        Func<string, string> testId,
        Action<string> run,
        string? sheetTestId)
    {
        StackPanel body = new();
        foreach (PosCommandState state in commands())
        {
            // Each button's action captures this one id, which is used for both the run call and
            // the test id.
            string id = state.Id;
            Button button = Ux.Button(
                label(id) + (state.Badge > 0 ? $" · {state.Badge}" : ""),
                testId(id),
                () =>
                {
                    // The sheet is closed before the command runs, so the command runs with this
                    // sheet already gone from the shell.
                    shell.Close(this);
                    run(id);
                },
                enabled: state.Enabled);
            button.HorizontalAlignment = HorizontalAlignment.Stretch;
            button.HorizontalContentAlignment = HorizontalAlignment.Left;
            button.Margin = new Thickness(0, 0, 0, 8);
            body.Children.Add(button);
        }

        Content = PosSheet.Frame(PosAppStrings.WinCmdMore, body, () => shell.Close(this), sheetTestId);
        AutomationProperties.SetName(this, PosAppStrings.WinCmdMore);
    }
}

/// <summary>
/// Menu photos, cached by URL so that rebuilding the panes does not decode the same download again. A photo that fails to
/// download or decode is dropped from the cache, so a later rebuild tries it again.
/// </summary>
internal static class TakingPictures
{
    private static readonly Dictionary<string, BitmapImage> Cache = new(StringComparer.Ordinal);

    /// <summary>
    /// One photo in a rounded frame of the given height (and width, when given), or the monogram on the placeholder
    /// colour when there is no usable photo.
    /// </summary>
    public static FrameworkElement Frame(string? url, double? width, double height, string monogram, uint placeholderArgb, double corner = 12)
    {
        Border border = new()
        {
            Height = height,
            CornerRadius = new CornerRadius(corner),
            ClipToBounds = true,
            Background = Ux.Argb(placeholderArgb, 1),
        };
        if (width is { } fixedWidth)
        {
            border.Width = fixedWidth;
        }

        TextBlock placeholder = new()
        {
            Text = monogram,
            FontSize = Math.Min(height, width ?? height) * 0.36,
            FontWeight = FontWeights.Bold,
            Foreground = Brushes.White,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        border.Child = placeholder;

        BitmapImage? image = Load(url);
        // A URL that is blank, not absolute, or throws while the image is set up gives null.
        // Nothing is cached for it.
        if (image is null)
        {
            return border; // no photo, or one that cannot be loaded — the monogram stays
        }

        border.Child = new Image { Source = image, Stretch = Stretch.UniformToFill };

        // Still downloading: fall back to the monogram if the download or decode fails.
        if (image.IsDownloading)
        {
            // Each frame showing a shared, still-downloading image subscribes on its own, so every
            // one of them falls back to the monogram on failure.
            image.DownloadFailed += (_, _) => border.Child = placeholder;
            image.DecodeFailed += (_, _) => border.Child = placeholder;
        }

        return border;
    }

    private static BitmapImage? Load(string? url)
    {
        if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out Uri? uri))
        {
            return null;
        }

        // Keys compare ordinally, so URLs that differ only in case are cached as separate entries.
        if (Cache.TryGetValue(url, out BitmapImage? cached))
        {
            return cached;
        }

        try
        {
            BitmapImage image = new();
            image.BeginInit();
            image.UriSource = uri;
            // OnLoad reads the whole image when it loads, so the source is not held open after
            // that.
            image.CacheOption = BitmapCacheOption.OnLoad;
            // Only the width is set, so the height scales to keep the aspect ratio.
            image.DecodePixelWidth = 360; // decode at tile size
            image.EndInit();

            // Forget a photo that does not decode, so the next rebuild tries again rather than reusing a placeholder.
            image.DownloadFailed += (_, _) => Cache.Remove(url);
            image.DecodeFailed += (_, _) => Cache.Remove(url);
            // The image goes into the cache before its download finishes, so later frames for the
            // same URL share it. The failure handlers take it out again.
            return Cache[url] = image;
        }
        catch (Exception e) when (e is System.IO.IOException or NotSupportedException or UriFormatException or ArgumentException or InvalidOperationException)
        {
            // Synchronous setup failures are not cached, so every rebuild tries the URL again.
            return null;
        }
    }
}

/// <summary>
/// The on-screen ticket, shown in a sheet. Nothing here prints and nothing takes payment. <see cref="OnEnter"/> submits the
/// order through the owning view.
/// </summary>
internal sealed class TicketSheetView : UserControl, IPosSheet
{
    private readonly OrderTakingView _owner;
    private readonly ContentControl _body;

    public TicketSheetView(OrderTakingView owner)
    {
        _owner = owner;
        // The body holder itself is not a Tab stop and takes no focus.
        _body = new ContentControl { IsTabStop = false, Focusable = false };

        // The close action is in place before any ticket body is set.
        Content = PosSheet.Frame(PosAppStrings.PosTicket, _body, () => owner.CloseSheet(this));
    }

    /// <summary>The ticket content to show in the sheet.</summary>
    public void SetBody(UIElement body)
    {
        _body.Content = body;
    }

    public bool OnEnter()
    {
        _owner.SubmitFromSheet();
        // Enter always counts as handled here, whether or not the submit goes through.
        return true;
    }

    public void OnClosed() => _owner.TicketSheetClosed();
}

/// <summary>
/// The note on one ticket line: tap presets and type free text, then apply the composed note. Clear applies no note.
/// </summary>
internal sealed class LineNoteView : UserControl, IPosSheet
{
    private readonly Action<string?> _apply;
    private readonly string[] _presets;

    /// <summary>The free-text part of the note.</summary>
    private readonly TextBox _free;

    private readonly WrapPanel _chips = new();
    private readonly TextBlock _counter = Ux.Caption("");
    private LineNoteDraft _draft;

    public LineNoteView(TicketLine line, Action<string?> apply, Action close)
    {
        _apply = apply;
        _presets = [PosAppStrings.PosTakingNotePresetNoOnion, PosAppStrings.PosTakingNotePresetNoGarlic,
            PosAppStrings.PosTakingNotePresetSpicier, PosAppStrings.PosTakingNotePresetNotSpicy,
            PosAppStrings.PosTakingNotePresetSauceAside, PosAppStrings.PosTakingNotePresetTakeaway];
        // The existing note is split into the known presets and the remaining free text, so
        // reopening the sheet restores both the chip states and the text.
        _draft = LineNoteDraft.Parse(line.Note, _presets);
        _free = new TextBox { Text = _draft.Free, AcceptsReturn = false, TextWrapping = TextWrapping.Wrap, MinHeight = 56, Padding = new Thickness(8, 6, 8, 6), MaxLength = 140 };
        AutomationProperties.SetAutomationId(_free, "pos-line-note-text");
        AutomationProperties.SetName(_free, PosAppStrings.PosTakingLineNoteHint);
        _free.ToolTip = PosAppStrings.PosTakingLineNoteHint;
        _free.TextChanged += (_, _) =>
        {
            // The draft is a record, so each keystroke replaces it with a copy that holds the new
            // free text. The counter is then recomputed.
            _draft = _draft with { Free = _free.Text };
            Refresh();
        };

        TextBlock title = Ux.Muted(line.Name);
        StackPanel body = Ux.Column(8, title, _chips, Ux.Labeled(PosAppStrings.PosTakingLineNoteHint, _free), _counter);
        Button clear = Ux.Button(PosAppStrings.PosTakingLineNoteClear, Ux.Id("pos-line-note-clear"), () => _apply(null));
        Button ok = Ux.Button(PosAppStrings.PosTakingLineNoteApply, Ux.Id("pos-line-note-apply"), Apply, ButtonKind.Primary);
        Content = PosSheet.Frame(PosAppStrings.PosTakingLineNoteTitle, body, close, "pos-line-note-sheet", actions: PosSheet.Actions([clear, ok]));

        // Focus the text once the view is in its window.
        Loaded += (_, _) => _free.Focus();
        // The chips and counter are filled at once, before any text change or chip tap.
        Refresh();
    }

    /// <summary>Enter applies the note as shown.</summary>
    public bool OnEnter()
    {
        Apply();
        return true;
    }

    private void Apply()
    {
        string composed = _draft.Compose(_presets);
        // A note that composes to empty is applied as null, the same as Clear.
        _apply(composed.Length > 0 ? composed : null);
    }

    private void Refresh()
    {
        // All chips are rebuilt from the draft on every refresh, so their checked states always
        // follow _draft.Selected.
        _chips.Children.Clear();
        foreach (string preset in _presets)
        {
            ToggleButton chip = Ux.Chip(preset, _draft.Selected.Contains(preset), Ux.Id("pos-note-preset-" + preset),
                () =>
                {
                    _draft = _draft.Toggle(preset);
                    Refresh();
                });
            chip.MinHeight = 48;
            _chips.Children.Add(chip);
        }

        // The counter shows the composed note, presets included, against 140. MaxLength limits
        // only the free text, so this figure can go above 140.
        _counter.Text = string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{_draft.Compose(_presets).Length}/{140}");
    }
}
