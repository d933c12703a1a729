namespace DravaTra.Hall.Timeline;

/// <summary>The reservation form's content: table, start (Unix ms), minutes, party, guest name, phone and comment.</summary>
public sealed record TimelineDraft(string TableId, string TableName, long StartMs, int DurationMinutes, int PartySize,
    string Name, string Phone, string? Comment);

/// <summary>Why the reservation form cannot be saved.</summary>
public enum TimelineDraftError { NameRequired, PartyRange, DurationRange, Overlap }
