/*
 * Classifies POS interface tags for a remote viewer by answering three separate questions: what
 * deny label a tag carries, whether its typed value must stay hidden, and which hidden screen it
 * belongs to. Each question has its own static tables: an exact map or set that is checked first,
 * then an ordered array of anchored regexes that is scanned until one matches. All tables are
 * static readonly and built once when the type initializes. Every instance shares them, the class
 * keeps no per-instance state, and the methods can be called in any order. One tag may appear in
 * several tables with different labels, so a caller needing every answer must ask each method.
 */
using System.Text.RegularExpressions;
using Garvora.RemoteSession.Platform;

namespace Garvora.RemoteSession.Marks;

/// <summary>
/// Remote-access classification for the POS app. It holds the tags a viewer
/// must block or redact, and the screens that must stay hidden.
/// </summary>
public sealed class PosRemoteMarks : IRemoteMarks
{
    /// <summary>The app identifier this classifier serves.</summary>
    public const string AppId = "pos";

    /// <inheritdoc />
    public string App => AppId;

    /// <inheritdoc />
    public IReadOnlyList<string> DenyScreens => RemoteDenyScreens;

    /// <summary>Deny reason for a tag (exact match first, then patterns in order), or null.</summary>
    public string? DenyReason(string tag)
    {
        // The exact map is a Dictionary with the default comparer, so matching is ordinal and
        // case-sensitive. "open-gc-sale" returns "gift-card", but "Open-GC-Sale" falls through to
        // the patterns, and no pattern uses IgnoreCase either. A null tag makes TryGetValue throw
        // ArgumentNullException before any pattern runs. An exact entry always wins over patterns.
        // For example, "pos-print-docs-printer-fiscal" is settled here because its pattern needs a
        // further hyphen; only longer forms such as "pos-print-docs-printer-fiscal-2" go on to the
        // scan.
        if (Deny.TryGetValue(tag, out var reason))
            return reason;
        // Patterns are tried in array order and the first match decides the result. A new pattern
        // that overlaps an existing one only takes effect if it is placed before it. Trace for
        // "pos-tender-cash": there is no exact key, every earlier pattern fails, and
        // "^pos-tender-.*$" matches, which returns "pos-payment". A tag that matches nothing costs
        // a full scan of every regex. The regexes are built once in the static array and reused on
        // every call.
        foreach (var (rx, s) in DenyPatterns)
        {
            // Every regex starts with ^ and ends in .*$, so IsMatch works as a prefix test that
            // includes the trailing hyphen. "refund-qty-" on its own matches, because .* accepts
            // nothing. "refund-qty" without the hyphen does not match. An empty tag matches no
            // pattern, since each one needs a literal prefix.
            if (rx.IsMatch(tag))
                return s;
        }
        // Null means neither the exact map nor any pattern gave a deny label. This is also the
        // result for an empty string, because no key is empty and every pattern needs a prefix.
        return null;
    }

    /// <summary>Whether a tag carries a typed value a viewer must never see.</summary>
    public bool IsPrivate(string tag)
    {
        // The set is a HashSet with the default ordinal, case-sensitive comparer, so only exact
        // spellings count. "sign-in-password" is private; "Sign-In-Password" is not unless a
        // pattern catches it. A null tag is just a miss for HashSet.Contains. It then reaches
        // IsMatch, which throws ArgumentNullException.
        if (Private.Contains(tag))
            return true;
        // Patterns are consulted only for tags absent from the exact set. Unlike the other two
        // methods, order affects only speed here, because any match gives the same true.
        foreach (var rx in PrivatePatterns)
        {
            // The single pattern marks every tag that starts with "pos-customer-hit-" as private,
            // for example "pos-customer-hit-12". The bare "pos-customer-hit" is not private,
            // because the hyphen is part of the required prefix.
            if (rx.IsMatch(tag))
                return true;
        }
        // False is returned for a tag found in neither table, including the empty string. Privacy
        // is independent of the deny tables. "login-code-input" is private here and is also mapped
        // separately to "qr-sign-in" by DenyScreenOf. "pos-loyalty-claim-phone" is private here
        // and also has the deny label "pos-sale".
        return false;
    }

    /// <summary>Denied screen id a tag belongs to (exact match first, then patterns in order), or null.</summary>
    public string? DenyScreenOf(string tag)
    {
        // This follows the same exact-first, ordinal, case-sensitive rule as DenyReason, but uses
        // the tag-to-screen map. Every screen value in this map and in the screen patterns is one
        // of the ids in RemoteDenyScreens. Some listed ids, such as "station-attach", have no tag
        // mapped to them. Labels here are screen ids, not the deny labels, so they can differ for
        // the same tag. For example, "pos-close-checklist-open-fiscal" gets "fiscal" from
        // DenyReason but "cash-shift" here, and "sign-in-totp-code" gives "totp".
        if (DenyScreenTags.TryGetValue(tag, out var screen))
            return screen;
        // Array order breaks ties between overlapping prefixes. "pos-payment-adjust-debt-resume-1"
        // matches the first entry and also "^pos-payment-adjust-debt-".
        // "pos-close-checklist-bill-4" matches both the bill pattern and the broader
        // "^pos-close-checklist-". In these cases both candidates give the same screen, but a new
        // overlapping pattern with a different screen must come before the broader one. Trace for
        // "pin-key-7": there is no exact key, every earlier pattern fails, and the last entry
        // "^pin-key-.*$" returns "pin-pad".
        foreach (var (rx, s) in DenyScreenPatterns)
        {
            // Exact keys that would also fit a pattern are settled by the lookup above and never
            // reach this test. Examples are "shift-history-cashier-all" and
            // "pos-foreign-cash-rate". A null tag never gets here, because TryGetValue has already
            // thrown.
            if (rx.IsMatch(tag))
                return s;
        }
        // Null means the tag is tied to no denied screen, either exactly or by prefix. The tag may
        // still have a deny label or be private. For example, "pos-bar-preauth-place" gets
        // "pos-payment" from DenyReason yet has no screen here.
        return null;
    }

    /// <summary>Exact-tag deny classifications.</summary>
    public static readonly IReadOnlyDictionary<string, string> Deny = new Dictionary<string, string>
    {
        ["account_delete_screen"] = "signout",
        ["account_delete_section"] = "signout",
        ["fiscal-ops-cash-text"] = "fiscal",
        ["open-autonomy"] = "autonomy",
        ["open-cash-shift"] = "cash-shift",
        ["open-debt-repay"] = "debt",
        ["open-fiscal-ops"] = "cash-shift",
        ["open-gc-sale"] = "gift-card",
        ["payment-done-reprint"] = "pos-payment",
        ["pos-age-check-confirm-dob"] = "pos-sale",
        ["pos-age-check-confirm-id"] = "pos-sale",
        ["pos-bar-preauth-place"] = "pos-payment",
        ["pos-bar-preauth-release"] = "pos-payment",
        ["pos-bar-preauth-release-confirm"] = "pos-payment",
        ["pos-bar-preauth-settle"] = "pos-folio",
        ["pos-bridge-fp-match"] = "bridge-pairing",
        ["pos-bridge-pair"] = "bridge-pairing",
        ["pos-bridge-repair"] = "bridge-pairing",
        ["pos-bridge-unpair"] = "bridge-pairing",
        ["pos-cash-shift-chip"] = "cash-shift",
        ["pos-close-checklist-open-fiscal"] = "fiscal",
        ["pos-close-count-clear"] = "cash-shift",
        ["pos-close-count-mode-grid"] = "cash-shift",
        ["pos-close-count-mode-manual"] = "cash-shift",
        ["pos-close-count-rest"] = "cash-shift",
        ["pos-close-discrepancy-reason"] = "cash-shift",
        ["pos-close-recount-required"] = "cash-shift",
        ["pos-delivery-pay"] = "pos-payment",
        ["pos-dm-conflict-overwrite"] = "staff-access",
        ["pos-dm-entry-approve"] = "staff-access",
        ["pos-dm-entry-save-bill"] = "pos-sale",
        ["pos-dm-reset-ok"] = "staff-access",
        ["pos-dm-save-ok"] = "staff-access",
        ["pos-dm-save-retry"] = "staff-access",
        ["pos-dm-transfer-ok"] = "staff-access",
        ["pos-donation-toggle"] = "pos-payment",
        ["pos-equal-split-card"] = "pos-payment",
        ["pos-equal-split-cash"] = "pos-payment",
        ["pos-equal-split-pay-rest"] = "pos-payment",
        ["pos-fiscal-error-cancel-retry"] = "fiscal",
        ["pos-fiscal-error-open-shift-retry"] = "fiscal",
        ["pos-fiscal-first-confirm"] = "pos-payment",
        ["pos-fiscal-first-other"] = "pos-payment",
        ["pos-fiscal-first-other-yes"] = "pos-payment",
        ["pos-fiscal-first-refund"] = "pos-payment",
        ["pos-fiscal-first-refund-yes"] = "pos-payment",
        ["pos-fiscal-first-retry-terminal"] = "pos-payment",
        ["pos-folio-cash-input"] = "pos-folio",
        ["pos-folio-exact-cash"] = "pos-folio",
        ["pos-folio-pay-card"] = "pos-folio",
        ["pos-folio-pay-cash"] = "pos-folio",
        ["pos-folio-pay-split"] = "pos-folio",
        ["pos-folio-settle"] = "pos-folio",
        ["pos-folio-settle-confirm"] = "pos-folio",
        ["pos-folio-split-cash"] = "pos-folio",
        ["pos-foreign-cash-exact"] = "pos-payment",
        ["pos-foreign-cash-input"] = "pos-payment",
        ["pos-foreign-cash-quick"] = "pos-payment",
        ["pos-giftcard-load-confirm"] = "gift-card",
        ["pos-guest-pay"] = "pos-payment",
        ["pos-guest-pay-cancel"] = "pos-payment",
        ["pos-guest-pay-card"] = "pos-payment",
        ["pos-guest-pay-cash"] = "pos-payment",
        ["pos-lock-signout"] = "signout",
        ["pos-loyalty-claim-phone"] = "pos-sale",
        ["pos-loyalty-claim-submit"] = "pos-sale",
        ["pos-menu-discard-confirm"] = "signout",
        ["pos-menu-sign-out"] = "signout",
        ["pos-open-count-clear"] = "cash-shift",
        ["pos-open-count-mode-grid"] = "cash-shift",
        ["pos-open-count-mode-manual"] = "cash-shift",
        ["pos-open-count-rest"] = "cash-shift",
        ["pos-paid-gift-receipt"] = "pos-payment",
        ["pos-paid-receipt-qr"] = "pos-payment",
        ["pos-paid-receipt-send"] = "pos-payment",
        ["pos-pay-link-cancel"] = "pos-payment",
        ["pos-pay-link-send"] = "pos-payment",
        ["pos-payment-adjust-apply"] = "pos-payment",
        ["pos-payment-adjust-resume"] = "pos-payment",
        ["pos-print-docs-approve"] = "staff-access",
        ["pos-print-docs-discard-local"] = "staff-access",
        ["pos-print-docs-discard-local-yes"] = "staff-access",
        ["pos-print-docs-printer-fiscal"] = "fiscal",
        ["pos-print-docs-reset"] = "staff-access",
        ["pos-print-docs-save"] = "staff-access",
        ["pos-refund-credit-email"] = "pos-refund",
        ["pos-refund-no-receipt"] = "pos-refund",
        ["pos-remote-approval-again"] = "staff-access",
        ["pos-remote-approval-apply-retry"] = "staff-access",
        ["pos-remote-approval-ask"] = "staff-access",
        ["pos-remote-approval-cancel"] = "staff-access",
        ["pos-remote-approval-close"] = "staff-access",
        ["pos-remote-approval-note"] = "staff-access",
        ["pos-room-charge"] = "pos-folio",
        ["pos-room-charge-confirm"] = "pos-folio",
        ["pos-shift-change"] = "staff-access",
        ["pos-tip-after-button"] = "tip",
        ["pos-tips-declare"] = "tip",
        ["pos-writeoff-confirm"] = "pos-sale",
        ["refund-all"] = "pos-refund",
        ["refund-confirm"] = "pos-refund",
        ["refund-confirm-ask-cancel"] = "pos-refund",
        ["refund-confirm-ask-ok"] = "pos-refund",
        ["refund-free-add-amount"] = "pos-refund",
        ["refund-free-cancel"] = "pos-refund",
        ["refund-free-search"] = "pos-refund",
        ["refund-method"] = "pos-refund",
        ["refund-reason"] = "pos-refund",
        ["refund-restock"] = "pos-refund",
        ["refund-sv-confirm"] = "pos-refund",
        ["remote-support-allow"] = "remote-controls",
        ["remote-support-block"] = "remote-controls",
        ["remote-support-cancel"] = "remote-controls",
        ["remote-support-extend"] = "remote-controls",
        ["remote-support-indicator-cancel"] = "remote-controls",
        ["remote-support-request-accept"] = "remote-controls",
        ["remote-support-request-decline"] = "remote-controls",
        ["shift-close-ask-cancel"] = "cash-shift",
        ["shift-close-ask-confirm"] = "cash-shift",
        ["shift-close-confirm-diff-back"] = "cash-shift",
        ["shift-close-confirm-diff-ok"] = "cash-shift",
        ["shift-close-retry"] = "cash-shift",
        ["shift-move-kkt"] = "fiscal",
        ["shift-z-kkt"] = "fiscal",
        ["switch-operator"] = "cashier-switch",
        ["taking-pay"] = "pos-payment",
        ["taking-pay-more"] = "pos-payment",
    };

    /// <summary>Pattern deny classifications (first match in order wins).</summary>
    public static readonly (Regex Rx, string S)[] DenyPatterns =
    {
        (new Regex("^pos-payment-adjust-debt-resume-.*$", RegexOptions.CultureInvariant), "pos-payment"),
        (new Regex("^pos-print-docs-printer-fiscal-.*$", RegexOptions.CultureInvariant), "fiscal"),
        (new Regex("^pos-receipt-loyalty-claim-.*$", RegexOptions.CultureInvariant), "pos-sale"),
        (new Regex("^pos-close-checklist-bill-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^pos-dm-save-limit-retire-.*$", RegexOptions.CultureInvariant), "staff-access"),
        (new Regex("^pos-close-count-input-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^pos-close-count-minus-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^payment-cash-pad-key-.*$", RegexOptions.CultureInvariant), "pos-payment"),
        (new Regex("^pos-close-count-plus-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^pos-folio-quick-cash-.*$", RegexOptions.CultureInvariant), "pos-folio"),
        (new Regex("^pos-open-count-input-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^pos-open-count-minus-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^refund-saga-continue-.*$", RegexOptions.CultureInvariant), "pos-refund"),
        (new Regex("^pos-open-count-plus-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^refund-saga-discard-.*$", RegexOptions.CultureInvariant), "pos-refund"),
        (new Regex("^pos-split-bill-pay-.*$", RegexOptions.CultureInvariant), "pos-payment"),
        (new Regex("^refund-free-remove-.*$", RegexOptions.CultureInvariant), "pos-refund"),
        (new Regex("^refund-free-price-.*$", RegexOptions.CultureInvariant), "pos-refund"),
        (new Regex("^pos-foreign-cash-.*$", RegexOptions.CultureInvariant), "pos-payment"),
        (new Regex("^receipt-exchange-.*$", RegexOptions.CultureInvariant), "pos-refund"),
        (new Regex("^refund-free-item-.*$", RegexOptions.CultureInvariant), "pos-refund"),
        (new Regex("^refund-free-pick-.*$", RegexOptions.CultureInvariant), "pos-refund"),
        (new Regex("^pos-folio-close-.*$", RegexOptions.CultureInvariant), "pos-folio"),
        (new Regex("^receipt-refund-.*$", RegexOptions.CultureInvariant), "pos-refund"),
        (new Regex("^online-refund-.*$", RegexOptions.CultureInvariant), "pos-refund"),
        (new Regex("^pos-folio-pay-.*$", RegexOptions.CultureInvariant), "pos-folio"),
        (new Regex("^pos-tender-.*$", RegexOptions.CultureInvariant), "pos-payment"),
        (new Regex("^refund-qty-.*$", RegexOptions.CultureInvariant), "pos-refund"),
    };

    /// <summary>Exact private tags — typed values a viewer must never see.</summary>
    public static readonly IReadOnlySet<string> Private = new HashSet<string>
    {
        "account_reauth_code",
        "account_reauth_password",
        "autonomy-pin-value",
        "login-code-input",
        "login-pin-input",
        "payment-corporate-code",
        "payment-giftcard-code",
        "pin-pad-value",
        "pos-bridge-pin",
        "pos-customer-card-name",
        "pos-customer-new-name",
        "pos-customer-new-phone",
        "pos-customer-search",
        "pos-gc-sale-code",
        "pos-guest-allergy-note",
        "pos-guest-allergy-plaque",
        "pos-loyalty-claim-phone",
        "pos-receipt-contact-input",
        "pos-receipt-send-email",
        "pos-receipt-send-phone-number",
        "pos-staff-credentials-auth-input",
        "pos-staff-credentials-badge",
        "pos-staff-credentials-pin",
        "pos-station-money-pin",
        "register-code",
        "register-confirm",
        "register-password",
        "remote-support-code",
        "reset-code",
        "reset-confirm",
        "reset-password",
        "sign-in-password",
        "sign-in-totp-code",
    };

    /// <summary>
    /// Pattern-private patterns — typed values a viewer must never see.
    /// </summary>
    public static readonly Regex[] PrivatePatterns =
    {
        new("^pos-customer-hit-.*$", RegexOptions.CultureInvariant),
    };

    /// <summary>
    /// Screen ids a viewer must not see.
    /// </summary>
    public static readonly string[] RemoteDenyScreens =
    {
        "sign-in", "brand-picker", "language-picker", "qr-sign-in", "totp",
        "mspos-registration", "payment", "card-charge", "cash-shift",
        "pin-pad", "autonomy-pick", "autonomy-setup", "debt-repay", "gc-sale",
        "tip-after", "staff-credentials", "tips-declare", "shift-change",
        "item-edit", "barcode-bind", "menu-period", "registers-control",
        "register-lock", "bulk-close", "station-attach", "fiscal-ops",
        "fiscal-error", "payment-adjust",
    };

    /// <summary>
    /// Exact tag → denied screen id.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> DenyScreenTags =
        new Dictionary<string, string>
        {
            ["autonomy-banner"] = "autonomy-pick",
            ["autonomy-clock-banner"] = "autonomy-pick",
            ["autonomy-clock-confirm"] = "autonomy-pick",
            ["autonomy-delegation"] = "autonomy-setup",
            ["autonomy-open-pick"] = "autonomy-setup",
            ["autonomy-pick-empty"] = "autonomy-pick",
            ["autonomy-pick-person"] = "autonomy-pick",
            ["autonomy-pick-sheet"] = "autonomy-pick",
            ["autonomy-pick-title"] = "autonomy-pick",
            ["autonomy-pin-error"] = "autonomy-pick",
            ["autonomy-pin-submit"] = "autonomy-pick",
            ["autonomy-pin-value"] = "autonomy-pick",
            ["autonomy-readiness"] = "autonomy-setup",
            ["autonomy-reauth-back"] = "autonomy-pick",
            ["autonomy-reauth-chip"] = "autonomy-pick",
            ["autonomy-reauth-screen"] = "autonomy-pick",
            ["autonomy-reauth-signin"] = "autonomy-pick",
            ["autonomy-refresh-bundle"] = "autonomy-setup",
            ["autonomy-register"] = "autonomy-setup",
            ["autonomy-setup-error"] = "autonomy-setup",
            ["autonomy-setup-message"] = "autonomy-setup",
            ["autonomy-setup-sheet"] = "autonomy-setup",
            ["brand-option-auto"] = "brand-picker",
            ["brand-picker"] = "brand-picker",
            ["brand-picker-close"] = "brand-picker",
            ["card-charge-connect-bridge"] = "card-charge",
            ["card-charge-details"] = "card-charge",
            ["card-charge-details-copy"] = "card-charge",
            ["card-charge-other"] = "card-charge",
            ["card-charge-progress"] = "card-charge",
            ["card-charge-retry"] = "card-charge",
            ["card-operator-not-paid"] = "card-charge",
            ["card-operator-paid"] = "card-charge",
            ["card-recovery-dismiss"] = "card-charge",
            ["card-recovery-ok"] = "card-charge",
            ["card-recovery-tip"] = "card-charge",
            ["card-recovery-tip-unknown"] = "card-charge",
            ["card-recovery-void"] = "card-charge",
            ["card-recovery-void-confirm"] = "card-charge",
            ["cash-shift-sheet"] = "cash-shift",
            ["device-code"] = "sign-in",
            ["device-code-admin-code"] = "sign-in",
            ["device-code-back"] = "sign-in",
            ["device-code-hint"] = "sign-in",
            ["device-code-qr"] = "sign-in",
            ["device-code-renew"] = "sign-in",
            ["device-code-status"] = "sign-in",
            ["device-code-value"] = "sign-in",
            ["device-code-waiting"] = "sign-in",
            ["fiscal-ops-back"] = "fiscal-ops",
            ["fiscal-ops-cancel-receipt"] = "fiscal-ops",
            ["fiscal-ops-cash-amount"] = "fiscal-ops",
            ["fiscal-ops-cash-in"] = "fiscal-ops",
            ["fiscal-ops-cash-out"] = "fiscal-ops",
            ["fiscal-ops-cash-submit"] = "fiscal-ops",
            ["fiscal-ops-cash-text"] = "fiscal-ops",
            ["fiscal-ops-confirm"] = "fiscal-ops",
            ["fiscal-ops-open-shift"] = "fiscal-ops",
            ["fiscal-ops-refresh"] = "fiscal-ops",
            ["fiscal-ops-result"] = "fiscal-ops",
            ["fiscal-ops-sheet"] = "fiscal-ops",
            ["fiscal-ops-status"] = "fiscal-ops",
            ["fiscal-ops-terminal-settle"] = "fiscal-ops",
            ["fiscal-ops-x"] = "fiscal-ops",
            ["fiscal-ops-z"] = "fiscal-ops",
            ["language-option-system"] = "language-picker",
            ["language-picker"] = "language-picker",
            ["language-picker-close"] = "language-picker",
            ["login-code-back"] = "sign-in",
            ["login-code-brand-choices"] = "qr-sign-in",
            ["login-code-brand-selected"] = "qr-sign-in",
            ["login-code-input"] = "qr-sign-in",
            ["login-code-password"] = "sign-in",
            ["login-code-submit"] = "qr-sign-in",
            ["login-pin-input"] = "qr-sign-in",
            ["payment-canon-confirmed"] = "payment",
            ["payment-canon-pending"] = "payment",
            ["payment-canon-unconfirmed"] = "payment",
            ["payment-card-manual"] = "payment",
            ["payment-card-terminal"] = "payment",
            ["payment-card-terminal-unreachable"] = "payment",
            ["payment-cash-change"] = "payment",
            ["payment-cash-pad"] = "payment",
            ["payment-cash-received"] = "payment",
            ["payment-cash-short"] = "payment",
            ["payment-close"] = "payment",
            ["payment-confirm"] = "payment",
            ["payment-corporate-amount"] = "payment",
            ["payment-corporate-applied"] = "payment",
            ["payment-corporate-apply"] = "payment",
            ["payment-corporate-code"] = "payment",
            ["payment-corporate-error"] = "payment",
            ["payment-corporate-lookup"] = "payment",
            ["payment-corporate-spendable"] = "payment",
            ["payment-debt-change"] = "payment",
            ["payment-debt-confirm"] = "payment",
            ["payment-debt-create"] = "payment",
            ["payment-debt-limit"] = "payment",
            ["payment-debt-new-name"] = "payment",
            ["payment-debt-new-phone"] = "payment",
            ["payment-debt-override"] = "payment",
            ["payment-debt-search"] = "payment",
            ["payment-done"] = "payment",
            ["payment-done-change"] = "payment",
            ["payment-done-reprint"] = "payment",
            ["payment-failed"] = "payment",
            ["payment-fiscal-failed"] = "payment",
            ["payment-fiscal-fix"] = "payment",
            ["payment-fiscal-ok"] = "payment",
            ["payment-fiscal-skipped"] = "payment",
            ["payment-giftcard-amount"] = "payment",
            ["payment-giftcard-applied"] = "payment",
            ["payment-giftcard-apply"] = "payment",
            ["payment-giftcard-code"] = "payment",
            ["payment-giftcard-lookup"] = "payment",
            ["payment-method-corporate"] = "payment",
            ["payment-method-mixed"] = "payment",
            ["payment-mixed-card"] = "payment",
            ["payment-mixed-card-fill"] = "payment",
            ["payment-mixed-cash"] = "payment",
            ["payment-mixed-cash-fill"] = "payment",
            ["payment-mixed-status"] = "payment",
            ["payment-receipt-failed"] = "payment",
            ["payment-retry"] = "payment",
            ["payment-sending"] = "payment",
            ["payment-to-tables"] = "payment",
            ["pin-pad-badge-hint"] = "pin-pad",
            ["pin-pad-error"] = "pin-pad",
            ["pin-pad-sheet"] = "pin-pad",
            ["pin-pad-submit"] = "pin-pad",
            ["pin-pad-value"] = "pin-pad",
            ["pos-bind-barcode-add"] = "barcode-bind",
            ["pos-bind-barcode-back"] = "barcode-bind",
            ["pos-bind-barcode-close"] = "barcode-bind",
            ["pos-bind-barcode-confirm"] = "barcode-bind",
            ["pos-bind-barcode-done"] = "barcode-bind",
            ["pos-bind-barcode-error"] = "barcode-bind",
            ["pos-bind-barcode-item"] = "barcode-bind",
            ["pos-bind-barcode-modal"] = "barcode-bind",
            ["pos-bind-barcode-search"] = "barcode-bind",
            ["pos-bind-barcode-undo"] = "barcode-bind",
            ["pos-bind-barcode-undone"] = "barcode-bind",
            ["pos-bulk-close"] = "bulk-close",
            ["pos-bulk-close-mode"] = "bulk-close",
            ["pos-bulk-close-reason"] = "bulk-close",
            ["pos-bulk-close-submit"] = "bulk-close",
            ["pos-cash-rounding-line"] = "payment",
            ["pos-close-checklist"] = "cash-shift",
            ["pos-close-checklist-open-fiscal"] = "cash-shift",
            ["pos-close-count"] = "cash-shift",
            ["pos-close-count-clear"] = "cash-shift",
            ["pos-close-count-mode-grid"] = "cash-shift",
            ["pos-close-count-mode-manual"] = "cash-shift",
            ["pos-close-count-rest"] = "cash-shift",
            ["pos-close-count-total"] = "cash-shift",
            ["pos-close-discrepancy-reason"] = "cash-shift",
            ["pos-close-recount-required"] = "cash-shift",
            ["pos-debt-repay-amount"] = "debt-repay",
            ["pos-debt-repay-change"] = "debt-repay",
            ["pos-debt-repay-confirm"] = "debt-repay",
            ["pos-debt-repay-error"] = "debt-repay",
            ["pos-debt-repay-search"] = "debt-repay",
            ["pos-debt-repay-sheet"] = "debt-repay",
            ["pos-donation-configure"] = "payment",
            ["pos-donation-no-fund"] = "payment",
            ["pos-donation-none"] = "payment",
            ["pos-donation-roundup"] = "payment",
            ["pos-donation-toggle"] = "payment",
            ["pos-fiscal-error-cancel-confirm"] = "fiscal-error",
            ["pos-fiscal-error-cancel-retry"] = "fiscal-error",
            ["pos-fiscal-error-close"] = "fiscal-error",
            ["pos-fiscal-error-details"] = "fiscal-error",
            ["pos-fiscal-error-details-copy"] = "fiscal-error",
            ["pos-fiscal-error-dismiss"] = "fiscal-error",
            ["pos-fiscal-error-modal"] = "fiscal-error",
            ["pos-fiscal-error-open-shift-retry"] = "fiscal-error",
            ["pos-fiscal-error-retry"] = "fiscal-error",
            ["pos-fiscal-error-safe"] = "fiscal-error",
            ["pos-fiscal-error-steps"] = "fiscal-error",
            ["pos-fiscal-error-z-confirm"] = "fiscal-error",
            ["pos-fiscal-error-z-retry"] = "fiscal-error",
            ["pos-fiscal-error-zdone"] = "fiscal-error",
            ["pos-fiscal-error-zfailed"] = "fiscal-error",
            ["pos-fiscal-error-zreport"] = "fiscal-error",
            ["pos-fiscal-error-zunknown"] = "fiscal-error",
            ["pos-foreign-cash"] = "payment",
            ["pos-foreign-cash-change"] = "payment",
            ["pos-foreign-cash-configure"] = "payment",
            ["pos-foreign-cash-due"] = "payment",
            ["pos-foreign-cash-empty"] = "payment",
            ["pos-foreign-cash-exact"] = "payment",
            ["pos-foreign-cash-input"] = "payment",
            ["pos-foreign-cash-panel"] = "payment",
            ["pos-foreign-cash-quick"] = "payment",
            ["pos-foreign-cash-rate"] = "payment",
            ["pos-foreign-cash-short"] = "payment",
            ["pos-foreign-cash-stale"] = "payment",
            ["pos-gc-sale-amount"] = "gc-sale",
            ["pos-gc-sale-code"] = "gc-sale",
            ["pos-gc-sale-confirm"] = "gc-sale",
            ["pos-gc-sale-done"] = "gc-sale",
            ["pos-gc-sale-email"] = "gc-sale",
            ["pos-gc-sale-error"] = "gc-sale",
            ["pos-gc-sale-sheet"] = "gc-sale",
            ["pos-item-edit"] = "item-edit",
            ["pos-item-edit-error"] = "item-edit",
            ["pos-item-edit-name"] = "item-edit",
            ["pos-item-edit-override"] = "item-edit",
            ["pos-item-edit-price"] = "item-edit",
            ["pos-item-edit-reset"] = "item-edit",
            ["pos-item-edit-save"] = "item-edit",
            ["pos-menu-period"] = "menu-period",
            ["pos-menu-period-active"] = "menu-period",
            ["pos-menu-period-empty"] = "menu-period",
            ["pos-menu-period-error"] = "menu-period",
            ["pos-menu-period-revert"] = "menu-period",
            ["pos-open-count"] = "cash-shift",
            ["pos-open-count-clear"] = "cash-shift",
            ["pos-open-count-mode-grid"] = "cash-shift",
            ["pos-open-count-mode-manual"] = "cash-shift",
            ["pos-open-count-rest"] = "cash-shift",
            ["pos-open-count-total"] = "cash-shift",
            ["pos-paid-gift-receipt"] = "payment",
            ["pos-paid-order-ticket"] = "payment",
            ["pos-paid-receipt-delivery"] = "payment",
            ["pos-paid-receipt-qr"] = "payment",
            ["pos-paid-receipt-send"] = "payment",
            ["pos-payment-adjust-amount"] = "payment-adjust",
            ["pos-payment-adjust-apply"] = "payment-adjust",
            ["pos-payment-adjust-cancel"] = "payment-adjust",
            ["pos-payment-adjust-debts"] = "payment-adjust",
            ["pos-payment-adjust-from"] = "payment-adjust",
            ["pos-payment-adjust-history"] = "payment-adjust",
            ["pos-payment-adjust-modal"] = "payment-adjust",
            ["pos-payment-adjust-reason"] = "payment-adjust",
            ["pos-payment-adjust-reason-text"] = "payment-adjust",
            ["pos-payment-adjust-refusal"] = "payment-adjust",
            ["pos-payment-adjust-resume"] = "payment-adjust",
            ["pos-payment-adjust-resume-close"] = "payment-adjust",
            ["pos-payment-adjust-resume-modal"] = "payment-adjust",
            ["pos-payment-adjust-resume-text"] = "payment-adjust",
            ["pos-payment-adjust-ru-note"] = "payment-adjust",
            ["pos-payment-adjust-to"] = "payment-adjust",
            ["pos-pin-pad-manage"] = "pin-pad",
            ["pos-receipt-contact"] = "payment",
            ["pos-receipt-contact-customer"] = "payment",
            ["pos-receipt-contact-input"] = "payment",
            ["pos-receipt-paperless"] = "payment",
            ["pos-register-retired"] = "register-lock",
            ["pos-registers"] = "registers-control",
            ["pos-registers-lock"] = "registers-control",
            ["pos-remote-approval"] = "pin-pad",
            ["pos-remote-approval-again"] = "pin-pad",
            ["pos-remote-approval-apply-failed"] = "pin-pad",
            ["pos-remote-approval-apply-retry"] = "pin-pad",
            ["pos-remote-approval-ask"] = "pin-pad",
            ["pos-remote-approval-busy"] = "pin-pad",
            ["pos-remote-approval-cancel"] = "pin-pad",
            ["pos-remote-approval-close"] = "pin-pad",
            ["pos-remote-approval-final"] = "pin-pad",
            ["pos-remote-approval-note"] = "pin-pad",
            ["pos-remote-approval-waiting"] = "pin-pad",
            ["pos-remote-lock"] = "register-lock",
            ["pos-remote-lock-reason"] = "register-lock",
            ["pos-remote-lock-unlock"] = "register-lock",
            ["pos-report-cash-rounding"] = "cash-shift",
            ["pos-report-donation-fund"] = "cash-shift",
            ["pos-report-donations"] = "cash-shift",
            ["pos-report-donations-note"] = "cash-shift",
            ["pos-shift-change-empty"] = "shift-change",
            ["pos-shift-change-end"] = "shift-change",
            ["pos-shift-change-error"] = "shift-change",
            ["pos-shift-change-loading"] = "shift-change",
            ["pos-shift-change-reason"] = "shift-change",
            ["pos-shift-change-sheet"] = "shift-change",
            ["pos-shift-change-start"] = "shift-change",
            ["pos-shift-change-submit"] = "shift-change",
            ["pos-shift-change-who"] = "shift-change",
            ["pos-staff-credentials"] = "staff-credentials",
            ["pos-staff-credentials-auth"] = "staff-credentials",
            ["pos-staff-credentials-auth-input"] = "staff-credentials",
            ["pos-staff-credentials-badge"] = "staff-credentials",
            ["pos-staff-credentials-badge-clear"] = "staff-credentials",
            ["pos-staff-credentials-badge-save"] = "staff-credentials",
            ["pos-staff-credentials-close"] = "staff-credentials",
            ["pos-staff-credentials-employee"] = "staff-credentials",
            ["pos-staff-credentials-error"] = "staff-credentials",
            ["pos-staff-credentials-note"] = "staff-credentials",
            ["pos-staff-credentials-pin"] = "staff-credentials",
            ["pos-staff-credentials-pin-save"] = "staff-credentials",
            ["pos-tender-shortcuts"] = "payment",
            ["pos-tender-shortcuts-configure"] = "payment",
            ["pos-tender-shortcuts-empty"] = "payment",
            ["pos-tip-after-confirm"] = "tip-after",
            ["pos-tip-after-custom"] = "tip-after",
            ["pos-tip-after-sheet"] = "tip-after",
            ["pos-tips-amount"] = "tips-declare",
            ["pos-tips-badge"] = "tips-declare",
            ["pos-tips-clear"] = "tips-declare",
            ["pos-tips-error"] = "tips-declare",
            ["pos-tips-loading"] = "tips-declare",
            ["pos-tips-save"] = "tips-declare",
            ["pos-tips-sheet"] = "tips-declare",
            ["pos-tips-shift"] = "tips-declare",
            ["register-back-to-signin"] = "sign-in",
            ["register-code"] = "sign-in",
            ["register-confirm"] = "sign-in",
            ["register-email"] = "sign-in",
            ["register-password"] = "sign-in",
            ["register-qr"] = "sign-in",
            ["register-submit"] = "sign-in",
            ["register-terms"] = "sign-in",
            ["register-verify-submit"] = "sign-in",
            ["reset-back-to-signin"] = "sign-in",
            ["reset-code"] = "sign-in",
            ["reset-confirm"] = "sign-in",
            ["reset-email"] = "sign-in",
            ["reset-password"] = "sign-in",
            ["reset-submit"] = "sign-in",
            ["shift-auto-selected"] = "payment",
            ["shift-back-btn"] = "cash-shift",
            ["shift-blind-note"] = "cash-shift",
            ["shift-close-ask"] = "cash-shift",
            ["shift-close-ask-cancel"] = "cash-shift",
            ["shift-close-ask-confirm"] = "cash-shift",
            ["shift-close-btn"] = "cash-shift",
            ["shift-close-confirm-diff"] = "cash-shift",
            ["shift-close-confirm-diff-back"] = "cash-shift",
            ["shift-close-confirm-diff-ok"] = "cash-shift",
            ["shift-close-local"] = "cash-shift",
            ["shift-close-offline"] = "cash-shift",
            ["shift-close-retry"] = "cash-shift",
            ["shift-confirm-close-btn"] = "cash-shift",
            ["shift-confirm-move-btn"] = "cash-shift",
            ["shift-confirm-open-btn"] = "cash-shift",
            ["shift-copy-freshness"] = "cash-shift",
            ["shift-counted-cash-input"] = "cash-shift",
            ["shift-discrepancy"] = "cash-shift",
            ["shift-error"] = "cash-shift",
            ["shift-expected-cash"] = "cash-shift",
            ["shift-fiscal-ops-btn"] = "cash-shift",
            ["shift-history-btn"] = "cash-shift",
            ["shift-history-cashier"] = "cash-shift",
            ["shift-history-cashier-all"] = "cash-shift",
            ["shift-history-count"] = "cash-shift",
            ["shift-history-empty"] = "cash-shift",
            ["shift-history-period"] = "cash-shift",
            ["shift-history-reset"] = "cash-shift",
            ["shift-loading"] = "payment",
            ["shift-location"] = "cash-shift",
            ["shift-move-amount-input"] = "cash-shift",
            ["shift-move-btn"] = "cash-shift",
            ["shift-move-category"] = "cash-shift",
            ["shift-move-deposit-doc-input"] = "cash-shift",
            ["shift-move-kkt"] = "cash-shift",
            ["shift-move-kkt-status"] = "cash-shift",
            ["shift-move-print-slip"] = "cash-shift",
            ["shift-move-reason-input"] = "cash-shift",
            ["shift-move-supplier-doc-input"] = "cash-shift",
            ["shift-move-supplier-input"] = "cash-shift",
            ["shift-move-supplier-option"] = "cash-shift",
            ["shift-move-supplier-unlink"] = "cash-shift",
            ["shift-open-btn"] = "cash-shift",
            ["shift-open-cta"] = "payment",
            ["shift-opening-float-input"] = "cash-shift",
            ["shift-pending-sync"] = "cash-shift",
            ["shift-picker"] = "payment",
            ["shift-provisional"] = "cash-shift",
            ["shift-report-print-btn"] = "cash-shift",
            ["shift-report-summary"] = "cash-shift",
            ["shift-required-gate"] = "payment",
            ["shift-status-chip"] = "cash-shift",
            ["shift-warning-none"] = "payment",
            ["shift-x-report-btn"] = "cash-shift",
            ["shift-z-kkt"] = "cash-shift",
            ["sign-in-back"] = "sign-in",
            ["sign-in-brand-gear"] = "brand-picker",
            ["sign-in-create-account"] = "sign-in",
            ["sign-in-device-code"] = "sign-in",
            ["sign-in-email"] = "sign-in",
            ["sign-in-error"] = "sign-in",
            ["sign-in-forgot-password"] = "sign-in",
            ["sign-in-keyboard"] = "sign-in",
            ["sign-in-language"] = "language-picker",
            ["sign-in-notice"] = "sign-in",
            ["sign-in-password"] = "sign-in",
            ["sign-in-qr"] = "sign-in",
            ["sign-in-social-cancel"] = "sign-in",
            ["sign-in-submit"] = "sign-in",
            ["sign-in-title"] = "sign-in",
            ["sign-in-totp"] = "totp",
            ["sign-in-totp-back"] = "totp",
            ["sign-in-totp-code"] = "totp",
            ["sign-in-totp-submit"] = "totp",
        };

    /// <summary>
    /// Pattern-tag → screen-id facts (first match in order wins).
    /// </summary>
    public static readonly (Regex Rx, string S)[] DenyScreenPatterns =
    {
        (new Regex("^pos-payment-adjust-debt-resume-.*$", RegexOptions.CultureInvariant), "payment-adjust"),
        (new Regex("^pos-receipt-payment-adjusted-.*$", RegexOptions.CultureInvariant), "payment-adjust"),
        (new Regex("^pos-receipt-payment-adjust-.*$", RegexOptions.CultureInvariant), "payment-adjust"),
        (new Regex("^pos-payment-adjust-reason-.*$", RegexOptions.CultureInvariant), "payment-adjust"),
        (new Regex("^pos-close-checklist-bill-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^pos-payment-adjust-debt-.*$", RegexOptions.CultureInvariant), "payment-adjust"),
        (new Regex("^pos-payment-adjust-from-.*$", RegexOptions.CultureInvariant), "payment-adjust"),
        (new Regex("^pos-menu-period-choice-.*$", RegexOptions.CultureInvariant), "menu-period"),
        (new Regex("^pos-shift-change-shift-.*$", RegexOptions.CultureInvariant), "shift-change"),
        (new Regex("^pos-close-count-input-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^pos-close-count-minus-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^pos-payment-adjust-to-.*$", RegexOptions.CultureInvariant), "payment-adjust"),
        (new Regex("^shift-history-cashier-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^payment-cash-pad-key-.*$", RegexOptions.CultureInvariant), "payment"),
        (new Regex("^pos-close-count-plus-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^pos-debt-repay-guest-.*$", RegexOptions.CultureInvariant), "debt-repay"),
        (new Regex("^pos-open-count-input-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^pos-open-count-minus-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^pos-registers-retire-.*$", RegexOptions.CultureInvariant), "registers-control"),
        (new Regex("^pos-tip-after-method-.*$", RegexOptions.CultureInvariant), "tip-after"),
        (new Regex("^pos-tip-after-preset-.*$", RegexOptions.CultureInvariant), "tip-after"),
        (new Regex("^shift-history-period-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^pos-bulk-close-bill-.*$", RegexOptions.CultureInvariant), "bulk-close"),
        (new Regex("^pos-close-checklist-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^pos-close-count-row-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^pos-open-count-plus-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^payment-cash-quick-.*$", RegexOptions.CultureInvariant), "payment"),
        (new Regex("^payment-debt-guest-.*$", RegexOptions.CultureInvariant), "payment"),
        (new Regex("^pos-open-count-row-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^pos-registers-pick-.*$", RegexOptions.CultureInvariant), "registers-control"),
        (new Regex("^shift-history-row-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^login-code-brand-.*$", RegexOptions.CultureInvariant), "qr-sign-in"),
        (new Regex("^pos-foreign-cash-.*$", RegexOptions.CultureInvariant), "payment"),
        (new Regex("^language-option-.*$", RegexOptions.CultureInvariant), "language-picker"),
        (new Regex("^shift-location-.*$", RegexOptions.CultureInvariant), "cash-shift"),
        (new Regex("^brand-option-.*$", RegexOptions.CultureInvariant), "brand-picker"),
        (new Regex("^shift-option-.*$", RegexOptions.CultureInvariant), "payment"),
        (new Regex("^pos-tender-.*$", RegexOptions.CultureInvariant), "payment"),
        (new Regex("^pin-key-.*$", RegexOptions.CultureInvariant), "pin-pad"),
    };
}
