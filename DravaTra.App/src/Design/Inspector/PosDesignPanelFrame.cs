using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace DravaTra.App.Design.Inspector;

/// <summary>
/// Обрамление панели в инспекторе: обычный <see cref="Border"/> со своим автоматизационным пиром.
/// </summary>
public class PosDesignPanelFrame : Border
{
    /// <summary>
    /// Программы чтения экрана должны узнавать эту рамку как группу со своим именем класса,
    /// а не как безымянный бордюр.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() => new FramePeer(this);

    private sealed class FramePeer(PosDesignPanelFrame owner) : FrameworkElementAutomationPeer(owner)
    {
        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Group;
        /// <summary>
        /// nameof keeps the class name reported to screen readers in step with the type if it is
        /// renamed, so no string needs updating alongside it.
        /// </summary>
        protected override string GetClassNameCore() => nameof(PosDesignPanelFrame);
    }
}
