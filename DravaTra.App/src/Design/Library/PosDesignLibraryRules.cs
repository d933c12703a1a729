using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.App.Design.Commands;
using DravaTra.App.Design.ListMode;
using DravaTra.Design.Model;

namespace DravaTra.App.Design.Library;

/// <summary>بانک ابزار ویرایشگر صفحه فروش: فهرست عناصر دسترس‌پذیر برای همین
/// فروشگاه، با نشانگر جدید بودن و یافتن متنی، و ساخت دکمهٔ دلخواه
/// (نوع+ارجاع+عنوان/آیکون) با چکِ زنده. منطق خالص — بدون سرور/UI.</summary>
public static class PosDesignLibraryRules
{
	public const string OwnGroup = "own";

	/// <summary>گروه «پرکاربرها» برای چینش پیش‌فرض.</summary>
	public const string FrequentGroup = "frequent";

	/// <summary>محل پیش‌فرض دکمه‌های دلخواه تازه.</summary>
	public const string OwnDefaultZone = "menuMore";

	/// <summary>تعداد نتیجه در هر بارگذاری جستجوی مرجع.</summary>
	public const int RefsPage = 60;

	/// <summary>فهرست: عناصر مخفی فروش که در این فروشگاه کشیده‌شدنی‌اند
	/// (فیلتر <paramref name="drawable"/>)، با گام نمایش و مقصدهای مجاز هرکدام.
	/// با <paramref name="padSlot"/> فقط نامزدهای کلیدهای تابعی با گام انتساب
	/// به همین خانه می‌آیند. دکمه‌های دلخواه و دکمه‌های مشکل‌دار هم افزوده می‌شوند.</summary>
	public static IReadOnlyList<PosDesignLibItem> Build(
		PosDesignEditRules r, Func<string, bool> drawable, Func<string, string> name, JsonObject? workspace = null, int? padSlot = null, string? businessType = null)
	{
		var items = new List<PosDesignLibItem>();
		// Ids that are new in this catalog revision. Membership sets each catalog item's New flag,
		// and custom buttons always pass false.
		var registered = new HashSet<string>(PosDesignCatalog.NewElements(r.Design.CatalogRev), StringComparer.Ordinal);
		if (padSlot is { } pad)
		{
			// حالت انتخاب‌دکمه: فقط عناصر کشیده‌شدنیِ قابل تنظیم‌روی‌کلید؛
			// تست با خودِ op واقعی assign.
			foreach (var f in r.PadCandidates())
			{
				// Custom buttons are skipped here because the buttons loop below adds them with
				// their own pad step. Without this skip they would be listed twice.
				if (PosCustomButtons.IsId(f) || !drawable(f))
				{
					continue;
				}
				var el = PosDesignCatalog.Element(f);
				var op = PosDesignOp.PadAssign(f, pad);
				// Pad candidates with no catalog element fall back to the custom button default
				// zone as their group.
				items.Add(new PosDesignLibItem(f, el?.DefaultZone ?? OwnDefaultZone, name(f), false,
					registered.Contains(f), Probe(r, op), Array.Empty<PosDesignMoveTarget>(), r.ZoneOf(f)));
			}
		}
		else
		{
			// Distinct makes a hidden id listed more than once produce a single item.
			foreach (var id in r.Design.Hidden.Distinct(StringComparer.Ordinal))
			{
				var el = PosDesignCatalog.SaleElement(id);
				if (el is null || !drawable(id))
				{
					continue;
				}
				var step = Ranked(r, PosDesignListRules.ShowStep(r, id), businessType);
				// Hidden elements that cannot be shown in this design are left out of the library.
				if (!step.Enabled)
				{
					continue;
				}
				// مقصدها: محل‌های فرمان و محل پیش‌فرض، هرکدام که برای این عنصر مجاز است.
				var moves = PosDesignEditRules.CommandZones.Concat(new[] { el.DefaultZone })
					.Distinct(StringComparer.Ordinal)
					.Where(z => PosDesignCatalog.SaleAllowsZone(el, z))
					.Select(z => new PosDesignMoveTarget(z, Ranked(r, Probe(r, PosDesignListRules.AddOp(id, z)), businessType))).ToList();
				items.Add(new PosDesignLibItem(id, el.DefaultZone, name(id), false, registered.Contains(id), step, moves));
			}
		}
		foreach (var (id, b) in r.Design.Buttons)
		{
			var zone = r.ZoneOf(id);
			// دکمهٔ جانمایی‌نشده افزوده می‌شود؛ جانمایی‌شده به محل‌های دیگر جابه‌جا.
			PosDesignStep step;
			IReadOnlyList<PosDesignMoveTarget> moves;
			if (padSlot is { } p)
			{
				step = Probe(r, PosDesignOp.PadAssign(id, p));
				moves = Array.Empty<PosDesignMoveTarget>();
			}
			else if (zone is null)
			{
				step = Probe(r, PosDesignOp.Add(id, OwnDefaultZone));
				moves = PosCustomButtons.Zones.Select(z => new PosDesignMoveTarget(z, Probe(r, PosDesignListRules.AddOp(id, z)))).ToList();
			}
			else
			{
				// A placed button gets no add step. It only offers moves to the other zones.
				step = PosDesignStep.None;
				moves = PosCustomButtons.Zones.Where(z => z != zone).Select(z =>
					new PosDesignMoveTarget(z, Probe(r, z == "functionPad"
						? PosDesignOp.PadAssign(id, int.MaxValue)
						: PosDesignOp.Move(id, z)))).ToList();
			}
			items.Add(new PosDesignLibItem(id, OwnGroup, b.Label ?? name(id), true, false, step, moves, zone));
		}
		foreach (var (id, reason) in r.Design.ButtonProblems)
		{
			// Problem buttons are not offered when picking a pad key.
			if (padSlot is not null)
			{
				continue;
			}
			// نام و نوع از خود سند خوانده می‌شوند.
			var kind = PosDesignJson.Str(workspace?["design"]?["buttons"]?[id]?["kind"]);
			var label = PosDesignJson.Str(workspace?["design"]?["buttons"]?[id]?["label"]);
			items.Add(new PosDesignLibItem(id, OwnGroup, label ?? name(id), true, false,
				PosDesignStep.None, Array.Empty<PosDesignMoveTarget>(),
				Problem: reason == "refMissing" ? kind ?? "invalid" : "invalid"));
		}
		return items;
	}

	/// <summary>افزودن بی‌اندیس را با اندیس رتبه‌ای امتحان می‌کند؛ اگر آن
	/// مجاز نبود، همان گام اصلی برمی‌گردد.</summary>
	private static PosDesignStep Ranked(PosDesignEditRules r, PosDesignStep step, string? businessType)
	{
		var op = step.Op;
		// Only add ops without an index are re-ranked. Other ops, and adds that already carry an
		// index, are returned unchanged.
		if (op is null || PosDesignJson.Str(op["op"]) != "add" || op["index"] is not null)
		{
			return step;
		}
		var id = PosDesignJson.Str(op["id"]);
		var zone = PosDesignJson.Str(op["zone"]);
		if (id is null || zone is null)
		{
			return step;
		}
		if (RankedIndex(r, id, zone, businessType) is not { } idx)
		{
			return step;
		}
		var probed = Probe(r, PosDesignOp.Add(id, zone, idx));
		// If the ranked position is rejected, the unranked add is still offered, so an element
		// never loses its step only because ranking failed.
		return probed.Enabled ? probed : step;
	}

	/// <summary>اندیس درج بر اساس رتبه، فقط برای محل‌هایی با ترتیب کامل
	/// (نه کلیدهای تابعی)؛ وگرنه null.</summary>
	public static int? RankedIndex(PosDesignEditRules r, string id, string zone, string? businessType)
	{
		// The function pad and zones without full ordering get no computed index, so the add stays
		// unindexed.
		if (zone == "functionPad" || PosDesignCatalog.Zone(zone) is not { Order: "full" })
		{
			return null;
		}
		return PosCommandRank.InsertIndex(r.Order(zone), id, businessType, "sale", null, null);
	}

	/// <summary>شمارش: (فروشگاهی، جدید، دلخواه).</summary>
	public static (int Registered, int New, int Own) Counts(IReadOnlyList<PosDesignLibItem> items) =>
		(items.Count(i => !i.Own), items.Count(i => i.New), items.Count(i => i.Own));

	/// <summary>گروه‌بندی برای نمایش: فیلتر و جستجو روی فهرست مسطح اعمال
	/// می‌شود و نامرتبط‌ها کنار می‌روند. «بر اساس محل» = یک گروه برای هر بخش
	/// فروش به ترتیب کاتالوگ؛ وگرنه یک گروه «پرکاربرها». درون هر گروه: امتیاز
	/// جستجو، سپس رتبهٔ ردهٔ فعال، سپس ترتیب اصلی. دکمه‌های دلخواه در گروهی جدا
	/// به ترتیب امتیاز و نام.</summary>
	public static IReadOnlyList<PosDesignLibGroup> Groups(IReadOnlyList<PosDesignLibItem> items, PosDesignLibFilter filter, string query, string? businessType = null, PosDesignLibOrder order = PosDesignLibOrder.Frequent)
	{
		var words = PosCommandRank.Normalize(query).Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// At keeps each item's original position as the last tiebreak. A null tier means the item
		// failed the filter or the search, and the item is dropped.
		var flat = items.Select((i, at) => (Item: i, At: at, Tier: Matches(i) ? TierOf(i) : null))
			.Where(x => x.Tier is not null)
			.ToList();
		var pool = flat.Where(x => !x.Item.Own).ToList();

		var groups = new List<PosDesignLibGroup>();
		if (order == PosDesignLibOrder.Sections)
		{
			var zones = PosDesignCatalog.SaleZones.Select(z => z.Id).ToList();
			groups.AddRange(pool.GroupBy(x => x.Item.Group, StringComparer.Ordinal)
				.OrderBy(g => zones.IndexOf(g.Key) is var z && z >= 0 ? z : zones.Count)
				.Select(g => new PosDesignLibGroup(g.Key, Sorted(g))));
		}
		else if (pool.Count > 0)
		{
			groups.Add(new PosDesignLibGroup(FrequentGroup, Sorted(pool)));
		}

		var own = flat.Where(x => x.Item.Own).ToList();
		if (own.Count > 0)
		{
			groups.Add(new PosDesignLibGroup(OwnGroup,
				own.OrderBy(x => x.Tier).ThenBy(x => x.Item.Name, StringComparer.CurrentCultureIgnoreCase).Select(x => x.Item).ToList()));
		}
		return groups;

		bool Matches(PosDesignLibItem i) => filter switch
		{
			PosDesignLibFilter.Hidden => !i.Own,
			PosDesignLibFilter.New => i.New,
			PosDesignLibFilter.Own => i.Own,
			_ => true,
		};

		int? TierOf(PosDesignLibItem i)
		{
			if (words.Length == 0)
			{
				// With no search words, every item that passes the filter ties at tier 0. Ordering
				// then falls to business rank and original position.
				return 0;
			}
			if (PosCommandRank.MatchTier(query, new[] { i.Name, i.Id }) is { } t)
			{
				return t;
			}
			// زیر رشتهٔ نرمال نام و شناسه، همهٔ واژه‌ها با هم.
			var hay = PosCommandRank.Normalize(i.Name + " " + i.Id);
			// Tier 4 sorts after any lower tier that MatchTier returns. If any word is missing
			// from the normalized name and id, the item gets null and is removed.
			return words.All(w => hay.Contains(w, StringComparison.Ordinal)) ? 4 : null;
		}

		IReadOnlyList<PosDesignLibItem> Sorted(IEnumerable<(PosDesignLibItem Item, int At, int? Tier)> xs) =>
			xs.OrderBy(x => x.Tier)
				.ThenBy(x => PosCommandRank.RankOf(businessType, "sale", x.Item.Id, null))
				.ThenBy(x => x.At)
				.Select(x => x.Item).ToList();
	}

	/// <summary>امتحان یک op: noop = بدون گام، خطا = گام غیرفعال با دلیل.</summary>
	private static PosDesignStep Probe(PosDesignEditRules r, JsonObject op)
	{
		if (r.Try(op) is { } reason)
		{
			// Only "noop" yields no step. Every other reason gives a disabled step with a null op
			// that carries the reason.
			return reason == "noop" ? PosDesignStep.None : new(null, reason);
		}
		return new PosDesignStep(op, null);
	}

	// === دکمهٔ دلخواه ====================================================

	/// <summary>شمار دکمه‌های دلخواه روی سند، با دکمه‌های مشکل‌دار.</summary>
	public static int OwnCount(PosDesignEditRules r) => r.Design.Buttons.Count + r.Design.ButtonProblems.Count;

	/// <summary>سقف دکمه‌های دلخواه (۴۰).</summary>
	public static bool AtLimit(PosDesignEditRules r) => OwnCount(r) >= 40;

	/// <summary>فهرست نوع‌ها، همیشه کامل: نوعی که ارجاعی ندارد با دلیل
	/// غیرفعال می‌شود، نه حذف.</summary>
	public static IReadOnlyList<PosDesignCbKind> Kinds(PosDesignCbRefs refs) =>
		PosCustomButtons.Kinds.Select<string, PosDesignCbKind>(k =>
			refs.Of(k) is { Count: 0 } ? (k == "link" && refs.LinkFailed ? new(k, true, null) : new(k, false, k switch
			{
				"quickSet" => "noQuickSets",
				"link" => "noLinks",
				_ => "noMenu",
			})) : new(k, true, null)).ToList();

	/// <summary>پیش‌نویس آغاز ویرایشگر تازه: نوع غذا اگر غذایی هست و به سقف
	/// نرسیده‌ایم؛ وگرنه بدون نوع.</summary>
	public static PosDesignCbDraft StartDraft(PosDesignCbRefs refs, bool atLimit) =>
		atLimit || refs.Dish.Count <= 0
			? new PosDesignCbDraft(null, null, null, null, null, null, null, null)
			: new PosDesignCbDraft("dish", null, null, null, null, null, null, null);

	/// <summary>شمار تغییرات پیش‌نویس نسبت به آغاز: ارجاع، عنوان، آیکون و مکان.</summary>
	public static int DraftChanges(PosDesignCbDraft start, PosDesignCbDraft now)
	{
		var n = 0;
		if (now.Ref != start.Ref)
		{
			n++;
		}
		// Labels are compared after trimming, and whitespace-only counts as null. " Tea " against
		// "Tea" is no change.
		if (!string.Equals(TrimOrNull(now.Label), TrimOrNull(start.Label), StringComparison.Ordinal))
		{
			n++;
		}
		if (now.Icon != start.Icon)
		{
			n++;
		}
		// A change of zone, of index, or of both counts as one change.
		if (now.Zone != start.Zone || now.Index != start.Index)
		{
			n++;
		}
		return n;
	}

	/// <summary>شمار مرحله‌های ویرایشگر: ویرایش یا انتخاب کلید ۲، ساخت تازه ۳.</summary>
	public static int Steps(PosDesignCbDraft d, bool padSlot) => d.Editing || padSlot ? 2 : 3;

	/// <summary>متن مرحله: آخرین «3» قالب (یا ۳ فارسی/عربی) با تعداد کل
	/// جایگزین و <c>{n}</c> با شمارهٔ مرحله پر می‌شود.</summary>
	public static string StepText(string template, int step, int total)
	{
		var t = template;
		if (total is not 3)
		{
			// Only the last ASCII '3' is replaced. With a total of 2, "Step {n} of 3" becomes
			// "Step {n} of 2" before {n} is filled. A total of 3 leaves the template as it is,
			// apart from {n}.
			var i = t.LastIndexOf('3');
			if (i >= 0)
			{
				t = t[..i] + total.ToString(CultureInfo.InvariantCulture) + t[(i + 1)..];
			}
			else if (total is >= 0 and <= 9)
			{
				foreach (var (from, to) in new[] { ('۳', '۰'), ('٣', '٠') })
				{
					var at = t.LastIndexOf(from);
					if (at >= 0)
					{
						// Shifts the zero digit of the script by the total, so a total of 2 turns
						// '۳' into '۲'. The 0 to 9 guard keeps the result a single digit.
						t = t[..at] + (char)(to + total) + t[(at + 1)..];
						break;
					}
				}
			}
		}
		return t.Replace("{n}", step.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal);
	}

	/// <summary>یافتن ارجاع‌ها، حداکثر <paramref name="max"/> مورد.</summary>
	public static IReadOnlyList<PosDesignCbRef> FindRefs(IEnumerable<PosDesignCbRef> all, string query, int max = RefsPage) =>
		FindRefsPage(all, query, max).Items;

	/// <summary>یافتن ارجاع‌های معتبر با همهٔ واژه‌های جستجو در نام یا راهنما،
	/// محدود به <paramref name="max"/> مورد، همراه با شمار کل یافته‌ها.</summary>
	public static (IReadOnlyList<PosDesignCbRef> Items, int Total) FindRefsPage(IEnumerable<PosDesignCbRef> all, string query, int max = RefsPage)
	{
		// A null query counts as empty, and splitting on an empty separator array splits on
		// whitespace. With no words, the All check passes, so every valid ref matches.
		var words = (query ?? "").Trim().ToLower(CultureInfo.CurrentCulture).Split(Array.Empty<char>(), StringSplitOptions.RemoveEmptyEntries);
		var matched = all.Where(x => PosCustomButtons.RefValid(JsonValue.Create("dish"), JsonValue.Create(x.Id)))
			.Where(x => words.All(w => (x.Name + " " + x.Hint).ToLower(CultureInfo.CurrentCulture).Contains(w, StringComparison.Ordinal))).ToList();
		// Total is always the full match count, even when the list is cut. With 75 matches and max
		// 60, this gives 60 items and a total of 75. A negative max gives an empty list.
		return (matched.Count <= max ? matched : matched.GetRange(0, Math.Max(0, max)), matched.Count);
	}

	/// <summary>عنوان دکمه: عنوان خود پیش‌نویس، وگرنه برای پیوند نام ارجاع
	/// (کوتاه‌شده)؛ در غیر این صورت null.</summary>
	public static string? LabelFor(PosDesignCbDraft d)
	{
		if (PosDesignJson.Label(JsonValue.Create(d.Label ?? "")) is { } own)
		{
			return own;
		}
		if (d.Kind == "link" && d.RefName is { Length: > 0 } r)
		{
			// Falls back to the trimmed ref name, limited to its first 16 code points.
			return PosDesignJson.Label(JsonValue.Create(PosDesignJson.TakeCodePoints(r.Trim(), 16)));
		}
		return null;
	}

	/// <summary>op پایانی ویرایشگر: برای ویرایش فقط فیلدهای تغییرکرده، برای
	/// ساخت تازه افزودن دکمه در مکان انتخاب‌شده؛ ناقص = null.</summary>
	public static JsonObject? DoneOp(PosDesignCbDraft d, PosCustomButton? before = null)
	{
		// Kind and ref are required both when editing and when creating.
		if (d.Kind is null || d.Ref is null)
		{
			return null;
		}
		var label = LabelFor(d);
		if (d.EditId is { } id)
		{
			var op = new JsonObject { ["op"] = "editButton", ["id"] = id };
			// With no before button, a non-null ref is always written. An edit with nothing
			// changed carries only op and id.
			if (before?.Ref != d.Ref)
			{
				op["ref"] = d.Ref;
			}
			if (before?.Label != label)
			{
				// A null label is written as an explicit JSON null, which is not the same as a
				// missing key.
				op["label"] = label;
			}
			if (before?.Icon != d.Icon)
			{
				op["icon"] = d.Icon;
			}
			return op;
		}
		// A new button needs a zone, while an edit does not.
		if (d.Zone is null)
		{
			return null;
		}
		var button = new JsonObject { ["kind"] = d.Kind, ["ref"] = d.Ref };
		if (label is not null)
		{
			button["label"] = label;
		}
		if (d.Icon is not null)
		{
			button["icon"] = d.Icon;
		}
		var add = new JsonObject { ["op"] = "addButton", ["button"] = button, ["zone"] = d.Zone };
		if (d.Index is { } at)
		{
			add["index"] = at;
		}
		return add;
	}

	/// <summary>محل‌های ممکن برای دکمهٔ تازه، هرکدام با گام امتحان‌شده.</summary>
	public static IReadOnlyList<PosDesignMoveTarget> Zones(PosDesignEditRules r, PosDesignCbDraft d) =>
		PosCustomButtons.Zones.Select(z =>
		{
			// EditId is cleared so each zone is probed as an addButton, even while an existing
			// button is being edited.
			var a = DoneOp(d with { Zone = z, EditId = null });
			return new PosDesignMoveTarget(z, a is null ? PosDesignStep.None : Probe(r, a));
		}).ToList();

	/// <summary>شناسهٔ دکمه‌ای که پس از افزودن تازه پیدا شده است.</summary>
	public static string? NewButtonId(IEnumerable<string> before, IEnumerable<string> after)
	{
		var old = new HashSet<string>(before, StringComparer.Ordinal);
		// Returns the first id in enumeration order that was not there before, or null when
		// nothing was added.
		return after.FirstOrDefault(id => !old.Contains(id));
	}

	/// <summary>پیش‌نویس ویرایش یک دکمهٔ موجود.</summary>
	public static PosDesignCbDraft EditDraft(string id, PosCustomButton b, string refName) =>
		new(b.Kind, b.Ref, refName, b.Label, b.Icon, null, null, id);

	public static string RefTail(string id) => id;

	/// <summary>نام ارجاع دکمه از فهرست همان نوع؛ خالی = null.</summary>
	public static string? RefName(PosDesignCbRefs refs, PosCustomButton button) =>
		refs?.Of(button.Kind)?.FirstOrDefault(x => x.Id == button.Ref)?.Name is { Length: > 0 } n ? n : null;

	public static IReadOnlySet<string> DrawnBlocks { get; } = new HashSet<string>(StringComparer.Ordinal)
	{
		"search", "scan", "categoryStrip", "quickMenu", "catalogGrid", "numpad", "serviceMode", "table",
		"orderType", "guestCount", "customerContext", "creditAvailable", "scheduleChip", "hallPanel",
		"shiftChip", "shiftTasks", "ticketLines", "guestAssign", "lineNotes", "upsell", "orderNote",
		"favoriteDock", "tips", "quickCash", "receiptContact", "clock", "tableTimer", "sentLock",
		"birthdayOffer", "tenderShortcuts", "currencyTender", "donationRoundUp",
	};

	/// <summary>
	/// Whitespace-only input becomes null, and any other input is trimmed.
	/// </summary>
	internal static string? TrimOrNull(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
