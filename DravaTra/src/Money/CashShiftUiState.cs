using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Sync;

namespace DravaTra.Money;

/// <summary>The cash shift screen's state: the location, the current shift, the report shown, the close step and the history.</summary>
public sealed record CashShiftUiState
{
    public bool Loading { get; init; }
    public bool Busy { get; init; }
    public string? Error { get; init; }
    public string? LocationId { get; init; }
    public string? LocationName { get; init; }
    public string? LocationCurrency { get; init; }
    /// <summary>Locations to pick from when more than one could hold the shift.</summary>
    public IReadOnlyList<LocationInfo> LocationChoices { get; init; } = [];
    public CashShiftRecord? Current { get; init; }
    /// <summary>When the shift was read from the local copy, its fetch time (Unix ms); null for a live read.</summary>
    public long? CopyAtMs { get; init; }
    /// <summary>The X or Z report on screen.</summary>
    public ReportView? Report { get; init; }
    /// <summary>The X summary loaded before close.</summary>
    public CashReport? CloseXReport { get; init; }
    public bool CloseXProvisional { get; init; }
    /// <summary>Closing without the X summary (offline close allowed).</summary>
    public bool CloseOffline { get; init; }
    /// <summary>The location asks for a recount before this close.</summary>
    public CloseRecount? CloseRecount { get; init; }
    /// <summary>The location asks for one of these reasons for the discrepancy.</summary>
    public IReadOnlyList<string>? CloseReasons { get; init; }
    public bool CashDenominationCount { get; init; }
    /// <summary>Closed shifts under <see cref="HistoryFilter"/>; null while loading.</summary>
    public IReadOnlyList<CashShiftRecord>? History { get; init; }
    public ShiftHistoryFilter HistoryFilter { get; init; } = new();
    public IReadOnlyList<StaffIdentity> HistoryCashiers { get; init; } = [];

    public bool HasOpenShift => Current is { IsOpen: true };
}
