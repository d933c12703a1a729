/*
 * Holds one constant JSON text for fiscal register errors. Under "rules", each error code has a
 * regex that recognises a register's error message, and "zUnknown" is a separate pattern for
 * messages such as a timeout or a lost connection. Under "behaviour", each code maps to flags such
 * as atRegister, offerZReport and offerRetry. Under "content", each code has a title, a cause and
 * steps in the ru, en, ka and tr languages. Under "labels" and "panel" are localised button and
 * dialog strings; "panel" has en, ru and ka only, and the "unknown" code has behaviour and content
 * but no rule. The class exposes only this string, so a caller must parse it itself.
 */
namespace DravaTra.App.Session;

/// <summary>
/// Справочник пошаговых инструкций по ошибкам фискальной кассы — рантайм-копия
/// <c>admin/lib/fiscal-error-guide.ts</c>.
/// </summary>
internal static class PosFiscalGuideData
{
    /// <summary>
    /// A raw string literal, so C# escapes nothing: the text "\\s" reaches the JSON parser
    /// unchanged, and JSON turns it into "\s" for the regex. Removing one backslash would make the
    /// JSON invalid. Each leading space up to the closing quotes' column is stripped from every
    /// line. Every "flags" value is "i". "rules" is an array, so its order survives parsing; "код
    /// 82" matches only the first pattern. Only blocked_24h_ack has zAckHintOnFail, and only
    /// receipt_open has offerCancelThenRetry. Labels contain the placeholders {n}, {amount} and
    /// {currency}, left for the caller to fill.
    /// </summary>
    public const string Json =
        """
        {
         "source": [
          "admin/lib/fiscal-error-guide.ts",
          "admin/components/hardware/i18n/Fiscal.i18n.ts"
         ],
         "rules": [
          {
           "code": "blocked_24h_ack",
           "pattern": "код\\s*82\\b|overflow\\s*24",
           "flags": "i"
          },
          {
           "code": "needs_z_report",
           "pattern": "код\\s*(81|91|92|93|97)\\b",
           "flags": "i"
          },
          {
           "code": "service_required",
           "pattern": "код\\s*(102|107|110|125|126)\\b|no modem|sim card locked|new sim card|no sd|full sd",
           "flags": "i"
          },
          {
           "code": "tax_server_link",
           "pattern": "код\\s*117\\b|send[. ]?gra|commun[. ]?err|gprs net error",
           "flags": "i"
          },
          {
           "code": "shift_over_24h",
           "pattern": "смена\\s+(превысила|уже открыта и длится больше|больше)\\s*24|24\\s*час[а-я]*\\s*—\\s*(нужен|закройте)",
           "flags": "i"
          },
          {
           "code": "shift_closed",
           "pattern": "\\bshift_closed\\b|смена\\s+закрыта|смена\\s+не\\s+открыта|shift\\s+is\\s+closed",
           "flags": "i"
          },
          {
           "code": "wrong_password",
           "pattern": "\\bwrong_password\\b|неверный пароль|wrong password",
           "flags": "i"
          },
          {
           "code": "receipt_open",
           "pattern": "уже открыт чек|receipt is open|незакрытый чек",
           "flags": "i"
          },
          {
           "code": "no_paper",
           "pattern": "нет бумаги|нет контрольной ленты|no paper|out of paper",
           "flags": "i"
          },
          {
           "code": "printer_error",
           "pattern": "ошибка печатающего механизма|ошибка отрезчика|printer error",
           "flags": "i"
          },
          {
           "code": "fm_full",
           "pattern": "фискальная память (заполнена|переполнена)|fiscal memory (is )?full",
           "flags": "i"
          },
          {
           "code": "egais",
           "pattern": "егаис|утм|fsrar",
           "flags": "i"
          },
          {
           "code": "ambiguous_bridge",
           "pattern": "ambiguous",
           "flags": "i"
          },
          {
           "code": "bridge_offline",
           "pattern": "bridge (offline|unreachable)|соединение с устройством прервалось|не удалось подключиться",
           "flags": "i"
          },
          {
           "code": "no_device",
           "pattern": "no fiscal device|устройство не найдено|не настрое",
           "flags": "i"
          },
          {
           "code": "timeout",
           "pattern": "timeout|тайм-аут|не отвечает",
           "flags": "i"
          },
          {
           "code": "pc_mode_required",
           "pattern": "prohibited|запрещена в текущем режиме",
           "flags": "i"
          }
         ],
         "zUnknown": {
          "pattern": "timeout|timed out|тайм-аут|не отвечает|не ответил|no response|соединение с устройством прервалось|connection (reset|lost|closed)|unexpected eof|outcome[^a-z]*unknown|исход неизвестен",
          "flags": "i"
         },
         "behaviour": {
          "blocked_24h_ack": {
           "atRegister": false,
           "offerZReport": true,
           "offerRetry": true,
           "offerZThenRetry": true,
           "zAckHintOnFail": true
          },
          "needs_z_report": {
           "atRegister": true,
           "offerZReport": true,
           "offerRetry": true,
           "offerZThenRetry": true
          },
          "shift_over_24h": {
           "atRegister": false,
           "offerZReport": true,
           "offerRetry": true,
           "offerZThenRetry": true
          },
          "shift_closed": {
           "atRegister": false,
           "offerZReport": false,
           "offerRetry": true
          },
          "wrong_password": {
           "atRegister": false,
           "offerZReport": false,
           "offerRetry": false
          },
          "pc_mode_required": {
           "atRegister": true,
           "offerZReport": false,
           "offerRetry": true
          },
          "receipt_open": {
           "atRegister": false,
           "offerZReport": false,
           "offerRetry": true,
           "offerCancelThenRetry": true
          },
          "no_paper": {
           "atRegister": true,
           "offerZReport": false,
           "offerRetry": true
          },
          "printer_error": {
           "atRegister": true,
           "offerZReport": false,
           "offerRetry": true
          },
          "fm_full": {
           "atRegister": true,
           "offerZReport": false,
           "offerRetry": false
          },
          "no_device": {
           "atRegister": false,
           "offerZReport": false,
           "offerRetry": false
          },
          "bridge_offline": {
           "atRegister": true,
           "offerZReport": false,
           "offerRetry": true
          },
          "ambiguous_bridge": {
           "atRegister": false,
           "offerZReport": false,
           "offerRetry": true
          },
          "timeout": {
           "atRegister": true,
           "offerZReport": false,
           "offerRetry": true
          },
          "tax_server_link": {
           "atRegister": true,
           "offerZReport": false,
           "offerRetry": true
          },
          "service_required": {
           "atRegister": true,
           "offerZReport": false,
           "offerRetry": false
          },
          "egais": {
           "atRegister": false,
           "offerZReport": false,
           "offerRetry": true
          },
          "unknown": {
           "atRegister": false,
           "offerZReport": false,
           "offerRetry": true
          }
         },
         "content": {
          "ru": {
           "tax_server_link": {
            "title": "Касса не связалась с сервером налоговой",
            "cause": "Касса отправляет данные о продажах в налоговую через свой модем, и связь не удалась (на экране кассы — SEND.GRA.SERVER или COMMUN.ERR.GRA). Интернет заведения тут ни при чём — SIM-карта стоит в самой кассе.",
            "steps": [
             "Нажмите на клавиатуре кассы клавишу «C» и повторите чек.",
             "Не помогло — выключите и включите кассу.",
             "Посмотрите на правый край экрана кассы: там должен появиться значок антенны (пока видны «линии» — связи нет).",
             "Если после перезапуска касса на связь не вышла, активируйте её: «MODE» до надписи PROGR…, пароль 9999, «CLK», затем 1853 и «VD» — до ответа SUCCESSFUL."
            ]
           },
           "service_required": {
            "title": "Кассе нужен сервис",
            "cause": "Касса сообщает о неисправности модема, SIM-карты или карты памяти. Настройками это не лечится, продавать через неё нельзя.",
            "steps": [
             "Обратитесь в обслуживающую организацию (ту, что фискализировала кассу), назовите модель и заводской номер — они видны в разделе «Оборудование».",
             "До приезда сервиса чеки на этой кассе пробить не получится."
            ]
           },
           "blocked_24h_ack": {
            "title": "Нужен Z-отчёт: прошло больше суток",
            "cause": "С последнего дневного отчёта (Z) прошло больше 24 часов. Пока смена не закрыта Z-отчётом, касса не пробивает новые чеки.",
            "steps": [
             "Нажмите «Снять Z и повторить чек»: смена закроется, и этот чек сразу пробьётся. Продажа уже сохранена и не потеряна.",
             "Если Z не снимается — нажмите на клавиатуре кассы клавишу «C» и нажмите кнопку ещё раз.",
             "Если Z сняли с клавиатуры кассы — нажмите «Повторить чек»."
            ]
           },
           "needs_z_report": {
            "title": "Касса требует дневной отчёт",
            "cause": "Внутренние счётчики кассы переполнены или не обнулены — до дневного отчёта (Z) новые чеки она не примет.",
            "steps": [
             "Подойдите к кассе и нажмите на её клавиатуре клавишу «C».",
             "Нажмите здесь «Снять Z и повторить чек» — после отчёта чек пробьётся сам."
            ]
           },
           "shift_over_24h": {
            "title": "Смена длится больше 24 часов",
            "cause": "По закону смена не может быть дольше суток. Касса не пробьёт чек, пока смена не закрыта отчётом Z.",
            "steps": [
             "Нажмите «Снять Z и повторить чек» — смена закроется, новая откроется сама, и чек пробьётся повторно."
            ]
           },
           "shift_closed": {
            "title": "Смена не открыта",
            "cause": "Касса ждёт открытия смены — без неё фискальный чек не пробивается.",
            "steps": [
             "Откройте смену (раздел «Касса» → открытие смены) и нажмите «Повторить чек»."
            ]
           },
           "wrong_password": {
            "title": "Касса не приняла пароль оператора",
            "cause": "Номер оператора или его пароль в настройках устройства не совпадают с теми, что запрограммированы в кассе.",
            "steps": [
             "Откройте «Оборудование» → карточка фискальной кассы → проверьте поля «Оператор» и «Пароль».",
             "Заводской пароль оператора у Daisy — это его же номер (у оператора 1 — «1»), а 9999 нужен только для входа в режим PC.",
             "Сохраните настройки и повторите чек."
            ]
           },
           "pc_mode_required": {
            "title": "Касса не в режиме связи с компьютером",
            "cause": "Касса отклоняет команды: она не переведена в режим «Fiscal printer» (PC) и работает сама по себе.",
            "steps": [
             "На клавиатуре кассы нажимайте «MODE», пока на экране не появится «PC».",
             "Введите пароль 9999 и подтвердите клавишей «CLK» (на некоторых аппаратах она подписана «L», но не «TL»).",
             "Нажмите «Повторить чек»."
            ]
           },
           "receipt_open": {
            "title": "На кассе висит незакрытый чек",
            "cause": "Предыдущий чек был начат, но не завершён — например, оборвалась связь. Новый чек поверх него касса не откроет.",
            "steps": [
             "Нажмите «Отменить зависший чек и повторить»: касса отменит незавершённый чек и сразу пробьёт этот — второго чека не будет.",
             "Если на этой кассе прямо сейчас пробивают чек с другого компьютера — дождитесь его и нажмите «Повторить чек».",
             "Не получилось — отмените чек с клавиатуры кассы и нажмите «Повторить чек»."
            ]
           },
           "no_paper": {
            "title": "В кассе кончилась бумага",
            "cause": "Нет чековой ленты (или неплотно закрыта крышка), печатать чек нечем.",
            "steps": [
             "Вставьте новый рулон и плотно закройте крышку.",
             "Нажмите «Повторить чек»."
            ]
           },
           "printer_error": {
            "title": "Неисправен механизм печати",
            "cause": "Касса сообщает об ошибке печатающего механизма или отрезчика.",
            "steps": [
             "Откройте крышку, проверьте, не зажевало ли ленту, и закройте её.",
             "Выключите и включите кассу.",
             "Если ошибка повторяется — вызовите сервис: чек пробить не получится."
            ]
           },
           "fm_full": {
            "title": "Фискальная память заполнена",
            "cause": "Место в фискальной памяти кассы закончилось. Это не чинится настройками — нужен сервис.",
            "steps": [
             "Обратитесь в обслуживающую организацию (ту, что фискализировала кассу) для замены фискального накопителя.",
             "До замены продажи через эту кассу невозможны."
            ]
           },
           "no_device": {
            "title": "Фискальная касса не подключена",
            "cause": "Для этой точки не настроено фискальное устройство, чек пробивать нечем.",
            "steps": [
             "Подключите кассу в разделе «Оборудование» — или продолжайте без фискального чека, если точка нефискальная."
            ]
           },
           "bridge_offline": {
            "title": "Нет связи с кассовым компьютером",
            "cause": "Мост оборудования на кассовом ПК не на связи — команда до кассы не доходит.",
            "steps": [
             "Проверьте, включён ли кассовый компьютер и запущена ли на нём программа моста (значок в трее).",
             "Проверьте интернет на кассовом ПК.",
             "Нажмите «Повторить чек»."
            ]
           },
           "ambiguous_bridge": {
            "title": "Не выбрано, на какой кассе печатать",
            "cause": "К точке подключено несколько кассовых компьютеров, и непонятно, на какой из них отправлять чек.",
            "steps": [
             "Откройте «Оборудование» и отметьте основной терминал точки.",
             "Нажмите «Повторить чек»."
            ]
           },
           "timeout": {
            "title": "Касса не ответила",
            "cause": "Команда ушла, но касса не ответила вовремя. Возможно, она занята, выключена или отошёл кабель.",
            "steps": [
             "⚠️ Сначала посмотрите на ленту кассы: если чек всё-таки напечатался, повторять НЕ нужно — будет второй фискальный документ.",
             "Проверьте питание кассы и кабель до компьютера.",
             "Если чека на ленте нет — нажмите «Повторить чек»."
            ]
           },
           "egais": {
            "title": "ЕГАИС не подтвердил продажу",
            "cause": "Продажа алкоголя фиксируется в ЕГАИС до печати чека, и эта фиксация не прошла. Без неё чек не пробивается.",
            "steps": [
             "Проверьте, работает ли УТМ на кассовом компьютере.",
             "Проверьте марку на бутылке — она могла не считаться или уже быть продана.",
             "Нажмите «Повторить чек»."
            ]
           },
           "unknown": {
            "title": "Чек не пробит",
            "cause": "Касса отклонила чек. Определить причину по её ответу не удалось.",
            "steps": [
             "Посмотрите на экран самой кассы: там может быть сообщение об ошибке.",
             "Нажмите «Повторить чек».",
             "Если ошибка повторяется, обратитесь в организацию, которая обслуживает кассу, и сообщите время попытки."
            ]
           }
          },
          "en": {
           "tax_server_link": {
            "title": "The register could not reach the tax server",
            "cause": "The register sends sales data to the tax authority through its own modem, and that link failed (the register shows SEND.GRA.SERVER or COMMUN.ERR.GRA). Your venue’s internet is not involved — the SIM card is inside the register.",
            "steps": [
             "Press «C» on the register keypad and retry the receipt.",
             "If that does not help, switch the register off and on.",
             "Look at the right edge of the register’s display: an antenna icon should appear (bars/lines mean there is no link yet).",
             "If it still will not connect, activate it: «MODE» until PROGR… appears, password 9999, «CLK», then 1853 and «VD» — wait for SUCCESSFUL."
            ]
           },
           "service_required": {
            "title": "The register needs service",
            "cause": "The register reports a fault in its modem, SIM card or memory card. This cannot be fixed by settings, and selling through it is not possible.",
            "steps": [
             "Contact the service provider that fiscalised the register; give them the model and serial number — both are shown in the «Hardware» section.",
             "Until service arrives, receipts cannot be printed on this register."
            ]
           },
           "blocked_24h_ack": {
            "title": "Z report needed: more than 24 hours have passed",
            "cause": "More than 24 hours have passed since the last daily (Z) report. Until the shift is closed with a Z report, the register will not print new receipts.",
            "steps": [
             "Press «Take Z and retry receipt»: the shift closes and this receipt is printed right away. The sale itself is already saved and was not lost.",
             "If the Z report does not go through — press the «C» key on the register keypad and press the button again.",
             "If you took the Z report from the register keypad — press «Retry receipt»."
            ]
           },
           "needs_z_report": {
            "title": "The register needs a daily report",
            "cause": "The register’s internal counters are full or were not reset — it will not accept new receipts until a daily (Z) report is taken.",
            "steps": [
             "Go to the register and press «C» on its keypad.",
             "Press «Take Z and retry receipt» here — the receipt is printed right after the report."
            ]
           },
           "shift_over_24h": {
            "title": "The shift has been open for more than 24 hours",
            "cause": "By law a shift cannot last longer than a day. The register will not print a receipt until the shift is closed with a Z report.",
            "steps": [
             "Press «Take Z and retry receipt» — the shift closes, a new one opens by itself and the receipt is printed again."
            ]
           },
           "shift_closed": {
            "title": "No shift is open",
            "cause": "The register is waiting for a shift to be opened — without one it cannot print a fiscal receipt.",
            "steps": [
             "Open a shift (Register section → open shift) and press «Retry receipt»."
            ]
           },
           "wrong_password": {
            "title": "The register rejected the operator password",
            "cause": "The operator number or password in the device settings does not match what is programmed in the register.",
            "steps": [
             "Open «Hardware» → the fiscal register card → check the «Operator» and «Password» fields.",
             "On Daisy the factory operator password is the operator’s own number (operator 1 → «1»); 9999 is only for entering PC mode.",
             "Save the settings and retry the receipt."
            ]
           },
           "pc_mode_required": {
            "title": "The register is not in computer mode",
            "cause": "The register rejects commands: it is not switched to «Fiscal printer» (PC) mode and is working standalone.",
            "steps": [
             "On the register keypad press «MODE» until «PC» appears on the display.",
             "Enter password 9999 and confirm with «CLK» (labelled «L» on some units — not «TL»).",
             "Press «Retry receipt»."
            ]
           },
           "receipt_open": {
            "title": "An unfinished receipt is open on the register",
            "cause": "A previous receipt was started but never completed — a dropped connection, for example. The register will not open a new one on top of it.",
            "steps": [
             "Press «Void stuck receipt and retry»: the register voids the unfinished receipt and prints this one right away — there will be no second receipt.",
             "If someone is printing a receipt on this register from another computer right now — wait for it and press «Retry receipt».",
             "If that fails — void the receipt from the register keypad and press «Retry receipt»."
            ]
           },
           "no_paper": {
            "title": "The register is out of paper",
            "cause": "There is no receipt roll (or the lid is not properly closed), so there is nothing to print on.",
            "steps": [
             "Load a new roll and close the lid firmly.",
             "Press «Retry receipt»."
            ]
           },
           "printer_error": {
            "title": "The printing mechanism failed",
            "cause": "The register reports a fault in its printing mechanism or cutter.",
            "steps": [
             "Open the lid, check for jammed paper, and close it again.",
             "Power the register off and on.",
             "If it keeps failing, call service — the receipt cannot be printed."
            ]
           },
           "fm_full": {
            "title": "Fiscal memory is full",
            "cause": "The register has run out of fiscal memory. Settings cannot fix this — it needs service.",
            "steps": [
             "Contact the service provider that fiscalised the register to replace the fiscal storage.",
             "Until it is replaced, sales through this register are not possible."
            ]
           },
           "no_device": {
            "title": "No fiscal register connected",
            "cause": "This location has no fiscal device configured, so there is nothing to print the receipt on.",
            "steps": [
             "Connect a register in the «Hardware» section — or carry on without a fiscal receipt if this location is non-fiscal."
            ]
           },
           "bridge_offline": {
            "title": "No connection to the till computer",
            "cause": "The hardware bridge on the till PC is offline, so the command never reaches the register.",
            "steps": [
             "Check that the till computer is on and the bridge app is running (tray icon).",
             "Check the internet connection on the till PC.",
             "Press «Retry receipt»."
            ]
           },
           "ambiguous_bridge": {
            "title": "It is unclear which register to print on",
            "cause": "This location has several till computers connected and none is marked as the default target.",
            "steps": [
             "Open «Hardware» and mark the location’s main terminal.",
             "Press «Retry receipt»."
            ]
           },
           "timeout": {
            "title": "The register did not answer",
            "cause": "The command was sent but no answer came back in time. The register may be busy, switched off, or the cable came loose.",
            "steps": [
             "⚠️ First look at the paper: if the receipt did print, do NOT retry — you would create a second fiscal document.",
             "Check the register’s power and its cable to the computer.",
             "If there is no receipt on the paper, press «Retry receipt»."
            ]
           },
           "egais": {
            "title": "EGAIS did not confirm the sale",
            "cause": "Alcohol sales are recorded in EGAIS before the receipt is printed, and that step failed. Without it the receipt cannot be issued.",
            "steps": [
             "Check that the UTM service on the till computer is running.",
             "Check the excise stamp on the bottle — it may have scanned badly or already be sold.",
             "Press «Retry receipt»."
            ]
           },
           "unknown": {
            "title": "Receipt was not printed",
            "cause": "The register rejected the receipt. We could not determine the reason from its response.",
            "steps": [
             "Look at the register’s own display — it may show an error message.",
             "Press «Retry receipt».",
             "If it keeps happening, contact your register service provider and tell them when you tried to print the receipt."
            ]
           }
          },
          "ka": {
           "tax_server_link": {
            "title": "სალარომ საგადასახადო სერვერს ვერ დაუკავშირდა",
            "cause": "სალარო გაყიდვების მონაცემებს საგადასახადოს საკუთარი მოდემით უგზავნის, და კავშირი ვერ შედგა (ეკრანზე — SEND.GRA.SERVER ან COMMUN.ERR.GRA). დაწესებულების ინტერნეტს ამასთან კავშირი არ აქვს — SIM-ბარათი თავად სალაროშია.",
            "steps": [
             "დააჭირეთ სალაროს კლავიატურაზე «C» და გაიმეორეთ ჩეკი.",
             "თუ არ დაეხმარა — გამორთეთ და ჩართეთ სალარო.",
             "შეხედეთ ეკრანის მარჯვენა კიდეს: უნდა გამოჩნდეს ანტენის ნიშანი (სანამ «ხაზებია» — კავშირი არ არის).",
             "თუ მაინც ვერ დაუკავშირდა, გაააქტიურეთ: «MODE» სანამ გამოჩნდება PROGR…, პაროლი 9999, «CLK», შემდეგ 1853 და «VD» — პასუხამდე SUCCESSFUL."
            ]
           },
           "service_required": {
            "title": "სალაროს სერვისი სჭირდება",
            "cause": "სალარო აფიქსირებს მოდემის, SIM-ბარათის ან მეხსიერების ბარათის ხარვეზს. პარამეტრებით ეს არ სწორდება და გაყიდვა შეუძლებელია.",
            "steps": [
             "მიმართეთ მომსახურე ორგანიზაციას (რომელმაც სალარო დააფისკალურა), უთხარით მოდელი და სერიული ნომერი — ორივე ჩანს განყოფილებაში «აღჭურვილობა».",
             "სერვისის მოსვლამდე ამ სალაროზე ჩეკი ვერ დაიბეჭდება."
            ]
           },
           "blocked_24h_ack": {
            "title": "საჭიროა Z-ანგარიში: გავიდა 24 საათზე მეტი",
            "cause": "ბოლო დღიური (Z) ანგარიშიდან გავიდა 24 საათზე მეტი. სანამ ცვლა Z-ანგარიშით არ დაიხურება, სალარო ახალ ჩეკებს არ ბეჭდავს.",
            "steps": [
             "დააჭირეთ «Z-ის აღება და ჩეკის გამეორება»: ცვლა დაიხურება და ეს ჩეკი მაშინვე დაიბეჭდება. გაყიდვა უკვე შენახულია და არ დაკარგულა.",
             "თუ Z არ აიღება — დააჭირეთ სალაროს კლავიატურაზე კლავიშს «C» და კიდევ ერთხელ დააჭირეთ ღილაკს.",
             "თუ Z სალაროს კლავიატურიდან აიღეთ — დააჭირეთ «ჩეკის გამეორება»."
            ]
           },
           "needs_z_report": {
            "title": "სალარო ითხოვს დღიურ ანგარიშს",
            "cause": "სალაროს შიდა მრიცხველები გადავსებულია ან არ განულებულა — ახალ ჩეკებს დღიურ (Z) ანგარიშამდე არ მიიღებს.",
            "steps": [
             "მიდით სალაროსთან და დააჭირეთ «C».",
             "დააჭირეთ აქ «Z-ის აღება და ჩეკის გამეორება» — ანგარიშის შემდეგ ჩეკი თავად დაიბეჭდება."
            ]
           },
           "shift_over_24h": {
            "title": "ცვლა 24 საათზე მეტია გახსნილი",
            "cause": "კანონით ცვლა დღეზე მეტხანს ვერ გრძელდება. სალარო ჩეკს არ დაბეჭდავს, სანამ ცვლას Z-ანგარიშით არ დახურავთ.",
            "steps": [
             "დააჭირეთ «Z-ის აღება და ჩეკის გამეორება» — ცვლა დაიხურება, ახალი თავად გაიხსნება და ჩეკი ხელახლა დაიბეჭდება."
            ]
           },
           "shift_closed": {
            "title": "ცვლა გახსნილი არ არის",
            "cause": "სალარო ელოდება ცვლის გახსნას — მის გარეშე ფისკალურ ჩეკს ვერ დაბეჭდავს.",
            "steps": [
             "გახსენით ცვლა (განყოფილება «სალარო» → ცვლის გახსნა) და დააჭირეთ «ჩეკის გამეორება»."
            ]
           },
           "wrong_password": {
            "title": "სალარომ ოპერატორის პაროლი არ მიიღო",
            "cause": "მოწყობილობის პარამეტრებში მითითებული ოპერატორის ნომერი ან პაროლი არ ემთხვევა სალაროში დაპროგრამებულს.",
            "steps": [
             "გახსენით «აღჭურვილობა» → ფისკალური სალაროს ბარათი → შეამოწმეთ ველები «ოპერატორი» და «პაროლი».",
             "Daisy-ზე ქარხნული პაროლი უდრის ოპერატორის ნომერს (ოპერატორი 1 → «1»), ხოლო 9999 საჭიროა მხოლოდ PC-რეჟიმში შესასვლელად.",
             "შეინახეთ პარამეტრები და გაიმეორეთ ჩეკი."
            ]
           },
           "pc_mode_required": {
            "title": "სალარო კომპიუტერთან კავშირის რეჟიმში არ არის",
            "cause": "სალარო უარყოფს ბრძანებებს: ის არ არის გადაყვანილი «Fiscal printer» (PC) რეჟიმში და დამოუკიდებლად მუშაობს.",
            "steps": [
             "სალაროს კლავიატურაზე დააჭირეთ «MODE», სანამ ეკრანზე არ გამოჩნდება «PC».",
             "შეიყვანეთ პაროლი 9999 და დაადასტურეთ კლავიშით «CLK» (ზოგ აპარატზე იწერება «L», მაგრამ არა «TL»).",
             "დააჭირეთ «ჩეკის გამეორება»."
            ]
           },
           "receipt_open": {
            "title": "სალაროზე დარჩა დაუხურავი ჩეკი",
            "cause": "წინა ჩეკი დაიწყო, მაგრამ არ დასრულებულა — მაგალითად, კავშირი გაწყდა. ახალს მის თავზე სალარო არ გახსნის.",
            "steps": [
             "დააჭირეთ «დაკიდებული ჩეკის გაუქმება და გამეორება»: სალარო გააუქმებს დაუსრულებელ ჩეკს და მაშინვე დაბეჭდავს ამას — მეორე ჩეკი არ იქნება.",
             "თუ ამ სალაროზე ახლა სხვა კომპიუტერიდან ბეჭდავენ ჩეკს — დაელოდეთ მას და დააჭირეთ «ჩეკის გამეორება».",
             "თუ არ გამოვიდა — გააუქმეთ ჩეკი სალაროს კლავიატურიდან და დააჭირეთ «ჩეკის გამეორება»."
            ]
           },
           "no_paper": {
            "title": "სალაროში ქაღალდი გამოილია",
            "cause": "ჩეკის რულონი აღარ არის (ან სახურავი კარგად არ არის დახურული) — დასაბეჭდი არაფერია.",
            "steps": [
             "ჩადეთ ახალი რულონი და მჭიდროდ დახურეთ სახურავი.",
             "დააჭირეთ «ჩეკის გამეორება»."
            ]
           },
           "printer_error": {
            "title": "ბეჭდვის მექანიზმის ხარვეზი",
            "cause": "სალარო აფიქსირებს ბეჭდვის მექანიზმის ან საჭრელის ხარვეზს.",
            "steps": [
             "გახსენით სახურავი, შეამოწმეთ ხომ არ ჩაიჭედა ქაღალდი, და დახურეთ.",
             "გამორთეთ და ჩართეთ სალარო.",
             "თუ ხარვეზი მეორდება — გამოიძახეთ სერვისი: ჩეკის დაბეჭდვა ვერ მოხერხდება."
            ]
           },
           "fm_full": {
            "title": "ფისკალური მეხსიერება გავსებულია",
            "cause": "სალაროს ფისკალური მეხსიერება ამოიწურა. პარამეტრებით ეს არ სწორდება — საჭიროა სერვისი.",
            "steps": [
             "მიმართეთ მომსახურე ორგანიზაციას (რომელმაც სალარო დააფისკალურა) ფისკალური მეხსიერების შესაცვლელად.",
             "შეცვლამდე ამ სალაროთი გაყიდვა შეუძლებელია."
            ]
           },
           "no_device": {
            "title": "ფისკალური სალარო არ არის მიერთებული",
            "cause": "ამ ობიექტისთვის ფისკალური მოწყობილობა არ არის კონფიგურირებული — ჩეკის დასაბეჭდი არაფერია.",
            "steps": [
             "მიაერთეთ სალარო განყოფილებაში «აღჭურვილობა» — ან განაგრძეთ ფისკალური ჩეკის გარეშე, თუ ობიექტი არაფისკალურია."
            ]
           },
           "bridge_offline": {
            "title": "სალაროს კომპიუტერთან კავშირი არ არის",
            "cause": "აღჭურვილობის ხიდი სალაროს კომპიუტერზე ოფლაინშია — ბრძანება სალარომდე ვერ აღწევს.",
            "steps": [
             "შეამოწმეთ, ჩართულია თუ არა სალაროს კომპიუტერი და გაშვებულია თუ არა ხიდის პროგრამა (ხატულა ტრეიში).",
             "შეამოწმეთ ინტერნეტი სალაროს კომპიუტერზე.",
             "დააჭირეთ «ჩეკის გამეორება»."
            ]
           },
           "ambiguous_bridge": {
            "title": "გაურკვეველია, რომელ სალაროზე დაიბეჭდოს",
            "cause": "ობიექტზე რამდენიმე სასალარო კომპიუტერია და არცერთი არ არის მონიშნული ძირითადად.",
            "steps": [
             "გახსენით «აღჭურვილობა» და მონიშნეთ ობიექტის ძირითადი ტერმინალი.",
             "დააჭირეთ «ჩეკის გამეორება»."
            ]
           },
           "timeout": {
            "title": "სალარომ პასუხი არ გასცა",
            "cause": "ბრძანება გაიგზავნა, მაგრამ პასუხი დროულად არ დაბრუნდა. სალარო შეიძლება დაკავებულია, გამორთულია, ან კაბელი მოშორდა.",
            "steps": [
             "⚠️ ჯერ შეხედეთ ლენტს: თუ ჩეკი მაინც დაიბეჭდა, გამეორება არ საჭიროა — გამოვა მეორე ფისკალური დოკუმენტი.",
             "შეამოწმეთ სალაროს კვება და კაბელი კომპიუტერამდე.",
             "თუ ლენტზე ჩეკი არ არის — დააჭირეთ «ჩეკის გამეორება»."
            ]
           },
           "egais": {
            "title": "EGAIS-მა გაყიდვა არ დაადასტურა",
            "cause": "ალკოჰოლის გაყიდვა EGAIS-ში ფიქსირდება ჩეკის დაბეჭდვამდე, და ეს ეტაპი ჩაიშალა. მის გარეშე ჩეკი არ ამოიბეჭდება.",
            "steps": [
             "შეამოწმეთ, მუშაობს თუ არა UTM სალაროს კომპიუტერზე.",
             "შეამოწმეთ ბოთლის მარკა — შესაძლოა ცუდად წაიკითხა ან უკვე გაყიდულია.",
             "დააჭირეთ «ჩეკის გამეორება»."
            ]
           },
           "unknown": {
            "title": "ჩეკი არ ამოიბეჭდა",
            "cause": "სალარომ ჩეკი უარყო. მისი პასუხიდან მიზეზის დადგენა ვერ მოხერხდა.",
            "steps": [
             "შეხედეთ თავად სალაროს ეკრანს — იქ შეიძლება ეწეროს შეცდომა.",
             "დააჭირეთ «ჩეკის გამეორება».",
             "თუ შეცდომა განმეორდება, დაუკავშირდით სალაროს მომსახურე ორგანიზაციას და შეატყობინეთ, როდის სცადეთ ჩეკის დაბეჭდვა."
            ]
           }
          },
          "tr": {
           "tax_server_link": {
            "title": "Kasa vergi sunucusuna bağlanamadı",
            "cause": "Kasa satış verilerini vergi idaresine kendi modemiyle gönderir ve bu bağlantı kurulamadı (ekranda SEND.GRA.SERVER veya COMMUN.ERR.GRA). İşletmenin interneti bununla ilgili değil — SIM kart kasanın içinde.",
            "steps": [
             "Kasa tuş takımında «C» tuşuna basın ve fişi yeniden deneyin.",
             "İşe yaramazsa kasayı kapatıp yeniden açın.",
             "Kasa ekranının sağ kenarına bakın: anten simgesi görünmeli (çizgiler görünüyorsa henüz bağlantı yok).",
             "Hâlâ bağlanmıyorsa etkinleştirin: PROGR… görünene kadar «MODE», şifre 9999, «CLK», ardından 1853 ve «VD» — SUCCESSFUL yazısını bekleyin."
            ]
           },
           "service_required": {
            "title": "Kasanın servise ihtiyacı var",
            "cause": "Kasa modemde, SIM kartta veya hafıza kartında arıza bildiriyor. Bu ayarlarla düzelmez ve bu kasadan satış yapılamaz.",
            "steps": [
             "Kasayı mali hale getiren servis firmasına başvurun; model ve seri numarasını verin — ikisi de «Donanım» bölümünde görünür.",
             "Servis gelene kadar bu kasadan fiş basılamaz."
            ]
           },
           "blocked_24h_ack": {
            "title": "Z raporu gerekli: 24 saatten fazla geçti",
            "cause": "Son gün sonu (Z) raporundan bu yana 24 saatten fazla geçti. Vardiya Z raporuyla kapatılana kadar kasa yeni fiş basmaz.",
            "steps": [
             "«Z al ve fişi yeniden dene» düğmesine basın: vardiya kapanır ve bu fiş hemen basılır. Satışın kendisi zaten kaydedildi, kaybolmadı.",
             "Z raporu alınamazsa kasanın tuş takımındaki «C» tuşuna basın ve düğmeye yeniden basın.",
             "Z raporunu kasanın tuş takımından aldıysanız «Fişi yeniden dene» düğmesine basın."
            ]
           },
           "needs_z_report": {
            "title": "Kasa gün sonu raporu bekliyor",
            "cause": "Kasanın iç sayaçları dolu veya sıfırlanmamış — gün sonu (Z) raporu alınana kadar yeni fiş kabul etmez.",
            "steps": [
             "Kasaya gidin ve tuş takımında «C» tuşuna basın.",
             "Burada «Z al ve fişi yeniden dene» düğmesine basın — rapordan sonra fiş kendiliğinden basılır."
            ]
           },
           "shift_over_24h": {
            "title": "Vardiya 24 saatten uzun süredir açık",
            "cause": "Kanuna göre bir vardiya bir günden uzun süremez. Vardiya Z raporuyla kapatılana kadar kasa fiş basmaz.",
            "steps": [
             "«Z al ve fişi yeniden dene» düğmesine basın — vardiya kapanır, yenisi kendiliğinden açılır ve fiş yeniden basılır."
            ]
           },
           "shift_closed": {
            "title": "Açık vardiya yok",
            "cause": "Kasa vardiyanın açılmasını bekliyor — vardiya olmadan mali fiş basamaz.",
            "steps": [
             "Vardiyayı açın (Kasa bölümü → vardiyayı aç) ve «Fişi yeniden dene» düğmesine basın."
            ]
           },
           "wrong_password": {
            "title": "Kasa kasiyer şifresini kabul etmedi",
            "cause": "Cihaz ayarlarındaki kasiyer numarası veya şifresi kasada programlanmış olanla eşleşmiyor.",
            "steps": [
             "«Donanım» → mali kasa kartını açın → «Kasiyer» ve «Şifre» alanlarını kontrol edin.",
             "Daisy’de kasiyerin fabrika şifresi kendi numarasıdır (1 numaralı kasiyer → «1»); 9999 yalnızca PC moduna girmek içindir.",
             "Ayarları kaydedin ve fişi yeniden deneyin."
            ]
           },
           "pc_mode_required": {
            "title": "Kasa bilgisayar modunda değil",
            "cause": "Kasa komutları reddediyor: «Fiscal printer» (PC) moduna alınmamış, bağımsız çalışıyor.",
            "steps": [
             "Kasa tuş takımında ekranda «PC» görünene kadar «MODE» tuşuna basın.",
             "9999 şifresini girin ve «CLK» ile onaylayın (bazı cihazlarda «L» yazar — «TL» değil).",
             "«Fişi yeniden dene» düğmesine basın."
            ]
           },
           "receipt_open": {
            "title": "Kasada tamamlanmamış bir fiş açık",
            "cause": "Önceki bir fiş başlatıldı ama hiç tamamlanmadı — örneğin bağlantı koptu. Kasa onun üzerine yeni fiş açmaz.",
            "steps": [
             "«Takılı fişi iptal et ve yeniden dene» düğmesine basın: kasa tamamlanmamış fişi iptal eder ve bunu hemen basar — ikinci fiş olmaz.",
             "Bu kasada şu anda başka bir bilgisayardan fiş basılıyorsa — bitmesini bekleyin ve «Fişi yeniden dene» düğmesine basın.",
             "Olmazsa — fişi kasanın tuş takımından iptal edin ve «Fişi yeniden dene» düğmesine basın."
            ]
           },
           "no_paper": {
            "title": "Kasada kâğıt bitti",
            "cause": "Fiş rulosu yok (veya kapak tam kapanmamış), basılacak bir şey yok.",
            "steps": [
             "Yeni rulo takın ve kapağı sıkıca kapatın.",
             "«Fişi yeniden dene» düğmesine basın."
            ]
           },
           "printer_error": {
            "title": "Yazdırma mekanizması arızalandı",
            "cause": "Kasa yazdırma mekanizmasında veya kesicide arıza bildiriyor.",
            "steps": [
             "Kapağı açın, sıkışan kâğıt var mı bakın ve yeniden kapatın.",
             "Kasayı kapatıp yeniden açın.",
             "Arıza sürerse servisi arayın — fiş basılamaz."
            ]
           },
           "fm_full": {
            "title": "Mali hafıza doldu",
            "cause": "Kasanın mali hafızası tükendi. Bu ayarlarla düzelmez — servis gerekir.",
            "steps": [
             "Mali hafızayı değiştirmesi için kasayı mali hale getiren servis firmasına başvurun.",
             "Değiştirilene kadar bu kasadan satış yapılamaz."
            ]
           },
           "no_device": {
            "title": "Bağlı mali kasa yok",
            "cause": "Bu şubede mali cihaz ayarlanmamış, fişi basacak bir yer yok.",
            "steps": [
             "«Donanım» bölümünden bir kasa bağlayın — ya da bu şube mali değilse mali fiş olmadan devam edin."
            ]
           },
           "bridge_offline": {
            "title": "Kasa bilgisayarıyla bağlantı yok",
            "cause": "Kasa bilgisayarındaki donanım köprüsü çevrim dışı, komut kasaya hiç ulaşmıyor.",
            "steps": [
             "Kasa bilgisayarının açık olduğunu ve köprü uygulamasının çalıştığını kontrol edin (görev çubuğundaki simge).",
             "Kasa bilgisayarının internet bağlantısını kontrol edin.",
             "«Fişi yeniden dene» düğmesine basın."
            ]
           },
           "ambiguous_bridge": {
            "title": "Hangi kasada basılacağı belli değil",
            "cause": "Bu şubeye birkaç kasa bilgisayarı bağlı ve hiçbiri varsayılan hedef olarak işaretlenmemiş.",
            "steps": [
             "«Donanım» bölümünü açın ve şubenin ana terminalini işaretleyin.",
             "«Fişi yeniden dene» düğmesine basın."
            ]
           },
           "timeout": {
            "title": "Kasa yanıt vermedi",
            "cause": "Komut gönderildi ama zamanında yanıt gelmedi. Kasa meşgul, kapalı olabilir ya da kablo çıkmış olabilir.",
            "steps": [
             "⚠️ Önce kâğıda bakın: fiş basıldıysa yeniden DENEMEYİN — ikinci bir mali belge oluşur.",
             "Kasanın gücünü ve bilgisayara giden kablosunu kontrol edin.",
             "Kâğıtta fiş yoksa «Fişi yeniden dene» düğmesine basın."
            ]
           },
           "egais": {
            "title": "EGAIS satışı onaylamadı",
            "cause": "Alkol satışları fiş basılmadan önce EGAIS’e kaydedilir ve bu adım başarısız oldu. Bu olmadan fiş kesilemez.",
            "steps": [
             "Kasa bilgisayarında UTM hizmetinin çalıştığını kontrol edin.",
             "Şişedeki bandrolü kontrol edin — kötü okunmuş veya zaten satılmış olabilir.",
             "«Fişi yeniden dene» düğmesine basın."
            ]
           },
           "unknown": {
            "title": "Fiş basılmadı",
            "cause": "Kasa fişi reddetti. Yanıtından nedeni belirlenemedi.",
            "steps": [
             "Kasanın kendi ekranına bakın — orada bir hata mesajı olabilir.",
             "«Fişi yeniden dene» düğmesine basın.",
             "Hata tekrarlanırsa kasanızın servis firmasıyla iletişime geçin ve fişi ne zaman yazdırmayı denediğinizi belirtin."
            ]
           }
          }
         },
         "labels": {
          "ru": {
           "close": "Закрыть",
           "retry": "Повторить чек",
           "zReport": "Снять Z-отчёт",
           "working": "Выполняется…",
           "whatHappened": "Что случилось",
           "whatToDo": "Что делать",
           "atRegister": "Это чинится только у самой кассы — кнопки здесь не помогут.",
           "details": "Ответ кассы (для поддержки)",
           "saleIsSafe": "Оплата принята и заказ сохранён — повторять оплату не нужно. Не пробит только фискальный чек.",
           "zDoneTitle": "Z-отчёт снят",
           "zDone": "Z-отчёт{n} снят — смена на кассе закрыта.",
           "zDoneRetrying": "Пробиваем чек повторно…",
           "zDoneThenRetry": "Нажмите «Повторить чек».",
           "zDoneNoRetry": "Теперь повторите чек — из окна «Продажи без фискального чека» или с экрана оплаты.",
           "zAndRetry": "Снять Z и повторить чек",
           "zConfirmTitle": "Снять Z-отчёт?",
           "zConfirmBody": "Z-отчёт закроет смену на кассе и обнулит дневные итоги — отменить его нельзя.",
           "zConfirmThenRetry": "Сразу после него чек пробьётся повторно той же операцией — второго чека не будет. Если Z не пройдёт, чек повторять не будем.",
           "zConfirmAck": "Сначала нажмите клавишу «C» на клавиатуре кассы — без этого касса не примет Z.",
           "zConfirmOk": "Снять Z-отчёт",
           "zUnknown": "Неизвестно, снят ли Z-отчёт: касса не ответила. Чек повторно не пробивали. Посмотрите на ленту кассы: если Z-отчёт напечатан — нажмите «Повторить чек»; если нет — снимите Z ещё раз.",
           "zFailed": "Z-отчёт не снят — чек повторно не пробивали.",
           "zFailedAck": "Нажмите на клавиатуре кассы клавишу «C» и нажмите «Снять Z и повторить чек» ещё раз.",
           "cancelAndRetry": "Отменить зависший чек и повторить",
           "cancelConfirmTitle": "Отменить зависший чек?",
           "cancelConfirmBody": "Незавершённый чек на кассе будет отменён, и этот чек сразу пробьётся повторно той же операцией — второго чека не будет. Если на этой кассе прямо сейчас пробивают чек с другого компьютера — нажмите «Нет» и дождитесь его.",
           "cancelConfirmOk": "Отменить и повторить",
           "cancelFailed": "Зависший чек не отменён — этот чек повторно не пробивали. Отмените чек с клавиатуры кассы и нажмите «Повторить чек».",
           "cashTextLabel": "Комментарий (необязательно)",
           "cashOutConfirmTitle": "Провести изъятие?",
           "cashOutConfirmBody": "Изъять из кассы {amount}?",
           "cashOutConfirmOk": "Изъять"
          },
          "en": {
           "close": "Close",
           "retry": "Retry receipt",
           "zReport": "Take Z report",
           "working": "Working…",
           "whatHappened": "What happened",
           "whatToDo": "What to do",
           "atRegister": "This can only be fixed at the register itself — buttons here will not help.",
           "details": "Register’s answer (for support)",
           "saleIsSafe": "The payment went through and the order is saved — do not charge again. Only the fiscal receipt is missing.",
           "zDoneTitle": "Z report taken",
           "zDone": "Z report{n} taken — the register shift is closed.",
           "zDoneRetrying": "Retrying the receipt…",
           "zDoneThenRetry": "Press «Retry receipt».",
           "zDoneNoRetry": "Now retry the receipt — from “Sales without a fiscal receipt” or the payment screen.",
           "zAndRetry": "Take Z and retry receipt",
           "zConfirmTitle": "Take the Z report?",
           "zConfirmBody": "The Z report closes the register shift and resets the daily totals — it cannot be undone.",
           "zConfirmThenRetry": "Right after it the receipt is printed again as the same operation — there will be no second receipt. If the Z report fails, the receipt is not retried.",
           "zConfirmAck": "First press the «C» key on the register keypad — otherwise the register will not accept the Z report.",
           "zConfirmOk": "Take Z report",
           "zUnknown": "It is unknown whether the Z report was taken: the register did not answer. The receipt was not retried. Check the register tape: if the Z report is printed — press «Retry receipt»; if not — take the Z report again.",
           "zFailed": "The Z report was not taken — the receipt was not retried.",
           "zFailedAck": "Press the «C» key on the register keypad and press «Take Z and retry receipt» again.",
           "cancelAndRetry": "Void stuck receipt and retry",
           "cancelConfirmTitle": "Void the stuck receipt?",
           "cancelConfirmBody": "The unfinished receipt on the register will be voided and this receipt printed again right away as the same operation — there will be no second receipt. If someone is printing a receipt on this register from another computer right now — press «No» and wait for it.",
           "cancelConfirmOk": "Void and retry",
           "cancelFailed": "The stuck receipt was not voided — this receipt was not retried. Void the receipt from the register keypad and press «Retry receipt».",
           "cashTextLabel": "Comment (optional)",
           "cashOutConfirmTitle": "Take cash out?",
           "cashOutConfirmBody": "Take {amount} out of the register?",
           "cashOutConfirmOk": "Cash out"
          },
          "ka": {
           "close": "დახურვა",
           "retry": "ჩეკის გამეორება",
           "zReport": "Z-ანგარიშის აღება",
           "working": "მიმდინარეობს…",
           "whatHappened": "რა მოხდა",
           "whatToDo": "რა გავაკეთოთ",
           "atRegister": "ეს მხოლოდ თავად სალაროსთან სწორდება — აქაური ღილაკები ვერ დაეხმარება.",
           "details": "სალაროს პასუხი (მხარდაჭერისთვის)",
           "saleIsSafe": "გადახდა მიღებულია და შეკვეთა შენახულია — ხელახლა გადახდა არ საჭიროა. აკლია მხოლოდ ფისკალური ჩეკი.",
           "zDoneTitle": "Z-ანგარიში აღებულია",
           "zDone": "Z-ანგარიში{n} აღებულია — სალაროს ცვლა დახურულია.",
           "zDoneRetrying": "ჩეკს ხელახლა ვბეჭდავთ…",
           "zDoneThenRetry": "დააჭირეთ «ჩეკის გამეორება».",
           "zDoneNoRetry": "ახლა გაიმეორეთ ჩეკი — ფანჯრიდან „გაყიდვები ფისკალური ჩეკის გარეშე“ ან გადახდის ეკრანიდან.",
           "zAndRetry": "Z-ის აღება და ჩეკის გამეორება",
           "zConfirmTitle": "ავიღოთ Z-ანგარიში?",
           "zConfirmBody": "Z-ანგარიში დახურავს სალაროს ცვლას და განულებს დღის ჯამებს — მისი გაუქმება შეუძლებელია.",
           "zConfirmThenRetry": "მის შემდეგ ჩეკი მაშინვე ხელახლა დაიბეჭდება იმავე ოპერაციით — მეორე ჩეკი არ იქნება. თუ Z ვერ აიღება, ჩეკს არ გავიმეორებთ.",
           "zConfirmAck": "ჯერ დააჭირეთ კლავიშს «C» სალაროს კლავიატურაზე — ამის გარეშე სალარო Z-ს არ მიიღებს.",
           "zConfirmOk": "Z-ანგარიშის აღება",
           "zUnknown": "უცნობია, აიღო თუ არა სალარომ Z-ანგარიში: სალარომ არ უპასუხა. ჩეკი ხელახლა არ დაბეჭდილა. შეამოწმეთ სალაროს ლენტი: თუ Z-ანგარიში დაბეჭდილია — დააჭირეთ «ჩეკის გამეორება»; თუ არა — აიღეთ Z ხელახლა.",
           "zFailed": "Z-ანგარიში არ აიღო — ჩეკი ხელახლა არ დაბეჭდილა.",
           "zFailedAck": "დააჭირეთ სალაროს კლავიატურაზე კლავიშს «C» და კიდევ ერთხელ დააჭირეთ «Z-ის აღება და ჩეკის გამეორება».",
           "cancelAndRetry": "დაკიდებული ჩეკის გაუქმება და გამეორება",
           "cancelConfirmTitle": "გავაუქმოთ დაკიდებული ჩეკი?",
           "cancelConfirmBody": "სალაროზე დაუსრულებელი ჩეკი გაუქმდება და ეს ჩეკი მაშინვე ხელახლა დაიბეჭდება იმავე ოპერაციით — მეორე ჩეკი არ იქნება. თუ ამ სალაროზე ახლა სხვა კომპიუტერიდან ბეჭდავენ ჩეკს — დააჭირეთ «არა» და დაელოდეთ მას.",
           "cancelConfirmOk": "გაუქმება და გამეორება",
           "cancelFailed": "დაკიდებული ჩეკი არ გაუქმდა — ეს ჩეკი ხელახლა არ დაბეჭდილა. გააუქმეთ ჩეკი სალაროს კლავიატურიდან და დააჭირეთ «ჩეკის გამეორება».",
           "cashTextLabel": "კომენტარი (არასავალდებულო)",
           "cashOutConfirmTitle": "გავატაროთ გატანა?",
           "cashOutConfirmBody": "გავიტანოთ სალაროდან {amount}?",
           "cashOutConfirmOk": "გატანა"
          },
          "tr": {
           "close": "Kapat",
           "retry": "Fişi yeniden dene",
           "zReport": "Z raporu al",
           "working": "Yapılıyor…",
           "whatHappened": "Ne oldu",
           "whatToDo": "Ne yapmalı",
           "atRegister": "Bu yalnızca kasanın başında düzelir — buradaki düğmeler yardımcı olmaz.",
           "details": "Kasanın yanıtı (destek için)",
           "saleIsSafe": "Ödeme alındı ve sipariş kaydedildi — yeniden ödeme almayın. Yalnızca mali fiş eksik.",
           "zDoneTitle": "Z raporu alındı",
           "zDone": "Z raporu{n} alındı — kasa vardiyası kapandı.",
           "zDoneRetrying": "Fiş yeniden deneniyor…",
           "zDoneThenRetry": "«Fişi yeniden dene» düğmesine basın.",
           "zDoneNoRetry": "Şimdi fişi yeniden deneyin — “Mali fişsiz satışlar” penceresinden veya ödeme ekranından.",
           "zAndRetry": "Z al ve fişi yeniden dene",
           "zConfirmTitle": "Z raporu alınsın mı?",
           "zConfirmBody": "Z raporu kasa vardiyasını kapatır ve günlük toplamları sıfırlar — geri alınamaz.",
           "zConfirmThenRetry": "Hemen ardından fiş aynı işlemle yeniden basılır — ikinci fiş olmaz. Z raporu alınamazsa fiş yeniden denenmez.",
           "zConfirmAck": "Önce kasanın tuş takımındaki «C» tuşuna basın — aksi halde kasa Z raporunu kabul etmez.",
           "zConfirmOk": "Z raporu al",
           "zUnknown": "Z raporunun alınıp alınmadığı bilinmiyor: kasa yanıt vermedi. Fiş yeniden denenmedi. Kasa rulosuna bakın: Z raporu basılmışsa «Fişi yeniden dene» düğmesine basın; basılmamışsa Z raporunu yeniden alın.",
           "zFailed": "Z raporu alınmadı — fiş yeniden denenmedi.",
           "zFailedAck": "Kasanın tuş takımındaki «C» tuşuna basın ve «Z al ve fişi yeniden dene» düğmesine yeniden basın.",
           "cancelAndRetry": "Takılı fişi iptal et ve yeniden dene",
           "cancelConfirmTitle": "Takılı fiş iptal edilsin mi?",
           "cancelConfirmBody": "Kasadaki tamamlanmamış fiş iptal edilecek ve bu fiş aynı işlemle hemen yeniden basılacak — ikinci fiş olmaz. Bu kasada şu anda başka bir bilgisayardan fiş basılıyorsa — «Hayır» düğmesine basın ve bitmesini bekleyin.",
           "cancelConfirmOk": "İptal et ve yeniden dene",
           "cancelFailed": "Takılı fiş iptal edilmedi — bu fiş yeniden basılmadı. Fişi kasanın tuş takımından iptal edin ve «Fişi yeniden dene» düğmesine basın.",
           "cashTextLabel": "Açıklama (isteğe bağlı)",
           "cashOutConfirmTitle": "Para çıkışı yapılsın mı?",
           "cashOutConfirmBody": "Kasadan {amount} çıkarılsın mı?",
           "cashOutConfirmOk": "Para çıkışı"
          }
         },
         "panel": {
          "en": {
           "groupReports": "Reports and cash",
           "groupClose": "Closing the shift",
           "closeHint": "The Z report closes the shift and resets the day totals. It cannot be undone.",
           "xReport": "X report",
           "cashIn": "Cash in",
           "cashOut": "Cash out",
           "zReport": "Close shift (Z report)",
           "cancelReceipt": "Cancel open receipt",
           "zConfirmTitle": "Close the shift?",
           "zConfirmMessage": "The cash register will print the Z report, close the shift and reset the day totals. This cannot be undone.\nSales after this go to a new shift.",
           "zConfirmOk": "Close shift",
           "cancelConfirmTitle": "Cancel the open receipt?",
           "cancelConfirmMessage": "The receipt left open on the cash register will be voided: its items will not be counted as a sale.\nIf the customer has already paid, issue the receipt again.",
           "cancelConfirmOk": "Cancel receipt",
           "cashInTitle": "Cash in",
           "cashOutTitle": "Cash out",
           "cashAmountLabel": "Amount, {currency}",
           "cashInHint": "The amount you put into the cash drawer (change float at the start of the shift, etc.).",
           "cashOutHint": "The amount you take out of the cash drawer (collection).",
           "cashInvalid": "Enter an amount greater than zero, for example 1500 or 250.50.",
           "cashInSubmit": "Put in",
           "cashOutSubmit": "Take out",
           "cancel": "Cancel",
           "xDone": "X report printed",
           "xDoneNumber": "X report No. {n} printed",
           "zDone": "Shift closed, Z report printed",
           "zDoneNumber": "Shift closed, Z report No. {n} printed",
           "cashInDone": "Cash in: {amount}",
           "cashOutDone": "Cash out: {amount}",
           "cancelDone": "The open receipt was cancelled",
           "xFailed": "Could not print the X report",
           "zFailed": "Could not close the shift",
           "cashInFailed": "Could not register cash in",
           "cashOutFailed": "Could not register cash out",
           "cancelFailed": "Could not cancel the receipt",
           "statusShift": "Shift",
           "shiftOpen": "open",
           "shiftOpenNumber": "open, No. {n}",
           "shiftClosed": "closed",
           "shiftExpired": "open for more than 24 hours — close it (Z report)",
           "shiftUnknown": "the cash register does not report it",
           "receiptOpen": "A receipt was left open on the cash register. You can cancel it below, in “Closing the shift”.",
           "statusLastZ": "Last Z report",
           "lastZNumber": "No. {n}",
           "lastZNone": "none yet",
           "statusError": "The cash register did not respond",
           "statusLoading": "Reading the cash register…",
           "refresh": "Refresh status",
           "terminalSettle": "End-of-day settlement",
           "settleConfirmTitle": "Run the end-of-day settlement?",
           "settleConfirmMessage": "The terminal will close today’s batch of card payments and send it to the bank. This cannot be undone: after settlement a payment from this batch can only be refunded, not cancelled.",
           "settleConfirmOk": "Run settlement",
           "settleDone": "Settlement done",
           "settleSkipped": "This terminal closes the day by itself — no settlement needed",
           "settleFailed": "Could not run the settlement"
          },
          "ru": {
           "groupReports": "Отчёты и наличные",
           "groupClose": "Закрытие смены",
           "closeHint": "Z-отчёт закрывает смену и обнуляет итоги дня. Отменить его нельзя.",
           "xReport": "X-отчёт",
           "cashIn": "Внесение",
           "cashOut": "Изъятие",
           "zReport": "Закрыть смену (Z-отчёт)",
           "cancelReceipt": "Отменить открытый чек",
           "zConfirmTitle": "Закрыть смену?",
           "zConfirmMessage": "Касса напечатает Z-отчёт, закроет смену и обнулит итоги дня. Отменить это нельзя.\nПродажи после закрытия попадут в новую смену.",
           "zConfirmOk": "Закрыть смену",
           "cancelConfirmTitle": "Отменить открытый чек?",
           "cancelConfirmMessage": "Чек, который остался открытым на кассе, будет аннулирован: его позиции не попадут в продажу.\nЕсли покупатель уже заплатил, пробейте чек заново.",
           "cancelConfirmOk": "Отменить чек",
           "cashInTitle": "Внесение наличных",
           "cashOutTitle": "Изъятие наличных",
           "cashAmountLabel": "Сумма, {currency}",
           "cashInHint": "Сколько кладёте в денежный ящик (размен в начале смены и т. п.).",
           "cashOutHint": "Сколько забираете из денежного ящика (инкассация).",
           "cashInvalid": "Введите сумму больше нуля, например 1500 или 250,50.",
           "cashInSubmit": "Внести",
           "cashOutSubmit": "Изъять",
           "cancel": "Отмена",
           "xDone": "X-отчёт напечатан",
           "xDoneNumber": "X-отчёт № {n} напечатан",
           "zDone": "Смена закрыта, Z-отчёт напечатан",
           "zDoneNumber": "Смена закрыта, Z-отчёт № {n} напечатан",
           "cashInDone": "Внесено: {amount}",
           "cashOutDone": "Изъято: {amount}",
           "cancelDone": "Открытый чек отменён",
           "xFailed": "Не удалось снять X-отчёт",
           "zFailed": "Не удалось закрыть смену",
           "cashInFailed": "Не удалось провести внесение",
           "cashOutFailed": "Не удалось провести изъятие",
           "cancelFailed": "Не удалось отменить чек",
           "statusShift": "Смена",
           "shiftOpen": "открыта",
           "shiftOpenNumber": "открыта, № {n}",
           "shiftClosed": "закрыта",
           "shiftExpired": "идёт больше 24 часов — закройте её (Z-отчёт)",
           "shiftUnknown": "касса не сообщает",
           "receiptOpen": "На кассе остался незакрытый чек. Его можно отменить ниже, в «Закрытии смены».",
           "statusLastZ": "Последний Z-отчёт",
           "lastZNumber": "№ {n}",
           "lastZNone": "ещё не было",
           "statusError": "Касса не ответила",
           "statusLoading": "Читаем состояние кассы…",
           "refresh": "Обновить состояние",
           "terminalSettle": "Сверка итогов",
           "settleConfirmTitle": "Сделать сверку итогов?",
           "settleConfirmMessage": "Терминал закроет дневной пакет оплат картой и отправит его в банк. Отменить это нельзя: после сверки оплату из этого пакета можно только вернуть, но не отменить.",
           "settleConfirmOk": "Сделать сверку",
           "settleDone": "Сверка итогов выполнена",
           "settleSkipped": "Этот терминал закрывает день сам — сверка не нужна",
           "settleFailed": "Не удалось сделать сверку итогов"
          },
          "ka": {
           "groupReports": "ანგარიშები და ნაღდი ფული",
           "groupClose": "ცვლის დახურვა",
           "closeHint": "Z-ანგარიში ხურავს ცვლას და ანულირებს დღის ჯამებს. მისი გაუქმება შეუძლებელია.",
           "xReport": "X-ანგარიში",
           "cashIn": "შეტანა",
           "cashOut": "გატანა",
           "zReport": "ცვლის დახურვა (Z-ანგარიში)",
           "cancelReceipt": "ღია ჩეკის გაუქმება",
           "zConfirmTitle": "დაიხუროს ცვლა?",
           "zConfirmMessage": "სალარო დაბეჭდავს Z-ანგარიშს, დახურავს ცვლას და განულებს დღის ჯამებს. ამის გაუქმება შეუძლებელია.\nდახურვის შემდეგ გაყიდვები ახალ ცვლაში მოხვდება.",
           "zConfirmOk": "ცვლის დახურვა",
           "cancelConfirmTitle": "გაუქმდეს ღია ჩეკი?",
           "cancelConfirmMessage": "სალაროზე ღია დარჩენილი ჩეკი ანულირდება: მისი პოზიციები გაყიდვაში არ ჩაითვლება.\nთუ მყიდველმა უკვე გადაიხადა, ჩეკი ხელახლა გამოწერეთ.",
           "cancelConfirmOk": "ჩეკის გაუქმება",
           "cashInTitle": "ნაღდი ფულის შეტანა",
           "cashOutTitle": "გატანა",
           "cashAmountLabel": "თანხა, {currency}",
           "cashInHint": "რამდენს დებთ ფულის უჯრაში (ხურდა ცვლის დასაწყისში და ა. შ.).",
           "cashOutHint": "რამდენს იღებთ ფულის უჯრიდან (ინკასაცია).",
           "cashInvalid": "შეიყვანეთ ნულზე მეტი თანხა, მაგალითად 1500 ან 250.50.",
           "cashInSubmit": "შეტანა",
           "cashOutSubmit": "გატანა",
           "cancel": "გაუქმება",
           "xDone": "X-ანგარიში დაიბეჭდა",
           "xDoneNumber": "X-ანგარიში № {n} დაიბეჭდა",
           "zDone": "ცვლა დაიხურა, Z-ანგარიში დაიბეჭდა",
           "zDoneNumber": "ცვლა დაიხურა, Z-ანგარიში № {n} დაიბეჭდა",
           "cashInDone": "შეტანილია: {amount}",
           "cashOutDone": "გატანილია: {amount}",
           "cancelDone": "ღია ჩეკი გაუქმდა",
           "xFailed": "X-ანგარიშის დაბეჭდვა ვერ მოხერხდა",
           "zFailed": "ცვლის დახურვა ვერ მოხერხდა",
           "cashInFailed": "შეტანის გატარება ვერ მოხერხდა",
           "cashOutFailed": "გატანის გატარება ვერ მოხერხდა",
           "cancelFailed": "ჩეკის გაუქმება ვერ მოხერხდა",
           "statusShift": "ცვლა",
           "shiftOpen": "გახსნა",
           "shiftOpenNumber": "ღიაა, № {n}",
           "shiftClosed": "დახურულია",
           "shiftExpired": "გრძელდება 24 საათზე მეტი — დახურეთ (Z-ანგარიში)",
           "shiftUnknown": "სალარო არ აცხადებს",
           "receiptOpen": "სალაროზე დაუხურავი ჩეკი დარჩა. მისი გაუქმება შეგიძლიათ ქვემოთ, „ცვლის დახურვაში“.",
           "statusLastZ": "ბოლო Z-ანგარიში",
           "lastZNumber": "№ {n}",
           "lastZNone": "ჯერ არ ყოფილა",
           "statusError": "სალარომ არ უპასუხა",
           "statusLoading": "სალაროს მდგომარეობას ვკითხულობთ…",
           "refresh": "მდგომარეობის განახლება",
           "terminalSettle": "შედეგების შეჯერება",
           "settleConfirmTitle": "შესრულდეს შედეგების შეჯერება?",
           "settleConfirmMessage": "ტერმინალი დახურავს დღის საბარათე გადახდების პაკეტს და ბანკში გაგზავნის. ამის გაუქმება შეუძლებელია: შეჯერების შემდეგ ამ პაკეტის გადახდის მხოლოდ დაბრუნება შეიძლება, გაუქმება — არა.",
           "settleConfirmOk": "შეჯერების შესრულება",
           "settleDone": "შედეგების შეჯერება შესრულდა",
           "settleSkipped": "ეს ტერმინალი დღეს თავად ხურავს — შეჯერება საჭირო არ არის",
           "settleFailed": "შეჯერების შესრულება ვერ მოხერხდა"
          }
         }
        }
        """;
}
