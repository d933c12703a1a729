using System.Text.Json.Nodes;

namespace DravaTra.App.Session;

/// <summary>
/// The closed set of outcomes of one fiscal operation — the typed replacement for the
/// positional anonymous tuple `(bool ok, JsonNode? data, string? error, string? code,
/// FiscalOpVia? via)` the printer ops used to return.
///
/// <list type="bullet">
///   <item><description><see cref="Ok"/> — the sidecar (or the EPSON link) reported success.
///   Carries the fiscal document (`doc.number` on the sale / Z / X / refund shapes) and which
///   route executed it.</description></item>
///   <item><description><see cref="Refused"/> — the sidecar ANSWERED: a real printer-side
///   refusal (an alarm / error state - "printer in error state", "no paper"). The printer was
///   reachable, so the right reaction is an operator retry prompt, never a re-dispatch.
///   It carries the sidecar's typed refusal code where the sidecar sent one, and the route
///   that answered if any.</description></item>
///   <item><description><see cref="Unknown"/> — the operation's outcome is NOT reliably known
///   to have failed: the printer may have executed it, so a retry of a SALE op may print
///   two tickets. Callers treat it as "not a confirmed <see cref="Ok"/>".</description></item>
///   <item><description><see cref="NoRoute"/> — neither EPSON nor the sidecar is present: the
///   explicit "no fiscal printer" state, which is likewise not a confirmed success.</description></item>
/// </list>
/// </summary>
public abstract record FiscalOpResult {
  private FiscalOpResult() { }

  public sealed record Ok(JsonNode? Data, FiscalOpVia Via) : FiscalOpResult;

  /// <summary>The sidecar ANSWERED with a real printer-side refusal (an alarm / error state -
  /// "printer in error state", "no paper"). Not <see cref="Unknown"/>: the printer WAS reachable,
  /// so the right reaction is an operator retry prompt, never a re-dispatch.
  /// <para><paramref name="Code"/> is the sidecar's typed refusal code when it sent one -
  /// <c>order_id_required</c> / <c>lookup_only</c> / <c>missing_field:&lt;n&gt;</c> /
  /// <c>duplicate_order_id</c> - and null otherwise.</para>
  /// <para><paramref name="Via"/> is the route that answered, or null when it answered
  /// without a route trace.</para></summary>
  public sealed record Refused(string Error, string? Code, FiscalOpVia? Via = null) : FiscalOpResult;

  /// <summary>The operation's outcome is NOT reliably known to have failed - the printer may
  /// have executed it. Callers treat it as "not a confirmed <see cref="Ok"/>"; the explanation
  /// lands in <paramref name="Reason"/>.</summary>
  public sealed record Unknown(string Reason, FiscalOpVia Via) : FiscalOpResult;

  /// <summary>Neither route is present — the explicit "no fiscal printer" state. Not a
  /// confirmed success either.</summary>
  public sealed record NoRoute(string Reason) : FiscalOpResult;

  /// <summary>The fiscal document number (`doc.number`) of a confirmed run — null for every other
  /// case, or an <see cref="Ok"/> whose payload carried no number.</summary>
  public string? Number => this is Ok ok ? PosFiscalOps.NumberOf(ok.Data) : null;

  /// <summary>
  /// The "what went wrong" text for a non-success case — the sidecar's <c>error</c> for a
  /// <see cref="Refused"/>, the reason for <see cref="Unknown"/>/<see cref="NoRoute"/>, and null
  /// for a confirmed <see cref="Ok"/> (which has no error text).
  /// </summary>
  public string? ErrorText => this switch {
    Refused r => r.Error,
    Unknown u => u.Reason,
    NoRoute n => n.Reason,
    _ => null,
  };
}
