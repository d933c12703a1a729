/*
 * Dialog helpers for a layaway. A cash/card chip pair reads and writes the pay method through the
 * get and set delegates and redraws itself after each pick. An action holder checks the input for
 * the chosen action and, when the checks pass, stores the action name and asks the dialog to close
 * with false. When validation fails, the message goes to the error block and the dialog stays
 * open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Ui;
using DravaTra.Controller;
using DravaTra.Money.Layaway;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    // Выбор способа оплаты: наличные / карта.
    private sealed class PayMethodChips
    {
        public ContentControl host;
        public PosLayawayTexts t;
        public Func<string> get;
        public string cashId;
        public Action<string> set;
        public string cardId;

        internal void Render()
        {
            // The selected chip is the one whose fixed string equals get(). Render is called again
            // after set so the highlight moves.
            host.Content = Ux.Row(new UIElement[]
            {
                Ux.Chip(t.Cash, get() == "cash", cashId, () => { set("cash"); Render(); }),
                Ux.Chip(t.Card, get() == "card", cardId, () => { set("card"); Render(); }),
            });
        }
    }

    // Карточка оставленного чека: выбранное действие закрывает диалог.
    private sealed class LayawayActions
    {
        public string action;
        public GarvoraDialog dlg;
        public string payMethod;
        public long payMinor;
        public TextBox payAmount;
        public LayawayMoney money;
        public TextBlock error;
        public PosLayawayTexts t;
        public LayawayState st;
        public TextBox newUntil;
        public PosLayaway lay;
        public string today;

        internal void Close(string chosen)
        {
            action = chosen;
            // dlg may be null, and then only action is recorded.
            dlg?.RequestClose(false);
        }

        internal void BackToList() => Close("list");

        internal string GetPayMethod() => payMethod;

        internal void SetPayMethod(string m) => payMethod = m;

        internal void Pay()
        {
            // payMinor is kept even when validation fails below.
            payMinor = PosLayaways.ParseMinor(payAmount.Text);
            var err = PosLayaways.ValidatePayment(payMinor, money.RemainingMinor);
            if (err != LayawayError.None)
            {
                ShowLayError(error, PosLayaways.ErrorText(t, err));
                return;
            }
            // A valid amount is still refused while fiscal printing is not ready.
            if (!st.FiscalReady)
            {
                ShowLayError(error, t.HintRuNoPrepay);
                return;
            }
            Close("pay");
        }

        internal void ChangeUntil()
        {
            var until = newUntil.Text.Trim();
            // An unchanged date returns silently, with no error and no close.
            if (until == lay.Until) return;
            var err = PosLayaways.ValidateUntil(until, today);
            if (err != LayawayError.None)
            {
                ShowLayError(error, PosLayaways.ErrorText(t, err));
                return;
            }
            Close("until");
        }

        internal void Cancel() => Close("cancel");
    }
}
