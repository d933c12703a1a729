/*
 * Describes a selectable choice group as plain records and provides a button that UI Automation
 * sees as expandable and collapsible. PosChoiceSpec holds the group's labels, test ids and sizing,
 * with one PosChoiceItem per choice. PosChoiceListButton keeps its own Expanded flag and reports
 * changes to that flag as automation property events. Its nested Peer reads the flag for
 * ExpandCollapseState and forwards automation Expand and Collapse requests to the button's
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace DravaTra.App.Ui;

/// <summary>
/// UI-agnostic value for one selectable choice.
/// </summary>
internal sealed record PosChoiceItem(
    string Value,
    string Label,
    string TestId,
    bool Selected,
    bool Enabled = true);

/// <summary>
/// UI-agnostic factory input for the compact current + list control.
/// The consumer supplies every machine test-id explicitly.
/// </summary>
internal sealed record PosChoiceSpec
{
    /// <summary>
    /// Sets only the five positional values; the three required test ids must still be given in an
    /// object initializer, or the construction does not compile.
    /// </summary>
    public PosChoiceSpec(
        string GroupTestId,
        string GroupName,
        string CurrentLabel,
        bool Accent,
        IReadOnlyList<PosChoiceItem> Items)
    {
        this.GroupTestId = GroupTestId;
        this.GroupName = GroupName;
        this.CurrentLabel = CurrentLabel;
        this.Accent = Accent;
        this.Items = Items;
    }

    public string GroupTestId
    {
        get;
        init;
    }

    public string GroupName
    {
        get;
        init;
    }

    public string CurrentLabel
    {
        get;
        init;
    }

    public bool Accent
    {
        get;
        init;
    }

    public IReadOnlyList<PosChoiceItem> Items
    {
        get;
        init;
    }

    public required string CurrentTestId
    {
        get;
        init;
    }

    public required string MoreTestId
    {
        get;
        init;
    }

    public required string ListTestId
    {
        get;
        init;
    }

    /// <summary>
    /// With no initializer value, ArrowMinDip and MinHeight stay 0 and Enabled stays true.
    /// </summary>
    public double ArrowMinDip
    {
        get;
        init;
    }

    public double MinHeight
    {
        get;
        init;
    }

    public bool Enabled
    {
        get;
        init;
    } = true;

    /// <summary>
    /// Yields only the five constructor values, so positional patterns cannot reach the test ids,
    /// sizes or Enabled.
    /// </summary>
    public void Deconstruct(
        out string GroupTestId,
        out string GroupName,
        out string CurrentLabel,
        out bool Accent,
        out IReadOnlyList<PosChoiceItem> Items)
    {
        GroupTestId = this.GroupTestId;
        GroupName = this.GroupName;
        CurrentLabel = this.CurrentLabel;
        Accent = this.Accent;
        Items = this.Items;
    }
}

/// <summary>
/// Real Button with UIA ExpandCollapse support.
/// </summary>
internal sealed class PosChoiceListButton : Button
{
    /// <summary>
    /// This flag is the only source for the peer's ExpandCollapseState.
    /// </summary>
    private bool _expanded;

    /// <summary>
    /// Invoked by the automation peer's Expand. A null callback makes the request do nothing.
    /// </summary>
    public Action? Expand { get; set; }

    public Action? Collapse { get; set; }

    public bool Expanded
    {
        get => _expanded;
        set
        {
            // Returning early on an unchanged value prevents duplicate state-change events.
            if (_expanded == value)
            {
                return;
            }

            _expanded = value;
            // FromElement returns an existing peer and does not create one, so no event is raised
            // before automation has asked for a peer.
            var peer = UIElementAutomationPeer.FromElement(this);
            // The old value comes before the new one: setting true reports Collapsed to Expanded,
            // and setting false reports Expanded to Collapsed.
            peer?.RaisePropertyChangedEvent(
                ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
                value
                    ? ExpandCollapseState.Collapsed
                    : ExpandCollapseState.Expanded,
                value
                    ? ExpandCollapseState.Expanded
                    : ExpandCollapseState.Collapsed);
        }
    }

    protected override AutomationPeer OnCreateAutomationPeer()
        => new Peer(this);

    private sealed class Peer : ButtonAutomationPeer, IExpandCollapseProvider
    {
        private readonly PosChoiceListButton _owner;

        public Peer(PosChoiceListButton owner)
            : base(owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Returns the peer itself for ExpandCollapse, so automation clients call the provider
        /// members below, while every other pattern uses the button defaults.
        /// </summary>
        public override object? GetPattern(PatternInterface pattern)
            => pattern == PatternInterface.ExpandCollapse
                ? this
                : base.GetPattern(pattern);

        public ExpandCollapseState ExpandCollapseState
            => _owner.Expanded
                ? ExpandCollapseState.Expanded
                : ExpandCollapseState.Collapsed;

        /// <summary>
        /// Only the callback runs here; the reported state changes only if the callback sets
        /// Expanded.
        /// </summary>
        public void Expand()
            => _owner.Expand?.Invoke();

        public void Collapse()
            => _owner.Collapse?.Invoke();
    }
}
