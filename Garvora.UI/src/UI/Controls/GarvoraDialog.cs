using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Garvora.UI.Icons;

namespace Garvora.UI.Controls;

/// <summary>Which button Enter presses in a dialog.</summary>
public enum DialogDefaultButton
{
    Primary,
    Secondary,
    None,
}

/// <summary>
/// A modal card: title, optional message, the caller's content, and a primary and secondary
/// button (plus optional extra actions). It is shown by <see cref="GarvoraDialogs.ShowAsync"/> in the
/// nearest <see cref="DialogHost"/>; <see cref="ResultTask"/> completes with true when it closed
/// through the primary action.
/// </summary>
public class GarvoraDialog : GarvoraDialogHost
{
    private static readonly ControlTemplate Card = (ControlTemplate)XamlReader.Parse(
        """
        <ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' TargetType='ContentControl'>
          <Border Background='{DynamicResource Pos.BgPanel}' BorderBrush='{DynamicResource Pos.Border}' BorderThickness='1'
                  CornerRadius='{DynamicResource Pos.RadiusLg}' Padding='20,16'>
            <DockPanel>
              <DockPanel DockPanel.Dock='Top' Margin='0,0,0,12'>
                <Button x:Name='PART_Close' DockPanel.Dock='Right' Content='✕' Style='{DynamicResource Pos.Button.Quiet}' Padding='0'
                        MinWidth='{DynamicResource Pos.Size.Target}' Visibility='Collapsed'/>
                <TextBlock x:Name='PART_Icon' DockPanel.Dock='Left' Margin='0,0,8,0' VerticalAlignment='Center' Visibility='Collapsed'
                           Style='{DynamicResource Pos.Text.Title}'/>
                <TextBlock x:Name='PART_Title' Style='{DynamicResource Pos.Text.Title}' TextWrapping='Wrap' VerticalAlignment='Center'/>
              </DockPanel>
              <WrapPanel x:Name='PART_Buttons' DockPanel.Dock='Bottom' HorizontalAlignment='Right' Margin='0,16,0,0'>
                <StackPanel x:Name='PART_Extra' Orientation='Horizontal'/>
                <Button x:Name='PART_Secondary' Style='{DynamicResource Pos.Button.Secondary}' Margin='8,0,0,0'/>
                <Button x:Name='PART_Primary' Style='{DynamicResource Pos.Button.Primary}' Margin='8,0,0,0'/>
              </WrapPanel>
              <ScrollViewer x:Name='PART_Scroll' VerticalScrollBarVisibility='Auto' HorizontalScrollBarVisibility='Disabled' Focusable='False'>
                <StackPanel>
                  <TextBlock x:Name='PART_Message' Style='{DynamicResource Pos.Text.Body}' TextWrapping='Wrap' Margin='0,0,0,12' Visibility='Collapsed'/>
                  <ContentPresenter/>
                  <ContentControl x:Name='PART_More' Focusable='False' Margin='0,12,0,0'/>
                </StackPanel>
              </ScrollViewer>
            </DockPanel>
          </Border>
        </ControlTemplate>
        """);

    private TaskCompletionSource<bool> _closed = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private Button? _primary, _secondary, _close;
    private TextBlock? _title, _message, _icon;
    private StackPanel? _extra;
    private ScrollViewer? _scroll;
    private ContentControl? _more;
    private UIElement? _secondaryContent;
    private string _titleText = "", _primaryText = "OK", _secondaryText = "";
    private string? _messageText, _primaryTestId, _secondaryTestId, _closeTestId;
    private bool _open, _showPrimary = true, _showSecondary = true, _primaryEnabled = true, _busy, _destructive, _primaryRole = true;
    private ScrollBarVisibility _scrollBar = ScrollBarVisibility.Auto;
    private GarvoraDialogIcon _iconKind;
    private IReadOnlyList<(string Text, string TestId, Action Run)> _actions = [];

    public GarvoraDialog()
    {
        Template = Card;
        Focusable = true;
        MaxWidth = 560;
        MinWidth = 320;
        HorizontalAlignment = HorizontalAlignment.Center;
        VerticalAlignment = VerticalAlignment.Center;
        KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Cycle);
        PrimaryCommand = new DialogCommand(this);
    }

    public GarvoraDialog(string title) : this() => Title = title;

    public string Title { get => _titleText; set { _titleText = value; Sync(); } }
    /// <summary>Text shown above the content.</summary>
    public string? Message { get => _messageText; set { _messageText = value; Sync(); } }
    public string PrimaryText { get => _primaryText; set { _primaryText = value; Sync(); } }
    public string SecondaryText { get => _secondaryText; set { _secondaryText = value; Sync(); } }
    /// <summary>The secondary (dismiss) button's text; the same as <see cref="SecondaryText"/>.</summary>
    public string CancelText { get => SecondaryText; set => SecondaryText = value; }
    public string? PrimaryTestId { get => _primaryTestId; set { _primaryTestId = value; Sync(); } }
    public string? SecondaryTestId { get => _secondaryTestId; set { _secondaryTestId = value; Sync(); } }
    /// <summary>Automation id of the ✕ button; setting it shows the button.</summary>
    public string? CloseTestId { get => _closeTestId; set { _closeTestId = value; Sync(); } }
    public bool ShowPrimary { get => _showPrimary; set { _showPrimary = value; Sync(); } }
    public bool ShowSecondary { get => _showSecondary; set { _showSecondary = value; Sync(); } }
    /// <summary>The primary action cannot be undone: the button takes the danger style.</summary>
    public bool IsDestructive { get => _destructive; set { _destructive = value; Sync(); } }
    public bool IsPrimaryEnabled { get => _primaryEnabled; set { _primaryEnabled = value; Sync(); } }
    /// <summary>The same as <see cref="IsPrimaryEnabled"/>.</summary>
    public bool PrimaryEnabled { get => IsPrimaryEnabled; set => IsPrimaryEnabled = value; }
    /// <summary>The primary action is running: the button shows an ellipsis and ignores presses.</summary>
    public bool PrimaryIsBusy { get => _busy; set { _busy = value; Sync(); } }
    public GarvoraDialogIcon Icon { get => _iconKind; set { _iconKind = value; Sync(); } }
    public ScrollBarVisibility VerticalScrollBarVisibility { get => _scrollBar; set { _scrollBar = value; Sync(); } }
    /// <summary>Extra buttons left of the secondary one: text, automation id (none when empty), action.</summary>
    public IReadOnlyList<(string Text, string TestId, Action Run)> SecondaryActions { get => _actions; set { _actions = value; Sync(); } }
    public DialogDefaultButton DefaultButton { get; set; } = DialogDefaultButton.Primary;
    public StartupFocusKind StartupFocus { get; set; } = StartupFocusKind.Default;
    /// <summary>The message is not repeated as the dialog's accessible help text (the content already says it).</summary>
    public bool SuppressDuplicateAccessibleContent { get; set; }
    /// <summary>Runs before the primary action closes the dialog; false keeps it open.</summary>
    public Func<bool>? BeforePrimary { get; set; }
    /// <summary>Presses the primary button (checks, then closes with true).</summary>
    public System.Windows.Input.ICommand PrimaryCommand { get; }
    public object? CommandParameter { get; set; }
    /// <summary>The result the dialog closes with when no other is given.</summary>
    public bool Result { get; set; }
    /// <summary>Extra content under the main one (a choice that belongs to the secondary step); null for none.</summary>
    public UIElement? Secondary { get => _secondaryContent; set { _secondaryContent = value; Sync(); } }
    /// <summary>True while shown; setting false closes the dialog with its current <see cref="Result"/>.</summary>
    public bool IsOpen
    {
        get => _open;
        set
        {
            if (value && !_open)
            {
                // A dialog shown again starts a fresh result.
                if (_closed.Task.IsCompleted) _closed = new(TaskCreationOptions.RunContinuationsAsynchronously);
                SecondaryPicked = false;
                _open = true;
            }
            else if (!value && _open) RequestClose(Result);
        }
    }
    /// <summary>True when the dialog was closed with the secondary button itself (not Escape, ✕ or the backdrop).</summary>
    public bool SecondaryPicked { get; private set; }
    /// <summary>The caller's form (the content).</summary>
    public DependencyObject? Form => Content as DependencyObject;
    /// <summary>Completes when the dialog closes, with its result.</summary>
    public Task<bool> ResultTask => _closed.Task;
    /// <summary>Raised once when the dialog closes.</summary>
    public event EventHandler<bool>? Closed;

    internal Button? PrimaryButton => _primary;

    /// <summary>Shows the primary button as a plain one (for dialogs whose primary only closes).</summary>
    public void ResetPrimaryActionRole()
    {
        _primaryRole = false;
        Sync();
    }

    /// <summary>Shows the dialog in the application's main window without waiting for it.</summary>
    public void Show() => _ = GarvoraDialogs.ShowAsync(Application.Current?.MainWindow, this);

    /// <summary>Presses the primary button if it can be pressed now; true when it was.</summary>
    public bool TryPressPrimary()
    {
        if (!IsOpen || !ShowPrimary || !IsPrimaryEnabled || PrimaryIsBusy) return false;
        PressPrimary();
        return true;
    }

    /// <summary>Sets the automation id UI tests find the dialog by, and returns the dialog.</summary>
    public GarvoraDialog TestId(string? id) => TestIdExtensions.TestId(this, id);

    /// <summary>Measures and arranges the card again at once, after its content was rebuilt.</summary>
    public void Layout()
    {
        InvalidateMeasure();
        UpdateLayout();
    }

    /// <summary>Asks for <see cref="Layout"/> after the input being handled now.</summary>
    public void RequestRender() => Dispatcher.BeginInvoke(Layout, System.Windows.Threading.DispatcherPriority.Render);

    /// <summary>Closes the dialog with <paramref name="result"/>.</summary>
    public void RequestClose(bool result)
    {
        if (_closed.Task.IsCompleted) return;
        Result = result;
        _open = false;
        Closed?.Invoke(this, result);
        _closed.TrySetResult(result);
    }

    public void Close(bool result) => RequestClose(result);
    public void Close() => RequestClose(Result);
    public void CloseDialog(bool result) => RequestClose(result);

    /// <summary>Closes after the input being handled now, so the key or click that asked for it cannot reach what is underneath.</summary>
    public void CloseDeferred(bool result) => Dispatcher.BeginInvoke(() => RequestClose(result));

    /// <summary>
    /// Shows <paramref name="body"/> as a dialog over <paramref name="owner"/> without waiting. A
    /// null <paramref name="primaryText"/> leaves only the dismiss button; with
    /// <paramref name="open"/> the primary button does not close the dialog (the caller does).
    /// </summary>
    public static GarvoraDialog ShowGarvoraDialog(Window? owner, string title, UIElement body, bool open, double width,
        string cancelText, GarvoraDialogIcon icon, string? primaryText = null)
    {
        var dialog = new GarvoraDialog
        {
            Title = title, Content = body, Width = width, MaxWidth = Math.Max(width, 320), SecondaryText = cancelText,
            Icon = icon, ShowPrimary = primaryText is not null, PrimaryText = primaryText ?? "",
        };
        if (open) dialog.BeforePrimary = () => false;
        _ = GarvoraDialogs.ShowAsync(owner, dialog);
        return dialog;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _primary = GetTemplateChild("PART_Primary") as Button;
        _secondary = GetTemplateChild("PART_Secondary") as Button;
        _close = GetTemplateChild("PART_Close") as Button;
        _title = GetTemplateChild("PART_Title") as TextBlock;
        _message = GetTemplateChild("PART_Message") as TextBlock;
        _icon = GetTemplateChild("PART_Icon") as TextBlock;
        _extra = GetTemplateChild("PART_Extra") as StackPanel;
        _scroll = GetTemplateChild("PART_Scroll") as ScrollViewer;
        _more = GetTemplateChild("PART_More") as ContentControl;
        if (_primary is not null) _primary.Click += (_, _) => PressPrimary();
        if (_secondary is not null) _secondary.Click += (_, _) =>
        {
            SecondaryPicked = true;
            RequestClose(false);
        };
        if (_close is not null) _close.Click += (_, _) => RequestClose(false);
        Sync();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Handled) return;
        if (e.Key == Key.Escape && (ShowSecondary || CloseTestId is not null))
        {
            e.Handled = true;
            RequestClose(false);
        }
        else if (e.Key == Key.Enter && Keyboard.FocusedElement is not TextBox { AcceptsReturn: true } and not Button)
        {
            if (DefaultButton == DialogDefaultButton.Primary) e.Handled = TryPressPrimary();
            else if (DefaultButton == DialogDefaultButton.Secondary && ShowSecondary)
            {
                e.Handled = true;
                RequestClose(false);
            }
        }
    }

    private void PressPrimary()
    {
        if (!IsPrimaryEnabled || PrimaryIsBusy) return;
        if (BeforePrimary is { } check && !check()) return;
        RequestClose(true);
    }

    private void Sync()
    {
        AutomationProperties.SetName(this, _titleText);
        AutomationProperties.SetHelpText(this, SuppressDuplicateAccessibleContent ? "" : _messageText ?? "");
        (PrimaryCommand as DialogCommand)?.Changed();
        if (_primary is null) return;
        _title!.Text = _titleText;
        _message!.Text = _messageText ?? "";
        _message.Visibility = string.IsNullOrEmpty(_messageText) ? Visibility.Collapsed : Visibility.Visible;
        _icon!.Text = _iconKind switch
        {
            GarvoraDialogIcon.Info => "ℹ", GarvoraDialogIcon.Warning => "⚠", GarvoraDialogIcon.Error => "⛔",
            GarvoraDialogIcon.Success => "✔", GarvoraDialogIcon.Question => "?", _ => "",
        };
        _icon.Visibility = _icon.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        _scroll!.VerticalScrollBarVisibility = _scrollBar;
        _more!.Content = _secondaryContent;
        _more.Visibility = _secondaryContent is null ? Visibility.Collapsed : Visibility.Visible;
        Part(_primary, _busy ? _primaryText + " …" : _primaryText, _primaryTestId, _showPrimary);
        _primary.IsEnabled = _primaryEnabled && !_busy;
        _primary.SetResourceReference(StyleProperty,
            _destructive ? "Pos.Button.DangerSolid" : _primaryRole ? "Pos.Button.Primary" : "Pos.Button.Secondary");
        Part(_secondary!, _secondaryText, _secondaryTestId, _showSecondary && _secondaryText.Length > 0);
        Part(_close!, null, _closeTestId, _closeTestId is not null);
        AutomationProperties.SetName(_close!, _secondaryText.Length > 0 ? _secondaryText : "✕");
        _extra!.Children.Clear();
        foreach (var (text, testId, run) in _actions)
        {
            var b = new Button { Margin = new Thickness(8, 0, 0, 0) };
            b.SetResourceReference(StyleProperty, "Pos.Button.Quiet");
            Part(b, text, testId.Length == 0 ? null : testId, true);
            b.Click += (_, _) => run();
            _extra.Children.Add(b);
        }
    }

    private static void Part(Button b, string? text, string? testId, bool visible)
    {
        if (text is not null)
        {
            b.Content = text;
            AutomationProperties.SetName(b, text);
        }
        if (testId is not null) AutomationProperties.SetAutomationId(b, testId);
        b.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
    }

    private sealed class DialogCommand(GarvoraDialog dialog) : System.Windows.Input.ICommand
    {
        public event EventHandler? CanExecuteChanged;
        public bool CanExecute(object? parameter) => dialog.IsPrimaryEnabled && !dialog.PrimaryIsBusy;
        public void Execute(object? parameter) => dialog.PressPrimary();
        public void Changed() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
