/*
 * Table checks for the receipt-sending rules: parsing typed text into a normalized email or E.164
 * phone, building a stable operation id, deciding which receipts may be sent, and masking a
 * contact for display.
 */
using DravaTra.Money;
using Garvora.Core.Support;

namespace DravaTra.Tests.Core;

public sealed class SupportRulesReceiptSendTests
{
    /// <summary>
    /// Emails are trimmed and lowercased, and a domain with no dot or a second @ is refused. For
    /// phones, the country hint is matched in any case and supplies the code; RU's leading 8 gives
    /// way to +7, and a leading 00 is read as an international prefix. Letters make the number
    /// invalid.
    /// </summary>
    [Theory]
    [InlineData(" Ann.Lee@Example.COM ", null, "ann.lee@example.com")]
    [InlineData("ann@example", null, null)]
    [InlineData("a@b@c.org", null, null)]
    [InlineData("8 (912) 345-67-89", "RU", "+79123456789")]
    [InlineData("912 345 67 89", "ru", "+79123456789")]
    [InlineData("599 12 34 56", "GE", "+995599123456")]
    [InlineData("+995 599 12 34 56", null, "+995599123456")]
    [InlineData("0049 30 1234567", "RU", "+49301234567")]
    [InlineData("5991234", null, null)]                 // no country, no "+": the code is unknown
    [InlineData("912-CALL-ME", "RU", null)]
    public void Contact_is_an_email_or_an_e164_phone(string text, string? country, string? value) =>
        Assert.Equal(value, ReceiptSendRules.Parse(text, country)?.Value);

    [Fact]
    public void Op_id_repeats_for_a_retry_changes_per_attempt_and_hides_the_contact()
    {
        // The last argument is the attempt number.
        var id = ReceiptSendRules.OpId("r1", ReceiptSendChannel.Email, "ann@example.com", 0);
        // The contact's case doesn't change the id, so a retry of the same attempt reuses it.
        Assert.Equal(id, ReceiptSendRules.OpId("r1", ReceiptSendChannel.Email, "ANN@example.com", 0));
        Assert.NotEqual(id, ReceiptSendRules.OpId("r1", ReceiptSendChannel.Email, "ann@example.com", 1));
        // The contact text itself doesn't appear in the id.
        Assert.DoesNotContain("ann", id);
    }

    [Fact]
    public void Only_a_recorded_valid_sale_or_refund_is_sendable_and_ru_paperless_leaves_it_to_the_ofd()
    {
        // A refund passes, while a pending, voided or cancel receipt is refused.
        Assert.True(ReceiptSendRules.Sendable(new Receipt { Id = "r1", Type = "refund" }));
        Assert.False(ReceiptSendRules.Sendable(new Receipt { Id = "r1", Pending = true }));
        Assert.False(ReceiptSendRules.Sendable(new Receipt { Id = "r1", Void = "2024-05-01T10:00:00Z" }));
        Assert.False(ReceiptSendRules.Sendable(new Receipt { Id = "r1", Type = "cancel" }));
        // With the same three flags, RU returns false and GE returns true.
        Assert.False(ReceiptSendRules.OfferedSend(true, true, false, "RU"));
        Assert.True(ReceiptSendRules.OfferedSend(true, true, false, "GE"));
        // An email keeps the first character of its local part. A phone keeps its first three and
        // last two characters. The rest becomes stars.
        Assert.Equal("a**@example.com", ReceiptSendRules.Mask(new(ReceiptContactKind.Email, "ann@example.com")));
        Assert.Equal("+79*******89", ReceiptSendRules.Mask(new(ReceiptContactKind.Phone, "+79123456789")));
    }
}
