/*
 * Shows a modal dialog that sends a receipt to a customer's e-mail or phone, and can fetch a link
 * for the receipt and show it as a QR code. ShowAsync opens the dialog first, then awaits resolve
 * with the session lifetime token and re-renders when the receipt arrives. All state lives in
 * locals that the nested functions capture. Render rebuilds the header, status banners and QR area
 * from that state. Send and ShowQr set busy, call the client, clear busy, and re-render only while
 * the dialog is still open; keystrokes and Enter in either box lead back to Render and Send.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Garvora.Core.Config;
using Garvora.Core.Support;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Money;
using Garvora.Print.Render;
using Garvora.UI.Controls;
using Garvora.UI.Input;

namespace DravaTra.App.Screens;

/// <summary>
/// DravaTra.App.Screens.ReceiptSendDialog
/// Отправка чека по e-mail / SMS и QR-ссылка на чек.
/// </summary>
internal static class ReceiptSendDialog
{
    /// <summary>Подмена MoneyPost, через который отправляется чек.</summary>
    internal static Func<PosSession, MoneyPost>? PostOverride { get; set; }

    /// <summary>Показать диалог. <paramref name="qr"/> = сразу запросить QR-ссылку.</summary>
    public static async Task ShowAsync(FrameworkElement anchor, PosSession session,
        string locationId, Func<CancellationToken, Task<Receipt?>> resolve, bool qr = false)
    {
        var t = ReceiptSendTexts.ForLocale(session.Locale);
        // The SMS row appears only when the rules allow it for the Ru circuit check, and the same
        // flag is passed to every SendAsync call.
        bool sms = ReceiptSendRules.SmsAvailable(session.Auth.Sessions.CurrentCircuit == BrandCircuit.Ru);
        // The country comes from the location given by id, falling back to the session's current
        // location; it drives phone parsing and the Ru note.
        string? country = session.Location(locationId)?.Country ?? session.CurrentLocation?.Country;
        bool ru = ReceiptSendRules.IsRu(country);
        // When PostOverride is set, it replaces the session's MoneyPost for every send made from
        // this dialog.
        var client = new ReceiptSendClient(PostOverride?.Invoke(session) ?? session.Money);
        Receipt? receipt = null;
        bool loading = true;
        // busy holds the channel's wire name during a send, or "link" during a QR fetch; any
        // non-null value disables every action button.
        string? busy = null;
        ReceiptSendError? error = null;
        string? done = null;
        string? link = null;
        // Counts successful sends per channel and contact, with ordinal keys; the count feeds
        // OpId, so a repeat send to the same address gets a new operation id.
        var attempts = new Dictionary<string, int>(StringComparer.Ordinal);
        bool open = true;
        TextBox email = Ux.Input(Ux.Id("pos-receipt-send-email"), t.EmailLabel, "", false, false, 0, null);
        TextBox phone = Ux.Input(Ux.Id("pos-receipt-send-phone-number"), t.PhoneLabel, "", false, false, 0, null);
        Button sendEmail = null!;
        Button sendSms = null!;
        var head = new StackPanel();
        var status = new StackPanel();
        var qrHost = new StackPanel();
        sendEmail = Ux.Button(t.SendEmail, Ux.Id("pos-receipt-send-email-go"), () => _ = Send(ReceiptSendChannel.Email), ButtonKind.Normal, true);
        sendSms = Ux.Button(t.SendSms, Ux.Id("pos-receipt-send-sms-go"), () => _ = Send(ReceiptSendChannel.Sms), ButtonKind.Normal, true);

        var body = new StackPanel { MaxWidth = 480 };
        body.Children.Add(head);
        body.Children.Add(Ux.Labeled(t.EmailLabel, Ux.Row(new UIElement[] { Grow(email), Gap(sendEmail) })));
        if (sms)
            body.Children.Add(Ux.Labeled(t.PhoneLabel, Ux.Row(new UIElement[] { Grow(phone), Gap(sendSms) })));
        else
            body.Children.Add(Ux.Caption(t.SmsUnavailable));
        if (ru)
            body.Children.Add(Pad(Ux.Caption(t.RuCopyNote)));
        body.Children.Add(status);
        TextBlock qrTitle = Ux.Section(t.QrTitle);
        qrTitle.Margin = new Thickness(0, 12, 0, 0);
        body.Children.Add(qrTitle);
        body.Children.Add(Ux.Caption(t.QrHint));
        body.Children.Add(qrHost);

        Wire(email, ReceiptSendChannel.Email);
        Wire(phone, ReceiptSendChannel.Sms);
        // The first render happens before the receipt is loaded, so it shows the loading caption
        // and both send buttons are disabled.
        Render();

        var dialog = new GarvoraDialog
        {
            Title = "✉\uFE0F " + t.Title,
            Content = body,
            PrimaryText = t.Close,
            ShowSecondary = false,
            PrimaryTestId = Ux.Id("pos-receipt-send-close"),
        }.TestId("pos-receipt-send-modal");
        // The dialog task is not awaited yet, so the receipt is resolved while the dialog is
        // already visible.
        Task<bool> shown = GarvoraDialogs.ShowAsync(anchor, dialog);

        // Cancellation escapes ShowAsync. Any other failure is logged and leaves receipt null, so
        // Render then shows the not-found caption.
        try { receipt = await resolve(session.Life); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            session.Log.Warn("receipt-send", "чек к отправке: реестр", ex);
        }
        loading = false;
        if (open) Render();
        // With qr set, the link is requested automatically, but only once a sendable receipt has
        // loaded and the dialog is still open.
        if (qr && open && Sendable()) _ = ShowQr();

        await shown;
        // After the dialog closes, open stays false, so a late send or link completion does not
        // re-render.
        open = false;

        ReceiptContact? EmailContact()
        {
            // Parsed without a country. Input that parses as a phone is rejected here, so the
            // e-mail button stays disabled.
            var contact = ReceiptSendRules.Parse(email.Text, null);
            return contact == null || contact.Kind != ReceiptContactKind.Email ? null : contact;
        }

        ReceiptContact? PhoneContact()
        {
            // Parsed with the location's country, so local phone formats can be recognised.
            var contact = ReceiptSendRules.Parse(phone.Text, country);
            return contact == null || contact.Kind != ReceiptContactKind.Phone ? null : contact;
        }

        bool Sendable() => ReceiptSendRules.Sendable(receipt);

        void Render()
        {
            head.Children.Clear();
            if (receipt is { } r)
            {
                // Numbers that are zero or negative show a dash: 0 becomes "—", and 42 becomes
                // "42".
                string num = r.Number <= 0 ? "—" : r.Number.ToString(CultureInfo.InvariantCulture);
                // The receipt's own currency wins; if it has none, the currency of the dialog's
                // location is used.
                head.Children.Add(Ux.Text(
                    $"{ReceiptSendTexts.Fill(t.ReceiptLine, "num", num)} · {Ux.Price(r.Total, r.Currency ?? session.CurrencyOf(locationId))} · {Ux.IsoDateTime(r.IssuedAt)}",
                    "Garvora.Text.Body", null, true, true));
                if (!Sendable())
                    head.Children.Add(Ux.Banner(t.PendingReceipt, BannerTone.Warning, null));
            }
            else
            {
                head.Children.Add(Ux.Caption(loading ? t.Loading : t.ErrorReceiptNotFound));
            }

            // Each button is enabled only for a sendable receipt, with nothing in flight, and with
            // text that parses as the right contact kind; this is checked again on every
            // keystroke.
            sendEmail.IsEnabled = Sendable() && busy == null && EmailContact() != null;
            sendSms.IsEnabled = Sendable() && busy == null && PhoneContact() != null;

            status.Children.Clear();
            // Both banners can show at once, because done is kept from an earlier success while
            // error comes from a later failure.
            if (done != null)
                status.Children.Add(Pad(Ux.Banner("✉\uFE0F " + done, BannerTone.Success, "pos-receipt-send-done")));
            if (error is { } err)
                status.Children.Add(Pad(Ux.Banner("⚠ " + t.Error(err), BannerTone.Error, "pos-receipt-send-error")));

            qrHost.Children.Clear();
            // Once a link exists, from ShowQr or from a send result, the QR image and copy button
            // replace the show button; the return skips creating it.
            if (link is { } url)
            {
                FrameworkElement image = QrImage(url, 220);
                image.HorizontalAlignment = HorizontalAlignment.Left;
                image.Margin = new Thickness(0, 8, 0, 0);
                qrHost.Children.Add(image);
                Button copy = Ux.Button(t.CopyLink, Ux.Id("pos-receipt-send-copy-link"), () =>
                {
                    try
                    {
                        // A clipboard failure is only logged; the user sees no flash.
                        Clipboard.SetText(url);
                        session.ShowFlash(t.LinkCopied);
                    }
                    catch (Exception ex)
                    {
                        session.Log.Warn("receipt-send", "ссылка в буфер", ex);
                    }
                }, ButtonKind.Normal, true);
                copy.HorizontalAlignment = HorizontalAlignment.Left;
                copy.Margin = new Thickness(0, 8, 0, 0);
                qrHost.Children.Add(copy);
                return;
            }

            // The label switches to Loading during a link fetch; the button is disabled while any
            // request is in flight.
            Button show = Ux.Button(busy == "link" ? t.Loading : t.QrShow, Ux.Id("pos-receipt-send-qr-show"),
                () => _ = ShowQr(), ButtonKind.Normal, Sendable() && busy == null);
            show.HorizontalAlignment = HorizontalAlignment.Left;
            show.Margin = new Thickness(0, 8, 0, 0);
            qrHost.Children.Add(show);
        }

        async Task Send(ReceiptSendChannel channel)
        {
            // These guards repeat the button checks because Enter in a text box calls Send
            // directly, even while the button is disabled.
            if (receipt is not { } r || !Sendable() || busy != null) return;
            ReceiptContact? contact = channel == ReceiptSendChannel.Email ? EmailContact() : PhoneContact();
            if (contact == null) return;

            string key = $"{channel}|{contact.Value}";
            int attempt = attempts.GetValueOrDefault(key);
            busy = ReceiptSendRules.Wire(channel);
            error = null;
            Render();
            try
            {
                ReceiptSendResult result = await client.SendAsync(r.LocationId, r.Id, channel, contact.Value, session.Locale,
                    ReceiptSendRules.OpId(r.Id, channel, contact.Value, attempt), sms, session.Life);
                // The count grows only on success, so a retry after a failure reuses the same
                // OpId.
                attempts[key] = attempt + 1;
                string to = result.ToMasked ?? ReceiptSendRules.Mask(contact);
                // Fills the to, n and max placeholders in turn; n is the server's sent count and
                // max is the channel limit.
                done = ReceiptSendTexts.Fill(
                    ReceiptSendTexts.Fill(
                        ReceiptSendTexts.Fill(t.SentTo, "to", to),
                        "n", result.Sent.ToString(CultureInfo.InvariantCulture)),
                    "max", ReceiptSendRules.SendMax(channel).ToString(CultureInfo.InvariantCulture));
                // A result without a link keeps any link already shown.
                if (result.Link is { } sentLink) link = sentLink;
                session.ShowFlash(ReceiptSendTexts.Fill(t.DeliveredCopy, "to", to));
            }
            catch (ReceiptSendFailure failure)
            {
                error = failure.Reason;
            }
            catch (OperationCanceledException)
            {
                // On cancellation, finally still clears busy, but the return skips the re-render.
                return;
            }
            finally
            {
                busy = null;
            }
            if (open) Render();
        }

        async Task ShowQr()
        {
            if (receipt is not { } r || !Sendable() || busy != null) return;
            busy = "link";
            error = null;
            Render();
            try
            {
                // The Link channel passes no contact and no operation id; only the returned link
                // is used.
                link = (await client.SendAsync(r.LocationId, r.Id, ReceiptSendChannel.Link, null, session.Locale, null, true, session.Life)).Link;
                // A reply without a link is shown as a LinkUnavailable error.
                if (link == null) error = ReceiptSendError.LinkUnavailable;
            }
            catch (ReceiptSendFailure failure)
            {
                error = failure.Reason;
            }
            catch (OperationCanceledException)
            {
                return;
            }
            finally
            {
                busy = null;
            }
            if (open) Render();
        }

        void Wire(TextBox box, ReceiptSendChannel channel)
        {
            // Every text change rebuilds the whole dialog, so button enablement follows the input.
            box.TextChanged += (_, _) => Render();
            box.PreviewKeyDown += (_, e) =>
            {
                if (e.Key != Key.Enter) return;
                // Enter is marked handled so it is not processed further, and it triggers the send
                // for that box's channel.
                e.Handled = true;
                _ = Send(channel);
            };
        }
    }

    private static T Grow<T>(T box) where T : FrameworkElement
    {
        // A minimum width of 260 keeps the input usable beside its button.
        box.MinWidth = 260;
        return box;
    }

    private static T Gap<T>(T e) where T : FrameworkElement
    {
        // A left gap of 8, with bottom alignment, lines the button up with the input's lower edge.
        e.Margin = new Thickness(8, 0, 0, 0);
        e.VerticalAlignment = VerticalAlignment.Bottom;
        return e;
    }

    private static T Pad<T>(T e) where T : UIElement
    {
        // Only a FrameworkElement gets the top margin; any other UIElement is returned unchanged.
        if (e is FrameworkElement fe)
            fe.Margin = new Thickness(0, 8, 0, 0);
        return e;
    }

    private static FrameworkElement QrImage(string text, double size)
    {
        // If the text cannot be encoded, an empty square of the same size keeps the layout stable.
        QrMatrix? matrix = Barcodes.Qr(text, null);
        if (matrix == null)
            return new Border { Width = size, Height = size };

        // Adds a quiet zone of two modules on each side: a 21-module matrix gives a 25-unit
        // canvas, with each module drawn at x+2, y+2.
        int side = matrix.Size + 4;
        var modules = new GeometryGroup { FillRule = FillRule.Nonzero };
        for (int y = 0; y < matrix.Size; y++)
            for (int x = 0; x < matrix.Size; x++)
                if (matrix[x, y])
                    modules.Children.Add(new RectangleGeometry(new Rect(x + 2, y + 2, 1, 1)));
        // Freezing makes the geometry read-only once every module has been added.
        modules.Freeze();

        var canvas = new Canvas { Width = side, Height = side, Background = Brushes.White };
        canvas.Children.Add(new System.Windows.Shapes.Path { Data = modules, Fill = Brushes.Black });
        // Aliased edges keep the scaled modules crisp, without blurred seams between neighbours.
        RenderOptions.SetEdgeMode(canvas, EdgeMode.Aliased);

        var frame = new Border
        {
            Background = Brushes.White,
            Padding = new Thickness(8),
            CornerRadius = new CornerRadius(8),
            Child = new Viewbox { Width = size, Height = size, Child = canvas, Stretch = Stretch.Uniform },
        };
        // Wraps the frame with the test id and the "QR" label.
        return Ux.Group("pos-receipt-send-qr-img", frame, "QR");
    }
}
