using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Garvora.UI.Controls;

/// <summary>
/// The frame of a screen: an optional header over the content, and the <see cref="DialogHost"/>
/// the screen's dialogs open in.
/// </summary>
public sealed class ScreenScaffold : HeaderedContentControl
{
    private static readonly ControlTemplate Frame = (ControlTemplate)XamlReader.Parse(
        """
        <ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='HeaderedContentControl'>
          <Grid>
            <Grid.RowDefinitions><RowDefinition Height='Auto'/><RowDefinition Height='*'/></Grid.RowDefinitions>
            <ContentPresenter x:Name='PART_Header' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ContentSource='Header' Margin='16,12'/>
            <ContentPresenter Grid.Row='1'/>
            <ContentPresenter Grid.RowSpan='2' Content='{Binding Dialogs, RelativeSource={RelativeSource TemplatedParent}}'/>
          </Grid>
        </ControlTemplate>
        """);

    private bool _showHeader = true;

    public ScreenScaffold()
    {
        Template = Frame;
        Focusable = false;
    }

    /// <summary>The layer this screen's dialogs open in.</summary>
    public DialogHost Dialogs { get; } = new();

    /// <summary>Whether the header row is shown.</summary>
    public bool ShowHeader
    {
        get => _showHeader;
        set
        {
            _showHeader = value;
            if (GetTemplateChild("PART_Header") is UIElement header)
                header.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        ShowHeader = _showHeader;
    }
}
