using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Ui;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>
    /// Shows why a step was refused inside a dialog: <paramref name="message"/> under <paramref name="title"/> in
    /// <paramref name="host"/>, with a ✕ that takes it away. <paramref name="closed"/> runs once, when the explanation
    /// is closed or its dialog goes away with it.
    /// </summary>
    private void Explain(ContentControl host, string message, string title, Action closed)
    {
        var done = false;
        UserControl? box = null;
        var close = Ux.Button("✕", Ux.Id("pos-explain-close"), Close);
        AutomationProperties.SetName(close, title);
        box = Ux.Group(Ux.Id("pos-explain"), Ux.Split(Ux.Column(4, Ux.Section(title), Ux.Banner(message, BannerTone.Error)), close), title);
        box.Focusable = true;
        host.Content = box;
        host.Unloaded += OnUnloaded;

        void OnUnloaded(object sender, RoutedEventArgs e) => Close();

        void Close()
        {
            if (done) return;
            done = true;
            host.Unloaded -= OnUnloaded;
            if (ReferenceEquals(host.Content, box)) host.Content = null;
            closed();
        }
    }
}
