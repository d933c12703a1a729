using DravaTra.Data;
using Garvora.Auth.Storage;

namespace DravaTra.Hall;

/// <summary>Where the hall panel reads from: tables, floor plans, reservations and manual table statuses.</summary>
public sealed record HallPanelData(TablesRepository Tables, FloorPlanRepository FloorPlans, ReservationsRepository Reservations,
    TableStatusRepository Statuses);
