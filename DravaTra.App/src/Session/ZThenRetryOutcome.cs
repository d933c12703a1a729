namespace DravaTra.App.Session;

/// <summary>
/// Where the Z-then-retry recovery ended. <see cref="Stage"/> names the stage it stopped at,
/// so the status panel can report exactly what happened.
/// <para>`Z` carries the result of the Z-close attempt (<see cref="FiscalOpResult"/>); `Retry`
/// carries the result of the re-print. An absent route arrives as a
/// <see cref="FiscalOpResult.NoRoute"/> inside `Z` or `Retry`.
/// Members are <c>init</c>-only so a (re)build can't leave a half-populated outcome.</para>
/// </summary>
public sealed record ZThenRetryOutcome(ZRetryStage Stage, FiscalOpResult Z, FiscalOpResult Retry) {
  /// <summary>The Z-close's fiscal number, when the Z actually printed.</summary>
  public string? ZNumber => Z.Number;
}
