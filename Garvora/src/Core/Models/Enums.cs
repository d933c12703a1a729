namespace Garvora.Core.Models;

/// <summary>Counted cash against expected: equal, short or over.</summary>
public enum DiscrepancyKind { Exact, Shortage, Overage }

/// <summary>Which entry into the fiscal-first check flow asked for a pre-check.</summary>
public enum PrecheckEntry { CashPrecheck, CheckOpen, EqualSplit, RefundWaste }

/// <summary>Where a location's service mode comes from: the register's own choice, or guessed from similar locations.</summary>
public enum PosServiceModeSource { RegisterChoice, Similarity }

/// <summary>What tapping an item with sizes does: add the only size, open the size picker, or open the options dialog.</summary>
public enum PosSkuTapMode { AddOne, Pick, Options }
