/*
 * Feeds raw register answers to PosFiscalGuide and checks the failure code, the localized title
 * and the action flags it returns. Also checks its Panel, Label and Fill text helpers and how they
 * fall back when a language or key is missing.
 */
using DravaTra.App.Session;

namespace DravaTra.Tests.Fiscal;

/// <summary>The fiscal failure guide: which failure a register's answer names and what the cashier is offered.</summary>
public sealed class FiscalGuideTests
{
    [Fact]
    public void A_day_left_open_past_a_day_offers_z_then_retry_in_the_cashiers_language()
    {
        // The "FAIL: " prefix is not part of Raw, as the last assertion shows. The rest of the
        // answer is kept as given.
        var g = PosFiscalGuide.Guide("FAIL: Ошибка: код 82, overflow 24h", "ru-RU");

        Assert.Equal("blocked_24h_ack", g.Code);
        Assert.Equal("Нужен Z-отчёт: прошло больше суток", g.Title);
        Assert.True(g.OfferZThenRetry && g.ZNeedsAckAtRegister && !g.AtRegister);
        Assert.NotEmpty(g.Steps);
        Assert.Equal("Ошибка: код 82, overflow 24h", g.Raw);
    }

    [Fact]
    public void An_answer_no_rule_knows_is_unknown_and_a_missing_language_reads_english()
    {
        // No rule matches, so the code is "unknown". The "de" language has no texts, so the title
        // falls back to English. Retry is offered but a Z report is not.
        var g = PosFiscalGuide.Guide("printer said 0x7F", "de");

        Assert.Equal("unknown", g.Code);
        Assert.Equal("Receipt was not printed", g.Title);
        Assert.True(g.OfferRetry);
        Assert.False(g.OfferZReport);
    }

    [Fact]
    public void An_open_receipt_offers_cancel_then_retry()
    {
        Assert.True(PosFiscalGuide.Guide("receipt is open", "en").OfferCancelThenRetry);
        Assert.False(PosFiscalGuide.Guide("no paper", "en").OfferCancelThenRetry);
    }

    [Fact]
    public void A_z_report_without_an_answer_has_an_unknown_outcome()
    {
        // A timeout text means the Z report's outcome is unknown. A register code or a null answer
        // does not.
        Assert.True(PosFiscalGuide.IsZOutcomeUnknown("Timed out after 30 s"));
        Assert.False(PosFiscalGuide.IsZOutcomeUnknown("код 81"));
        Assert.False(PosFiscalGuide.IsZOutcomeUnknown(null));
    }

    [Fact]
    public void Panel_texts_fill_their_placeholders_and_fall_back_to_english_then_the_key()
    {
        // Turkish has no panel text, so the English one is used and its "n" placeholder is filled
        // with 7. A key with no text anywhere comes back unchanged.
        Assert.Equal("X report No. 7 printed", PosFiscalGuide.Fill(PosFiscalGuide.Panel("xDoneNumber", "tr"), ("n", 7)));
        Assert.Equal("noSuchKey", PosFiscalGuide.Label("noSuchKey", "en"));
    }
}
