using System.Collections.Generic;
using DravaTra.Display;

namespace DravaTra.App.Session;

/// <summary>Second, customer-facing screen</summary>
public interface IPosCustomerScreen
{
    /// <summary>Shows ready-made lines to the customer</summary>
    void Show(IReadOnlyList<string> lines);

    /// <summary>Shows the lines of the given input</summary>
    void Show(CustomerScreenInput input) => Show(input.Lines);
}
