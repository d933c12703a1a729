namespace DravaTra.Money;

/// <summary>A moving window of <see cref="PageSize"/> rows over a history snapshot under one filter, with a selected receipt.</summary>
public sealed class ReceiptsPager(ReceiptsHistory history, int pageSize)
{
    private int _total;

    public ReceiptsHistory History { get; } = history;
    public int PageSize { get; } = Math.Max(1, pageSize);
    public ReceiptFilter Filter { get; private set; } = new();
    public IReadOnlyList<ReceiptSummary> Window { get; private set; } = [];
    public int WindowStart { get; private set; }
    public bool HasMore => WindowStart + Window.Count < _total;
    public bool HasPrevious => WindowStart > 0;
    /// <summary>The opened receipt with its lines; null until a row is selected.</summary>
    public Receipt? Selected { get; private set; }

    /// <summary>New filter: back to the first window, selection dropped.</summary>
    public void Reset(ReceiptFilter filter)
    {
        Filter = filter;
        Selected = null;
        Load(0);
    }

    public void LoadMore()
    {
        if (HasMore) Load(WindowStart + PageSize);
    }

    public void LoadPrevious()
    {
        if (HasPrevious) Load(Math.Max(0, WindowStart - PageSize));
    }

    /// <summary>Open a row; an unknown id clears the selection.</summary>
    public void Select(string receiptId) => Selected = History.Details(receiptId);

    private void Load(int start)
    {
        var page = History.QueryPage(Filter, start, PageSize);
        Window = page.Items;
        WindowStart = page.Start;
        _total = page.Total;
    }
}
