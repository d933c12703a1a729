namespace DravaTra.App.Design.CustomerScreen;

/// <summary>
/// Eine Zeile der Bausteinliste der Kundenanzeige: Kennung, ob eingeschaltet, ob Pflicht,
/// ob verschiebbar und ob sie nach oben bzw. unten gelegt werden kann.
/// </summary>
public sealed record PosCsBlockRow(string Id, bool On, bool Required, bool Orderable, bool CanUp, bool CanDown);
