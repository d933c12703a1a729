using System;
using System.Collections.Generic;
using System.Linq;

namespace DravaTra.App.Design.Commands
{
    /// <summary>
    /// The pure evidence of what you may DO to ONE tile (spec §9, §10) — ability in DATA,
    /// never in the control.
    ///
    /// Each verb arrives WITH its verdict: enabled, or the ONE fixed sentence saying why.
    /// A refused verb is a present verb whose sentence is drawn (§6) — never an absent
    /// choice, never a blank silence. Span may be absent from this record where its verb
    /// has no honest meaning (spec §3, §10).
    /// </summary>
    public sealed record PosDesignActions(string Id, string Zone, int Index, int Count,
        PosDesignTargetKind Kind, bool Vertical, bool Money, bool Required,
        PosDesignStep Prev, PosDesignStep Next,
        IReadOnlyList<PosDesignMoveTarget> Moves, IReadOnlyList<PosDesignSizeChoice> Sizes,
        string SizeRefuse,
        PosDesignStep Icon, PosDesignStep Label,
        PosDesignStep Hide, PosDesignStep Restore,
        PosDesignStep Span, PosDesignStep Remove,
        string CurrentIcon, string CurrentLabel, string CurrentSize)
    {
        /// <summary>
        /// Whether the tile carries an action surface AT ALL (spec §10) — some verb is
        /// ACTIVE. Drawing reads <see cref="Reasons"/>; this only gates the control.
        /// </summary>
        public bool CanPlace
            => Prev.Enabled || Next.Enabled
            || this.Moves.Any(m => m.Step.Enabled || m.PadFull);

        /// <summary>
        /// The DISTINCT refused sentences local to the drawn tile (spec §6, §10), in
        /// menu order, duplicates removed — what the strip shows beneath the tile.
        /// </summary>
        public IReadOnlyList<string> Reasons()
        {
            // Listed in menu order, so the strip reads top to bottom like the menu. Span is the
            // one step that may be absent, hence the conditional access.
            var all = new List<string?>
            {
                this.Prev.Refuse, this.Next.Refuse, this.SizeRefuse,
                this.Icon.Refuse, this.Label.Refuse,
                this.Hide.Refuse, this.Restore.Refuse, this.Span?.Refuse,
            };
            // No legal destination at all is ONE local sentence (spec §10) — every
            // refused move reads the same "there is nowhere, because:" and the tile
            // must not repeat it once per direction.
            if (this.Moves.Count > 0
                && this.Moves.All(m => !m.Step.Enabled && !m.PadFull))
            {
                // Takes the first non-null move refusal as the single "nowhere" sentence. If every
                // refused move carries null, this adds null, which the filter below drops.
                all.Add(this.Moves.Select(m => m.Step.Refuse).FirstOrDefault(r => r is not null));
            }
            var distinct = new List<string>();
            // Enabled steps contribute null and are skipped. Ordinal comparison means sentences
            // differing only by case or culture-equivalent characters both stay.
            distinct.AddRange(all.Where(r => r is not null)
                .Select(r => r!)
                .Distinct(StringComparer.Ordinal));
            return distinct.AsReadOnly();
        }
    }
}
