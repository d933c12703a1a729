using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Money;
using DravaTra.Money.NetworkReturn;
using DravaTra.OrderLifecycle;
using DravaTra.Taking;
using Garvora.Core.Models;
using Garvora.Device;
using Garvora.Orders.Bill;
using Garvora.UI.Controls;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    // ── sticky sizes ──

    /// <summary>The sizes armed for every next item (empty: none).</summary>
    public StateCell<IReadOnlyList<PosStickyChoice>> Sticky { get; } = new([]);

    /// <summary>The sizes armed last, offered again by the main button.</summary>
    public StateCell<IReadOnlyList<PosStickyChoice>> StickyLast { get; } = new([]);

    /// <summary>The sizes the menu sells (the names of its items' size variants), most used first.</summary>
    public IReadOnlyList<PosStickyChoice> StickyChoices() =>
        [.. Taking.Value.Categories.SelectMany(c => c.Items).DistinctBy(i => i.Id)
            .SelectMany(i => i.VariantGroups.Take(1).SelectMany(g => g.Variants.Select(v => v.Name.Trim())))
            .Where(n => n.Length is > 0 and <= PosStickyVariant.MaxLength)
            .GroupBy(n => n, StringComparer.CurrentCultureIgnoreCase)
            .OrderByDescending(g => g.Count()).ThenBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase)
            .Select(g => new PosStickyChoice(g.Key))];

    /// <summary>Arms sizes for every next item; they are remembered as the last ones.</summary>
    public void ArmSticky(IReadOnlyList<PosStickyChoice> choices)
    {
        Sticky.Value = [.. choices];
        if (choices.Count > 0) StickyLast.Value = [.. choices];
    }

    public void ClearSticky() => Sticky.Value = [];

    /// <summary>The main button: disarms what is armed, else arms the last sizes, else asks for others.</summary>
    public PosChoicePresetAction StickyPrimaryTap()
    {
        if (Sticky.Value.Count > 0) { ClearSticky(); return PosChoicePresetAction.DISARM_QTY; }
        if (StickyLast.Value.Count > 0) { Sticky.Value = StickyLast.Value; return PosChoicePresetAction.ARM_QTY; }
        return PosChoicePresetAction.OPEN_OTHER;
    }

    /// <summary>The variants the armed sizes pick for an item (groups the cashier did not choose), added to the chosen ones.</summary>
    private IReadOnlyDictionary<string, string> WithSticky(Garvora.Orders.Hall.CdnMenuItem item, IReadOnlyDictionary<string, string> variants)
    {
        var armed = Sticky.Value;
        if (armed.Count == 0) return variants;
        Dictionary<string, string>? picked = null;
        foreach (var g in item.VariantGroups.Where(g => !variants.ContainsKey(g.Id)))
            if (g.Variants.FirstOrDefault(v => armed.Any(a => string.Equals(a.Key, v.Name.Trim(), StringComparison.CurrentCultureIgnoreCase))) is { } v)
                (picked ??= new Dictionary<string, string>(variants))[g.Id] = v.Id;
        return picked ?? variants;
    }

    /// <summary>
    /// The armed sizes as an options sheet's preset, so the sheet's default picks do not override them (the default
    /// modifiers stay); null when none fits the item.
    /// </summary>
    private PosItemOptionsPreset? StickyPreset(Garvora.Orders.Hall.CdnMenuItem item) =>
        WithSticky(item, new Dictionary<string, string>()) is { Count: > 0 } picked
            ? new PosItemOptionsPreset(picked, [], Garvora.Core.Orders.OptionAvailability.DefaultModifiers(item.Modifiers, DateTimeOffset.UtcNow)
                .ToDictionary(d => d.Group, d => d.Options), 1)
            : null;

    // ── another waiter's bill (shared terminal) ──

    private readonly ConcurrentDictionary<string, bool> _foreignApproved = new(StringComparer.Ordinal);

    /// <summary>Who approaches the bill now (null for a manager) and whether they may approve; set by the screen.</summary>
    public Func<(string? Approach, bool CanApprove)>? ForeignContext { get; set; }

    /// <summary>Tells the cashier the bill is another waiter's (with the waiter's name); set by the screen.</summary>
    public Action<string?>? ForeignRefusedFlash { get; set; }

    /// <summary>Whether the ticket's bill is another waiter's on a shared terminal, and whether their table is locked.</summary>
    public PosForeignVerdict ForeignVerdict
    {
        get
        {
            var t = Taking.Value;
            if (t.TargetOrder is not { } order || !t.View.MenuExtras.SharedTerminal.On) return PosForeignVerdict.None;
            if (ForeignContext?.Invoke().Approach is not { } me || Field(order, "waiterSub") is not { Length: > 0 } waiter || waiter == me)
                return PosForeignVerdict.None;
            return Field(order, "tableLocked") == "true" ? PosForeignVerdict.Locked : PosForeignVerdict.Foreign;
        }
    }

    /// <summary>What the person may do with the bill: everything, after a PIN, or only look (a locked table).</summary>
    public PosForeignAccess ForeignAccess => ForeignVerdict switch
    {
        PosForeignVerdict.None => PosForeignAccess.Full,
        _ when _foreignApproved.ContainsKey(ForeignKey) || ForeignContext?.Invoke().CanApprove == true => PosForeignAccess.Full,
        PosForeignVerdict.Locked => PosForeignAccess.ViewOnly,
        _ => PosForeignAccess.Ask,
    };

    /// <summary>The approval's key: this bill for this person; empty when nothing needs approving.</summary>
    public string ForeignKey => ForeignVerdict == PosForeignVerdict.None || Taking.Value.TargetOrder is not { } o ? ""
        : o.OrderId + ":" + ForeignContext?.Invoke().Approach;

    /// <summary>The PIN answer for <paramref name="key"/>: approved, the bill opens fully (and the risk journal has it); refused, the cashier is told.</summary>
    public void ForeignAnswered(string key, ReceiptApproval? approval, string? operatorName)
    {
        var order = Taking.Value.TargetOrder;
        if (approval is null || key.Length == 0)
        {
            ForeignRefusedFlash?.Invoke(order is null ? null : Field(order, "waiterName"));
            return;
        }
        _foreignApproved[key] = true;
        if (order is not null)
            RecordRisk("foreign_table", order.LocationId, 0, (operatorName ?? Actor().Name ?? "") + " → " + (Field(order, "waiterName") ?? "—"),
                order.OrderId, order.OrderNumber.ToString(System.Globalization.CultureInfo.InvariantCulture), approval: approval);
    }

    /// <summary>Whether the payment must stop because the bill is another waiter's and not opened to this person (the cashier is told).</summary>
    public bool ForeignBlocked()
    {
        if (ForeignAccess == PosForeignAccess.Full) return false;
        ForeignRefusedFlash?.Invoke(Taking.Value.TargetOrder is { } o ? Field(o, "waiterName") : null);
        return true;
    }

    private static string? Field(OrderSummary o, string name) =>
        o.UnknownFields?.TryGetValue(name, out var v) == true
            ? v.ValueKind == System.Text.Json.JsonValueKind.String ? v.GetString() : v.ValueKind is System.Text.Json.JsonValueKind.True ? "true" : v.ToString()
            : null;

    // ── the guest's language ──

    /// <summary>The language each bill's guest paper is printed in besides the location's.</summary>
    public GuestLangChoice GuestLang { get; } = new();

    /// <summary>The guest language picked for the order; null when none.</summary>
    public string? GuestLangFor(string? orderId) => GuestLang.Of(orderId) is { Length: > 0 } l ? l : null;

    /// <summary>The location's own paper language (the cashier's when it has none).</summary>
    public string GuestLangPrimary(LocationInfo? location) => ReceiptLang.GuestPrimary(location) ?? _locale;

    /// <summary>The guest languages the location offers (its <c>guestLanguages</c>), without its own.</summary>
    public IReadOnlyList<string> GuestLangOptions(LocationInfo? location)
    {
        if (location is null || ViewFor(location.Id)?.AppearanceJson is not { } json) return [];
        var primary = GuestLangPrimary(location);
        return JsonNode.Parse(json)?["guestLanguages"] is JsonArray a
            ? [.. ViewJson.Strings(a).Select(l => l.Trim().ToLowerInvariant()).Where(l => l.Length > 0 && l != primary.ToLowerInvariant()).Distinct()]
            : [];
    }

    // ── the customer panel ──

    private readonly ConcurrentDictionary<string, PosTicketCustomer> _lastCustomer = new(StringComparer.Ordinal);
    private IReadOnlyList<DirectoryGuest> _directory = [];
    private IReadOnlyList<DebtBalance> _debtors = [];

    /// <summary>The customer panel: open, its tab, the attached guest's card, and how its sources stand.</summary>
    public StateCell<PosCustomerUi> CustomerUi { get; } = new(new PosCustomerUi(false, "find", PosCustomerCard.Pending, false, false));

    /// <summary>Opens the panel (on the guest's card when the ticket has one) and loads the directory, the tabs and the card.</summary>
    public void OpenCustomer()
    {
        var hasGuest = Taking.Value.Customer is not null;
        CustomerUi.Value = new PosCustomerUi(true, hasGuest ? "card" : "find", PosCustomerCard.Pending, _services.Guests is null, true);
        _ = LoadCustomerSourcesAsync();
        if (Taking.Value.Customer is { } c) _ = LoadCustomerCardAsync(c);
    }

    public void CloseCustomer() => CustomerUi.Update(u => u with { Open = false });

    /// <summary>Shows the panel's <c>find</c> or <c>card</c> tab.</summary>
    public void SetCustomerTab(string tab) => CustomerUi.Update(u => u with { Tab = tab == "card" ? "card" : "find" });

    /// <summary>The guests the search finds by phone digits or name among the directory and the tabs (at most 20).</summary>
    public IReadOnlyList<PosCustomerCandidate> CustomerCandidates(string query) =>
        query.Trim().Length == 0 ? []
        : [.. Debts.DirectoryMatches(_directory, _debtors, query.Trim(), 20)
            .Select(b => new PosCustomerCandidate(b.Phone, b.Name ?? "", null, b.Balance > 0 ? b.Balance : null, ""))];

    /// <summary>The guest this operator attached last (to attach again with one tap); null when none.</summary>
    public PosTicketCustomer? LastCustomer(string? operatorSub) => _lastCustomer.GetValueOrDefault(operatorSub ?? Actor().Sub);

    /// <summary>Takes the guest off the ticket (on an order that exists, the server first). Returns the failure text, null when done.</summary>
    public async Task<string?> DetachCustomerAsync(CancellationToken ct)
    {
        if (Taking.Value.TargetOrder is { } order)
        {
            if (!Online) return Words.Offline(_locale);
            try
            {
                await CallAsync("orders/customer", new JsonObject { ["orderId"] = order.OrderId, ["phone"] = null, ["operatorSub"] = Actor().Sub }, ct)
                    .ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                Report(e, "detach customer");
                return Words.SendFailed(_locale, e.Message);
            }
        }
        Update(t => t with { Customer = null });
        CustomerUi.Update(u => u with { Tab = "find", Card = PosCustomerCard.Pending });
        return null;
    }

    /// <summary>Remembers the guest an operator attached (see <see cref="LastCustomer"/>) and loads their card when the panel is open.</summary>
    private void NoteAttached(PosTicketCustomer customer, string? operatorSub)
    {
        _lastCustomer[operatorSub ?? Actor().Sub] = customer;
        if (CustomerUi.Value.Open) _ = LoadCustomerCardAsync(customer);
    }

    private async Task LoadCustomerSourcesAsync()
    {
        try
        {
            if (_services.Guests is { } guests) _directory = await guests.LoadAsync(_life.Token).ConfigureAwait(false);
            if (Online && (Taking.Value.Location?.Id ?? _services.HomeLocationId?.Invoke()) is { } loc)
                _debtors = Debts.Balances(await LoadDebtLedgerAsync(loc, _life.Token).ConfigureAwait(false));
        }
        catch (Exception e) when (e is not OperationCanceledException) { Report(e, "customer sources"); }
        CustomerUi.Update(u => u with { LoadingSources = false, DirectoryOff = _services.Guests is null });
    }

    private async Task LoadCustomerCardAsync(PosTicketCustomer customer)
    {
        CustomerUi.Update(u => u with { Card = PosCustomerCard.Pending });
        PosCustomerCard card;
        try
        {
            var reply = await CallAsync("crm/guests/card", new JsonObject
            {
                ["phone"] = customer.Digits, ["locationId"] = Taking.Value.Location?.Id,
            }, _life.Token).ConfigureAwait(false);
            var h = reply["history"] as JsonObject;
            card = new PosCustomerCard(false,
                h is null ? null : new PosCustomerHistory(Str(h["name"]), ViewJson.Int(h["visits"]) ?? 0, Num(h["spent"]) ?? 0, Str(h["lastAt"])),
                Num(reply["debt"]),
                [.. (reply["memberships"] as JsonArray ?? []).OfType<JsonObject>().Select(m => new PosMembership(Str(m["planName"]) ?? "",
                    ViewJson.Int(m["visitsRemaining"]), (long?)Num(m["balanceMinor"]), Str(m["currency"])))]);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Report(e, "customer card");
            card = new PosCustomerCard(false, null, _debtors.FirstOrDefault(d => Debts.NormalizePhone(d.Phone) == customer.Digits)?.Balance, []);
        }
        if (Taking.Value.Customer?.Digits == customer.Digits) CustomerUi.Update(u => u with { Card = card });
    }
}

/// <summary>The guest language picked per bill (an empty choice: the location's language only); a new ticket's choice has no bill id.</summary>
public sealed class GuestLangChoice
{
    private readonly ConcurrentDictionary<string, string> _byOrder = new(StringComparer.Ordinal);

    /// <summary>The choice for the bill; empty when none.</summary>
    public string Of(string? orderId) => _byOrder.GetValueOrDefault(orderId ?? "") ?? "";

    /// <summary>The choice for the bill when the location still offers it; empty otherwise.</summary>
    public string Picked(string? orderId, IReadOnlyList<string> offered) => Of(orderId) is { Length: > 0 } l && offered.Contains(l) ? l : "";

    /// <summary>Sets the bill's choice (empty clears it).</summary>
    public void Set(string? orderId, string value)
    {
        if (string.IsNullOrWhiteSpace(value)) _byOrder.TryRemove(orderId ?? "", out _);
        else _byOrder[orderId ?? ""] = value.Trim().ToLowerInvariant();
    }

    /// <summary>The cashier picked a language on the customer screen: the same as <see cref="Set"/>.</summary>
    public void Pick(string? orderId, string value) => Set(orderId, value);

    /// <summary>Moves a new ticket's choice onto the bill it became.</summary>
    public void Adopt(string orderId)
    {
        if (_byOrder.TryRemove("", out var l)) _byOrder[orderId] = l;
    }
}
